using GrapeCity.Installers.VelteNorCleaner.Operations;
using System.Windows;

namespace GrapeCity.Installers.VelteNorCleaner
{
    static class Global
    {
        /// <summary>
        /// Ends the progress loop, deletes the temp folder and closes the application
        /// </summary>
        internal static void ShutDownApp()
        {
            Vars._opsCompleted = true;
            DirectoryOps.DeleteTemporaryDirectory();
            Application.Current.Shutdown();
        }
    }
}
