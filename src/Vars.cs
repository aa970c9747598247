/*
 * Process-wide mutable state shared by the UI and worker threads: status text, log buffer,
 * extraction folder and loaded XML documents.
 */
using System.Xml.Linq;

namespace GrapeCity.Installers.VelteNorCleaner {
    internal static class Vars {
        internal static bool? Is64BitMachine { get; set; }
        /// <summary>
        /// Written by the cleaning and revert threads and read once a second by the progress
        /// poller.
        /// </summary>
        internal static string _uiMessage = "";
        internal static bool _opsCompleted = false;
        internal static XDocument _productsDoc = null;
        internal static string _logTxt = "";
        internal static XDocument _renamedFilesAndFolders = new XDocument();
        internal static string _xtractFolder = "";
        internal static XDocument _vsixDoc = null;
    } //End Variables
}
