/*
 * Installs the service. Install demands full security permission, then grants the LocalService
 * account, which the service runs as, Modify rights on the database and log files named by the
 * dbPath and logPath parameters, before the base installers register the service. Commit starts
 * the service, and Uninstall tries to stop it first. Install and Commit failures become
 * InstallExceptions prefixed 01, 02 or 03.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.ServiceProcess;
using System.Security.Permissions;

namespace Servicio.SMS.Cybeno {    
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer {
        public ProjectInstaller() {
            InitializeComponent();
        }

        public override void Install(System.Collections.IDictionary stateSaver) {
            try {
                IPermission fp = new SecurityPermission(PermissionState.Unrestricted);
                fp.Demand();

                // A missing parameter gives a null path, which fails inside and is reported as 02.
                this.AddLocalServiceAccess(Context.Parameters["dbPath"]);
                this.AddLocalServiceAccess(Context.Parameters["logPath"]);
            } catch (System.Security.SecurityException) {
                throw new InstallException("01 - No tiene suficientes permisos para instalar esta aplicación.");
            } catch (System.Exception excpt) {
                throw new InstallException("02 - " + excpt.Message);
            }

            base.Install(stateSaver);
        }

        private void AddLocalServiceAccess(string sFilePath) {
            FileSecurity fSecurity = File.GetAccessControl(sFilePath);
            // Adds an allow rule to the existing ACL rather than replacing it.
            fSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null), FileSystemRights.Modify, AccessControlType.Allow));
            File.SetAccessControl(sFilePath, fSecurity);
        }

        public override void Uninstall(System.Collections.IDictionary savedState) {
            try {
                // Errors, including a 10-second timeout or an already stopped service, are ignored
                // so uninstall proceeds.
                ServiceController sc = new ServiceController("Cybeno.SMS.Service");
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
            } catch {
            }
            base.Uninstall(savedState);
        }

        public override void Commit(System.Collections.IDictionary savedState) {
            try {
                // Runs only after every installer's Install succeeded.
                using (ServiceController sc = new ServiceController("Cybeno.SMS.Service")) {
                    sc.Start();
                }
            } catch (System.Exception excpt) {
                throw new InstallException("03 - " + excpt.Message);
            }

            base.Commit(savedState);
        }

        public override void Rollback(System.Collections.IDictionary savedState) {
            base.Rollback(savedState);
        }
    }
}
