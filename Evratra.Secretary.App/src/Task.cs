using System.Windows;
using System.Windows.Threading;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// A job for the TaskManager: its immediate part runs on the caller's thread when added, its
    /// queued part later on the task thread behind the progress dialog, its cancel part when the
    /// user cancels, and its queue-cleared part once the whole queue has run.
    /// </summary>
    internal abstract class Task
    {
        private volatile bool cancelPending;

        public string Name { get; set; }

        /// <summary>
        /// Heading of the progress dialog while the task runs.
        /// </summary>
        public string Title
        {
            get { return Name; }
        }

        /// <summary>
        /// Set on cancel; the queued part checks it and stops.
        /// </summary>
        public bool CancelPending
        {
            get { return cancelPending; }
            set { cancelPending = value; }
        }

        public event UpdateProgress UpdateProgress;
        public event UpdateProgressStatus UpdateProgressStatus;
        public event UpdateProgressText UpdateProgressText;

        public abstract void RunImmediateActions();
        public abstract void RunQueuedActions();
        public abstract void RunCancelActions();
        public abstract void RunProgressQueueClearedActions();

        protected void ReportProgress(int progress)
        {
            UpdateProgress handler = UpdateProgress;
            if (handler != null)
            {
                handler(progress);
            }
        }

        protected void ReportProgressStatus(string status)
        {
            UpdateProgressStatus handler = UpdateProgressStatus;
            if (handler != null)
            {
                handler(status);
            }
        }

        /// <summary>
        /// Runs the delegate on the UI dispatcher and waits for it.
        /// </summary>
        protected void RunImmd(ADelegate d, DispatcherPriority priority)
        {
            Application.Current.Dispatcher.Invoke(priority, d);
        }
    }
}
