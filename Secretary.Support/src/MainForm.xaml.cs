/*
 * Drives a support window with four tabs: updates, problem reporting, license information and
 * startup. The constructor picks the first tab from SupportArgs, then a background thread gathers
 * each tab's state from the local store, the activation and update helpers and the network, and
 * posts its control changes back to the UI thread through Run. The update and upgrade links use
 * their displayed text as state, and their click handlers switch on that exact text. The update,
 * continue and rollback actions run the copier's setup step, launch the copier with "-u" or "-r",
 * and close the window. The report tab zips log files with the user's description and uploads
 * them, while checkbox changes write settings straight to the store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

using Ionic.Zip;

using Evratra.AuthServices;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Support.Common;

using LSA = Evratra.Secretary.Activation;
using LSS = Evratra.Secretary.AppStore;
using SU = Evratra.Secretary.SupportUploader;

namespace Evratra.Secretary.Support
{
    /// <summary>
    /// Interaction logic for MainForm.xaml
    /// </summary>
    public partial class MainForm 
    {
        #region Structures

        /// <summary>
        /// Sequential layout with Unicode charset; the fields follow the Win32 WINDOWPOS structure
        /// in order: window handle, insert-after handle, position, size and flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Parameterless callback type that Run accepts, so the anonymous delegate blocks in this
        /// class convert to it directly.
        /// </summary>
        protected delegate void ADelegate();

        #endregion

        /// <summary>
        /// Built by string concatenation under the roaming application-data folder; SendLog and
        /// GetLogFiles read logs from here, and SendLog writes its zip into a Scratch\Support
        /// subfolder.
        /// </summary>
        private string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Evratra Corporation\Evratra Secretary\Log";
        
        public MainForm()
        {
            InitializeComponent();

            // ShowReport is checked after ShowUpdates, so when both are set the reporting tab
            // (index 1) wins.
            if(SupportArgs.ShowUpdates)
                alltabs.SelectedIndex = 0;

            if (SupportArgs.ShowReport)
                alltabs.SelectedIndex = 1;

            // Exit code 9 ends the process before any background setup starts or the window is
            // shown.
            if (SupportArgs.Test)
                Environment.Exit(9);

            // The four setup steps run in sequence off the UI thread because they make blocking
            // store and network calls; each posts its own control changes through Run.
            // IsBackground lets the process exit even if a network call is still pending.
            new Thread(() =>
                                           {
                                               SetupUpdatesPane();
                                               SetupReportingPane();
                                               SetupGeneralPane();
                                               SetupStartupPane();
                                           })
                { IsBackground = true }.Start();

            alltabs.Visibility =  Visibility.Visible ;
            UpdateEmailCaption.Visibility = Visibility.Visible;
            Show();
        }

        #region EmailCaption(s)

        /// <summary>
        /// The general pane is rebuilt only when the email dialog returns true, so the displayed
        /// email is refreshed through GetEmail; a cancelled dialog changes nothing.
        /// </summary>
        private void UpdateEmailCaption_PreviewMouseUp(
            object sender, 
            MouseButtonEventArgs e)
        {
            var ef = new EmailForm();

            if (ef.ShowDialog()==true)
                SetupGeneralPane();
        }

        #endregion

        #region Tabpane #1 : Updates

        /// <summary>
        /// Runs on the background thread. If any of the four button setups throws, the remaining
        /// ones are skipped and the not-available pane is posted instead of the OK pane.
        /// </summary>
        private void SetupUpdatesPane()
        {
            try
            {
                SetupUpdatesBtn();
                SetupRollbackBtn();
                SetupCheckVersionBtn();
                SetupUpgradeBtn();

                // Run queues work with BeginInvoke, so this visibility change is posted after the
                // updates the setup methods queued at the same priority.
                Run(
                    delegate
                    {
                        try
                        {
                            // Reached only if every Setup call above finished without throwing.
                            // Otherwise the catch below shows the not-available pane.
                            UpdatesOKPane.Visibility = Visibility.Visible;
                            UpdatesNoAccessPane.Visibility = Visibility.Collapsed;
                            UpdatesLoadingPane.Visibility = Visibility.Collapsed;
                        }
                        catch
                        {
                        }
                    },
                    DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                // Only the failure is logged; the UI shows the no-access pane without the
                // exception detail.
                LLog.ErrorException("Support Error", ex);
                Run(
                    delegate
                    {
                        UpdatesNoAccessPane.Visibility = Visibility.Visible;
                        UpdatesLoadingPane.Visibility = Visibility.Collapsed;
                    },
                    DispatcherPriority.Send);
            }
        }


        /// <summary>
        /// Picks exactly one UpdatesText message and stops at the first match. The order is: a
        /// finished update, a finished rollback, not activated, then the online checks, then the
        /// offline checks. UpdatesText_MouseUp matches these exact strings, so any wording change
        /// here must be made there too.
        /// </summary>
        private void SetupUpdatesBtn()
        {
            #region Check File

            // A successful update or rollback is reported before any file, version or activation
            // check, so no store or network read happens in these cases.
            if (SupportArgs.UpdateSuccessful)
            {
                Run(
                    delegate
                    {
                        UpdatesText.IsEnabled = true;
                        UpdatesText.Text = "> Update has completed successfully. Click to launch Evratra Secretary.";
                    },
                    DispatcherPriority.Send);

                return;
            }

            if (SupportArgs.RollbackSuccessful)
            {
                Run(
                    delegate
                        {
                            UpdatesText.IsEnabled = true;
                            UpdatesText.Text =
                                "> Rollback has completed successfully. Click to launch Evratra Secretary.";
                        },
                    DispatcherPriority.Send);

                return;
            }

            // The zip check, stored downloaded version and available version are read before the
            // activation check, so they are fetched even when the method then stops at the
            // not-activated message.
            var isFileValid = ZipFileChecker.IsZipFileValid(SupportPaths.File_UpdateZipFile);

            // A non-empty stored version means a download finished but was not installed; Update
            // clears this key before downloading.
            var localversion = LSS.LSStore.Read(SupportPaths.RegKey_DownloadedUpdateVersion);
            var isDownloadedNotInstalled = !string.IsNullOrEmpty(localversion);

            var availableversion = UpdateLib.AvailableDownloadVersion;

            #endregion

            // Activation is required before any connection test, so an unactivated install never
            // reaches the update messages.
            if (!ActivationLib.IsActivated)
            {
                Run(
                    delegate
                    {
                        UpdatesText.IsEnabled = true;
                        UpdatesText.Text =
                            "> Evratra Secretary has to be activated before updates are provided. Click to activate now.";
                    },
                    DispatcherPriority.Send);

                return;
            }

            #region Connected State

            // A finished download and a newer server version take priority over comparing with the
            // installed version.
            if (WebUtils.Connect())
            {
                if (isFileValid && isDownloadedNotInstalled)
                {
                    // Example: stored download 2.1 and available 2.3 means the server has
                    // something newer than the unfinished download, so a fresh update is offered.
                    // If the available version is not greater, the user is offered to finish
                    // installing the existing zip.
                    if (UpdateLib.ParseVersion(availableversion) > UpdateLib.ParseVersion(localversion))
                    {
                        Run(
                            delegate
                            {
                                UpdatesText.IsEnabled = true;
                                UpdatesText.Text =
                                    "> Updates are available for Evratra Secretary. Click to update now.";
                            },
                             DispatcherPriority.Send);

                        return;
                    }

                    // The link says continue, which UpdatesText_MouseUp routes to ContinueUpdate
                    // and so installs the already-downloaded zip without downloading again.
                    Run(
                        delegate
                            {
                                UpdatesText.IsEnabled = true;
                                UpdatesText.Text =
                                    "> Click to continue installing updating of Evratra Secretary.";
                            },
                        DispatcherPriority.Send);

                    return;
                }

                // Versions are compared part by part as numbers; an empty available version ("") is
                // never newer.
                if (UpdateLib.ParseVersion(UpdateLib.CurrentInstalledVersion) < UpdateLib.ParseVersion(availableversion))
                {
                    Run(
                        delegate
                            {
                                UpdatesText.IsEnabled = true;
                                UpdatesText.Text =
                                    "> Updates are available for Evratra Secretary. Click to update now.";
                            },
                        DispatcherPriority.Send);

                    return;
                }

                // This is the only branch that disables the link, and its text has an empty case
                // in UpdatesText_MouseUp.
                Run(
                    delegate
                        {
                            UpdatesText.IsEnabled = false;
                            UpdatesText.Text = "> You are using the most updated version of Evratra Secretary.";
                        },
                        DispatcherPriority.Send);

                return;
            }

            #endregion

            #region Not-Connected State

            // Offline, a valid unfinished download can still be installed because ContinueUpdate
            // needs no network.
            if (isFileValid && isDownloadedNotInstalled)
            {
                Run(
                    delegate
                        {
                            UpdatesText.IsEnabled = true;
                            UpdatesText.Text =
                                "> Click to continue installing updating of Evratra Secretary.";
                        },
                    DispatcherPriority.Send);

                return;
            }

            #endregion

            // Offline with nothing downloaded: clicking later re-runs this method once a
            // connection succeeds.
            Run(
                delegate
                    {
                        UpdatesText.IsEnabled = true;
                        UpdatesText.Text =
                            "> Click to check for updates when you are connected to the internet.";
                    },
                DispatcherPriority.Send);
        }


        /// <summary>
        /// The rollback link is always collapsed here, so Rollback is only reachable if something
        /// else makes the link visible.
        /// </summary>
        private void SetupRollbackBtn()
        {
            Run(
                delegate
                    {
                        UpdatesRollbackText.Visibility = Visibility.Collapsed;
                    },
                DispatcherPriority.Send);
        }


        private void SetupCheckVersionBtn()
        {
            Run(
                delegate
                    {
                        // Any stored value other than "1", including an empty or missing one,
                        // leaves the box unchecked. Setting IsChecked can raise Checked, which
                        // writes the same "1" back.
                        UpdatesCheck.IsChecked = LSS.LSStore.Read(SupportPaths.RegKey_AutoUpdate) == "1";
                    },
                DispatcherPriority.Send);
        }


        /// <summary>
        /// Sets the text, cursor and font together. UpgradesText_MouseUp only acts on the two
        /// clickable texts, so the latest-version text does nothing on click.
        /// </summary>
        private void SetupUpgradeBtn()
        {
            if (WebUtils.Connect())
            {
                // HasUpgrade only tests for a non-empty upgrade version and does not compare it
                // with the installed version.
                if (HasUpgrade())
                {
                    Run(
                        delegate
                            {
                                UpgradesText.IsEnabled = true;
                                UpgradesText.Text = "> A new version of Evratra Secretary is available. Click to find out more.";
                                UpgradesText.Cursor = Cursors.Hand;
                                UpgradesText.FontSize = 13.0;
                            },
                        DispatcherPriority.Send);

                    return;
                }

                Run(
                    delegate
                        {
                            UpgradesText.IsEnabled = false;
                            UpgradesText.Text = "> You are using the latest version of Evratra Secretary.";
                            UpgradesText.Cursor = Cursors.Arrow;
                            UpgradesText.FontSize = 11.0;
                        },
                    DispatcherPriority.Send);

                return;
            }

            Run(
                delegate
                    {
                        UpgradesText.IsEnabled = true;
                        UpgradesText.Text = "> Click to check for upgrades when you are connected to the internet.";
                        UpgradesText.Cursor = Cursors.Hand;
                        UpgradesText.FontSize = 11.0;
                    },
                DispatcherPriority.Send);
        }


        /// <summary>
        /// Runs on the UI thread from a click; the setup step and the download dialog both block
        /// until they finish.
        /// </summary>
        private void Update()
        {
            try
            {
                // Clearing the key first means the check after the dialog passes only if this
                // download wrote a new version, not a value left from an earlier run.
                LSS.LSStore.Write(SupportPaths.RegKey_DownloadedUpdateVersion, "");

                SetupUpdateRollback();

                // The dialog is created with the server's available version, which is the same
                // value SetupUpdatesBtn compared against.
                var dlgbox = new DownloadDialog(UpdateLib.AvailableDownloadVersion);
                dlgbox.ShowDialog();

                // The copier is started and the window closed only if the dialog left a valid zip
                // and recorded its version. A cancelled or failed download just returns to this window.
                if (ZipFileChecker.IsZipFileValid(SupportPaths.File_UpdateZipFile) && !string.IsNullOrEmpty(LSS.LSStore.Read(SupportPaths.RegKey_DownloadedUpdateVersion)))
                {
                    // The copier is launched without waiting, and the window closes so the copier
                    // can replace files.
                    ProcessUtils.RunProcess(SupportPaths.File_UpdateRollbackCopierPath, "-u");
                    Close();
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException("Support Error", ex);

                AppError.ShowError("An error has been encoutered while updating Evratra Secretary. Please report this error to Evratra Support\r\n" + ex.Message + ex.StackTrace);

                // The exception text and stack trace are placed in the report box so the user can
                // send them straight from the reporting tab.
                ShowReportTab("Update Error:\r\n" + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unlike Update, no download or zip check happens; the copier is pointed at whatever
        /// update zip already exists.
        /// </summary>
        private void ContinueUpdate()
        {
            try
            {
                // A failure in the setup step goes to the catch below, so the copier is not
                // launched.
                SetupUpdateRollback();

                ProcessUtils.RunProcess(SupportPaths.File_UpdateRollbackCopierPath, "-u");
                Close();
            }
            catch (Exception ex)
            {
                LLog.ErrorException("Support Error", ex);

                AppError.ShowError("An error has been encoutered while updating Evratra Secretary. Please report this error to Evratra Support\r\n" + ex.Message + ex.StackTrace);
                
                ShowReportTab("Continue Update Error:\r\n" + ex.Message + ex.StackTrace);
            }
        }


        /// <summary>
        /// The setup step is wrapped separately so that its failure does not stop the rollback
        /// copier from launching.
        /// </summary>
        private void Rollback()
        {
            try
            {
                try
                {
                    SetupUpdateRollback();
                }
                catch (Exception)
                {
                }

                ProcessUtils.RunProcess(SupportPaths.File_UpdateRollbackCopierPath, "-r");
                Close();
            }
            catch (Exception ex)
            {
                LLog.ErrorException("Support Error", ex);

                AppError.ShowError("An error has been encoutered while rolling back Evratra Secretary. Please report this error to Evratra Support\r\n" + ex.Message + ex.StackTrace);
                
                ShowReportTab("Rollback Error:\r\n" + ex.Message + ex.StackTrace);
            }
        }


        /// <summary>
        /// Returns true only when the backup folder exists, holds at least one file and the
        /// allow-rollback key is exactly "1"; any other stored value gives false.
        /// </summary>
        private bool CanRollBack()
        {
            if (Directory.Exists(SupportPaths.File_Backup))
            {
                var userChoice = LSS.LSStore.Read(SupportPaths.RegKey_AllowRollBack);
                // Only files directly in the backup folder count; subfolders alone count as
                // nothing to restore.
                string[] backupFiles = Directory.GetFiles(SupportPaths.File_Backup);

                // Check if theres something to restore
                if (backupFiles.Length != 0
                    && userChoice == "1")
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Null and empty both mean no upgrade; any other string, even one equal to the installed
        /// version, counts as an upgrade.
        /// </summary>
        private bool HasUpgrade()
        {
            var availableversion = UpdateLib.AvailableUpgradeVersion;

            return availableversion != null && availableversion != "";
        }


        /// <summary>
        /// Run the copier's setup step and wait for it to finish
        /// </summary>
        private void SetupUpdateRollback()
        {
            // The copier is named by file name only, so it is resolved against the process's
            // working directory or search rules, not SupportPaths.File_UpdateRollbackCopierPath.
            var psi = new ProcessStartInfo
                          {
                              FileName = "Evratra.Secretary.UpdateRollbackCopier.exe",
                              Arguments = "-setup",
                          };

            // The caller blocks until the copier exits; Update, ContinueUpdate and Rollback rely
            // on this so setup finishes before the copier is launched with "-u" or "-r".
            using (var process = Process.Start(psi))
                process.WaitForExit();
        }


        /// <summary>
        /// Both handlers write straight to the store, so the setting persists as soon as the box
        /// changes, with no save step.
        /// </summary>
        private void UpdatesCheck_Checked(object sender, RoutedEventArgs e)
        {
            LSS.LSStore.Write(SupportPaths.RegKey_AutoUpdate, "1");
        }


        private void UpdatesCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            LSS.LSStore.Write(SupportPaths.RegKey_AutoUpdate, "0");
        }


        /// <summary>
        /// The switch relies on the exact strings set in SetupUpgradeBtn; any other text, such as
        /// the latest-version message, falls through and does nothing.
        /// </summary>
        private void UpgradesText_MouseUp(object sender, MouseButtonEventArgs e)
        {
            switch (UpgradesText.Text)
            {
                case "> Click to check for upgrades when you are connected to the internet.":
                    SetupUpgradeBtn();
                    break;
                case "> A new version of Evratra Secretary is available. Click to find out more.":
                    // UseShellExecute makes the URL open in the system's default handler instead
                    // of being run as a program.
                    Process.Start(new ProcessStartInfo(SupportPaths.URL_Upgrade) { UseShellExecute = true });
                    break;
            }
        }


        /// <summary>
        /// Each case must match a string set in SetupUpdatesBtn exactly; text not listed here is
        /// ignored.
        /// </summary>
        private void UpdatesText_MouseUp(object sender, MouseButtonEventArgs e)
        {
            switch (UpdatesText.Text)
            {
                case "> You are using the most updated version of Evratra Secretary.":
                    break;

                case "> Update has completed successfully. Click to launch Evratra Secretary.":
                    // Both success cases start the main program from its stored path and close
                    // this window.
                    Process.Start(SupportPaths.File_LSPath);
                    Close();
                    break;

                case "> Rollback has completed successfully. Click to launch Evratra Secretary.":
                    Process.Start(SupportPaths.File_LSPath);
                    Close();
                    break;

                case "> Click to check for updates when you are connected to the internet.":
                    {
                        // The connection test runs before SetupUpdatesBtn, so an offline click
                        // leaves the message unchanged. SetupUpdatesBtn then runs on the UI thread
                        // and blocks it during its own network checks.
                        if (!WebUtils.Connect())
                            return;

                        SetupUpdatesBtn();
                    }
                    break;

                case "> Evratra Secretary has to be activated before updates are provided. Click to activate now.":
                    {
                        // After activation the update text and auto-update checkbox are both
                        // recomputed, since the activation result changes what SetupUpdatesBtn
                        // shows.
                        if (!ActivationLib.IsActivated)
                            LSA.LSActivator.Activate();

                        SetupUpdatesBtn();
                        SetupCheckVersionBtn();
                    }
                    break;

                case "> Updates are available for Evratra Secretary. Click to update now.":
                    Update();
                    break;

                case "> Click to continue installing updating of Evratra Secretary.":
                    ContinueUpdate();
                    break;
            }
        }


        private void UpdatesRollbackText_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Rollback();
        }

        #endregion

        #region Tabpane #2 : Reporting

        /// <summary>
        /// All work is posted through Run because this is called from the background thread and
        /// touches controls.
        /// </summary>
        private void SetupReportingPane()
        {
            Run(
                delegate
                    {
                        // Automatically switch to report pane if clicked that specific link
                        if (SupportArgs.ShowReport)
                            ShowReportTab(SupportArgs.ReportMessage);

                        // Fills the box even when ShowReport is false, so the message is present
                        // however the reporting tab is later opened.
                        if (SupportArgs.ReportMessage != null)
                        {
                            ReportingTextBox.Text = SupportArgs.ReportMessage;
                        }
                        // Gray italic text acts as a placeholder that ClearMsg removes on the
                        // first click or key press in the box.
                        if (SupportArgs.ToClearReportMessage)
                        {
                            ReportingTextBox.FontStyle = FontStyles.Italic;
                            ReportingTextBox.Foreground = Brushes.Gray;
                        }
                    },
                DispatcherPriority.Send);
        }


        /// <summary>
        /// Switches to the reporting tab (index 1) and replaces the box's text; it touches controls
        /// directly, so callers must be on the UI thread.
        /// </summary>
        private void ShowReportTab(string error)
        {
            alltabs.SelectedIndex = 1;
            ReportingTextBox.Text = error;
        }


        /// <summary>
        /// Returns true only after the zip is saved, uploaded and deleted; any exception, or no
        /// connection, shows an error and returns false, and ReportingSubmit_Click uses that result
        /// to choose the pane.
        /// </summary>
        private bool SendLog()
        {
            try
            {
                if (WebUtils.Connect())
                {
                    // Log files are collected before the zip is created, so a missing log folder
                    // throws here and is reported through the catch.
                    var filePaths = GetLogFiles();

                    if (!Directory.Exists(dataPath + @"\Scratch\Support"))
                    {
                        Directory.CreateDirectory(dataPath + @"\Scratch\Support");
                    }
                    // The name joins the serial and a timestamp. The hh specifier is the 12-hour
                    // hour, so 14:05:09 appears as 020509.
                    var zfile = dataPath + @"\Scratch\Support\LS" + ActivationLib.Serial + "-" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".zip";
                    var zip = new ZipFile(zfile);
                    
                    if (filePaths.Count > 0)
                        foreach (string filepath in filePaths)
                            zip.AddFile(filepath, "");

                    // The report text is stored as an entry named Description, encoded with the
                    // system's default code page.
                    zip.AddEntry(@"Description", new MemoryStream(Encoding.Default.GetBytes(ReportingTextBox.Text)));
                    
                    zip.Save();

                    // Sharing WebUtils.ckc sends the cookies held by that container with the
                    // upload.
                    var client = new SU.WebClientEx
                                     {
                                         CookieContainer = WebUtils.ckc
                                     };

                    // The token is URL-encoded so characters such as + or & do not break the query
                    // string.
                    client.UploadFile(SupportPaths.Url_UploadReport + "?token=" + HttpUtility.UrlEncode(ActivationLib.EToken), "POST", zip.Name);

                    // The local zip is removed only after the upload call returns without
                    // throwing.
                    File.Delete(zfile);

                    return true;
                }

                AppError.ShowError("Unable to connect to the support server. Please ensure you are connected to the internet.");
                return false;
            }
            catch (Exception ex)
            {
                LLog.ErrorException("Support Error", ex);

                AppError.ShowError(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Walks Directory.GetFiles backwards and stops after two entries. With five files it
        /// returns indexes 4 and 3; with one file it returns that file; with none it returns an
        /// empty list. The result follows the order GetFiles returns, not file dates.
        /// </summary>
        private List<string> GetLogFiles()
        {
            var newlist = new List<string>();
            var filelist = new List<string>(Directory.GetFiles(dataPath));

            // Get the latest 2 files only
            int count = 0;
            for (int i = filelist.Count -1; i >= 0; i--)
            {
                newlist.Add(filelist[i]);

                count++;

                if (count > 1)
                    break;
            }
            
            return newlist;
        }


        /// <summary>
        /// GetEmail makes a network call, so building this message can block the UI thread while it
        /// contacts the server.
        /// </summary>
        private string ReportingPaneSuccessMsg()
        {
            return "Thank you. Your report has been sent successfully. You will be contacted by Evratra Engineers within 3 business days. Please check your email(" + GetEmail(ActivationLib.Serial) + ") for our reply.";
        }


        #region Report TextBox Handling

        /// <summary>
        /// Clears the box only once: the flag is reset, so later clicks or keys leave the user's
        /// text alone.
        /// </summary>
        private void ClearMsg()
        {
            // If the text was changed in another way so that it no longer equals the original
            // message, it is kept and still shown gray and italic.
            if(SupportArgs.ToClearReportMessage && ReportingTextBox.Text.Equals(SupportArgs.ReportMessage))
            {
                SupportArgs.ToClearReportMessage = false;
                ReportingTextBox.Text = "";
                ReportingTextBox.FontStyle = FontStyles.Normal; 
                ReportingTextBox.Foreground = Brushes.Black;
            }
        }


        /// <summary>
        /// The success pane replaces the form only when SendLog returns true; on failure SendLog
        /// has already shown its error and the form stays as it was.
        /// </summary>
        private void ReportingSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (SendLog())
            {
                ReportSuccessCaption.Text = ReportingPaneSuccessMsg();
                ReportingPane.Visibility = Visibility.Collapsed;
                ReportingPaneSuccess.Visibility = Visibility.Visible;
            }
        }


        private void ReportingSubmitDone_Click(object sender, RoutedEventArgs e)
        {
            ReportingPaneSuccess.Visibility = Visibility.Collapsed;
            ReportingPane.Visibility = Visibility.Visible;
        }
        
        #endregion

        /// <summary>
        /// Both mouse and key previews call ClearMsg so the placeholder is removed before the click
        /// or key reaches the box.
        /// </summary>
        private void ReportingTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ClearMsg();
        }

        private void ReportingTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ClearMsg();
        }

        #endregion

        #region TabPane #3 : General Info

        /// <summary>
        /// Called from the background thread at startup and on the UI thread after the email
        /// dialog. Any exception is swallowed, leaving the box's previous text.
        /// </summary>
        private void SetupGeneralPane()
        {
            try
            {
                {
                    var currentVersion = UpdateLib.CurrentInstalledVersion;
                    var serial = ActivationLib.Serial;

                    // The license length is counted as 30-day months: a duration of 12 gives 360
                    // days after BeginDate.
                    var endDate = ActivationLib.BeginDate.AddDays(30 * ActivationLib.LicenseDuration);

                    var expirationDate = endDate.ToString("dd/MM/yyyy");

                    var regEmail = GetEmail(serial);

                    var startDate = AuthServicesClient.GetDateTimeFromSerial(serial);

                    string licenseStart = startDate.ToString("dd/MM/yyyy");

                    var lastupdatedstr = LSS.LSStore.Read(SupportPaths.RegKey_LastUpdateDate);
                    var rollbackonstr = LSS.LSStore.Read(SupportPaths.RegKey_RollBackon);

                    // The placeholders are out of order: {2}, the end date, goes last on the
                    // License End line, while {3} is the email and {4} the start date. Dates use
                    // dd/MM/yyyy, so day 5 of month 7 shows as 05/07 followed by the year.
                    var text = string.Format(
                        "Product Name:\tEvratra Secretary \r\nProduct Version:\t{0} \r\nProduct Serial:\t{1} \r\nPurchase Email:\t{3} \r\nLicense Start:\t{4} \r\nLicense End:\t{2} \r\n",
 currentVersion, serial, expirationDate,
 regEmail, licenseStart
);

                    // Null and empty store values are both skipped, so these lines appear only
                    // after an update or rollback has recorded a date.
                    if (lastupdatedstr != null && lastupdatedstr != "")
                        text += string.Format("Last Updated:	{0} \r\n", lastupdatedstr);

                    if (rollbackonstr != null && rollbackonstr != "")
                        text += string.Format("Last Rollback:	{0} \r\n", rollbackonstr);

                    // Only the finished text is posted to the UI thread; all store and network
                    // reads happen before this point on the calling thread.
                    Run(
                        delegate
                        {
                            GeneralTextBox.Text = text;
                            GeneralTextBox.Foreground = Brushes.Black;
                            GeneralTextBox.FontStyle = FontStyles.Normal;
                        },
                        DispatcherPriority.Send);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// When online, the server's email replaces the stored copy; failures and empty replies are
        /// ignored. The result always comes from the store, so offline it returns the last saved
        /// value.
        /// </summary>
        private string GetEmail(string serial)
        {
            try
            {
                if (WebUtils.Connect())
                {
                    var serverresult =
                        WebUtils.WebCall(SupportPaths.URL_GetUserEmail + "?token=" +
                                   HttpUtility.UrlEncode(ActivationLib.EToken));

                    // An empty reply does not overwrite the stored email, so a previously saved
                    // address survives a blank server response.
                    if (serverresult != null && serverresult != "")
                        LSS.LSStore.Write(SupportPaths.RegKey_Email, serverresult);
                }
            }
            catch (Exception) { }
            return LSS.LSStore.Read(SupportPaths.RegKey_Email);
        }

        #endregion

        #region TabPane #4 : Startup

        /// <summary>
        /// The store is read on the calling thread and only the checkbox change is posted; errors
        /// are swallowed and leave the box at its default.
        /// </summary>
        private void SetupStartupPane()
        {
            try
            {
                {
                    var donotstart = LSS.LSStore.Read("DoNotStartup");

                    Run(
                        delegate
                        {
                            // The stored flag is inverted: "1" means do not start, so only that
                            // value unchecks the box, and a missing or empty value leaves it
                            // checked.
                            AutoStartCheck.IsChecked = donotstart != "1";
                        },
                        DispatcherPriority.Send);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checking writes an empty string rather than "0"; SetupStartupPane treats any value other
        /// than "1" as start.
        /// </summary>
        private void AutoStartCheck_Checked(object sender, RoutedEventArgs e)
        {
            LSS.LSStore.Write("DoNotStartup", "");
        }

        private void AutoStartCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            LSS.LSStore.Write("DoNotStartup", "1");
        }

        #endregion

        /// <summary>
        /// Dragging starts only from the named background grid, a Border, the window itself or the
        /// title text, so clicks on other controls keep their own behaviour. DragMove needs the
        /// left button held, which is why it is wrapped in a catch.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.OriginalSource is Grid && ((Grid)e.OriginalSource).Name == "MainScreen") ||
                e.OriginalSource is Border || e.OriginalSource is Window ||
                (e.OriginalSource is TextBlock && ((TextBlock)e.OriginalSource).Name == "SecTitle"))
                try
                {
                    DragMove();
                }
                catch (Exception)
                {
                    // don't worry if it throws the exception while dragging.
                }
            
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns zero and leaves handled unchanged, so every message still goes to the window's
        /// normal processing.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle exists once the window has loaded, which is why the hook is added here
            // and not in the constructor.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Always posts the delegate with BeginInvoke on the application dispatcher, so the caller
        /// never waits. When called on the UI thread, the delegate runs after the current handler
        /// returns.
        /// </summary>
        protected void Run(ADelegate d, DispatcherPriority priority)
        {
            var dispatcher = Application.Current.Dispatcher;

            // Both branches queue the delegate asynchronously at the given priority, so the order
            // among posted calls follows the dispatcher queue.
            if (!dispatcher.CheckAccess())
                dispatcher.BeginInvoke(priority, d);
            else
                dispatcher.BeginInvoke(priority, d);
        }
    }
}
