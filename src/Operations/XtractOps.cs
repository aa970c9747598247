/*
 * Writes tools embedded as manifest resources into Vars._xtractFolder so later steps can run them.
 * ExtractCommonResources chooses the Gac.Four or Gac.Two gacutil resources based on
 * RegistryOps.IsNet4x, then extracts the toolbox and NuGet tools in both cases, stopping at the
 * first failure. ExtractResourceByName leaves a file alone if its SHA-1 already matches the
 * resource; otherwise it rewrites the file in 8 KB chunks.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace GrapeCity.Installers.VelteNorCleaner.Operations
{
    static class XtractOps
    {
        /// <summary>
        /// Returns true when the target file ends up matching the resource, either already present
        /// or newly written. Returns false when the resource is missing or an I/O step throws. When
        /// outResourceName is empty, the file takes the full resource name, such as
        /// &lt;namespace&gt;.Tools.NuGet.exe instead of NuGet.exe.
        /// </summary>
        private static bool ExtractResourceByName(string dirName, string resourceName, string outResourceName="")
        {
            MiscOps.AddToLog("ExtractingResourceLog", resourceName);
            Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            string fullname = string.IsNullOrEmpty(outResourceName)?Path.Combine(dirName, resourceName) : Path.Combine(dirName, outResourceName);
            // A null stream means no resource has that name; control drops to the final false
            // without throwing.
            if (resourceStream != null)
            {
                try
                {
                    if (File.Exists(fullname))
                    {
                        // Both copies are read into memory only to compare hashes. Equal hashes
                        // mean the file on disk is kept as it is.
                        byte[] existingBytes = File.ReadAllBytes(fullname);
                        byte[] resourceBytes = new Byte[resourceStream.Length];
                        resourceStream.Read(resourceBytes, 0, resourceBytes.Length);
                        using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                        {
                            string existingHash = BitConverter.ToString(sha1.ComputeHash(existingBytes)).Replace("-", string.Empty);
                            string resourceHash = BitConverter.ToString(sha1.ComputeHash(resourceBytes)).Replace("-", string.Empty);
                            if (resourceHash == existingHash)
                            {
                                MiscOps.AddToLog("FileExistLog", fullname);
                                return true;
                            }
                        }
                        // Hashing consumed the stream, so it is rewound before the copy loop reads
                        // it again.
                        resourceStream.Position = 0;
                    }
                    FileStream outStream = null;
                    try
                    {
                        // File.Delete does not throw for a missing file, so this removes a
                        // mismatching copy or does nothing. A locked file throws here, and
                        // extraction then fails.
                        File.Delete(fullname);
                        outStream = new FileStream(fullname, FileMode.Create);
                        int bytesRead;
                        byte[] buffer = new byte[8192];
                        do
                        {
                            bytesRead = resourceStream.Read(buffer, 0, buffer.Length);
                            if (bytesRead > 0)
                                outStream.Write(buffer, 0, bytesRead);
                        } while (bytesRead == buffer.Length);

                        // Closing the stream flushes the written bytes before success is logged
                        // and returned.
                        if (outStream != null)
                        {
                            outStream.Close();
                            outStream = null;
                            MiscOps.AddToLog("Resultlog", "Truelog");
                            return true;
                        }
                        return false;
                    }
                    catch (Exception ex)
                    {
                        if (outStream != null)
                            outStream.Close();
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
                    // Runs on every exit from the try, including the early return on a hash match,
                    // so the resource stream is closed in each case.
                    resourceStream.Close();
                }
            }
            MiscOps.AddToLog("Resultlog", "Falselog");
            return false;
        }


        /// <summary>
        /// Both branches write gacutil.exe and gacutil.exe.config under the same output names, so
        /// GacOps finds gacutil.exe whichever set was chosen. Only the Gac.Four set also adds
        /// gacutlrc.dll.
        /// </summary>
        internal static bool ExtractCommonResources()
        {
            if(RegistryOps.IsNet4x())
            {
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
