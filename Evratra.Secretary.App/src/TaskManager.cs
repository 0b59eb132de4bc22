using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evratra.Secretary.BlackBox;
using System.Windows.Threading;
using System.Windows;
using ShellExtServers;
namespace Evratra.Secretary.App
{
    /// <summary>
    /// Runs queued tasks one at a time on a single background thread behind the progress dialog.
    /// The queue is shared with UI callers and is not locked here.
    /// </summary>
    internal static class TaskManager
    {
        private static bool inProcessing = false;
        private static Thread processingThread=null;
        private static Task currentTask = null;
        private static Queue<Task> tasks = new Queue<Task>();

        private static readonly UpdateProgressText updateProgressText = new UpdateProgressText(currentTask_UpdateProgressText);
        private static readonly UpdateProgressStatus updateProgressStatus = new UpdateProgressStatus(currentTask_UpdateProgressStatus);
        private static readonly UpdateProgress updateProgress = new UpdateProgress(currentTask_UpdateProgress);

        /// <summary>
        /// Wiring runs on first use of the class, so App.MainForm must already exist when any
        /// member is touched.
        /// </summary>
        static TaskManager()
        {
            Start();
        }

        private static void Start()
        {

            TaskProgressDialog.CancelAllTasks+=new CancelAllTasks(TaskProgressDialog_CancelAllTasks);
            App.MainForm.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(MainForm_IsVisibleChanged);
            App.MainForm.StateChanged += new EventHandler(MainForm_StateChanged);

            // Endless worker loop: it polls for work every 100 ms, then drains the whole queue
            // inside one showing of the dialog before closing it.
            processingThread = new Thread(() =>
                {
                    while (true)
                    {
                        while (tasks.Count == 0) Thread.Sleep(100);

                        inProcessing = true;
                        try
                        {
                            // Waits until the previous dialog has finished closing, so a second
                            // show does not overlap it.
                            while (!TaskProgressDialog.isDone)
                            {
                                Thread.Sleep(100);
                            }
                            UpdateProgressVisibility();
                        
                            TaskProgressDialog.ShowDialog(App.MainForm);
                            // Tasks run in this pass are remembered so each gets its queue-cleared
                            // actions only after the whole queue is empty, not after its own run.
                            List<Task> processed = new List<Task>();
                            // Tasks added while this loop runs are picked up in the same pass, so
                            // the dialog stays open until none are left.
                            while (tasks.Count > 0)
                            {
                            
                                try
                                {
                                
                                currentTask = tasks.Dequeue();
                                processed.Add(currentTask);

                                // Progress handlers are attached only while this task is current,
                                // so only the running task drives the dialog.
                                currentTask.UpdateProgressText += updateProgressText;
                                currentTask.UpdateProgressStatus += updateProgressStatus;
                                currentTask.UpdateProgress +=updateProgress;
                                try
                                {
                                    TaskProgressDialog.UpdateText(currentTask.Title);
                                    TaskProgressDialog.UpdateTaskList(GetTaskList());
                                    currentTask.RunQueuedActions();
                                }
                                catch (Exception ex)
                                {
                                    // A failing task is logged and the loop moves on to the next
                                    // one; the handlers are still detached below.
                                    LLog.ErrorException(ex.Message, ex);
                                }
                                currentTask.UpdateProgressText -= updateProgressText;
                                currentTask.UpdateProgressStatus -= updateProgressStatus;
                                currentTask.UpdateProgress-=updateProgress;
                                }
                                catch (Exception ex)
                                {
                                    LLog.ErrorException(ex.Message, ex);
                                }
                                
                            }
                            foreach (Task task in processed)
                            {
                                task.RunProgressQueueClearedActions();
                            }
                            TaskProgressDialog.CloseDialog();
                        }
                        catch (Exception ex)
                        {
                            LLog.ErrorException(ex.Message, ex);
                        }
                        // Cleared even after an error, so InProcessing does not stay true once the
                        // loop is idle.
                        inProcessing = false;
                    }
                }
                );

            // Background thread, so the endless loop does not keep the process alive on exit.
            processingThread.IsBackground = true;
            processingThread.Start();
        }

        private static void MainForm_StateChanged(object sender, EventArgs e)
        {
            UpdateProgressVisibility();
        }

        private static void MainForm_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            UpdateProgressVisibility();
        }

        static void currentTask_UpdateProgressText(string progresstext)
        {
            TaskProgressDialog.UpdateText(progresstext);
        }

        static void currentTask_UpdateProgressStatus(string progressstatus)
        {
            TaskProgressDialog.UpdateStatus(progressstatus);
        }

        static void currentTask_UpdateProgress(int progress)
        {
            TaskProgressDialog.UpdateProgress(progress);
        }

        /// <summary>
        /// Takes a snapshot of waiting tasks before clearing, so each still gets CancelPending and
        /// its cancel actions. The running task is only flagged; it stops when it checks
        /// CancelPending.
        /// </summary>
        private static void TaskProgressDialog_CancelAllTasks()
        {
            Task[] undone = tasks.ToArray();
            tasks.Clear();
            if (currentTask != null)
            {
                currentTask.CancelPending = true;
                currentTask.RunCancelActions();
            }
            foreach (Task task in undone)
            {
                task.CancelPending = true;
                task.RunCancelActions();
            }
        }

        /// <summary>
        /// Immediate actions run on the caller's thread before queueing; the queued part runs later
        /// on the worker thread.
        /// </summary>
        public static void AddTask(Task task)
        {
            task.RunImmediateActions();
            tasks.Enqueue(task);
            try
            {
                TaskProgressDialog.UpdateTaskList(GetTaskList());
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Current task first, then waiting tasks in queue order. A task that has finished may
        /// still be listed as current until the next one starts.
        /// </summary>
        private static string[] GetTaskList()
        {
            List<string> names = new List<string>();
            if (currentTask != null) names.Add(currentTask.Name);
            Task[] list = tasks.ToArray();
            foreach (Task task in list)
            {
                names.Add(task.Name);
            }
            return names.ToArray();
        }

        /// <summary>
        /// The dialog is hidden whenever the main window is minimised or not visible. Invoke blocks
        /// the caller until the dispatcher has applied the change.
        /// </summary>
        private static void UpdateProgressVisibility()
        {
            RunImmd(() =>
                {
                    try
                    {
                        if ((App.MainForm.WindowState == WindowState.Minimized) || (App.MainForm.Visibility != Visibility.Visible))
                        {
                            TaskProgressDialog.UpdateVis(false);
                        }
                        else
                        {
                            TaskProgressDialog.UpdateVis(true);
                        }
                    }
                    catch (Exception e)
                    {
                        LLog.ErrorException(e.Message, e);
                    }
                }, DispatcherPriority.Send);
        }

        public static bool InProcessing
        {
            get { return inProcessing; }
        }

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
        /// Both branches call Invoke, so the delegate always runs synchronously on the UI
        /// dispatcher.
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
    }
}
