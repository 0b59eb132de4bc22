/*
 * Shows a progress window for background work through static calls that any thread may make.
 * ShowDialog starts a background thread that waits 500 ms and, unless CloseDialog came first,
 * builds the window on the UI dispatcher, applies the stored text, task list and visibility, and
 * disables the main window. The thread then polls the close flag every 100 ms and queues the
 * closing step, which re-enables the main window and sets isDone. The update methods store their
 * value in a static field and forward it to the current window, waiting for the UI thread to apply
 * it. The Cancel button raises CancelAllTasks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Evratra.Secretary.BlackBox;
using System.Windows.Threading;
using System.Windows.Interop;

using System.Threading;


namespace Evratra.Secretary.App
{
    /// <summary>
    /// Interaction logic for TaskProgressDialog.xaml
    /// </summary>
    public partial class TaskProgressDialog : System.Windows.Window
    {
        #region private properties
        /// <summary>
        /// Last requested visibility; the creation step applies it, so a call made before the
        /// window exists still takes effect.
        /// </summary>
        private static bool diagToShow = false;
        /// <summary>
        /// The one open window; null before creation, after closing, and when no window was built.
        /// </summary>
        private static TaskProgressDialog diag;
        private static CancelAllTasks cancelAllTasksHandler;
        /// <summary>
        /// Latest task list; it is handed to the dialog when the dialog is built.
        /// </summary>
        private static string[] taskListing = null;
        private static string diagText = "Processing...";
        /// <summary>
        /// Set by CloseDialog, polled by the background thread and cleared by each ShowDialog.
        /// </summary>
        private static bool toClose = false;
        /// <summary>
        /// False from ShowDialog until the closing step ends, or until the thread finds toClose
        /// already set after its delay.
        /// </summary>
        public static bool isDone = true;
        #endregion

        #region static methods
        /// <summary>
        /// Returns at once, and the background thread does not keep the process alive. If
        /// CloseDialog comes within 500 ms, no window is built: a call at 300 ms makes the thread
        /// set isDone when it wakes at 500 ms.
        /// </summary>
        public static void ShowDialog(Window owner)
        {
            toClose = false;
            diagText = "Processing...";
            isDone = false;
            new Thread(delegate ()
            {
                Thread.Sleep(500);
                if (!toClose)
                {
                    // Queued without waiting; stored values are applied here because update calls
                    // made earlier had no window to reach.
                    Run(delegate 
                    {
                        try
                        {
                            diag = new TaskProgressDialog(owner);
                            UpdateText(diagText);
                            UpdateTaskList(taskListing);
                            UpdateStatus("");
                            UpdateMainFormEnabled(false);
                            UpdateVis(diagToShow);
                        }
                        catch (Exception ex)
                        {
                            LLog.ErrorException(ex.Message, ex);
                        }
                    }, DispatcherPriority.Send);
                    try
                    {
                        // The loop only sleeps, so closing follows CloseDialog within about 100
                        // ms.
                        while (!toClose)
                        {
                            Thread.Sleep(100);
                        }
                    }
                    catch (Exception ex)
                    {
                        LLog.ErrorException(ex.Message, ex);
                    }
                    // Queued after the creation step at the same Send priority, so creation runs
                    // first even when CloseDialog came at once.
                    Run(delegate
                    {
                        try
                        {
                            diag.Close();
                            diag = null;
                            UpdateMainFormEnabled(true);
                        }
                        catch (Exception ex)
                        {
                            LLog.ErrorException(ex.Message, ex);
                        }
                        // Outside the try, so isDone turns true even when closing throws.
                        isDone = true;
                    }, DispatcherPriority.Send);
                } else
                {
                    isDone = true;
                }
            })
            {
                IsBackground = true
            }.Start();

       }

        public static void CloseDialog()
        {
            toClose = true;
        }

        /// <summary>
        /// Blocks until the UI thread has shown or hidden the window; Activate brings it to the
        /// front. With no window yet, only the stored flag changes.
        /// </summary>
        public static void UpdateVis(bool toShow)
        {
            diagToShow = toShow;
            RunImmd(delegate
            {
                try
                {
                    if (diag != null)
                    {
                        if (toShow)
                        {
                            diag.Show();
                            diag.Activate();
                        }
                        else
                        {
                            diag.Hide();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Send);
        }

        public static void UpdateProgress(int progress)
        {
            // Read once: the close step on the UI thread may null diag meanwhile.
            TaskProgressDialog d = diag;
            if (d != null)
            {
                d.UpdateInstanceProgress(progress);
            }
        }

        public static void UpdateStatus(String status)
        {
            TaskProgressDialog d = diag;
            if (d != null)
            {
                d.UpdateInstanceStatus(status);
            }
        }

        /// <summary>
        /// Stored first so a window built later starts with it; each ShowDialog restores the
        /// default text.
        /// </summary>
        public static void UpdateText(string text)
        {
            diagText = text;
            TaskProgressDialog d = diag;
            if (d != null)
            {
                d.UpdateInstanceText(text);
            }
        }

        /// <summary>
        /// The list is always stored, so a later dialog starts with the latest list.
        /// </summary>
        public static void UpdateTaskList(string[] taskList)
        {
            taskListing = taskList;
            TaskProgressDialog d = diag;
            if (d != null)
            {
                d.UpdateInstanceTaskList(taskList);
            }
        }

        /// <summary>
        /// Queued without waiting, so it may run after the caller returns; the creation step passes
        /// false and the closing step passes true.
        /// </summary>
        public static void UpdateMainFormEnabled(bool isEnabled)
        {
            Run(delegate
            {
                try
                {
                    App.MainForm.TieOpacityWithEnabledState = isEnabled;
                    App.MainForm.IsEnabled = isEnabled;
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Send);
        }

        #endregion

        /// <summary>
        /// Raised only by the Cancel button, on the UI thread; the button does not close the dialog
        /// itself.
        /// </summary>
        public static event CancelAllTasks CancelAllTasks
        {
            add
            {
                cancelAllTasksHandler += value;
            }

            remove
            {
                cancelAllTasksHandler -= value;
            }
        }


        #region constructors 
        /// <summary>
        /// Private, so windows come only from ShowDialog's creation step.
        /// </summary>
        private TaskProgressDialog(Window owner)
        {
            this.Owner = owner;
            InitializeComponent();
        }
        #endregion

        #region event handlers
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (cancelAllTasksHandler != null)
            {
                cancelAllTasksHandler();
            }
            return;
        }

        /// <summary>
        /// Toggles the full task list and resizes the window: 160 high with the list collapsed, 230
        /// with it shown.
        /// </summary>
        private void lblAllTasks_MouseDown(object sender, MouseButtonEventArgs e)
        {
            listAllTasks.Visibility = (listAllTasks.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed);
            if (listAllTasks.Visibility == Visibility.Collapsed)
            {
                diag.Height = 160;
            }
            else
            {
                diag.Height = 230;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Each instance update blocks the caller until the UI thread applies it; errors are
        /// logged, not thrown back.
        /// </summary>
        protected void UpdateInstanceProgress(int progress)
        {
            RunImmd(delegate
            {
              try
              {
                  progressBar.Value = progress;
              }
              catch (Exception ex)
              {
                  LLog.ErrorException(ex.Message, ex);
              }
            }, DispatcherPriority.Send);
        }

        protected void UpdateInstanceStatus(String status)
        {
            RunImmd(delegate
            {
                try
                {
                    lblStatus.Text = status;
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Send);
        }

        protected void UpdateInstanceText(string text)
        {
            RunImmd(delegate
            {
                try
                {
                    txtDialogMessage.Text = text;
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Send);
        }

        /// <summary>
        /// The label follows the list's current visibility: three tasks with the list collapsed
        /// read Show All Tasks (3). A null list clears the items, and the exception from reading
        /// its length is logged, leaving the label as it was.
        /// </summary>
        protected void UpdateInstanceTaskList(string[] taskListing)
        {
            RunImmd(delegate
            {
                try
                {
                    listAllTasks.ItemsSource = taskListing;
                    lblAllTasks.Text = (listAllTasks.Visibility == Visibility.Collapsed ? "Show" : "Hide") +
                                        " All Tasks (" + taskListing.Length + ")";
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Send);
        }

        /// <summary>
        /// Queues d on the application dispatcher and returns at once, from any thread.
        /// </summary>
        private static void Run(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;

            if (dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(priority, d);
            }
            else
            {
                dispatcher.BeginInvoke(priority, d);
            }
        }

        /// <summary>
        /// Runs d on the application dispatcher and waits for it; on the UI thread at Send priority
        /// it runs straight away.
        /// </summary>
        private static void RunImmd(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;

            if (dispatcher.CheckAccess())
            {
                dispatcher.Invoke(priority, d);
            }
            else
            {
                dispatcher.Invoke(priority, d);
            }
        }
        #endregion

        #region window handling
        /// <summary>
        /// DragMove lets the window be dragged from anywhere on it; it throws unless the left
        /// button is down, and that is logged.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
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

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {          
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists only once the window has loaded, so the message hook is
            // attached here.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);
        }
        #endregion
    }
}
