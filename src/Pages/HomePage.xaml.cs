/*
 * Start page that logs the launch and exits on Cancel. Clean moves to the cleaning page only when
 * MiscOps.IsVsClosed returns true; otherwise a modal error dialog is shown and the page stays.
 */
using GrapeCity.Installers.VelteNorCleaner.Controls;
using GrapeCity.Installers.VelteNorCleaner.Operations;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.VelteNorCleaner.Pages
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : Page
    {
        public HomePage()
        {
            InitializeComponent();
            MiscOps.AddToLog("LaunchingApplog", "");
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Global.ShutDownApp();
        }

        private void btnclean_Click(object sender, RoutedEventArgs e)
        {
            // The check runs on each click, so the user can close the editor and press Clean again
            // without restarting.
            if(MiscOps.IsVsClosed())
            {
                CleanPage cleanPage = new CleanPage();
                NavigationService.Navigate(cleanPage);
                return;
            }
            MessageWindow mw = new MessageWindow(MiscOps.GetResourceString("Error"), MiscOps.GetResourceString("VSOpen"), MessageBoxButton.OK, true);
            mw.ShowDialog();
        }
    }
}
