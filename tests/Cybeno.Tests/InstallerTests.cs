/*
 * Checks that ProjectInstaller holds exactly one ServiceInstaller and that it registers the
 * service under the ServiceName a new CybenoService reports.
 */
using System.Linq;
using System.ServiceProcess;
using Cybeno.SMS.Service;
using Servicio.SMS.Cybeno;
using Xunit;

namespace Cybeno.Tests {
    public class InstallerTests {
        [Fact]
        public void InstallsTheServiceUnderTheNameItRunsAs() {
            ServiceInstaller installer = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();

            Assert.Equal(new CybenoService().ServiceName, installer.ServiceName);
        }
    }
}
