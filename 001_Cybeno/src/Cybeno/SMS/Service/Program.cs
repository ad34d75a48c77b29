/*
 * Runs the process as a Windows service by handing ServiceBase.Run a new CybenoService.
 */
using System.ServiceProcess;

namespace Cybeno.SMS.Service {
    static class Program {
        static void Main() {
            ServiceBase.Run(new CybenoService());
        }
    }
}
