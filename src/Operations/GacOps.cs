/*
 * Removes the assemblies named by GacDll elements in the product XML from the global assembly
 * cache by running the extracted gacutil.exe with /u on each name.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GrapeCity.Installers.VelteNorCleaner.Operations
{
    static class GacOps
    {
        internal static bool UnGacFiles()
        {
            MiscOps.AddToLog("Ungacinglog", "");
            string gacutilFullName = Path.Combine(Vars._xtractFolder, "gacutil.exe");
            // Returns false if the product XML can't be loaded, but a document with no GacDll
            // entries counts as success.
            if (MiscOps.GetProductXml() == false)
                return false;
            if (!Vars._productsDoc.Root.Descendants("GacDll").Any())
                return true;
            foreach(XElement gacdll in Vars._productsDoc.Root.Descendants("GacDll"))
            {
                string fileName = gacdll.Attribute("nm").Value;
                MiscOps.AddToLog("Ungacingfllog", fileName);
                string arguments = "/u \""+fileName+"\"";
                // Stops at the first gacutil failure, so later entries stay in the cache;
                // CleanPage treats this false as a fatal cleaning error.
                if (MiscOps.RunExternalProcess(gacutilFullName, arguments) == false)
                {
                    MiscOps.AddToLog("Exceptionlog", "");
                    MiscOps.AddToLog("Resultlog", "Falselog");
                    return false;
                }
                MiscOps.AddToLog("Resultlog", "Truelog");
            }
            return true;
        }
    }
}
