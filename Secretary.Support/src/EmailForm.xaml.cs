/*
 * Lets the user view and change the email address tied to their activation. On opening, the
 * address comes from the local store, or from the server when none is stored, and a server address
 * is then cached. Submitting sends the text to the server. Only an OK reply caches the new address
 * and switches the form to a confirmation with just the OK button. In the text box, Enter submits
 * and Escape closes.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Input;

using System.Runtime.InteropServices;

using Evratra.Secretary.Support.Common;
using Evratra.Secretary.AppStore;
using System.Web;

using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.Support
{
    /// <summary>
    /// Interaction logic for EmailForm.xaml
    /// </summary>
    public partial class EmailForm : Window
    {
        protected delegate void ADelegate();

        public EmailForm()
        {
            InitializeComponent();

            // Get Email
            EmailTxt.Text = GetEmail(ActivationLib.Serial);
            EmailTxt.Focus();
        }


        /// <summary>
        /// Only a null stored value triggers a server lookup, so a stored empty string is returned
        /// as is. A non-empty server reply is cached. Connection or call failures leave the result
        /// empty rather than failing the form.
        /// </summary>
        private string GetEmail(string serial)
        {
            String email = LSStore.Read(SupportPaths.RegKey_Email);
            if (email == null)
            {
                try {
                    if (WebUtils.Connect())
                    {
                        String serverEmail = WebUtils.WebCall(SupportPaths.URL_GetUserEmail +
                            "?token=" + HttpUtility.UrlEncode(ActivationLib.EToken));
                        if (serverEmail != null && serverEmail != "")
                        {
                            LSStore.Write(SupportPaths.RegKey_Email, serverEmail);
                        }
                        email = serverEmail;
                    }
                }
                catch (Exception) { }
            }
            return email ?? "";
        }

        private void Submit()
        {
            try
            {
                if (WebUtils.Connect())
                {
                    // Both the token and the address are URL-encoded because they are sent as
                    // query parameters.
                    String reply = WebUtils.WebCall(SupportPaths.URL_SetUserEmail +
                            "?token=" + HttpUtility.UrlEncode(ActivationLib.EToken) + "&email=" + HttpUtility.UrlEncode(EmailTxt.Text));
                    // Any reply other than exactly OK counts as a rejected address.
                    if (reply == "OK")
                    {
                        LSStore.Write(SupportPaths.RegKey_Email, EmailTxt.Text);
                        // After success the form shows only this message and the OK button.
                        MsgTxt.Text = "Your email has been updated successfully. Subsequent support and updates will be sent to " + EmailTxt.Text + ".";
                        EmailTxt.Visibility = System.Windows.Visibility.Hidden;
                        OKBtn.Visibility = System.Windows.Visibility.Visible;
                        UpdateBtn.Visibility = System.Windows.Visibility.Hidden; ;
                        CancelBtn.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        AppError.ShowError("Unable to update email. Please ensure a valid email is supplied.");
                    }
                }
                else
                {
                    AppError.ShowError("Unable to connect to the support server. Please ensure you are connected to the internet.");
                }
            }
            catch (Exception er)
            {
                LLog.ErrorException("Support Error", er);
                AppError.ShowError(er.Message);
            }
        }

        #region Events

        private void EmailTxt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) Submit();
            else if (e.Key == Key.Escape) Close();
        }
        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            Submit();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can be set only when the form was opened with ShowDialog. It passes the
            // outcome back to that caller.
            DialogResult = false;
            Close();
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        [StructLayout(LayoutKind.Sequential)]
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
        /// Returns zero without setting handled, so every message goes on to normal processing.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            hwndSource.AddHook(WndProc);
        }

        /// <summary>
        /// Queues d on the window's dispatcher at the given priority from any thread, and returns
        /// before d runs.
        /// </summary>
        protected void Run(ADelegate d, DispatcherPriority priority)
        {
            if (this.Dispatcher.CheckAccess())
                this.Dispatcher.BeginInvoke(priority, d);
            else
                this.Dispatcher.BeginInvoke(priority, d);
        }
        #endregion

    }
}
