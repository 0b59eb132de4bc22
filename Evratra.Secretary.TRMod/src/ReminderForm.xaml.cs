/*
 * Shows a reminder window in one of three layouts: a trial-ending purchase prompt, a "any
 * problems?" check, or a purchase offer. Each Show method sets the mode field and switches the
 * clickable text blocks on or off. Most click handlers then record the choice (check date, LSStore
 * flags, optional comment), log it through TMod.Trial.TrialLog and close the window. The mode
 * chosen by the last Show call later decides whether ClearUsageDay and PromptBuyLater do anything,
 * so a Show method should be called before the window is displayed; otherwise mode stays 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.IO;
using Evratra.Secretary.UTMod;
using Evratra.Secretary.AppStore;
using TMod = Evratra.Secretary.TMod;
using Evratra.Secretary.Support.Common;

namespace Evratra.Secretary.TRMod
{
    /// <summary>
    /// ReminderForm.xaml 的交互逻辑
    /// </summary>
    public partial class ReminderForm : Window
    {
        //mode = 0|1|2
        private int mode = 0;
        public ReminderForm() 
        {

            this.InitializeComponent();
        }

        /// <summary>
        /// Lets the user move the borderless window by pressing anywhere on it.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Fields follow the Win32 WINDOWPOS layout in order and type, so they must keep this order
        /// if the struct is read from a message's lParam.
        /// </summary>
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


        /// <summary>
        /// Returns zero and leaves handled false, so every message still goes on to WPF's normal
        /// processing.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return (IntPtr.Zero);
        }

        /// <summary>
        /// Hooked in Loaded rather than the constructor because the window handle and its
        /// HwndSource exist only once the window has been created.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource source = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            source.AddHook(new HwndSourceHook(WndProc));
        }

        public void ShowEndingPurchase()
        {
            mode = 0;
            // ret is read as: positive means days left, 0 means the last day, negative means the
            // trial is over; e.g. 3 gives "ending in 3 days time".
            int ret = TrialReminder.LicenseEndDays();
            if (ret > 0)
            {
                this.TrialReminderMsg.Text = "Your trial period will be ending in " + TrialReminder.LicenseEndDays() + " days time. Would you like to purchase a license now?";
                this.ContinueUsingBlock.Visibility = System.Windows.Visibility.Visible;
            }
            else if (ret == 0)
            {
                this.TrialReminderMsg.Text = "Your trial period will be ending today. Would you like to purchase a license now?";
                this.ContinueUsingBlock.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.TrialReminderMsg.Text = "Your trial period has ended. Please purchase a license now to continue using Evratra Secretary.";
                // After expiry, continuing the trial is not offered; only purchase and
                // ask-me-later remain.
                this.ContinueUsingBlock.Visibility = System.Windows.Visibility.Hidden;
            }
            // These settings apply to all three trial states.
            this.PurchaseBlock.Visibility = System.Windows.Visibility.Visible;
            this.NoProblemsBlock.Visibility = System.Windows.Visibility.Hidden;
            this.ReportProblemsBlock.Visibility = System.Windows.Visibility.Hidden;
            this.DoNotShowSupportBlock.Visibility = System.Windows.Visibility.Hidden;
            this.DoNotShowPurchaseBlock.Visibility = System.Windows.Visibility.Hidden;
            this.AskMeLaterBlock.Visibility = System.Windows.Visibility.Visible;
            this.CommentsTxtBlock.Visibility = System.Windows.Visibility.Visible;
            this.SubmitCommentsBlock.Visibility = System.Windows.Visibility.Hidden;
        }

        public void ShowAnyProblems()
        {
            mode = 1;
            this.TrialReminderMsg.Text = "Thank you for using Evratra Secretary. Do you have any issues using the software?";
            this.PurchaseBlock.Visibility = System.Windows.Visibility.Hidden;
            this.ContinueUsingBlock.Visibility = System.Windows.Visibility.Hidden;
            this.NoProblemsBlock.Visibility = System.Windows.Visibility.Visible;
            this.ReportProblemsBlock.Visibility = System.Windows.Visibility.Visible;
            this.DoNotShowSupportBlock.Visibility = System.Windows.Visibility.Visible;
            this.DoNotShowPurchaseBlock.Visibility = System.Windows.Visibility.Hidden;
            this.AskMeLaterBlock.Visibility = System.Windows.Visibility.Visible;
            this.CommentsTxtBlock.Visibility = System.Windows.Visibility.Visible;
            this.SubmitCommentsBlock.Visibility = System.Windows.Visibility.Hidden;
        }

        public void ShowPurchase()
        {
            mode = 2;
            this.TrialReminderMsg.Text = "Thank you for using Evratra Secretary. Do you want to purchase a full license now?";
            this.PurchaseBlock.Visibility = System.Windows.Visibility.Visible;
            this.ContinueUsingBlock.Visibility = System.Windows.Visibility.Visible;
            this.NoProblemsBlock.Visibility = System.Windows.Visibility.Hidden;
            this.ReportProblemsBlock.Visibility = System.Windows.Visibility.Hidden;
            this.DoNotShowSupportBlock.Visibility = System.Windows.Visibility.Hidden;
            this.AskMeLaterBlock.Visibility = System.Windows.Visibility.Visible;
            this.CommentsTxtBlock.Visibility = Visibility.Visible;
            this.SubmitCommentsBlock.Visibility = System.Windows.Visibility.Hidden;

            //remove DoNotRemindPurchase option at the first reminder
            if (TrialReminder.IsFirstReminder())
            {
                LSStore.Write(TrialReminderPaths.RegKey_FirstReminderDone, "1");
                this.DoNotShowPurchaseBlock.Visibility = System.Windows.Visibility.Hidden;
            }
            else this.DoNotShowPurchaseBlock.Visibility = System.Windows.Visibility.Visible;
        }

        //Logs

        private void PurchaseBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Usage count, check date and comment are handled before Close because SubmitComment
            // reads the text box; the purchase screen opens only after this window has closed.
            ClearUsageDay();
            SetCheckDate();
            SubmitComment();

            TMod.Trial.TrialLog("Reminder_Purchase");
            this.Close();
            TMod.Trial.ShowPurchase();
        }
        private void ContinueUsingBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ClearUsageDay();
            SetCheckDate();
            SubmitComment();

            TMod.Trial.TrialLog("Reminder_ContinueTrial");
            this.Close();
        }
        private void NoProblemsBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Unlike the purchase handlers, this one does not call SubmitComment, so any typed
            // comment is dropped when the window closes.
            TrialReminder.SetCheckDateNow();
            SetCheckDate();

            TMod.Trial.TrialLog("Reminder_NoProblems");
            this.Close();
        }
        private void ReportProblemsBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TrialReminder.SetCheckDateNow();
            SetCheckDate();

            TMod.Trial.TrialLog("Reminder_ReportProblems");
            this.Close();

            // Support starts after the reminder has closed, and only if it is not already running.
            LaunchSupport();
        }
        private void DoNotShowSupportBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TrialReminder.SetCheckDateNow();
            SetCheckDate();

            TMod.Trial.TrialLog("Reminder_DoNotShowSupport");
            // The flag is stored as "1" so later reminder logic can skip the support prompt.
            LSStore.Write(TrialReminderPaths.RegKey_DoNotShowSupport, "1");

            this.Close();
        }
        private void DoNotShowPurchaseBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TrialReminder.SetCheckDateNow();
            SetCheckDate();

            TMod.Trial.TrialLog("Reminder_DoNotShowPurchase");
            LSStore.Write(TrialReminderPaths.RegKey_DoNotRemindPurchase, "1");

            this.Close();
        }
        private void AskMeLaterBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Does not update the check date, unlike the other closing handlers; it only sets the
            // buy-again prompt (mode 2) and sends any comment.
            PromptBuyLater();
            SubmitComment();

            TMod.Trial.TrialLog("Reminder_AskMeLater");
            this.Close();
        }

        private void SubmitCommentsBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The window stays open; SubmitComment empties the box, which fires TextChanged and
            // hides this block again.
            SubmitComment();

            TMod.Trial.TrialLog("Reminder_SubmitComments");
        }

        private void CommentsTxtBlock_GotFocus(object sender, RoutedEventArgs e)
        {
            // A non-null Tag marks the box as holding placeholder text; the first focus clears it
            // and sets Tag to null so later typing counts as a real comment.
            if (this.CommentsTxtBlock.Tag != null)
            {
                this.CommentsTxtBlock.Tag = null;
                this.CommentsTxtBlock.Text = "";
                this.CommentsTxtBlock.Foreground = Brushes.Black;
                this.CommentsTxtBlock.FontStyle = FontStyles.Normal;
            }
        }

        private void CommentsTxtBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null checks are needed because TextChanged can fire while the XAML is still loading,
            // before SubmitCommentsBlock has been assigned.
            if (this.CommentsTxtBlock.Tag == null && this.CommentsTxtBlock.Text.Trim().Length > 0)
            {
                if (this.SubmitCommentsBlock != null) this.SubmitCommentsBlock.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                if (this.SubmitCommentsBlock != null) this.SubmitCommentsBlock.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        #region Support

        private void LaunchSupport()
        {
            // Any failure while checking or starting the support process is swallowed, so it
            // cannot disturb the already closed reminder.
            try
            {
                if (!SupportUtils.IsSupportRunning)
                {
                    // The executable is looked up next to the application's base directory and
                    // started with the "-r" argument.
                    ProcessUtils.RunProcess(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName + @"\Secretary.Support.exe", "-r");
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region Feedback

        private void SubmitComment()
        {
            // Text is trimmed first, e.g. "  slow  " is sent as "slow"; whitespace-only text or
            // placeholder text (Tag set) is not sent, but the box is emptied in every case.
            if (this.CommentsTxtBlock.Text.Trim().Length > 0 && this.CommentsTxtBlock.Tag == null)
            {
                TrialReminder.SubmitComment(this.CommentsTxtBlock.Text.Trim());
            }
            this.CommentsTxtBlock.Text = "";
        }
        #endregion


        //Clear hit ten timeusage count and reset it
        private void ClearUsageDay()
        {
            // Only the purchase-offer layout (mode 2) touches the counter.
            if (mode == 2)
            {
                string strCount = LSStore.Read(TrialReminderPaths.RegKey_HitTenUsageDayCount);
                // Stored values "0", "1" and "2" are kept as they are; any other value, e.g. "3",
                // or an empty value, is set to an empty string.
                if (strCount != "0" && strCount != "1" && strCount != "2") // ou mustn't clear it directly to "0"
                {
                    LSStore.Write(TrialReminderPaths.RegKey_HitTenUsageDayCount, "");
                }
            }
        }

        private void SetCheckDate()
        {
            // Used by handlers that also call TrialReminder.SetCheckDateNow directly; both routes
            // end in the same call.
            TrialReminder.SetCheckDateNow();
        }

        private void PromptBuyLater()
        {
            // Only for the purchase offer (mode 2); in the other layouts ask-me-later stores
            // nothing here.
            if (mode == 2)
            {
                //next one prompt: will show a message to help user to remember the price
                LSStore.Write(TrialReminderPaths.RegKey_PromptBuyAgain, "1");
            }
        }





    }
}
