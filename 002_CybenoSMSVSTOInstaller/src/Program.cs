/*
 * Checks that the command line holds a switch and a URI, then runs VSTOInstaller.exe from the
 * common program files folder with those values and waits for it to finish. Any nonzero exit code
 * is reported in an error message box. That includes -1 when the executable is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Cybeno.SMS.VSTOInstaller
{
    static class Program
    {
        private const string MsgCaption = "Cybeno SMS VSTO Installer";

        [STAThread]
        static void Main()
        {
            // GetCommandLineArgs puts the executable path at index 0, so a count of 3 means
            // exactly a switch and a URI, e.g. "/I setup.vsto".
            string[] args = Environment.GetCommandLineArgs();

            if (args.Count() != 3)
            {
                MessageBox.Show("Argumentos inválidos. VSTOInstaller [/I|/U] <uri>",
                    MsgCaption, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            //Paso del programa a ejecutar
            // /i indica proceso de instalación
            // /u indica proceso de desinstalacion
            if (args[1].ToUpper() == "/I" || args[1].ToUpper() == "/U")
            {
                //Valor recibido de configuración del Instalador
                // indica el ULR del que se desea instalar o la referencia al .vsto que se desea instalar.
                string appUri = args[2];

                // The switch keeps the case it was typed in. The URI is wrapped in quotes so a
                // path with spaces reaches the installer as one argument.
                int result = ExecuteVSTOInstaller(string.Format("{0} \"{1}\"", args[1], appUri));

                if (result != 0)
                    MessageBox.Show("Error invocando VSTOInstaller. Error Code " + result.ToString(),
                        MsgCaption, MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
            }
            else
                MessageBox.Show("Argumentos inválidos. VSTOInstaller [/I|/U] <uri>.",
                    MsgCaption, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
        }

        private static int ExecuteVSTOInstaller(string arguments)
        {
            //Determinar si el componente VSTOInstaller está en la máquina.
            string commonProgramFilesPath
                = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string vstoPath = @"Microsoft Shared\VSTO\9.0\VSTOInstaller.exe";

            string installerPath = Path.Combine(commonProgramFilesPath, vstoPath);

            // This branch shows its own message and returns -1, so Main then shows a second
            // message with error code -1.
            if (!File.Exists(installerPath))
            {
                MessageBox.Show("El instalador de Visual Studio Tools for Office no se ha encontrado.",
                    MsgCaption, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return -1;
            }

            ProcessStartInfo psInfo = new ProcessStartInfo(installerPath);
            psInfo.Arguments = arguments;
            psInfo.WorkingDirectory = commonProgramFilesPath;

            var p = Process.Start(psInfo);
            // Waiting for exit is required before ExitCode can be read and returned to Main.
            p.WaitForExit();

            return p.ExitCode;
        }
    }
}
