/*
 * Represents one document tab, holding the data shown in it, an optional display context, a lazily
 * created ViewManager and a navigation history. Selection lives in one static field shared by
 * every tab, so selecting one tab implicitly deselects the previous one. The selecting tab calls
 * the domain model and the static StaticDocChanged subscribers, and every tab re-announces
 * IsSelected when the model reports a tab or tracked-document change. Setting DataVM re-announces
 * each property derived from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Evratra.Secretary.UTMod;

namespace Evratra.Secretary.App
{
    class DocDataVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for the static event; its add and remove lock on the type so concurrent
        /// subscriptions do not lose handlers.
        /// </summary>
        private static StaticDocChangedEventHandler staticDocChanged;
        private DataVM dataVM;
        private ViewManager view;
        private bool isFixedTab;
        private bool toLoadFile;
        /// <summary>
        /// Held in fields so each listener lives as long as this tab; the managers receive them
        /// through the weak registration in RegisterHandlers.
        /// </summary>
        private WeakEventListener<TrackedDocumentEventArgs> trackedDocumentChangedListener;
        private WeakEventListener<EventArgs> tabChangedListener;
        private bool isDragging = false;

        public static event StaticDocChangedEventHandler StaticDocChanged
        {
            add { lock (typeof(DocDataVM)) { staticDocChanged += value; } }
            remove { lock (typeof(DocDataVM)) { staticDocChanged -= value; } }
        }

        HistoryVM<KeyValuePair<DataVM, IDataDisplayContext>> history = new HistoryVM<KeyValuePair<DataVM, IDataDisplayContext>>();

        /// <summary>
        /// isEmptyFirsttab is overwritten on every read of IsEmptyFirsttab, while isSameFirsttab
        /// changes only through its setter.
        /// </summary>
        bool isEmptyFirsttab = true, isSameFirsttab = true;

        /// <summary>
        /// The one selected tab across all instances; null until some tab is selected.
        /// </summary>
        private static object selectedTab = null;

        /// <summary>
        /// The four constructors differ only in what they set: isFixedTab stays false and
        /// DataVMContext stays null when not passed.
        /// </summary>
        public DocDataVM(DataVM dvm, IDataDisplayContext context, Boolean isFixedTab)
        {
            this.isFixedTab = isFixedTab;
            this.DataVMContext = context;
            this.DataVM = dvm;
            RegisterHandlers();
        }

        public DocDataVM(DataVM dvm, IDataDisplayContext context)
        {
            this.DataVMContext = context;
            this.DataVM = dvm;
            RegisterHandlers();
        }

        public DocDataVM(DataVM dvm)
        {
            this.DataVM = dvm;
            RegisterHandlers();
        }

        public DocDataVM(DataVM dvm, Boolean isFixedTab)
        {
            this.isFixedTab = isFixedTab;
            this.DataVM = dvm;
            RegisterHandlers();
        }

        /// <summary>
        /// Hooks this tab to the domain model's tracked-document and tab-changed events through
        /// weak event managers.
        /// </summary>
        private void RegisterHandlers()
        {
            trackedDocumentChangedListener = new WeakEventListener<TrackedDocumentEventArgs>(Model_DocumentChanged);
            WeakEventManagerBase<TrackedDocumentChangedManager, DomainModel>.AddListener(Domain.Model, trackedDocumentChangedListener);

            tabChangedListener = new WeakEventListener<EventArgs>(Model_TabChanged);
            WeakEventManagerBase<TabChangedManager, DomainModel>.AddListener(Domain.Model, tabChangedListener);
        }

        /// <summary>
        /// Both model events only make bound views re-read IsSelected against the shared
        /// selectedTab.
        /// </summary>
        private void Model_DocumentChanged(object sender, TrackedDocumentEventArgs args)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
        }

        private void Model_TabChanged(Object sender, EventArgs args)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
        }

        #region Methods
        public void CreateNewView()
        {   
            view = new ViewManager();
        }

        /// <summary>
        /// Closes and drops the view; the next read of ViewManager builds a new one.
        /// </summary>
        public void CloseView()
        {   
            if (view!=null) view.Close();
            view = null;
        }

        public bool IsViewLoaded()
        {
            return (view != null);
        }

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged!=null) PropertyChanged(this, e);
        }
        #endregion

        #region Properties
        public bool IsDragging
        {
            get { return isDragging; }
            set { isDragging = value; OnPropertyChanged(new PropertyChangedEventArgs("IsDragging")); }
        }

        /// <summary>
        /// Setting false does nothing, and neither does setting true on the tab that is already
        /// selected. Otherwise this tab becomes the shared selection, the model's DoTabChanged
        /// runs, and then StaticDocChanged fires with this tab.
        /// </summary>
        public Boolean IsSelected
        {
            get 
            {
                return (selectedTab == this);
            }
            set
            {   
                if (value && selectedTab != this)
                {
                    selectedTab = this;
                    Domain.Model.DoTabChanged();
                    if (staticDocChanged != null) staticDocChanged(this);
                }
            }
        }

        public Boolean IsEmptyFirsttab
        {
            
            // True when a fixed tab holds no data or only an EmptyVM; the result is also stored in
            // the field, so a value passed to the setter lasts only until the next read.
            get { return isEmptyFirsttab = ((DataVM == null || DataVM is EmptyVM) && isFixedTab); }
            set { isEmptyFirsttab = value; }
        }

        /// <summary>
        /// Setting it also re-announces AddTabOpacity, whose getter depends on it.
        /// </summary>
        public Boolean IsSameFirsttab
        {
            get{ return isSameFirsttab; }
            set
            {
                 isSameFirsttab = value;
                 OnPropertyChanged(new PropertyChangedEventArgs("IsSameFirsttab"));
                 OnPropertyChanged(new PropertyChangedEventArgs("AddTabOpacity"));
            }
        }

        public Boolean AddTabOpacity
        {
            get
            {
                // True only when the tab differs from the first tab and is not an empty fixed tab.
                if (!isSameFirsttab && !IsEmptyFirsttab) return true;
                return false;
            }
        }

        public Boolean ToLoadFile
        {
            get { return toLoadFile; }
            set { toLoadFile = value; }
        }

        public DataVM DataVM
        {
            get
            {
                return dataVM;
            }
            // Derived properties are announced before DataVM itself.
            set
            {   
                dataVM = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsEmptyFirsttab"));
                OnPropertyChanged(new PropertyChangedEventArgs("IsClosableTab"));
                OnPropertyChanged(new PropertyChangedEventArgs("AddTabOpacity"));
                OnPropertyChanged(new PropertyChangedEventArgs("DataVM"));
            }
        }

        public Boolean IsFixedTab
        {
            get { return isFixedTab; }
        }

        public Boolean IsClosableTab
        {
            // The counterpart of IsEmptyFirsttab: a fixed tab that holds real data.
            get { return (DataVM != null && !(DataVM is EmptyVM) && isFixedTab); }
        }

        public IDataDisplayContext DataVMContext { get; set; }

        public ViewManager ViewManager
        {
            get
            {
                // Created on first read, so reading ViewManager after CloseView makes IsViewLoaded
                // true again.
                if (view==null) view = new ViewManager();
                return view;
            }
            set
            {
                view = value;
            }
        }

        public HistoryVM<KeyValuePair<DataVM, IDataDisplayContext>> History
        {
            get { return history; }
        }
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
