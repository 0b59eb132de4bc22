/*
 * Runs the modal guide window that sends the user to a feature tip: each tip button moves focus to
 * one pane, expands it, asks that pane to show its tip, then closes the guide. ShowAppGuide
 * controls the lifetime, disabling the main window around ShowDialog so only the guide takes
 * input. The checkbox mirrors the FunctionTipState force-on setting, both when the window is built
 * and whenever it is toggled. Escape also closes the guide, and once the window is loaded a
 * message hook is attached to its handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Evratra.Secretary.Common;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.ServiceModel;
using System.Drawing;


using Evratra.Secretary.App;
using System.Runtime.InteropServices;
using Evratra.Secretary.BlackBox;


namespace Evratra.Secretary.App
{
    /// <summary>
    /// Interaction logic for AppGuide.xaml
    /// </summary>
    public partial class AppGuide : Window
    {
        static bool progMove = false;

        #region "Window Styling"

        /// <summary>
        /// Queues d on the application dispatcher at the given priority with BeginInvoke in either
        /// branch, so the call returns before d runs even when already on the dispatcher thread.
        /// </summary>
        protected void Run(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher disp = Application.Current.Dispatcher;

            if (disp.CheckAccess())
            {
                disp.BeginInvoke(priority, d);
            }
            else
            {
                disp.BeginInvoke(priority, d);
            }
        }

        protected delegate void ADelegate();

        #endregion

        public AppGuide()
        {
            InitializeComponent();
            // The checkbox appears only when FunctionTipState.IsAllLearnt returns true; its
            // initial tick shows whether tips are already forced on.
            chkShowAllTips.Visibility = (FunctionTipState.IsAllLearnt()) ? Visibility.Visible : Visibility.Collapsed;
            chkShowAllTips.IsChecked = FunctionTipState.IsTipsForceOn();
        }

        public static void ShowAppGuide(System.Windows.Point location)
        {
            AppGuide agw = new AppGuide();
            agw.Owner = App.MainForm;
            // The main window stays disabled until ShowDialog returns, that is until the guide
            // closes, and is re-enabled afterwards.
            App.MainForm.IsEnabled = false;
            // An X of -1 means no position, so the default startup location is kept; otherwise the
            // guide is offset from the point, e.g. (300, 100) gives Left 327 and Top 78.
            if (location.X != -1)
            {
                agw.WindowStartupLocation = WindowStartupLocation.Manual;
                agw.Top = location.Y - 22;
                agw.Left = location.X + 27;
            }
            agw.ShowDialog();
            App.MainForm.IsEnabled = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Sequential layout mirrors the native WINDOWPOS field order so the struct can be
        /// marshalled from a message's lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public Int32 x;
            public Int32 y;
            public Int32 cx;
            public Int32 cy;
            public UInt32 flags;
        }
        
        /// <summary>
        /// Returns zero without setting handled, so every message passes on to normal WPF
        /// processing.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // By Loaded the window's native handle exists, which HwndSource.FromHwnd needs to find
            // the source to hook.
            System.Windows.Interop.HwndSource src = System.Windows.Interop.HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            src.AddHook(new HwndSourceHook(WndProc));
        }

        private void btnDynamicSearch_Click(object sender, RoutedEventArgs e)
        {
            // Clears the Search pane's relations in both directions and moves keyboard focus to
            // PaneFocus.DeFocusElement before activating and focusing the pane; the other tip
            // buttons repeat this order for their own pane.
            PaneFocus.SetRelation(null, "Search");
            PaneFocus.SetRelation("Search", null);
            Keyboard.Focus(PaneFocus.DeFocusElement);
            PaneFocus.Activate("Search");
            PaneFocus.Focus("Search");
            App.MainForm.ExpandPane("Search");
            App.MainForm.Search.ShowCommandEntryTip();
            // Closing last lets ShowAppGuide's ShowDialog return and re-enable the main window
            // once the tip has been requested.
            Close();
        }

        private void btnTickUntick_Click(object sender, RoutedEventArgs e)
        {
            PaneFocus.SetRelation(null, "Search");
            PaneFocus.SetRelation("Search", null);
            Keyboard.Focus(PaneFocus.DeFocusElement);
            PaneFocus.Activate("Search");
            PaneFocus.Focus("Search");
            App.MainForm.ExpandPane("Search");
            App.MainForm.Search.ShowTickUntickTip();
            Close();
        }

        private void btnSingleClick_Click(object sender, RoutedEventArgs e)
        {
            PaneFocus.SetRelation(null, "Browse");
            PaneFocus.SetRelation("Browse", null);
            Keyboard.Focus(PaneFocus.DeFocusElement);
            PaneFocus.Activate("Browse");
            PaneFocus.Focus("Browse");
            App.MainForm.ExpandPane("Browse");
            App.MainForm.Browse.ShowFolderTip();
            Close();
        }

        private void btnFindText_Click(object sender, RoutedEventArgs e)
        {
            PaneFocus.SetRelation(null, "InView");
            PaneFocus.SetRelation("InView", null);
            Keyboard.Focus(PaneFocus.DeFocusElement);
            // Unlike the other handlers, this one clears the current pane focus first unless
            // InView already holds it.
            if (!PaneFocus.IsFocus("InView")) PaneFocus.ClearFocus();
            PaneFocus.Activate("InView");
            PaneFocus.Focus("InView");
            App.MainForm.ExpandPane("InView");
            App.MainForm.InView.ShowFindTextTip();
            Close();
        }

        private void chkShowAllTips_Checked(object sender, RoutedEventArgs e)
        {
            // Both Checked and Unchecked pass the box's current state, so the stored force-on
            // setting follows the tick; in these two events IsChecked is true or false, so the
            // cast holds.
            FunctionTipState.EnableTipsForceOn((bool)chkShowAllTips.IsChecked);
        }

        private void chkShowAllTips_Unchecked(object sender, RoutedEventArgs e)
        {
            FunctionTipState.EnableTipsForceOn((bool)chkShowAllTips.IsChecked);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so Escape closes the guide before any focused child can
            // handle the key.
            if (e.Key == Key.Escape) Close();
        }

    }
}
