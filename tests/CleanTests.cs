/*
 * Builds a VelteNor install from temporary folders, environment variables and registry keys, runs
 * the cleaning steps on it and checks that only entries that are not VelteNor's survive. The
 * constructor points ProgramFiles, ProgramData, HOME and PATH at folders under a fresh GUID
 * folder, each test fills them, and Dispose deletes that folder and every key that Products.xml
 * names.
 */
using GrapeCity.Installers.VelteNorCleaner.Operations;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace GrapeCity.Installers.VelteNorCleaner.Tests
{
    /// <summary>
    /// A VelteNor install under a temporary folder and Mono's registry, cleaned by the steps of CleanPage.CleanC1.
    /// </summary>
    public class CleanTests : IDisposable
    {
        const string VsKey = @"SOFTWARE\Microsoft\VisualStudio\14.0";
        const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// Loaded apart from Vars._productsDoc so the test sets up and checks the same Reg, Msi,
        /// GacDll and File entries that the cleaner reads.
        /// </summary>
        readonly XDocument _products = XDocument.Load(typeof(MiscOps).Assembly.GetManifestResourceStream(MiscOps.GetNameSpace() + ".Products.xml"));

        public CleanTests()
        {
            // Both ProgramFiles variables are redirected because GetPgmFiles picks
            // ProgramFiles(x86) on a 64-bit OS and ProgramFiles otherwise.
            foreach (string name in new[] { "temp", "ProgramFiles(x86)", "ProgramFiles", "ProgramData", "HOME", "bin" })
            {
                Directory.CreateDirectory(Path.Combine(_root, name));
                Environment.SetEnvironmentVariable(name, Path.Combine(_root, name));
            }
            // Putting bin first lets RunExternalProcess, which starts msiexec.exe by bare name
            // without the shell, find the copy written there; the colon is the Unix path
            // separator.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(_root, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        public void Dispose()
        {
            // Registry deletions pass false so that keys the cleaner already removed, or that a
            // test never created, raise no error.
            Directory.Delete(_root, true);
            Registry.LocalMachine.DeleteSubKeyTree(VsKey, false);
            foreach (XElement reg in _products.Root.Descendants("Reg"))
                Hive(reg).DeleteSubKeyTree(reg.Attribute("key").Value, false);
            foreach (XElement msi in _products.Root.Descendants("Msi"))
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + msi.Attribute("code").Value, false);
        }

        [Fact]
        public void CleanRemovesEveryTrace()
        {
            string pgmFiles = Path.Combine(_root, "ProgramFiles(x86)");
            string sdks = Path.Combine(pgmFiles, "Microsoft SDKs", "Windows Kits", "10", "ExtensionSDKs");
            string ide = Path.Combine(_root, "VS14", "IDE");
            string changed = Path.Combine(ide, "Extensions", "extensions.configurationchanged");
            string[] folders = {
                Path.Combine(pgmFiles, "VelteNor", "Bin"),
                Path.Combine(sdks, "C1.UWP.Grid", "1.0"),
                Path.Combine(ide, "Extensions", "VelteNor"),
                Path.Combine(_root, "ProgramData", "Microsoft", "Windows", "Start Menu", "Programs", "VelteNor"),
            };
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "VelteNor.dll"), "");
            }
            Directory.CreateDirectory(Path.Combine(sdks, "Other.Sdk"));
            // Takes the parent of the first File element: its val is a folder under ProgramData
            // and the val of each File child is a file name in it.
            XElement files = _products.Root.Descendants("File").First().Parent;
            Directory.CreateDirectory(Path.Combine(_root, "ProgramData", files.Attribute("val").Value));
            string[] dataFiles = files.Elements("File").Select(f => Path.Combine(_root, "ProgramData", files.Attribute("val").Value, f.Attribute("val").Value)).ToArray();
            foreach (string dataFile in dataFiles)
                File.WriteAllText(dataFile, "");
            File.WriteAllText(changed, "");
            // Backdated one day so the later check for a write within the last hour proves that
            // UpdateConfiguration touched it.
            File.SetLastWriteTimeUtc(changed, DateTime.UtcNow.AddDays(-1));
            // UninstallVsix only runs a VSIXInstaller.exe that exists in the InstallDir set below,
            // so one is written there.
            WriteStandIn(Path.Combine(ide, "VSIXInstaller.exe"));
            WriteStandIn(Path.Combine(_root, "bin", "msiexec.exe"));
            // UninstallC1Msi stops at the first nonzero exit code, so this msiexec.exe must be
            // executable and succeed.
            Process.Start("chmod", "+x " + Path.Combine(_root, "bin", "msiexec.exe")).WaitForExit();

            foreach (XElement reg in _products.Root.Descendants("Reg"))
                Hive(reg).CreateSubKey(reg.Attribute("key").Value + @"\Settings").Close();
            // Only the first Msi code gets an Uninstall key, so UninstallC1Msi runs msiexec for it
            // and skips the other codes as not registered.
            string msiKey = UninstallKey + _products.Root.Descendants("Msi").First().Attribute("code").Value;
            Registry.LocalMachine.CreateSubKey(msiKey).Close();
            using (RegistryKey vs = Registry.LocalMachine.CreateSubKey(VsKey))
                vs.SetValue("InstallDir", ide);
            string toolbox = VsKey + @"\ToolboxControlsInstaller\";
            // The entry named after the first GacDll plus a comma matches the prefix
            // DeleteToolBoxRegs looks for and is removed; Other.Controls matches no GacDll and
            // must remain.
            Registry.LocalMachine.CreateSubKey(toolbox + _products.Root.Descendants("GacDll").First().Attribute("nm").Value + ", Version=4.0.0.0, Culture=neutral").Close();
            Registry.LocalMachine.CreateSubKey(toolbox + "Other.Controls, Version=1.0.0.0").Close();

            string nuGetConfig = Path.Combine(_root, "HOME", ".config", "NuGet", "NuGet.Config");
            Directory.CreateDirectory(Path.GetDirectoryName(nuGetConfig));
            // Outside Windows NuGet reads user sources from HOME/.config/NuGet/NuGet.Config, so
            // the VelteNor source is put there for RemoveNuGetFeed to delete.
            File.WriteAllText(nuGetConfig, "<configuration><packageSources><add key=\"VelteNor\" value=\"" + Path.Combine(_root, "feed") + "\" /></packageSources></configuration>");

            // The steps of CleanPage.CleanC1, in its order.
            Assert.True(DirectoryOps.CreateTempDirectory());
            Assert.True(XtractOps.ExtractCommonResources());
            Assert.True(GacOps.UnGacFiles());
            Assert.True(DirectoryOps.DeleteC1Folders());
            Assert.True(RegistryOps.DeleteC1Registries());
            Assert.True(MiscOps.UninstallVsix());
            FileOps.DeleteFiles();
            RegistryOps.DeleteToolBoxRegs();
            Assert.True(MiscOps.UninstallC1Msi());
            MiscOps.RemoveToolBoxEntries();
            MiscOps.UpdateConfiguration();
            MiscOps.RemoveNuGetFeed();
            Assert.True(XtractOps.ExtractCommonResources());

            foreach (string folder in folders)
                Assert.False(Directory.Exists(folder), folder);
            // The whole VelteNor program folder must be gone, not just Bin.
            Assert.False(Directory.Exists(Path.Combine(pgmFiles, "VelteNor")));
            Assert.True(Directory.Exists(Path.Combine(sdks, "Other.Sdk")));
            Assert.DoesNotContain(dataFiles, File.Exists);
            foreach (XElement reg in _products.Root.Descendants("Reg"))
                Assert.Null(Hive(reg).OpenSubKey(reg.Attribute("key").Value));
            Assert.Null(Registry.LocalMachine.OpenSubKey(msiKey));
            // Compared ignoring case: exactly one subkey, the Other.Controls entry, is left.
            Assert.Equal("other.controls, version=1.0.0.0", Assert.Single(Registry.LocalMachine.OpenSubKey(toolbox).GetSubKeyNames()), true);
            Assert.True(File.GetLastWriteTimeUtc(changed) > DateTime.UtcNow.AddHours(-1));
            Assert.DoesNotContain("VelteNor", File.ReadAllText(nuGetConfig));
        }

        [Fact]
        public void DeleteC1FoldersGoesOnPastAFolderThatCannotBeDeletedAndFails()
        {
            // An immutable folder stands in for one that Windows keeps locked.
            string locked = Path.Combine(_root, "ProgramFiles(x86)", "Common Files", "VelteNor Icons");
            string next = Path.Combine(_root, "ProgramFiles(x86)", "Common Files", "VelteNor Shared");
            Directory.CreateDirectory(locked);
            Directory.CreateDirectory(next);
            File.WriteAllText(Path.Combine(next, "VelteNor.dll"), "");
            Process.Start("chattr", "+i \"" + locked + "\"").WaitForExit();
            try
            {
                // Reports failure for the locked folder, yet the other folder is still deleted, so
                // one failure does not stop the rest.
                Assert.False(DirectoryOps.DeleteC1Folders());
                Assert.False(Directory.Exists(next));
            }
            finally
            {
                // Clears the immutable flag so Dispose can delete _root.
                Process.Start("chattr", "-i \"" + locked + "\"").WaitForExit();
            }
        }

        [Fact]
        public void UnGacFilesFailsWithoutGacutil()
        {
            // Points the extraction folder at an empty folder where nothing was extracted, so
            // UnGacFiles must report failure.
            Vars._xtractFolder = Path.Combine(_root, "temp");
            Assert.False(GacOps.UnGacFiles());
        }

        private static RegistryKey Hive(XElement reg)
        {
            return reg.Attribute("hive").Value == "HKCU" ? Registry.CurrentUser : Registry.LocalMachine;
        }

        /// <summary>
        /// Writes the embedded ToolBox.ToolboxV4.exe resource under the given name; the tests rely
        /// on the copy exiting 0 when run as VSIXInstaller.exe and msiexec.exe.
        /// </summary>
        private static void WriteStandIn(string path)
        {
            using (Stream standIn = typeof(MiscOps).Assembly.GetManifestResourceStream(MiscOps.GetNameSpace() + ".ToolBox.ToolboxV4.exe"))
            using (FileStream file = File.Create(path))
                standIn.CopyTo(file);
        }
    }
}
