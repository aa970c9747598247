using GrapeCity.Installers.VelteNorCleaner.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace GrapeCity.Installers.VelteNorCleaner.Operations
{
    static class MiscOps
    {
        /// <summary>
        /// Gets a string of the application's resources
        /// </summary>
        /// <param name="name">Name of the resource</param>
        /// <returns>The resource text, or null when there is no resource of that name</returns>
        internal static string GetResourceString(string name)
        {
            return Resources.ResourceManager.GetString(name, Resources.Culture);
        }

        /// <summary>
        /// Appends a time-stamped line to the log. Key and value are resource names; a text that is no
        /// resource name (a path, a text already looked up) is logged as it is.
        /// </summary>
        internal static void AddToLog(string key, string value)
        {
            Vars._logTxt += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + (GetResourceString(key) ?? key) + " " + (GetResourceString(value) ?? value) + Environment.NewLine;
        }

        internal static void LogException(Exception ex)
        {
            AddToLog("Exceptionlog", ex.Message);
        }

        /// <summary>
        /// Gets the root namespace that the embedded resources are named under
        /// </summary>
        internal static string GetNameSpace()
        {
            return typeof(Vars).Namespace;
        }

        /// <summary>
        /// Loads the product list (Products.xml) once into Vars._productsDoc
        /// </summary>
        /// <returns>true if the product list is loaded, false otherwise</returns>
        internal static bool GetProductXml()
        {
            if (Vars._productsDoc == null)
                Vars._productsDoc = LoadXmlResource("Products.xml");
            return Vars._productsDoc != null;
        }

        private static XDocument LoadXmlResource(string name)
        {
            try
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetNameSpace() + "." + name))
                {
                    return XDocument.Load(stream);
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the Program Files folder that 32-bit programs install into
        /// </summary>
        internal static string GetPgmFiles()
        {
            if (Vars.Is64BitMachine == null)
                Vars.Is64BitMachine = Environment.Is64BitOperatingSystem;
            return Environment.GetEnvironmentVariable(Vars.Is64BitMachine == true ? "ProgramFiles(x86)" : "ProgramFiles");
        }

        internal static string GetProgramDataPath()
        {
            return Environment.GetEnvironmentVariable("ProgramData");
        }

        /// <summary>
        /// Gets the VelteNor folder of the start menu for all users
        /// </summary>
        internal static string GetC1ShortCutMenuPath()
        {
            return Path.Combine(GetProgramDataPath(), @"Microsoft\Windows\Start Menu\Programs\VelteNor");
        }

        internal static string GetCombinedPath(List<string> parts)
        {
            return Path.Combine(parts.ToArray());
        }

        /// <summary>
        /// Checks that no Visual Studio (devenv) is running
        /// </summary>
        internal static bool IsVsClosed()
        {
            return Process.GetProcessesByName("devenv").Length == 0;
        }

        /// <summary>
        /// Runs a program without a shell or window and waits for it to end
        /// </summary>
        /// <returns>true if the program ran and returned exit code 0, false otherwise</returns>
        internal static bool RunExternalProcess(string file, string arguments)
        {
            AddToLog("RunProcesslog", file + " " + arguments);
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(file, arguments);
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    AddToLog("ExitCodelog", process.ExitCode.ToString());
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Uninstalls the VelteNor extensions (Vsix.xml) from each Visual Studio that has a VSIXInstaller.
        /// An extension that is not installed in a version fails there, which is logged and skipped.
        /// </summary>
        /// <returns>false if the extension list cannot be loaded, true otherwise</returns>
        internal static bool UninstallVsix()
        {
            if (Vars._vsixDoc == null)
                Vars._vsixDoc = LoadXmlResource("Vsix.xml");
            if (Vars._vsixDoc == null)
                return false;
            foreach (string version in RegistryOps.VsVersions)
            {
                string installer = Path.Combine(RegistryOps.GetVsInstallDir(version), "VSIXInstaller.exe");
                if (Path.IsPathRooted(installer) == false || File.Exists(installer) == false)
                    continue;
                foreach (XElement vsix in Vars._vsixDoc.Root.Descendants("Vsix"))
                {
                    string id = vsix.Attribute("id").Value;
                    AddToLog("RemovingVsix", id);
                    AddToLog("Resultlog", RunExternalProcess(installer, "/q /u:" + id) ? "Truelog" : "Falselog");
                }
            }
            return true;
        }

        /// <summary>
        /// Uninstalls each VelteNor MSI (Products.xml) that is registered on the machine
        /// </summary>
        /// <returns>true if all registered products are uninstalled, false at the first failure</returns>
        internal static bool UninstallC1Msi()
        {
            if (GetProductXml() == false)
                return false;
            try
            {
                foreach (XElement msi in Vars._productsDoc.Root.Descendants("Msi"))
                {
                    string code = msi.Attribute("code").Value;
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + code))
                    {
                        if (key == null)
                            continue;
                    }
                    AddToLog("RemovingMsi", code);
                    if (RunExternalProcess("msiexec.exe", "/x " + code + " /qn") == false)
                    {
                        AddToLog("Resultlog", "Falselog");
                        return false;
                    }
                    AddToLog("Resultlog", "Truelog");
                }
                return true;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        internal static void RemoveToolBoxEntries()
        {
            AddToLog("Resultlog", RunExternalProcess(Path.Combine(Vars._xtractFolder, "ToolBox.exe"), "/u \"VelteNor\"") ? "Truelog" : "Falselog");
        }

        /// <summary>
        /// Touches extensions.configurationchanged of each Visual Studio, which then rebuilds its extension cache
        /// </summary>
        internal static void UpdateConfiguration()
        {
            foreach (string version in RegistryOps.VsVersions)
            {
                FileOps.TouchFile(Path.Combine(RegistryOps.GetVsInstallDir(version), "Extensions", "extensions.configurationchanged"));
            }
        }

        internal static void RemoveNuGetFeed()
        {
            AddToLog("Resultlog", RunExternalProcess(Path.Combine(Vars._xtractFolder, "NuGet.exe"), "sources Remove -Name \"VelteNor\"") ? "Truelog" : "Falselog");
        }
    }
}
