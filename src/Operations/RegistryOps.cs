using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GrapeCity.Installers.VelteNorCleaner.Operations
{
    static class RegistryOps
    {
        /// <summary>
        /// Visual Studio versions that are cleaned: 2010, 2012, 2013 and 2015
        /// </summary>
        internal static readonly string[] VsVersions = { "10.0", "11.0", "12.0", "14.0" };

        /// <summary>
        /// Checks if the .NET Framework 4.x is installed
        /// </summary>
        internal static bool IsNet4x()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    return key != null && Equals(key.GetValue("Install"), 1);
                }
            }
            catch (Exception ex)
            {
                MiscOps.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Gets the install folder (InstallDir) of a Visual Studio version
        /// </summary>
        /// <returns>The install folder, or "" when that version is not installed</returns>
        internal static string GetVsInstallDir(string version)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\" + version))
                {
                    return key == null ? "" : (key.GetValue("InstallDir") as string ?? "");
                }
            }
            catch (Exception ex)
            {
                MiscOps.LogException(ex);
                return "";
            }
        }

        /// <summary>
        /// Gets the VelteNor extensions folder of a Visual Studio version
        /// </summary>
        /// <returns>The folder, or "" when that version is not installed</returns>
        internal static string GetExtensionsPath(string version)
        {
            string installDir = GetVsInstallDir(version);
            return installDir == "" ? "" : Path.Combine(installDir, "Extensions", "VelteNor");
        }

        /// <summary>
        /// Deletes the VelteNor registry keys (Products.xml) with all their subkeys
        /// </summary>
        /// <returns>true if all keys are deleted or don't exist, false otherwise</returns>
        internal static bool DeleteC1Registries()
        {
            if (MiscOps.GetProductXml() == false)
                return false;
            try
            {
                foreach (XElement reg in Vars._productsDoc.Root.Descendants("Reg"))
                {
                    RegistryKey hive = reg.Attribute("hive").Value == "HKCU" ? Registry.CurrentUser : Registry.LocalMachine;
                    MiscOps.AddToLog("DelReglog", hive.Name + "\\" + reg.Attribute("key").Value);
                    hive.DeleteSubKeyTree(reg.Attribute("key").Value, false);
                }
                return true;
            }
            catch (Exception ex)
            {
                MiscOps.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the toolbox registrations of the VelteNor assemblies (GacDll of Products.xml) of each
        /// Visual Studio. Errors are only logged.
        /// </summary>
        internal static void DeleteToolBoxRegs()
        {
            if (MiscOps.GetProductXml() == false)
                return;
            foreach (string version in VsVersions)
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\" + version + @"\ToolboxControlsInstaller", true))
                    {
                        if (key == null)
                            continue;
                        foreach (string name in key.GetSubKeyNames())
                        {
                            if (Vars._productsDoc.Root.Descendants("GacDll").Any(dll => name.StartsWith(dll.Attribute("nm").Value + ",", StringComparison.OrdinalIgnoreCase)))
                            {
                                MiscOps.AddToLog("DelReglog", key.Name + "\\" + name);
                                key.DeleteSubKeyTree(name);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MiscOps.LogException(ex);
                }
            }
        }
    }
}
