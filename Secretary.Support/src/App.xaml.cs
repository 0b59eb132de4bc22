/*
 * Starts the support program. It hooks both unhandled-exception handlers, creates the per-user
 * application data folder and starts logging there, and then decides whether to run at all. A
 * second instance quits at once when it was asked only to show updates or an empty report.
 * Otherwise the trial check runs, pending update folders are cleared and the main form opens.
 * Shutdown stays explicit until that form exists, and after that it follows the last window
 * closing.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Windows.Shell;

using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Support.Common;
using System.Security.Principal;

using Trial = Evratra.Secretary.TMod.Trial;
using Evratra.Secretary.AppStore;

using System.Web;


namespace Evratra.Secretary.Support
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The handlers are hooked before anything else, so that failures during startup,
            // including those in the trial dialog, reach the error dialogs.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            String appDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                "\\" + "Evratra Corporation" + "\\" + "Evratra Secretary" + "\\";

            // Start Log Files

            if (!Directory.Exists(appDir)) Directory.CreateDirectory(appDir);
            // This must run before any LLog call, and the folder is created first because the log
            // is written beneath it.
            LLog.Initialize(appDir + "Log");

            Exit += App_Exit;
            // no window yet: the trial dialog or an error shown before MainForm must not end the program
            ShutdownMode = ShutdownMode.OnExplicitShutdown;


            // Check if it is started before
            if (SupportArgs.HasExistingInstance)
            {
                // Only shows updates, shutdown immediately
                if (SupportArgs.ShowUpdates || (SupportArgs.ShowReport && SupportArgs.ToClearReportMessage))
                { 
                    Application.Current.Shutdown();
                    return;
                }
            }

            // Show trial dialog
            if (Trial.IsNewTrial())
            {
                Trial.ShowActivateTrial();
            }
            // The trial is checked again after the dialog. If it is still new, the program ends
            // here instead of opening the main form.
            if (Trial.IsNewTrial())
            {
                Application.Current.Shutdown();
                return;
            }

            LLog.Info("Secretary Support Started");
            CleanSupport();

            // Start MainForm
            new MainForm();
            // The mode is switched only after the main form exists, so from now on closing that
            // form ends the program.
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }

        protected void App_Exit(object sender, ExitEventArgs e)
        {
            LLog.Info("Secretary Support Stopped");
        }


        private static void CleanSupport()
        {
            // Clears any update folders in Evratra Secretary
            String toClean = LSStore.Read(SupportPaths.RegKey_CleanLS);
            // Any non-empty stored value means cleanup is pending. The flag is reset before the
            // folders are cleared, so a failure while clearing is not retried on the next start.
            if (toClean != "" && toClean != null)
            {
                LSStore.Write(SupportPaths.RegKey_CleanLS, "");
                DirUtils.ClearFolder(SupportPaths.File_Backup);
                DirUtils.ClearFolder(SupportPaths.File_Updating);
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LLog.ErrorException(e.Exception.Message, e.Exception);
            Exception inner = e.Exception.InnerException;
            AppError.ShowError("Secretary Support has encountered an error as follows:\r\n" + e.Exception.Message + "\r\n\r\nDetails:\r\n" + e.Exception.StackTrace + " ||| " + (inner != null ? inner.Message + " " + inner.StackTrace : ""));
            // Marking the exception handled keeps the dispatcher running after the error is shown,
            // instead of ending the program.
            e.Handled = true;
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // A terminating exception gets the fatal dialog. Otherwise the ordinary error dialog
            // is shown, after the exception is logged either way.
            if (e.IsTerminating)
            {
                LLog.Fatal("Fatal Domain Unhandled Exception " + e.ExceptionObject.ToString());
                AppError.ShowFatalError("Secretary Support has encountered an error as follows:\r\n" + e.ExceptionObject);
            }
            else
            {
                LLog.Fatal("Domain Unhandled Exception " + e.ExceptionObject.ToString());
                AppError.ShowError("Secretary Support has encountered an error as follows:\r\n" + e.ExceptionObject);
            }

        }


        /// <summary>
        /// WPF windows need a single-threaded apartment. Run starts the dispatcher loop, which in
        /// turn triggers OnStartup.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }
    }
}
