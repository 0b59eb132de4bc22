/*
 * Runs a modal activation dialog that switches between four panels: a main choice, an offline key
 * entry, success and failure. Online activation first checks connectivity through WebUtils, then
 * asks ActivationLib to activate, and reads the outcome from ActivationLib.IsActivated. Offline
 * activation derives a key from the typed text and checks it with AuthServicesClient. The
 * lastScreen field records whether the main or the offline panel was shown last, so the failure
 * panel's Try Again returns to it. The offline token is generated once per window and reused on
 * later visits to the offline panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using Evratra.AuthServices;
using Evratra.Secretary.Support.Common;

namespace Evratra.Secretary.Activation
{
    /// <summary>
    /// Interaction logic for ActivateForm.xaml
    /// </summary>
    public partial class ActivateForm : System.Windows.Window
    {
        /// <summary>
        /// Empty until the offline panel is first shown. Once set, it is kept for the life of the
        /// window, so the displayed URL stays the same between visits.
        /// </summary>
        string currentEToken = "";
        /// <summary>
        /// Holds only "MainScreen" or "OfflineScreen". Showing the success or failure panel never
        /// overwrites it.
        /// </summary>
        string lastScreen = "MainScreen";

        /// <summary>
        /// The field order and types follow the Win32 WINDOWPOS layout, which a C# struct keeps
        /// sequential by default.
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

        public ActivateForm()
        {
            InitializeComponent();
            // Starts on the main panel, which also sets lastScreen.
            ShowMainScreen();
        }

        public static void ShowActivation()
        {
            ActivateForm activateForm = new ActivateForm();
            // ShowDialog blocks until the window closes, so callers can read
            // ActivationLib.IsActivated as soon as this returns.
            activateForm.ShowDialog();
        }

        #region UI handlers

        private void MainScreen_ActivateOnlineBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ActivateOnline();
        }

        private void MainScreen_ActivateOfflineBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowOfflineScreen();
        }


        private void OfflineScreen_ActivateNowBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ActivateOffline();
        }

        private void OfflineScreen_ActivateOnlineBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ActivateOnline();
        }

        private void SuccessScreen_CloseBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void NoSuccessScreen_TryAgainBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowLastScreen();
        }

        private void NoSuccessScreen_CloseBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        private void ActivateOnline()
        {
            try
            {
                // A false result shows the connection error without calling ActivationLib. An
                // exception from either call reaches the catch, which shows the same text plus the
                // exception message.
                bool successStatus = WebUtils.Connect();
                if (successStatus)
                {
                    ActivationLib.ActivateOnline();
                    // Success is read from IsActivated rather than from anything ActivateOnline
                    // returns.
                    if (ActivationLib.IsActivated)
                    {
                        ShowSuccess();
                    }
                    else
                    {
                        ShowNoSuccess();
                    }
                }
                else
                {
                    AppError.ShowError("Activation is not successful. Unable to connect to the server. Please check your internet connection and try again.");
                }
            }
            catch (Exception ex)
            {
                AppError.ShowError("Activation is not successful. Unable to connect to the server. Please check your internet connection and try again.",ex.Message);
            }
        }

        void ActivateOffline()
        {
            // Surrounding whitespace is trimmed, and on success this trimmed text is stored, not
            // the derived key.
            string un = OfflineScreen_KeyTextBox.Text.Trim();
            // get User Key
            string key = AuthServicesClient.GetKeyFromEKey(un);

            if (AuthServicesClient.CheckKey(key))
            {
                // save the Eky  
                ActivationLib.EKey = un;
                ShowSuccess();
            }
            else
            {
                ShowNoSuccess();
            }
        }

        void ShowLastScreen()
        {
            // These are two independent ifs, so any value other than the two names leaves the
            // visible panel unchanged.
            if (lastScreen == "MainScreen")
            {
                ShowMainScreen();
            }
            if (lastScreen == "OfflineScreen")
            {
                ShowOfflineScreen();
            }
        }

        void ShowMainScreen()
        {
            lastScreen = "MainScreen";
            SetVisibility(true, false, false, false);
        }

        void ShowOfflineScreen()
        {
            if (currentEToken == "")
            {
                currentEToken = AuthServicesClient.GenerateEToken();
                // Both query values are encoded before being joined, giving the base URL followed
                // by ?token=<encoded token>&dtversion=<encoded installed version>.
                OfflineScreen_URLTextBox.Text = SupportPaths.URL_OfflineActivation + "?token=" + WebUtils.Encode(currentEToken) + "&dtversion=" + WebUtils.Encode(UpdateLib.CurrentInstalledVersion); ;
            }

            lastScreen = "OfflineScreen";
            SetVisibility(false, true, false, false);
        }

        void ShowSuccess()
        {
            SetVisibility(false, false, true, false);
        }

        void ShowNoSuccess()
        {
            SetVisibility(false, false, false, true);
        }

        /// <summary>
        /// Every call here sets exactly one flag to true. Collapsed, unlike Hidden, also removes
        /// the other panels from layout.
        /// </summary>
        private void SetVisibility(bool main, bool offline, bool success, bool nosuccess)
        {
            MainScreen.Visibility = main ? Visibility.Visible : Visibility.Collapsed;
            OfflineScreen.Visibility = offline ? Visibility.Visible : Visibility.Collapsed;
            SuccessScreen.Visibility = success ? Visibility.Visible : Visibility.Collapsed;
            NoSuccessScreen.Visibility = nosuccess ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the borderless area of the window by pressing anywhere a child
            // control does not handle.
            DragMove();
        }

        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Returns zero and leaves handled false, so each message passes on to the window's
            // normal processing.
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window handle is available once the window has loaded, so the hook is added here
            // rather than in the constructor.
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);
        }

        private void MainScreen_CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
