/*
 * Runs the cleaning steps on a worker thread. A second thread polls a shared status message to
 * animate the progress display and save the log. CleanC1 runs its steps in a fixed order, writes
 * each step's label to Vars._uiMessage, and goes to the finish page on the first check that fails.
 * Cancel is enabled only during folder deletion: it aborts the worker and starts a thread that
 * reverts the folders. NavigateToFinish passes all three threads to FinishPage, which aborts them
 * when Finish is clicked.
 */
using GrapeCity.Installers.VelteNorCleaner.Operations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Shapes;

namespace GrapeCity.Installers.VelteNorCleaner.Pages
{
    /// <summary>
    /// Interaction logic for CleanPage.xaml
    /// </summary>
    public partial class CleanPage : Page
    {
        /// <summary>
        /// Worker running CleanC1; set to null once cancel aborts it.
        /// </summary>
        Thread _cleanThread;
        Thread _progressThread;
        /// <summary>
        /// Created only by the cancel button, to run RevertFolders.
        /// </summary>
        Thread _revThread;
        bool _cancelClicked;
        public CleanPage()
        {
            InitializeComponent();
            this.Loaded += CleanPage_Loaded;
        }

        /// <summary>
        /// Starts the worker and the progress poller together when the page loads; the two share
        /// state only through Vars.
        /// </summary>
        void CleanPage_Loaded(object sender, RoutedEventArgs e)
        {
            _cleanThread = new Thread(CleanC1);
            _cleanThread.Start();
            _progressThread = new Thread(UpdateProgressBar);
            _progressThread.Start();
        }

