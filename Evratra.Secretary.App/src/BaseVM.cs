using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Base of the view models: change notification (raised from any thread) and running work
    /// on the UI dispatcher.
    /// </summary>
    public abstract class BaseVM : INotifyPropertyChanged
    {
        public delegate void ADelegate();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Announces a property and the ones derived from it.
        /// </summary>
        protected void DoPropertyChanged(string name, params string[] alsoChanged)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(name));
            foreach (string other in alsoChanged)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(other));
            }
        }

        /// <summary>
        /// Queues the delegate on the UI dispatcher and returns at once.
        /// </summary>
        protected void Run(ADelegate d, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            Application.Current.Dispatcher.BeginInvoke(priority, d);
        }

        /// <summary>
        /// Runs the delegate on the UI dispatcher and waits for it.
        /// </summary>
        protected void RunImmd(ADelegate d, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            Application.Current.Dispatcher.Invoke(priority, d);
        }
    }
}
