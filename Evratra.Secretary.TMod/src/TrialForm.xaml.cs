/*
 * A license dialog takes the user through activating a trial, buying a license and activating a
 * paid serial, all in one window whose controls are reshown for each screen. Each Show method sets
 * the same set of blocks, the title, the messages and the captions of the two buttons, so any
 * screen can follow any other. The two buttons dispatch on their current caption text, and the
 * link blocks call the Show methods or the actions directly. Actions store the entered details and
 * serial through LSStore, call the server through WebUtils and ActivationLib, and then pick a
 * success or failure screen from the outcome. A stack of back markers, kept by SetHistory and read
 * by SetBack, decides which link shows a back marker on the form screens.
 */
using Evratra.Secretary.AppStore;
using Evratra.Secretary.Support.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Interop;
using System.Windows.Controls;

namespace Evratra.Secretary.TMod
{
    /// <summary>
    /// Interaction logic for TrialForm.xaml
    /// </summary>
    public partial class TrialForm : Window
    {
        public TrialForm()
        {
            InitializeComponent();
        }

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
        /// Lets the user drag the window by pressing on any area whose child controls do not handle
        /// the press themselves.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var src = HwndSource.FromHwnd((new WindowInteropHelper(this)).Handle);
            src.AddHook(WndProc);
        }