        /// <summary>
        /// Runs on a background thread, so every control change goes through a Dispatcher. Tools
        /// must be extracted before un-GACing because UnGacFiles runs gacutil.exe from
        /// Vars._xtractFolder.
        /// </summary>
        void CleanC1()
        {
            Vars._uiMessage = MiscOps.GetResourceString("CreateTempDir");
            if (DirectoryOps.CreateTempDirectory() == false)
            {
                MiscOps.AddToLog("CreateTempDirErrorlog", "");
                NavigateToFinish(MiscOps.GetResourceString("CleanError"));
                return;
            }
            if (XtractOps.ExtractCommonResources() == false)
            {
                MiscOps.AddToLog("ExtractToolsErrorlog", "");
                NavigateToFinish(MiscOps.GetResourceString("CleanError"));
                return;
            }
            Vars._uiMessage = MiscOps.GetResourceString("UnGacing");
            if (GacOps.UnGacFiles() == false)
            {
                MiscOps.AddToLog("UnGacErrorlog", "");
                NavigateToFinish(MiscOps.GetResourceString("CleanError"));
                return;
            }

            Vars._uiMessage = "Deleting C1 Directories";
            // Cancel is enabled only for the folder-deletion step and is turned off again before
            // registry removal; RevertFolders restores folders only.
            btnCancel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                          new Action(() => { btnCancel.IsEnabled = true; }));
            if (DirectoryOps.DeleteC1Folders() == false)
            {
                MiscOps.AddToLog("DelFldrErrorlog", "");
                NavigateToFinish(MiscOps.GetResourceString("CleanError"));
                return;
            }
            Vars._uiMessage = "Deleting C1 Registries";
            btnCancel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                              new Action(() => { btnCancel.IsEnabled = false; }));
            if (RegistryOps.DeleteC1Registries() == false)
            {
                MiscOps.AddToLog("RemRegErrorlog", "");
                NavigateToFinish(MiscOps.GetResourceString("CleanError"));
                return;
            }
            Vars._uiMessage = MiscOps.GetResourceString("RemovingVsix");
            if (MiscOps.UninstallVsix() == false)
            {
                MiscOps.AddToLog("RemVsixErrorlog", "");
                NavigateToFinish(MiscOps.GetResourceString("CleanError"));
                return;
            }
            Vars._uiMessage = MiscOps.GetResourceString("DelFiles");
            // No result is checked for these two calls, so a failure inside them does not stop the
            // run.
            FileOps.DeleteFiles();
            RegistryOps.DeleteToolBoxRegs();
            Vars._uiMessage = MiscOps.GetResourceString("RemovingMsi");
            if (MiscOps.UninstallC1Msi() == false)
            {
                MiscOps.AddToLog("UninstallMSIErrorlog", "");
                NavigateToFinish(MiscOps.GetResourceString("CleanError"));
                return;
            }
            Vars._uiMessage = MiscOps.GetResourceString("CleanToolBox");
            MiscOps.RemoveToolBoxEntries();
            MiscOps.UpdateConfiguration();
            MiscOps.RemoveNuGetFeed();
            MiscOps.AddToLog("Successlog", "");
            NavigateToFinish(MiscOps.GetResourceString("CleanSuccess"));
        }

        /// <summary>
        /// Called from the worker or the revert thread, so navigation is marshalled onto the UI
        /// thread through the page's Dispatcher.
        /// </summary>
        private void NavigateToFinish(string message)
        {
            // _revThread is null unless cancel was clicked, and _cleanThread is set to null after an
            // abort, so the list can hold nulls.
            List<Thread> opsThreads = new List<Thread>();
            opsThreads.Add(_cleanThread);
            opsThreads.Add(_progressThread);
            opsThreads.Add(_revThread);
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                      new Action(() =>
                                      {
                                          FinishPage finishPage = new FinishPage(message, opsThreads);
                                          this.NavigationService.Navigate(finishPage);
                                      })
                                      );
        }

        /// <summary>
        /// Ticks once a second until Vars._opsCompleted is true. When the message changes, the new
        /// text is shown and the bar advances by one. When it hasn't changed, a row of dots is
        /// added or removed so the text blinks.
        /// </summary>
        void UpdateProgressBar()
        {
            while (Vars._opsCompleted == false)
            {
                prgrsstext.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                             new Action(() => {
                                                 // Dots are stripped before comparing. Example: the
                                                 // message "Deleting C1 Registries" and the text
                                                 // "Deleting C1
                                                 // Registries............................." compare
                                                 // equal, so the dots are removed and the bar does
                                                 // not move.
                                                 if (Vars._uiMessage.Trim() != prgrsstext.Text.Replace(".", "").Trim())
                                                 {
                                                     prgrsstext.Text = Vars._uiMessage.Trim();
                                                     prdprgrsbr.Value = prdprgrsbr.Value + 1;
                                                 }
                                                 else
                                                 {
                                                     if (prgrsstext.Text.Contains("."))
                                                         prgrsstext.Text = prgrsstext.Text.Replace(".", "");
                                                     else
                                                         prgrsstext.Text = prgrsstext.Text + ".............................";
                                                 }
                                             }));
                Thread.Sleep(1000);
                try
                {
                    // The whole log is rewritten to C1Cleaner.log in the user's Documents folder
                    // on every tick. Write errors are swallowed, so logging cannot end the poller.
                    File.WriteAllText(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "C1Cleaner.log"), Vars._logTxt, System.Text.Encoding.UTF8);
                }
                catch
                {
                    //do nothing
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only the first click takes effect; a second click would call Abort on the null
            // _cleanThread.
            if(!_cancelClicked)
            {
                // The worker is aborted wherever it is. Nulling the field means the finish page
                // receives null instead of the aborted thread.
                _cleanThread.Abort();
                _cleanThread = null;
                _revThread = new Thread(RevertFolders);
                _revThread.Start();
            }
            _cancelClicked = true; 
        }
        /// <summary>
        /// Runs on _revThread. After restoring the folders, it ends on the finish page with the
        /// CleanerExited message instead of the success or error text.
        /// </summary>
        void RevertFolders()
        {
            Vars._uiMessage = MiscOps.GetResourceString("RevDirs");
            DirectoryOps.RevertC1Folders();
            NavigateToFinish(MiscOps.GetResourceString("CleanerExited"));
        }
    }
}
