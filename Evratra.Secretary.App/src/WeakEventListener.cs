using Evratra.Secretary.BlackBox;
using System.Windows;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Weak event listener that forwards received events to the given handler.
    /// </summary>
    internal class WeakEventListener<TEventArgs> : IWeakEventListener 
        where TEventArgs : System.EventArgs
    {       
        /// <summary>
        /// Held strongly by this listener; the weak reference is the one the event manager keeps to
        /// the listener.
        /// </summary>
        System.EventHandler<TEventArgs> realHandler;
        
        public WeakEventListener(System.EventHandler<TEventArgs> handler)
        {
            if(handler == null)
                throw new System.ArgumentNullException("handler");

            this.realHandler = handler;
        }

        /// This method is required by the IWeakEventListener interface. 
        /// It will be called by the manager and will dispatch the event to 
        /// the listener.
        bool IWeakEventListener.ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e)
        {
            // Throws InvalidCastException if the manager delivers arguments of another type.
            TEventArgs args = (TEventArgs)e;

            this.realHandler(sender, args);

            // Returning true tells the manager the event was handled.
            return true;
        }
    }
}
