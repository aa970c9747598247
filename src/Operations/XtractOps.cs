using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace GrapeCity.Installers.VelteNorCleaner.Operations
{
    static class XtractOps
    {
        /// <summary>
        /// Writes an embedded resource to dirName under outResourceName, or under the resource name
        /// if none is given. It returns false when the resource is missing or writing fails.
        /// </summary>
        private static bool ExtractResourceByName(string dirName, string resourceName, string outResourceName="")
        {
            MiscOps.AddToLog("ExtractingResourceLog", resourceName);
            Stream ramStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            string fullname = string.IsNullOrEmpty(outResourceName)?Path.Combine(dirName, resourceName) : Path.Combine(dirName, outResourceName);
            if (ramStream != null)
            {
                try
                {
                    // An existing file whose SHA1 matches the resource is left in place. This
                    // avoids rewriting a tool that may be in use.
                    if (File.Exists(fullname))
                    {
                        byte[] existBys = File.ReadAllBytes(fullname);
                        byte[] bysData = new Byte[ramStream.Length];
                        ramStream.Read(bysData, 0, bysData.Length);
                        using (SHA1CryptoServiceProvider sh1csp = new SHA1CryptoServiceProvider())
                        {
                            string authHash2 = BitConverter.ToString(sh1csp.ComputeHash(existBys)).Replace("-", string.Empty);
                            string authHash1 = BitConverter.ToString(sh1csp.ComputeHash(bysData)).Replace("-", string.Empty);
                            if (authHash1 == authHash2)
                            {
                                MiscOps.AddToLog("FileExistLog", fullname);
                                return true;
                            }
                        }
                        // The stream was read to its end for hashing, so it is rewound before
                        // copying.
                        ramStream.Position = 0;
                    }
                    FileStream ofsm = null;
                    try
                    {
                        File.Delete(fullname);
                        ofsm = new FileStream(fullname, FileMode.Create);
                        int return_value;
                        byte[] buffer = new byte[8192];
                        do
                        {
                            return_value = ramStream.Read(buffer, 0, buffer.Length);
                            if (return_value > 0)
                                ofsm.Write(buffer, 0, return_value);
                        } while (return_value == buffer.Length);

                        if (ofsm != null)
                        {
                            ofsm.Close();
                            ofsm = null;
                            MiscOps.AddToLog("Resultlog", "Truelog");
                            return true;
                        }
                        return false;
                    }
                    catch (Exception ex)
                    {
                        if (ofsm != null)
                            ofsm.Close();
                        MiscOps.AddToLog("Resultlog", "Falselog");
                        MiscOps.LogException(ex);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    MiscOps.AddToLog("Resultlog", "Falselog");
                    MiscOps.LogException(ex);
                    return false;
                }
                finally
                {
                    ramStream.Close();
                }
            }
            MiscOps.AddToLog("Resultlog", "Falselog");
            return false;
        }


        internal static bool ExtractCommonResources()
        {
            // On .NET 4.x the v4 gacutil is used, together with its gacutlrc.dll; otherwise the v2
            // gacutil is used. The toolbox tool and NuGet are the same in both cases.
            if(RegistryOps.IsNet4x())
            {
                // The output names are fixed, because GacOps runs gacutil.exe by that exact name
                // from the extract folder.
                if (ExtractResourceByName(Vars._xtractFolder, MiscOps.GetNameSpace() + ".Gac.Four.gacutil.exe", "gacutil.exe") == false)
                    return false;
                if (ExtractResourceByName(Vars._xtractFolder, MiscOps.GetNameSpace() + ".Gac.Four.gacutil.exe.config", "gacutil.exe.config") == false)
                    return false;
                if (ExtractResourceByName(Vars._xtractFolder, MiscOps.GetNameSpace() + ".Gac.Four.gacutlrc.dll", "gacutlrc.dll") == false)
                    return false;
                if (ExtractResourceByName(Vars._xtractFolder, MiscOps.GetNameSpace() + ".ToolBox.ToolboxV4.exe", "ToolBox.exe") == false)
                    return false;
                if (ExtractResourceByName(Vars._xtractFolder, MiscOps.GetNameSpace() + ".Tools.NuGet.exe", "NuGet.exe") == false)
                    return false;
                return true;
            }

            if (ExtractResourceByName(Vars._xtractFolder, MiscOps.GetNameSpace() + ".Gac.Two.gacutil.exe", "gacutil.exe") == false)
                return false;
            if (ExtractResourceByName(Vars._xtractFolder, MiscOps.GetNameSpace() + ".Gac.Two.gacutil.exe.config", "gacutil.exe.config") == false)
                return false;
            if (ExtractResourceByName(Vars._xtractFolder, MiscOps.GetNameSpace() + ".ToolBox.ToolboxV4.exe", "ToolBox.exe") == false)
                return false;
            if (ExtractResourceByName(Vars._xtractFolder, MiscOps.GetNameSpace() + ".Tools.NuGet.exe", "NuGet.exe") == false)
                return false;
            return true;
        }
    }
}
