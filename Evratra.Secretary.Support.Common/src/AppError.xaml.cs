/*
 * Shows a modal error window. ShowError builds it as non-fatal and ShowFatalError as fatal, and
 * both block in ShowDialog until it closes. Fatal mode hides the continue buttons and shows only
 * report-and-exit. Closing a fatal window by any route also starts the support program. That
 * program gets the message and an optional log in one pipe-separated argument string, and is
 * started only when it is not already running.
 */
namespace Evratra.Secretary.Support.Common
{
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Input;
    using System;
    using Evratra.AuthServices;
    using Evratra.Secretary.AppStore;

    public partial class AppError : Window
    {
        /// <summary>
        /// Starts as true, and only the three-argument constructor changes it. A window made with
        /// the parameterless constructor therefore starts the support program when it closes.
        /// </summary>
        bool fatal = true;
        protected string msg = "";
        protected string log = "";

        public AppError()
        {
            InitializeComponent();
        }

        public AppError(string message, bool fatal) : this(message, "", fatal) { }

        public AppError(string message, string log, bool fatal)
        {
            this.fatal = fatal;
            this.msg = message;
            this.log = log;
            this.InitializeComponent();

            // Fatal: the caption announces a shutdown, the two continue buttons collapse and
            // report-and-exit is shown. Non-fatal reverses this.
            if (fatal)
            {
                this.ErrorCaption.Text = "Evratra Secretary has encountered a serious error and will have to shut down.";
                this.ContinueBtn.Visibility = this.ReportContBtn.Visibility = Visibility.Collapsed;
                this.ReportExitBtn.Visibility = Visibility.Visible;
            }
            else
            {
                this.ErrorCaption.Text = "Evratra Secretary has encountered an error";
                this.ContinueBtn.Visibility = this.ReportContBtn.Visibility = Visibility.Visible;
                this.ReportExitBtn.Visibility = Visibility.Collapsed;
            }

            this.ErrorTxt.Text = this.msg;
        }

        public static void ShowError(string message)
        {
            ShowError(message, "");
        }

        public static void ShowError(string message, string log)
        {
            AppError w = new AppError(message, log, false);
            w.ShowDialog();
        }

        public static void ShowFatalError(string message)
        {
            ShowFatalError(message, "");
        }

        public static void ShowFatalError(string message, string log)
        {
            AppError w = new AppError(message, log, true);
            w.ShowDialog();
        }

        private void ContinueBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ReportExitBtn_Click(object sender, RoutedEventArgs e)
        {
            // In fatal mode, Close raises Window_Closing, which calls LaunchSupport again. The
            // IsSupportRunning check there runs before any second start.
            LaunchSupport();
            Close();            
        }

        private void ReportContBtn_Click(object sender, RoutedEventArgs e)
        {
            LaunchSupport();
            Close();            
        }

        private void LaunchSupport()
        {
            try
            {
                if (!SupportUtils.IsSupportRunning)
                {
                    if (log == "" || log == null)
                    {
                        // Without a log the argument is -r|"Disk full". With a log it becomes
                        // -r|"Disk full"|"details".
                        ProcessUtils.RunProcess(SupportPaths.File_SupportExePath, "-r|\"" + msg + "\"");
                    }
                    else
                    {
                        ProcessUtils.RunProcess(SupportPaths.File_SupportExePath, "-r|\"" + msg + "\"|\"" + log + "\"");
                    }
                }
            }
            catch (Exception) { }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Non-fatal windows close without starting support.
            if (!fatal) return;
            LaunchSupport();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing the mouse anywhere on it.
            this.DragMove();
        }
    }
}