        /// <summary>
        /// Dispatches on the caption that the last Show method gave the button. The strings here
        /// must match those assignments exactly, or the click does nothing. Appending "" turns a
        /// null Content into an empty string, so the switch never sees null.
        /// </summary>
        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            switch (this.btnLeft.Content + "")
            {
                case "Close":
                    this.Close();
                    break;
                case "Back to Purchase License":
                    ShowPurchase();
                    break;
            }
        }

        /// <summary>
        /// Uses the same caption dispatch as the left button. "Retry Activation" returns to the
        /// purchase-activate screen rather than retrying at once, so the check runs again from that
        /// screen's link. "Done" and "Activate Later" both only close the window.
        /// </summary>
        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            switch (this.btnRight.Content + "")
            {
                case "Activate Trial":
                    ActivateTrial();
                    break;
                case "Back to Activate Trial":
                    ShowActivateTrial();
                    break;
                case "Back to Purchase License":
                    ShowPurchase();
                    break;
                case "Activate License":
                    ActivateFullLicense();
                    break;
                case "Back to Activate License":
                    ShowActivateFullLicense();
                    break;
                case "Retry Activation":
                    this.ShowPurchaseActivate();
                    break;
                case "Done":
                    this.Close();
                    break;
                case "Activate Later":
                    this.Close();
                    break;
            }
        }

        private void EulaBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Trial.TrialLog("TrialForm_Eula");
            // The shell hands the EULA address to the default handler for links.
            System.Diagnostics.Process.Start(new ProcessStartInfo(TrialPaths.URL_Eula) { UseShellExecute = true });
        }

        private void PurchaseActivateLicenseBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // This is the link on the post-purchase screen. It checks for a full license using the
            // current token and asks for no serial.
            PurchaseActivateFullLicense();
        }

        private void PurchaseLicenseBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowPurchase();
        }

        private void ActivateLicenseBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // If a purchase was started earlier and the license already checks as full, the serial
            // form is skipped and the success screen is shown at once.
            if (Trial.IsTryToBuy() && Trial.CheckFullLicensed())
            {
                ShowActivateFullLicenseSuccess();
            }
            else
            {
                ShowActivateFullLicense();
            }
        }

        private void ActivateTrialBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (TrialTitle.Text == "Purchase License" && IsEmail(EmailTxt.Text) && FirstnameTxt.Text.Trim().Length > 0)
            {
                ActivateTrial();
            }
            else
            {
                ShowActivateTrial();
            }
        }

        private void ProblemsBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchSupport();
        }

        /// <summary>
        /// PreviewMouseDown on the Buy Now image starts the purchase. The image is visible only on
        /// the purchase screen.
        /// </summary>
        private void ImageBuyNow_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Purchase();
        }

        private void CannotActivateLicenseBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchSupport();
        }

        private void CannotActivateLicenseContinueTrialBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Closing here leaves the trial state as it is.
            this.Close();
        }

        private void CannotActivateLicenseContinuePurchaseBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowPurchase();
        }
        #region Variables

        /// <summary>
        /// Holds the back markers of the form screens visited, with the most recent on top. Only
        /// ShowActivateTrial, ShowPurchase and ShowActivateFullLicense push to it. Result screens
        /// leave it untouched, so returning from a result screen to a form still finds the earlier
        /// path.
        /// </summary>
        Stack<TextBlock> history = new Stack<TextBlock>();

        #endregion

        /// <summary>
        /// Displays the form to activate trial	
        /// </summary>
        public void ShowActivateTrial()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Visible;
            // The link for the current screen is hidden while the other two stay offered. The
            // other form screens follow the same pattern.
            PurchaseLicenseBlock.Visibility = Visibility.Visible;
            ActivateTrialBlock.Visibility = Visibility.Hidden;
            
            
            //// extra
            SetBack();
            // SetBack runs before SetHistory. It reads the top of the stack as it was before this
            // screen, so the marker goes on the link of the screen just left, if that link is
            // visible now. In the other order the top would be this screen's own marker, whose
            // link is hidden, so no marker would show.
            SetHistory(ActivateTrialBlockBack);            

            //// main
            TrialTitle.Text = "Activate Trial";
            TrialMsg.Text = "Thank you for downloading Evratra Secretary. To start using your trial, please fill in the below fields and click Activate Trial.";

            //// extra
            TrialMsg2.Visibility = Visibility.Hidden;
            TrialMsg3.Visibility = Visibility.Hidden;

            //// main
            EmailBlock.Visibility = Visibility.Visible;
            // Fields are filled from the store only when empty, so text the user typed on another
            // screen is kept when moving between the trial and purchase forms.
            if (EmailTxt.Text == "") { EmailTxt.Text = LSStore.Read(SupportPaths.RegKey_Email); }

            FirstnameBlock.Visibility = Visibility.Visible;
            if (FirstnameTxt.Text == "") { FirstnameTxt.Text = LSStore.Read(TrialPaths.RegKey_Firstname); }

            LastnameBlock.Visibility = Visibility.Visible;
            if (LastnameTxt.Text == "") { LastnameTxt.Text = LSStore.Read(TrialPaths.RegKey_Lastname); }

            // Only the email and name fields take input on this form. The serial box and the
            // post-purchase activation link stay hidden.
            SerialBlock.Visibility = Visibility.Hidden;
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Visible;
            ProblemsBlock.Visibility = Visibility.Hidden;
            btnLeft.Visibility = Visibility.Visible;
            btnLeft.Content = "Close";
            btnRight.Visibility = Visibility.Visible;
            btnRight.Content = "Activate Trial";
            ImageBuyNow.Visibility = Visibility.Hidden;
            // For a new trial the problems link is collapsed, which frees its layout space. Once a
            // trial exists, the link is shown. This line replaces the Hidden setting made above.
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form to indicate a successful activation of trial
        /// </summary>
        public void ShowActivateTrialSuccess()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Visible;
            PurchaseLicenseBlock.Visibility = Visibility.Visible;
            ActivateTrialBlock.Visibility = Visibility.Hidden;
            // Result screens hide every back marker but leave the history stack as it is.
            SetBackNotVisible();
            TrialTitle.Text = "Activate Trial";
            

            TrialMsg.Text = "Thank you for registering your trial. You are now able to browse and organise information with ease using Evratra Secretary. To facilitate thorough search, you are advised to idle your computer to allow the files and emails to be indexed. The duration for indexing depends on the amount of files and the performance of your computer.";
            TrialMsg2.Visibility = Visibility.Hidden;
            TrialMsg3.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Hidden;
            FirstnameBlock.Visibility = Visibility.Hidden;
            LastnameBlock.Visibility = Visibility.Hidden;
            SerialBlock.Visibility = Visibility.Hidden;            
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Visible;
            ProblemsBlock.Visibility = Visibility.Hidden;
            btnLeft.Visibility = Visibility.Hidden;
            btnRight.Visibility = Visibility.Visible;
            // "Done" closes the window. No further step follows a successful trial activation.
            btnRight.Content = "Done";
            ImageBuyNow.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            

            //// extra
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form to indicate a failed activation of trial
        /// </summary>
        public void ShowActivateTrialFailure()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Hidden;
            PurchaseLicenseBlock.Visibility = Visibility.Hidden;
            ActivateTrialBlock.Visibility = Visibility.Hidden;
            SetBackNotVisible();
            TrialTitle.Text = "Activate Trial";


            TrialMsg.Text = "Unable to activate trial. Please ensure that you have entered a valid email and name, and internet connection is available. If you have previously installed a license on this computer, please activate that license again via \"Activate Paid License\".";
            TrialMsg2.Visibility = Visibility.Hidden;
            TrialMsg3.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Hidden;
            FirstnameBlock.Visibility = Visibility.Hidden;
            LastnameBlock.Visibility = Visibility.Hidden;
            SerialBlock.Visibility = Visibility.Hidden;
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = Visibility.Hidden;
            btnLeft.Visibility = Visibility.Hidden;
            btnRight.Visibility = Visibility.Visible;
            // Going back returns to the trial form, whose fields keep the values entered before.
            btnRight.Content = "Back to Activate Trial";
            ImageBuyNow.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            

            //// extra
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form to purchase a license
        /// </summary>
        public void ShowPurchase()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Visible;
            PurchaseLicenseBlock.Visibility = Visibility.Hidden;
            // The trial link is offered only while no trial has been registered. Otherwise it is
            // collapsed and takes no space.
            ActivateTrialBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Visible : Visibility.Collapsed);

            //// extra
            SetBack();
            // Here is a trace from an empty stack. ShowActivateTrial pushes the trial marker,
            // giving [trial]. ShowPurchase then finds trial on top, shows that marker if the trial
            // link is visible, and pushes purchase, giving [trial, purchase].
            // ShowActivateFullLicense marks purchase and, since the entry under the top is not the
            // license marker, pushes it: [trial, purchase, license].
            SetHistory(PurchaseLicenseBlockBack);      

            //// main
            TrialTitle.Text = "Purchase License";
            TrialMsg.Text = "Thank you for choosing Evratra Secretary. To purchase a license, please fill in all particulars and click Buy Now.";
            TrialMsg2.Text = "*Note: These particulars will be used to verify your purchase and provide after sales support.";
            TrialMsg2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            TrialMsg2.Visibility = Visibility.Visible;
            TrialMsg3.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Visible;
            if (EmailTxt.Text == "") { EmailTxt.Text = LSStore.Read(SupportPaths.RegKey_Email); }

            FirstnameBlock.Visibility = Visibility.Visible;
            if (FirstnameTxt.Text == "") { FirstnameTxt.Text = LSStore.Read(TrialPaths.RegKey_Firstname); }

            LastnameBlock.Visibility = Visibility.Visible;
            if (LastnameTxt.Text == "") { LastnameTxt.Text = LSStore.Read(TrialPaths.RegKey_Lastname); }

            SerialBlock.Visibility = Visibility.Hidden;            
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Visible;
            ProblemsBlock.Visibility = Visibility.Hidden;
            btnLeft.Visibility = Visibility.Visible;
            btnLeft.Content = "Close";
            // The right button is hidden on this screen. Buying goes through the Buy Now image,
            // which calls Purchase.
            btnRight.Visibility = Visibility.Hidden;
            ImageBuyNow.Visibility = Visibility.Visible;
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            

            //// extra
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form to indicate a failed purchase
        /// </summary>
        public void ShowPurchaseFailure()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Hidden;
            PurchaseLicenseBlock.Visibility = Visibility.Hidden;
            ActivateTrialBlock.Visibility = Visibility.Hidden;
            SetBackNotVisible();
            TrialTitle.Text = "Purchase License";


            TrialMsg.Text = "Unable to start purchase. Please ensure that you have entered a valid email and name, and internet connection is available.";
            TrialMsg2.Visibility = Visibility.Hidden;
            TrialMsg3.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Hidden;
            FirstnameBlock.Visibility = Visibility.Hidden;
            LastnameBlock.Visibility = Visibility.Hidden;
            SerialBlock.Visibility = Visibility.Hidden;            
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Hidden;
            // The IsNewTrial line below replaces this setting, so for a new trial the problems
            // link is collapsed even on this failure screen.
            ProblemsBlock.Visibility = Visibility.Visible;
            btnLeft.Visibility = Visibility.Hidden;
            btnRight.Visibility = Visibility.Visible;
            btnRight.Content = "Back to Purchase License";
            ImageBuyNow.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            

            //// extra
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form to indicate a purchase has been made successfully, and license need to be activated
        /// </summary>
        public void ShowPurchaseActivate()
        {
            ////// main
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Hidden;
            PurchaseLicenseBlock.Visibility = Visibility.Hidden;
            ActivateTrialBlock.Visibility = Visibility.Hidden;
            SetBackNotVisible();
            TrialTitle.Text = "Purchase License";

            TrialMsg.Text = "Thank you for choosing Evratra Secretary. After you have completed your purchase of Evratra Secretary and received the invoice in your email, please click \"Activate License\" below to activate your purchased license of Evratra Secretary.\n\nAlternatively, Evratra Secretary will activate upon the next startup.";
            TrialMsg3.Text = "Please activate license only after you have completed the purchase";
            TrialMsg3.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            TrialMsg3.Visibility = Visibility.Visible;
            TrialMsg2.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Hidden;
            FirstnameBlock.Visibility = Visibility.Hidden;
            LastnameBlock.Visibility = Visibility.Hidden;
            SerialBlock.Visibility = Visibility.Hidden;            
            // This link calls PurchaseActivateFullLicense, which checks the license from the token
            // without asking for a serial.
            PurchaseActivateLicenseBlock.Visibility = Visibility.Visible;
            EulaBlock.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = Visibility.Visible;
            btnLeft.Visibility = Visibility.Visible;
            btnLeft.Content = "Back to Purchase License";
            btnRight.Visibility = Visibility.Visible;
            // "Activate Later" only closes the window. No activation is attempted from this
            // button.
            btnRight.Content = "Activate Later";
            ImageBuyNow.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            

            //// extra
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form to indicate a successful activation
        /// </summary>
        public void ShowPurchaseActivateSuccess()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Hidden;
            PurchaseLicenseBlock.Visibility = Visibility.Hidden;
            ActivateTrialBlock.Visibility = Visibility.Hidden;
            SetBackNotVisible();
            TrialTitle.Text = "Purchase License";


            TrialMsg.Text = "Thank you for purchasing Evratra Secretary. Your license has been successfully activated.";
            TrialMsg2.Visibility = Visibility.Hidden;
            TrialMsg3.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Hidden;
            FirstnameBlock.Visibility = Visibility.Hidden;
            LastnameBlock.Visibility = Visibility.Hidden;
            SerialBlock.Visibility = Visibility.Hidden;
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Hidden;
            btnLeft.Visibility = Visibility.Hidden;
            btnRight.Visibility = Visibility.Visible;
            btnRight.Content = "Done";
            ImageBuyNow.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            

            //// extra
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form to indicate a failed activation
        /// </summary>
        public void ShowPurchaseActivateFailure()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Hidden;
            PurchaseLicenseBlock.Visibility = Visibility.Hidden;
            ActivateTrialBlock.Visibility = Visibility.Hidden;
            SetBackNotVisible();
            TrialTitle.Text = "Purchase License";


            TrialMsg.Text = "Unable to activate paid license. Please ensure that you have completed your payment process, and internet connection is available.\n\nActivation will take place upon the next startup.";
            TrialMsg2.Visibility = Visibility.Hidden;
            TrialMsg3.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Hidden;
            FirstnameBlock.Visibility = Visibility.Hidden;
            LastnameBlock.Visibility = Visibility.Hidden;
            SerialBlock.Visibility = Visibility.Hidden;            
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = Visibility.Visible;
            btnLeft.Visibility = Visibility.Hidden;
            btnLeft.Content = "Back to Purchase License";
            btnRight.Visibility = Visibility.Visible;
            // "Retry Activation" returns to the purchase-activate screen, and the check runs again
            // from its link.
            btnRight.Content = "Retry Activation";
            ImageBuyNow.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            

            //// extra
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form to activate license
        /// </summary>
        public void ShowActivateFullLicense()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Hidden;
            PurchaseLicenseBlock.Visibility = Visibility.Visible;
            ActivateTrialBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Visible : Visibility.Collapsed);

            //// extra
            SetBack();
            // Going back to the purchase screen from here drops this marker. With [trial,
            // purchase, license] on the stack, SetHistory finds purchase just under the top and
            // leaves [trial, purchase], with the trial marker shown.
            SetHistory(ActivateLicenseBlockBack);

            //// main
            TrialTitle.Text = "Activate Paid License";


            TrialMsg.Text = "Please key in the serial number of your license. The serial number can be found in your invoice from Evratra Corporation.";
            TrialMsg2.Visibility = Visibility.Hidden;
            TrialMsg3.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Hidden;
            FirstnameBlock.Visibility = Visibility.Hidden;
            LastnameBlock.Visibility = Visibility.Hidden;
            // The serial box is the only input on this screen, and ActivateFullLicense reads it.
            SerialBlock.Visibility = Visibility.Visible;            
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Visible;
            btnLeft.Visibility = Visibility.Visible;
            btnLeft.Content = "Close";
            btnRight.Visibility = Visibility.Visible;
            btnRight.Content = "Activate License";
            ImageBuyNow.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            

            //// extra
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form to indicate that license has been activated successfully
        /// </summary>
        public void ShowActivateFullLicenseSuccess()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Hidden;
            PurchaseLicenseBlock.Visibility = Visibility.Hidden;
            ActivateTrialBlock.Visibility = Visibility.Hidden;
            SetBackNotVisible();
            TrialTitle.Text = "Activate Paid License";


            TrialMsg.Text = "You have successfully purchased and activated the license for Evratra Secretary. You are now running the paid license of Evratra Secretary";
            TrialMsg2.Visibility = Visibility.Hidden;
            TrialMsg3.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Hidden;
            FirstnameBlock.Visibility = Visibility.Hidden;
            LastnameBlock.Visibility = Visibility.Hidden;
            SerialBlock.Visibility = Visibility.Hidden;
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Hidden;
            btnLeft.Visibility = Visibility.Hidden;
            btnRight.Visibility = Visibility.Visible;
            btnRight.Content = "Done";
            ImageBuyNow.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            

            //// extra
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Displays the form to indicate that license failed to activate
        /// </summary>
        public void ShowActivateFullLicenseFailure()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Hidden;
            PurchaseLicenseBlock.Visibility = Visibility.Hidden;
            ActivateTrialBlock.Visibility = Visibility.Hidden;
            SetBackNotVisible();
            TrialTitle.Text = "Activate Paid License";


            TrialMsg.Text = "Unable to activate license. Please ensure that you have entered your serial correctly, and internet connection is available.";
            TrialMsg2.Visibility = Visibility.Hidden;
            TrialMsg3.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Hidden;
            FirstnameBlock.Visibility = Visibility.Hidden;
            LastnameBlock.Visibility = Visibility.Hidden;
            SerialBlock.Visibility = Visibility.Hidden;
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Hidden;
            btnLeft.Visibility = Visibility.Hidden;
            btnRight.Visibility = Visibility.Visible;
            // The serial box is not cleared, so going back shows the rejected entry for
            // correction.
            btnRight.Content = "Back to Activate License";
            ImageBuyNow.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = (Trial.IsNewTrial() ? Visibility.Collapsed : Visibility.Visible);
            

            //// extra
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Both buttons are hidden on this screen, so the three links below are the only way on.
        /// They launch support, close the window to keep the trial, or return to the purchase form.
        /// </summary>
        public void ShowActivateFullLicenseFailureOnTryToBuy()
        {
            ////// main
            ActivateLicenseBlock.Visibility = Visibility.Hidden;
            PurchaseLicenseBlock.Visibility = Visibility.Hidden;
            ActivateTrialBlock.Visibility = Visibility.Hidden;
            SetBackNotVisible();
            TrialTitle.Text = "Activate Paid License";


            TrialMsg.Text = "You have recently initiated a purchase for Evratra Secretary. However, Evratra Secretary is unable to activate a paid license. Please select an option below:";
            TrialMsg2.Visibility = Visibility.Hidden;
            TrialMsg3.Visibility = Visibility.Hidden;
            EmailBlock.Visibility = Visibility.Hidden;
            FirstnameBlock.Visibility = Visibility.Hidden;
            LastnameBlock.Visibility = Visibility.Hidden;
            SerialBlock.Visibility = Visibility.Hidden;
            PurchaseActivateLicenseBlock.Visibility = Visibility.Hidden;
            EulaBlock.Visibility = Visibility.Hidden;
            btnLeft.Visibility = Visibility.Hidden;
            btnRight.Visibility = Visibility.Hidden;
            ImageBuyNow.Visibility = Visibility.Hidden;
            ProblemsBlock.Visibility = Visibility.Hidden;


            //// main
            ProblemsBlock.Visibility = Visibility.Hidden;
            CannotActivateLicenseProblemBlock.Visibility = Visibility.Visible;
            CannotActivateLicenseContinueTrialBlock.Visibility = Visibility.Visible;
            CannotActivateLicenseContinuePurchaseBlock.Visibility = Visibility.Visible;
        }
        
        #region Activate / Purchase

        /// <summary>
        /// Activate the trial
        /// </summary>
        protected bool ActivateTrial()
        {
            // Only a machine without a registered trial is registered and activated. Otherwise
            // nothing happens and the screen stays as it is. The outcome is shown by the screen
            // picked, not by the return value, which is true on every path.
            if (Trial.IsNewTrial())
            {
                Trial.TrialLog("TrialForm_ActivateTrial");
                // Registration runs first, so any serial it stores and any token reset are in
                // place before ActivateOnline runs.
                TrialRegistration();
                ActivationLib.ActivateOnline();
                // Success is judged only from ActivationLib.IsActivated after the online call. The
                // result of the registration is not checked.
                if (ActivationLib.IsActivated)
                {
                    ShowActivateTrialSuccess();
                    return true;
                }
                else
                {
                    ShowActivateTrialFailure();
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Called after purchase to activate properly to full license
        /// </summary>
        protected void PurchaseActivateFullLicense()
        {
            Trial.TrialLog("TrialForm_PurchaseActivateFullLicense");
            // ActivateOnline runs before EToken is read into the query below.
            ActivationLib.ActivateOnline();
            string res = "";            
            // A failed connection or any exception leaves res empty, which counts as not licensed.
            try
            {
                if (WebUtils.Connect())
                {
                    string q = String.Format(TrialPaths.URL_IsFullLicense + "?token={0}"
                        , HttpUtility.UrlEncode(ActivationLib.EToken));
                    res = WebUtils.WebCall(q);
                }
            }
            catch
            {
            }
            // Both conditions must hold: a local activation and the exact reply "YES", compared
            // case-sensitively with no trimming. Only then is the trial flag cleared.
            if (ActivationLib.IsActivated && res == "YES")
            {
                Trial.SetTrialFlag(false);
                ShowPurchaseActivateSuccess();
            }
            else
            {
                ShowPurchaseActivateFailure();
            }
        }

        /// <summary>
        /// Called to activate the full license
        /// </summary>
        protected void ActivateFullLicense()
        {
            Trial.TrialLog("TrialForm_ActivateFullLicense");
            // The previous serial is kept so it can be restored if the new one fails.
            string old = LSStore.Read(SupportPaths.RegKey_Serial);
            // Spaces are removed and letters upper-cased, so " ab12 cd34 " becomes "AB12CD34".
            // Other separators, such as dashes, are kept.
            string newSerial = SerialTxt.Text.Replace(" ", "").ToUpper();
            LSStore.Write(SupportPaths.RegKey_Serial, newSerial);
            // The token is reset after the new serial is written, so the activation below does not
            // reuse the token held before the serial changed.
            ActivationLib.ResetEToken();
            ActivationLib.ActivateOnline();
            string res = "";
            try
            {
                if (WebUtils.Connect())
                {
                    string q = String.Format(TrialPaths.URL_IsFullLicense + "?token={0}"
                        , HttpUtility.UrlEncode(ActivationLib.EToken));
                    res = WebUtils.WebCall(q);
                }
            }
            catch
            {
            }
            // The rule is the same as after a purchase: local activation plus an exact "YES" from
            // the server.
            if (ActivationLib.IsActivated && res == "YES")
            {
                Trial.SetTrialFlag(false);
                ShowActivateFullLicenseSuccess();
            }
            else
            {
                // Restoring the old serial and resetting the token again puts the stored serial
                // back as it was. ActivateOnline has still run once with the new serial.
                LSStore.Write(SupportPaths.RegKey_Serial, old);
                ActivationLib.ResetEToken();
                ShowActivateFullLicenseFailure();
            }
        }

        /// <summary>
        /// Called to purchase
        /// </summary>
        protected void Purchase()
        {
            // Email and first name are required, but the last name may be empty. If either check
            // fails, the purchase failure screen is shown and nothing is stored.
            if (IsEmail(EmailTxt.Text) && FirstnameTxt.Text.Trim().Length > 0)
            {
                Trial.TrialLog("TrialForm_Purchase");
                LSStore.Write(SupportPaths.RegKey_Email, EmailTxt.Text);
                LSStore.Write(TrialPaths.RegKey_Firstname, FirstnameTxt.Text);
                LSStore.Write(TrialPaths.RegKey_Lastname, LastnameTxt.Text);
                // Marks that a purchase was started. The value is stored as the string "1".
                LSStore.Write(TrialPaths.RegKey_TriedToBuy, "1");

                // For a machine with no trial, registration and activation run before EToken is
                // read into the purchase URL.
                if (Trial.IsNewTrial())
                {
                    TrialRegistration();
                    ActivationLib.ActivateOnline();
                }

                // Values are read back from the store rather than the text boxes, and each is
                // URL-encoded. The shell opens the URL in the default browser.
                Process.Start(new ProcessStartInfo(String.Format(TrialPaths.URL_PurchaseTrial + "?email={0}&firstname={1}&lastname={2}&token={3}"
                    , HttpUtility.UrlEncode(LSStore.Read(SupportPaths.RegKey_Email))
                    , HttpUtility.UrlEncode(LSStore.Read(TrialPaths.RegKey_Firstname))
                    , HttpUtility.UrlEncode(LSStore.Read(TrialPaths.RegKey_Lastname))
                    , HttpUtility.UrlEncode(ActivationLib.EToken))) { UseShellExecute = true });
                // The purchase-activate screen appears as soon as the browser is launched. The
                // code does not wait for payment to complete.
                ShowPurchaseActivate();
            }
            else
            {
                ShowPurchaseFailure();
            }
        }

        /// <summary>
        /// Show first time registration
        /// </summary>
        protected bool TrialRegistration()
        {
            Trial.TrialLog("TrialForm_TrialRegistration");
            // The entered fields are saved before the call and then read back from the store for
            // the query, so the request sends exactly what was stored.
            LSStore.Write(SupportPaths.RegKey_Email, EmailTxt.Text);
            LSStore.Write(TrialPaths.RegKey_Firstname, FirstnameTxt.Text);
            LSStore.Write(TrialPaths.RegKey_Lastname, LastnameTxt.Text);

            string res = "";
            try
            {
                if (WebUtils.Connect())
                {
                    // The current stored serial is sent along with the email and names, each
                    // URL-encoded.
                    string q = String.Format(TrialPaths.URL_RegisterTrial + "?email={0}&firstname={1}&lastname={2}&serial={3}"
                        , HttpUtility.UrlEncode(LSStore.Read(SupportPaths.RegKey_Email))
                        , HttpUtility.UrlEncode(LSStore.Read(TrialPaths.RegKey_Firstname))
                        , HttpUtility.UrlEncode(LSStore.Read(TrialPaths.RegKey_Lastname))
                        , HttpUtility.UrlEncode(LSStore.Read(SupportPaths.RegKey_Serial)));
                    res = WebUtils.WebCall(q);
                }
            }
            catch (Exception)
            {
            }
            // A non-empty reply is taken as the new serial. It is stored, the token is reset for
            // it, and the trial flag is set. An empty or null reply, a failed connection or any
            // exception leaves the serial and flag as they were. The method returns true in every
            // case.
            if (res != "" && res != null)
            {
                LSStore.Write(SupportPaths.RegKey_Serial, res);
                ActivationLib.ResetEToken();
                Trial.SetTrialFlag(true);                    
            }
            return true;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Checks if the email is valid
        /// </summary>
        public static bool IsEmail(string Email)
        {
            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                   @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
                   @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
            Regex re = new Regex(strRegex);
            // A null argument makes Regex.IsMatch throw ArgumentNullException.
            if (re.IsMatch(Email))
                return (true);
            else
                return (false);
        }

        /// <summary>
        /// Launches the support application
        /// </summary>
        private void LaunchSupport()
        {
            try
            {
                Trial.TrialLog("TrialForm_LaunchSupport");
                // The support executable is started only when it is not already running. It runs
                // from the application's base directory with the "-r" argument. Any exception is
                // swallowed, so a missing executable shows nothing to the user.
                if (!SupportUtils.IsSupportRunning)
                {
                    ProcessUtils.RunProcess(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName + "\\Secretary.Support.exe", "-r");
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Front-End

        /// <summary>
        /// Used by the result screens, which show no back marker at all.
        /// </summary>
        private void SetBackNotVisible()
        {
            ActivateLicenseBlockBack.Visibility = Visibility.Hidden;
            PurchaseLicenseBlockBack.Visibility = Visibility.Hidden;
            ActivateTrialBlockBack.Visibility = Visibility.Hidden;
        }

        private void SetBack()
        {
            // All markers are hidden first, so at most one is visible afterwards.
            ActivateLicenseBlockBack.Visibility = Visibility.Hidden;
            PurchaseLicenseBlockBack.Visibility = Visibility.Hidden;
            ActivateTrialBlockBack.Visibility = Visibility.Hidden;

            // The top of the history decides which marker shows, and only if its matching link is
            // visible now. IsVisible also needs the window and its parents to be shown, so no
            // marker appears before the window is displayed.
            if (history.Count > 0 && history.Peek() != null)
            {
                TextBlock tb = history.Peek();
                if (tb == ActivateLicenseBlockBack && ActivateLicenseBlock.IsVisible)
                {
                    tb.Visibility = Visibility.Visible;
                }
                else if (tb == PurchaseLicenseBlockBack && PurchaseLicenseBlock.IsVisible)
                {
                    tb.Visibility = Visibility.Visible;
                }
                else if (tb == ActivateTrialBlockBack && ActivateTrialBlock.IsVisible)
                {
                    tb.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The new screen's marker is pushed, unless it equals the entry just below the top. That
        /// case is a step back: the top two are popped, SetBack reruns to mark the entry beneath
        /// them, and the matching marker is pushed back so it sits on top. With fewer than two
        /// entries the marker is simply pushed.
        /// </summary>
        private void SetHistory(TextBlock backBlock)
        {
            if (history.Count > 1)
            {
                TextBlock current = history.Pop();
                TextBlock previous = history.Pop();
                if (previous == backBlock)
                {
                    SetBack();
                    history.Push(previous);
                }
                else
                {
                    history.Push(previous);
                    history.Push(current);
                    // Repeating the current screen pushes a duplicate, so [trial, purchase]
                    // followed by ShowPurchase becomes [trial, purchase, purchase].
                    history.Push(backBlock);
                }
            }
            else
            {
                history.Push(backBlock);
            }
        }
        #endregion

    }
}
