using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Evratra.Secretary.Activation;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Support.Common;
using Evratra.Secretary.TRMod;
using Trial = Evratra.Secretary.TMod.Trial;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The main program: the licence and trial checks, the saved layout, the model and the main window, and the
    /// servers that Explorer's shell extension and the browser add-on talk to.
    /// </summary>
    public class App : Application
    {
        // Explorer's shell extension, a COM DLL installed beside the program
        private const string ShellExtensionDll = "EvratraShellExt.dll";

        public static MainForm MainForm { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                "\\" + "Evratra Corporation" + "\\" + "Evratra Secretary" + "\\";
            if (!Directory.Exists(dataPath)) Directory.CreateDirectory(dataPath);
            LLog.Initialize(dataPath + "Log");

            // no main window yet: closing the licence or trial dialogs must not end the program
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // a new install gets its serial, and its first activation, from the trial form
            if (Trial.IsNewTrial())
            {
                Trial.ShowActivateTrial();
            }
            if (Trial.IsNewTrial())
            {
                Shutdown();
                return;
            }

            LSActivator.ActivationState activation = LSActivator.Activate();
            // an accepted update: the update prompt has started the Support program, which installs it
            if (activation == LSActivator.ActivationState.ActivationNotSuccessful
                || activation == LSActivator.ActivationState.ActivationSuccessfulDownload)
            {
                Shutdown();
                return;
            }
            TrialReminder.ShowReminder();

            AppState.Load(dataPath);
            // the panes reach the model while they are built
            Domain.Model = new DomainModel(dataPath);
            OrgAdded.Init();
            MainForm = new MainForm();
            MainWindow = MainForm;
            // the task queue hooks the main window's events as it is first used, which must be here and not on
            // the shell server's thread
            RuntimeHelpers.RunClassConstructor(typeof(TaskManager).TypeHandle);
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            Exit += App_Exit;
            MainForm.Show();

            ShellServer.StartServer();
            IEServer.StartServer();
            // DllRegisterServer registers the extension again, so that it follows the program's updates
            string shellExtension = AppDomain.CurrentDomain.BaseDirectory + ShellExtensionDll;
            if (RegisterDll.IsDllRegistered(shellExtension))
            {
                RegisterDll.RegisterCOMDll(shellExtension);
            }
            LLog.Info("Evratra Secretary Started");
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            MainForm.SaveState();
            AppState.Save(Domain.Model.DataPath);
            ShellServer.StopServer();
            IEServer.StopServer();
            LLog.Info("Evratra Secretary Stopped");
        }

        /// <summary>
        /// Lets the UI thread handle what waits for it (input, drawing); from another thread, waits until it has.
        /// </summary>
        public static void DoEvents()
        {
            Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        /// <summary>
        /// Called by a long task between its steps, so that the window keeps answering.
        /// </summary>
        public static void DoResponse()
        {
            DoEvents();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LLog.ErrorException(e.Exception.Message, e.Exception);
            Exception inner = e.Exception.InnerException;
            AppError.ShowError("Evratra Secretary has encountered an error as follows:\r\n" + e.Exception.Message + "\r\n\r\nDetails:\r\n" + e.Exception.StackTrace + " ||| " + (inner != null ? inner.Message + " " + inner.StackTrace : ""));
            e.Handled = true;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LLog.Fatal((e.IsTerminating ? "Fatal " : "") + "Domain Unhandled Exception " + e.ExceptionObject);
            if (e.IsTerminating)
            {
                AppError.ShowFatalError("Evratra Secretary has encountered an error as follows:\r\n" + e.ExceptionObject);
            }
            else
            {
                AppError.ShowError("Evratra Secretary has encountered an error as follows:\r\n" + e.ExceptionObject);
            }
        }

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }
    }
}
