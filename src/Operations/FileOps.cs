/*
 * Deletes leftover files listed in the product XML and two desktop shortcuts, and can update a
 * file's write time. DeleteFiles loads the product document through MiscOps.GetProductXml and
 * builds each path from a File element's parent folder entry. It logs each path before deleting
 * it. Every delete has its own try, so a failure is logged and the remaining files are still
 * processed.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace GrapeCity.Installers.VelteNorCleaner.Operations
{
    static class FileOps
    {
        internal static void DeleteFiles()
        {
            if (MiscOps.GetProductXml() == false)
                return;
            foreach (XElement file in Vars._productsDoc.Root.Descendants("File"))
            {
                XElement parent = file.Parent;
                // Only a parent whose base is PgmData gets a root path. Any other base gives an
                // empty string, which fails the rooted check, so that entry is skipped. Example:
                // base PgmData, folder val X and file val y.dll give <program data path>\X\y.dll.
                string basePath = parent.Attribute("base").Value == "PgmData" ? MiscOps.GetProgramDataPath() : "";
                if (Path.IsPathRooted(basePath))
                {
                    string fullPath = Path.Combine(basePath, parent.Attribute("val").Value);
                    fullPath = Path.Combine(fullPath, file.Attribute("val").Value);
                    try
                    {
                        if (File.Exists(fullPath))
                        {
                            MiscOps.AddToLog("DelFllog", fullPath);
                            File.Delete(fullPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        MiscOps.LogException(ex);
                    }
                }
            }
            //Delete Desktop Shotcuts
            string shortcutPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "VelteNor.lnk");
            try
            {
                if (File.Exists(shortcutPath))
                {
                    MiscOps.AddToLog("DelFllog", shortcutPath);
                    File.Delete(shortcutPath);
                }
            }
            catch (Exception ex)
            {
                MiscOps.LogException(ex);
            }
            // The second shortcut is handled the same way as the first, with its own try, so a
            // failure on one shortcut does not block the other.
            string apishortcutPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "VelteNor Web API.lnk");
            try
            {
                if (File.Exists(apishortcutPath))
                {
                    MiscOps.AddToLog("DelFllog", apishortcutPath);
                    File.Delete(apishortcutPath);
                }
            }
            catch (Exception ex)
            {
                MiscOps.LogException(ex);
            }
        }

        /// <summary>
        /// Sets the last-write time of an existing file to now (UTC). Relative paths and missing
        /// files are ignored, and errors are logged, not thrown. Here the log label is resolved
        /// through GetResourceString before it is passed to AddToLog.
        /// </summary>
        internal static void TouchFile(string fileName)
        {
            try
            {
                if (Path.IsPathRooted(fileName))
                {
                    if (File.Exists(fileName))
                    {
                        MiscOps.AddToLog(MiscOps.GetResourceString("Touchinglog"), fileName);
                        File.SetLastWriteTimeUtc(fileName, DateTime.UtcNow);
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
