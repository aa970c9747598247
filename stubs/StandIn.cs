// Stand-in for tools that can't be shipped with this source: gacutil (Microsoft's), ToolboxV4 (the toolbox
// installer), msiexec and VSIXInstaller (parts of Windows and Visual Studio). It acts on the name it runs under:
// - gacutil: hands its arguments on to Mono's gacutil and returns its exit code;
// - msiexec /x <code>: deletes the product's Uninstall key, exit code 0, or 1605 when it is not registered;
// - any other name (ToolBox, VSIXInstaller): prints what it was asked and exits 0.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace StandIn
{
    static class Program
    {
        const int UnknownProduct = 1605;
        const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        static int Main(string[] args)
        {
            string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location).ToLowerInvariant();
            if (name == "gacutil")
            {
                ProcessStartInfo info = new ProcessStartInfo("gacutil", string.Join(" ", args.Select(a => "\"" + a + "\"")));
                info.UseShellExecute = false;
                using (Process gacutil = Process.Start(info))
                {
                    gacutil.WaitForExit();
                    return gacutil.ExitCode;
                }
            }
            if (name == "msiexec")
            {
                string code = args[Array.IndexOf(args, "/x") + 1];
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + code))
                {
                    if (key == null)
                        return UnknownProduct;
                }
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + code);
                Console.WriteLine("msiexec: removed " + code);
                return 0;
            }
            Console.WriteLine(name + " " + string.Join(" ", args));
            return 0;
        }
    }
}
