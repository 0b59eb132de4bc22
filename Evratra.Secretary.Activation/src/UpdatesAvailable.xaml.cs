/*
 * Shows a modal prompt offering an update and reports the user's choice as a WinForms
 * DialogResult. Result starts as No and becomes Yes only after the support executable has been
 * started with the -d argument. Closing the window any other way therefore counts as a refusal.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using Evratra.Secretary.Support.Common;

namespace Evratra.Secretary.Activation
{
    /// <summary>
    /// Interaction logic for UpdatesAvailable.xaml
    /// </summary>
    public partial class UpdatesAvailable : System.Windows.Window
    {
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
        /// Read by ShowUpdatesAvailable after the modal loop ends.
        /// </summary>
        public DialogResult Result { get; set; }

        public UpdatesAvailable()
        {
            Result = System.Windows.Forms.DialogResult.No;
            InitializeComponent();
        }

        public static DialogResult ShowUpdatesAvailable()
        {
            UpdatesAvailable updatesAvailable = new UpdatesAvailable();
            updatesAvailable.ShowDialog();
            return updatesAvailable.Result;
        }


        private void LaterBtn_Click(object sender, RoutedEventArgs e)
        {
            Result = System.Windows.Forms.DialogResult.No;
            Close();
        }

        private void UpdateNowBtn_Click(object sender, RoutedEventArgs e)
        {
            // Close runs only if the launch returns without throwing.
            LaunchSupportDownload();
            Close();
        }

        private void LaunchSupportDownload()
        {
            ProcessUtils.RunProcess(SupportPaths.File_SupportExePath, "-d");
            // Set after RunProcess returns, so a launch that throws leaves Result as No.
            Result = System.Windows.Forms.DialogResult.Yes;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Leaves handled false and returns zero, so messages pass through unchanged.
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the same hook setup as the activation window, since the handle exists by the
            // time Loaded fires.
            HwndSource source = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);
        }


    }
}
