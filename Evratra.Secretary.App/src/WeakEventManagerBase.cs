using System;
using System.Windows;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Typed base for WPF weak event managers: one manager per TManager type, which casts sources
    /// to TEventSource.
    /// </summary>
    public abstract class WeakEventManagerBase<TManager, TEventSource> : WeakEventManager
        where TManager : WeakEventManagerBase<TManager, TEventSource>, new()
        where TEventSource : class
    {
        #region Constructors

        protected WeakEventManagerBase()
        {
        }

        #endregion

        #region Public Methods

        public static void AddListener(
            TEventSource source,
            IWeakEventListener listener)
        {
            TManager manager = CurrentManager;
            manager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(
            TEventSource source,
            IWeakEventListener listener)
        {
            TManager manager = CurrentManager;
            manager.ProtectedRemoveListener(source, listener);
        }

        #endregion

        #region Protected Methods

        protected abstract void StartListening(TEventSource source);

        protected abstract void StopListening(TEventSource source);

        #endregion

        #region Private Methods

        protected sealed override void StartListening(object source)
        {
            // A source of another type throws InvalidCastException here.
            this.StartListening((TEventSource)source);
        }

        protected sealed override void StopListening(object source)
        {
            this.StopListening((TEventSource)source);
        }

        #endregion

        #region Private Properties

        protected static TManager CurrentManager
        {
            // Creates and registers the manager on first use; later calls return the same one.
            get
            {
                Type managerType = typeof(TManager);
                TManager manager = (TManager)GetCurrentManager(managerType);

                if (manager == null)
                {
                    manager = new TManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }

        #endregion
    }
}
