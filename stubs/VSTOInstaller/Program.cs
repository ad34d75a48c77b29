// Stand-in for VSTOInstaller.exe, the Office add-in installer, a host program that can't be had
// here: it installs nothing. Given /I or /U and a manifest, it writes what it was asked to do and
// exits 0 when the manifest file exists, 1 when it doesn't.
using System;
using System.IO;

namespace Cybeno.SMS.VSTOInstallerStandIn {
    static class Program {
        static int Main(string[] args) {
            Console.WriteLine("VSTOInstaller " + string.Join(" ", args));
            if (args.Length != 2 || (args[0].ToUpper() != "/I" && args[0].ToUpper() != "/U")) return 2;
            return File.Exists(args[1]) ? 0 : 1;
        }
    }
}
