/*
 * Shows the outcome message. On Finish, it aborts every non-null cleaner thread it was given, then
 * shuts the app down.
 */
using GrapeCity.Installers.VelteNorCleaner.Operations;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GrapeCity.Installers.VelteNorCleaner.Pages
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage : Page
    {
        /// <summary>
        /// May contain null entries; it stays null when the parameterless constructor is used.
        /// </summary>
        List<Thread> _opsThreads;
        public FinishPage()
        {
            InitializeComponent();
        }
        public FinishPage(string message, List<Thread> opsThreads)
        {
            InitializeComponent();
            this.RsltTxtBlk.Text = message;
            _opsThreads = opsThreads;
        }
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            if (_opsThreads != null)
            {
                foreach(Thread thread in _opsThreads){
                    if(thread != null)
                        thread.Abort();
                }
            }
            Global.ShutDownApp();
        }
    }
}
