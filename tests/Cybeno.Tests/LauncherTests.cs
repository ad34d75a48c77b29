using System.Diagnostics;
using System.IO;
using Xunit;

namespace Cybeno.Tests {
    public class LauncherTests {
        [Fact]
        public void InstallCallsTheAddInInstallerWithTheAddress() {
            string bin = ReminderSite.Bin;
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Under Mono, File.Exists takes the backslashes as part of the name, Process.Start as
            // folders: the stand-in stands at both.
            File.Copy(Path.Combine(bin, "VSTOInstaller.exe"), Path.Combine(dir, @"Microsoft Shared\VSTO\9.0\VSTOInstaller.exe"));
            File.Copy(Path.Combine(bin, "VSTOInstaller.exe"), Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "Microsoft Shared/VSTO/9.0")).FullName, "VSTOInstaller.exe"));
            string manifest = Path.Combine(dir, "CybenoSMS.vsto");
            File.WriteAllText(manifest, "");

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "CybenoSMSVSTOInstaller.exe") + "\" /I \"" + manifest + "\"") {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true
            };
            using (Process launcher = Process.Start(start)) {
                string output = "";
                // Output is gathered through the asynchronous event, so a full pipe cannot block
                // the launcher while the test waits on it.
                launcher.OutputDataReceived += (sender, e) => output += e.Data + "\n";
                launcher.BeginOutputReadLine();
                bool exited = launcher.WaitForExit(60000);
                if (!exited) launcher.Kill();

                Assert.True(exited, "the launcher showed a message box");
                Assert.Equal(0, launcher.ExitCode);
                // The parameterless WaitForExit also waits for the redirected output to be read to
                // its end, so output is complete before the check.
                launcher.WaitForExit();
                Assert.Contains("VSTOInstaller /I " + manifest, output);
            }
        }
    }
}
