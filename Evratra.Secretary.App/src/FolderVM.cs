/*
 * Wraps a file-system folder as a sortable tree and list item whose contents are read from disk
 * lazily and kept current from file-system watcher events. Every constructor subscribes to
 * organiser and clipboard events, then attaches a watcher for the folder, then hooks the shared
 * tree select and expand requests, in that order. The first read of Files, Directories or Items
 * fills three sorted collections with a child FolderVM or FileVM per entry. Watcher events then
 * add, remove or rename entries on the dispatcher, but only once that first read has happened.
 * Expandability follows the combined collection, so tree controls learn when a folder gains or
 * loses children.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
    class FolderVM : DataVM, INotifyPropertyChanged, ITreeItem
    {
        #region IVM

        WeakEventListener<OrgParentItemEventArgs> orgItemAddedListener;
        WeakEventListener<OrgItemEventArgs> orgItemPropertiesChangedListener;
        WeakEventListener<OrgItemEventArgs> orgItemDataChangedListener;
        WeakEventListener<OrgItemEventArgs> orgItemDeletedListener;
        WeakEventListener<EventArgs> clipboardChangedListener;
        WeakEventListener<EventArgs> orgAddedChangedListener;

        /// <summary>
        /// The path goes through CleanPath first, so "C:\Docs\" and "C:\Docs" give the same folder
        /// and a bare "C:" becomes "C:\".
        /// </summary>
        public FolderVM(string path)
        {
            domainItem = new LFolder(CleanPath(path));
            RegisterHandlers();
            SetupWatcher();
            SetupTreeViewHandlers();
        }

        public FolderVM(LFolder folder)
        {
            domainItem = folder;
            RegisterHandlers();
            SetupWatcher();
            SetupTreeViewHandlers();
        }

        /// <summary>
        /// No folder is assigned here, yet Folder casts DomainItem and SetupTreeViewHandlers reads
        /// Folder.Path outside any try block, so the base must already yield an LFolder for this id
        /// when this constructor runs.
        /// </summary>
        public FolderVM(int id)
        {
            orgID = id;
            RegisterHandlers();
            SetupWatcher();
            SetupTreeViewHandlers();
        }

        /// <summary>
        /// parentOrgID is set before RegisterHandlers because that method subscribes to OrgAdded
        /// changes only when parentOrgID is not -1; swapping these lines would drop the
        /// subscription.
        /// </summary>
        public FolderVM(int id, int pid)
        {
            orgID = id;
            parentOrgID = pid;
            RegisterHandlers();
            SetupWatcher();
            SetupTreeViewHandlers();
        }

        /// <summary>
        /// Organiser add, property, data and delete events come from Domain.Model.LOrganise, and
        /// clipboard changes come from Domain.Model itself.
        /// </summary>
        private void RegisterHandlers()
        {
            orgItemAddedListener = new WeakEventListener<OrgParentItemEventArgs>(LOrganise_orgItemAdded);
            OrgItemAddedManager.AddListener(Domain.Model.LOrganise, orgItemAddedListener);
            orgItemPropertiesChangedListener = new WeakEventListener<OrgItemEventArgs>(LOrganise_orgItemChanged);
            OrgItemPropertiesChangedManager.AddListener(Domain.Model.LOrganise, orgItemPropertiesChangedListener);
            orgItemDataChangedListener = new WeakEventListener<OrgItemEventArgs>(LOrganise_orgItemDataChanged);
            OrgItemDataChangedManager.AddListener(Domain.Model.LOrganise, orgItemDataChangedListener);
            orgItemDeletedListener = new WeakEventListener<OrgItemEventArgs>(LOrganise_orgItemDeleted);
            OrgItemDeletedManager.AddListener(Domain.Model.LOrganise, orgItemDeletedListener);
            clipboardChangedListener = new WeakEventListener<EventArgs>(Model_ClipboardChanged);
            ClipboardChangedManager.AddListener(Domain.Model, clipboardChangedListener);
            // Only folders created with a parent organiser id follow OrgAdded changes.
            if (parentOrgID != -1)
            {
                orgAddedChangedListener = new WeakEventListener<EventArgs>(OrgAdded_OrgAddedChanged);
                OrgAddedChangedManager.AddListener(Domain.Model, orgAddedChangedListener);
            }
        }

        #endregion

        #region IVM Folder Methods

        //convenience property for accessing the dir properties
        //without casting every time
        public LFolder Folder
        {
            // The cast throws InvalidCastException if DomainItem is some other type, and it yields
            // null if DomainItem is null.
            get { return (LFolder)DomainItem; }
        }

        /// <summary>
        /// InitItems creates these three together, and they stay null until Files, Directories or
        /// Items is first read; the watcher handlers test for null to tell whether the contents
        /// were ever loaded.
        /// </summary>
        DynamicSortedObservableCollection<object> files;
        DynamicSortedObservableCollection<object> directories;
        DynamicSortedObservableCollection<object> all;

        /// <summary>
        /// Only all is subscribed to, since every entry added to files or directories is also added
        /// there.
        /// </summary>
        WeakEventListener<NotifyCollectionChangedEventArgs> objectCollectionChangedListener;

        public DynamicSortedObservableCollection<object> Files
        {
            get { InitItems(); return files; }
        }

        public DynamicSortedObservableCollection<object> Directories
        {
            get { InitItems(); return directories; }
        }

        public DynamicSortedObservableCollection<object> Items
        {
            get { InitItems(); return all; }
        }

        //allows for lazy loading of items to compensate for deep folder loading
        private void InitItems()
        {
            // The three are always set together, so this is true only on the first read; after
            // that the collections are reused and only watcher events change them.
            if (files == null || directories == null || all == null)
            {
                files = new DynamicSortedObservableCollection<object>();
                files.Comparer = new DataVMComparer();
                directories = new DynamicSortedObservableCollection<object>();
                directories.Comparer = new DataVMComparer();
                all = new DynamicSortedObservableCollection<object>();
                all.Comparer = new DataVMComparer();
                objectCollectionChangedListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(items_CollectionChanged);
                ObjectCollectionChangedManager.AddListener(all, objectCollectionChangedListener);
                ResetItems();
            }
        }

        /// <summary>
        /// Rebuilds the contents from disk: subdirectories first, then files, each added to its own
        /// list and to all, sorted by DataVMComparer. A child that throws while being wrapped is
        /// logged and skipped. A failure listing the directory, such as access denied, is logged by
        /// the outer catch. If GetFiles fails after the folders were added, those folders stay and
        /// no files appear.
        /// </summary>
        private void ResetItems()
        {
            DirectoryInfo di = Folder.DirInfo;

            directories.Clear();
            files.Clear();
            all.Clear();

            try
            {
                List<FolderVM> tdirs = new List<FolderVM>();
                FolderVM td;
                foreach (DirectoryInfo tdi in di.GetDirectories())
                {
                    try
                    {
                        // Each child FolderVM gets its own watcher and listeners at once but reads
                        // its own contents only when they are first requested, so one load reads a
                        // single level of the disk.
                        td = new FolderVM(tdi.FullName);
                        tdirs.Add(td);
                    }
                    catch (Exception ex) { BlackBox.LLog.ErrorException(ex.Message, ex); }
                }
                foreach (FolderVM tf in tdirs)
                {
                    directories.AddSorted(tf);
                    all.AddSorted(tf);
                }

                List<FileVM> tfiles = new List<FileVM>();
                FileVM tfile;
                foreach (FileInfo tfi in di.GetFiles())
                {
                    try  {
                        tfile = new FileVM(tfi.FullName);
                        tfiles.Add(tfile);
                    }
                    catch (Exception ex) { BlackBox.LLog.ErrorException(ex.Message, ex); }
                }
                foreach (FileVM tf in tfiles)
                {
                    files.AddSorted(tf);
                    all.AddSorted(tf);
                }

                // Raised once more after the fill, on top of the per-change notifications from
                // items_CollectionChanged, so listeners get the final IsExpandable once loading
                // completes.
                if (ExpandableChanged != null)
                    ExpandableChanged(this, new ITreeItemEventArgs(IsExpandable));
            }
            catch (Exception ex) { BlackBox.LLog.ErrorException(ex.Message, ex); }
        }

        #endregion

        #region Filesystem Watcher

        FileSystemWatcher watcher;

        //listeners need to be defined for weak reference memory leak elimination
        WeakEventListener<RenamedEventArgs> watcherRenamedListener;
        WeakEventListener<FileSystemEventArgs> watcherDeletedListener;
        WeakEventListener<FileSystemEventArgs> watcherCreatedListener;

        public FileSystemWatcher Watcher
        {
            get { return watcher; }
        }

        /// <summary>
        /// The watcher comes from FSWatcherFactory and is set up at most once per instance. If the
        /// factory returns null or throws, the failure is logged and the folder gets no live
        /// updates, so its contents stay as first read.
        /// </summary>
        private void SetupWatcher()
        {
            try
            {
                if (watcher == null)
                {
                    watcher = FSWatcherFactory.GetWatcher(Folder.Path);
                    if (watcher != null)
                    {
                        watcher.EnableRaisingEvents = true;
                        //RENAMED is the evratra equivilent of CHANGED
                        watcherRenamedListener = new WeakEventListener<RenamedEventArgs>(watcher_Renamed);
                        WatcherRenamedManager.AddListener(watcher, watcherRenamedListener);
                        watcherDeletedListener = new WeakEventListener<FileSystemEventArgs>(watcher_Deleted);
                        WatcherDeletedManager.AddListener(watcher, watcherDeletedListener);
                        watcherCreatedListener = new WeakEventListener<FileSystemEventArgs>(watcher_Created);
                        WatcherCreatedManager.AddListener(watcher, watcherCreatedListener);
                    }
                }
            }
            catch (Exception ex) { BlackBox.LLog.ErrorException(ex.Message, ex); }
        }

        /// <summary>
        /// Every rename the watcher reports is passed on; Rename acts only when the old path is
        /// this folder's own path.
        /// </summary>
        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                Rename(e.OldFullPath, e.FullPath);
            }
            catch (Exception ex) { BlackBox.LLog.ErrorException(ex.Message, ex); }
        }

        /// <summary>
        /// For a deleted C:\Docs\a.txt the parent part is C:\Docs, which matches a folder at
        /// C:\Docs, so that entry is removed. A root C:\ trims to C:, which matches C:\a.txt. A
        /// path with no backslash makes Substring throw, and the catch logs it.
        /// </summary>
        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                String parentDir = e.FullPath.Substring(0, e.FullPath.LastIndexOf('\\'));
                if (Folder.Path.TrimEnd('\\').Equals(parentDir, StringComparison.InvariantCultureIgnoreCase))
                {
                    Remove(e.FullPath);
                }

                //this allows the master folder icon to change to empty when the last
                //file is deleted
                if (e.FullPath.Equals(Folder.Path, StringComparison.InvariantCultureIgnoreCase))
                {
                    DoPropertyChanged("Icon");
                }
            }
            catch (Exception ex) { BlackBox.LLog.ErrorException(ex.Message, ex); }
        }

        /// <summary>
        /// Mirrors watcher_Deleted: only a direct child of this folder is added, and an event for
        /// the folder itself only refreshes Icon.
        /// </summary>
        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                String parentDir = e.FullPath.Substring(0, e.FullPath.LastIndexOf('\\'));
                if (Folder.Path.TrimEnd('\\').Equals(parentDir, StringComparison.InvariantCultureIgnoreCase))
                {
                    Create(e.FullPath);
                }

                if (e.FullPath.Equals(Folder.Path, StringComparison.InvariantCultureIgnoreCase))
                {
                    DoPropertyChanged("Icon");
                }
            }
            catch (Exception ex) { BlackBox.LLog.ErrorException(ex.Message, ex); }
        }

        /// <summary>
        /// Returns the loaded child whose path equals name, ignoring case, checking files before
        /// folders and trimming trailing backslashes from folder paths. When nothing matches or
        /// nothing is loaded, it returns a fresh object that no collection holds, so the Remove
        /// calls that follow change nothing instead of receiving null.
        /// </summary>
        private object Get(String name)
        {
            if (files != null && directories != null)
            {
                //files first
                for (int i = files.Count - 1; i >= 0; i--)
                    if (((FileVM)files[i]).File.Path.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                        return files[i];
                //then folders
                for (int i = directories.Count - 1; i >= 0; i--)
                    if (((FolderVM)directories[i]).Folder.Path.TrimEnd('\\').Equals(name,
                        StringComparison.InvariantCultureIgnoreCase))
                        return directories[i];
            }
            return new object();
        }

        //it's worth running syncronously to avoid crashing explorer when trying to update
        //from a watcher event without a Dispatcher invoke
        private void Remove(String name)
        {
            Run(() =>
            {
                try
                {
                    // If the contents were never loaded there is nothing to remove; the first read
                    // will list the disk as it is then.
                    if (all != null)
                    {
                        object o = Get(name);
                        // The same object is asked to leave all three collections, whichever of
                        // them hold it, so files and folders need no separate handling.
                        Files.Remove(o);
                        Directories.Remove(o);
                        Items.Remove(o);
                    }
                }
                catch (Exception ex) { BlackBox.LLog.ErrorException(ex.Message, ex); }
            }, System.Windows.Threading.DispatcherPriority.Send);
        }

        private void Create(String name)
        {
            Run(() =>
            {
                try
                {
                    if (all != null)
                    {
                        // The file and folder branches are tested separately against the disk when
                        // this runs, so an entry already deleted again by then is not added.
                        if (File.Exists(name))
                        {
                            bool exists = false;
                            FileVM newFile = new FileVM(name);
                            foreach (object o in Files)
                                if (o is FileVM)
                                {
                                    FileVM existing = (FileVM)o;
                                    // Matching is by ColumnA, the displayed name, ignoring case,
                                    // so an entry already picked up by the first load or by an
                                    // earlier event is not added twice; creating Report.txt while
                                    // REPORT.TXT is listed adds nothing.
                                    if (existing.ColumnA.Equals(newFile.ColumnA, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                            if (!exists)
                            {
                                Files.AddSorted(newFile);
                                Items.AddSorted(newFile);
                            }
                        }

                        if (Directory.Exists(name))
                        {
                            bool exists = false;
                            // The folder branch applies the same duplicate check by displayed
                            // name.
                            FolderVM newFolder = new FolderVM(name);
                            foreach (object o in Directories)
                                if (o is FolderVM)
                                {
                                    FolderVM existing = (FolderVM)o;
                                    if (existing.ColumnA.Equals(newFolder.ColumnA, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                            if (!exists)
                            {
                                Directories.AddSorted(newFolder);
                                Items.AddSorted(newFolder);
                            }
                        }
                    }
                }
                catch (Exception ex) { BlackBox.LLog.ErrorException(ex.Message, ex); }
            }, System.Windows.Threading.DispatcherPriority.Send);
        }

        //allows us to update the tree view item when it's got the exact same
        //url as the item being renamed (it will take care of matching subdirectories on its own)
        private void Rename(String name, String newName)
        {
            // The old path must still contain a backslash after trimming, so a drive root such as
            // C:\ (trimmed to C:) is never renamed. It must also equal this folder's path exactly
            // apart from case, with no trailing-backslash trimming.
            if (name.TrimEnd('\\').Contains('\\') && Folder.Path.Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                BaseVM.ADelegate rename = () =>
                {
                    try
                    {
                        // The domain item is replaced rather than edited, and the organiser record
                        // is updated when one exists. Then DomainItem, the three columns and the
                        // tooltip are announced so bindings read the new path.
                        domainItem = new LFolder(newName);
                        if (OrgItem != null)
                            DataHelper.UpdateOrgItem(OrgItem);
                        DoPropertyChanged("DomainItem");
                        DoPropertyChanged("ColumnA");
                        DoPropertyChanged("ColumnB");
                        DoPropertyChanged("ColumnC");
                        DoPropertyChanged("ToolTip");
                    }
                    catch (Exception ex) { BlackBox.LLog.ErrorException(ex.Message, ex); }
                };
                // This goes through RunImmd with Send priority, not through Run as Remove and
                // Create do.
                RunImmd(rename, System.Windows.Threading.DispatcherPriority.Send);
            }
        }

        #endregion

        #region DataVM Folder Subclass Members

        public override ImageSource Icon
        {
            // Every folder returns the same IconManager folder icon; the Icon notifications from
            // the watcher handlers make bindings read it again.
            get { return IconManager.GetFolderIcon(); }
        }

        public override string ColumnA
        {
            // Trailing backslashes are removed for display, and Create compares this value to spot
            // duplicate entries.
            get { return Folder.Name.TrimEnd('\\'); }
        }

        public override string ColumnB
        {
            get { return Folder.ParentPath; }
        }

        public override string ColumnC
        {
            get
            {
                // Existence is checked on every read, so after the folder is deleted this column
                // shows a message instead of a date; ToShortDateString formats the date in the
                // current culture.
                if (Directory.Exists(Folder.Path))
                    return Folder.LastModified.ToShortDateString();
                else return "(Folder has been deleted)";
            }
        }

        #endregion
        #region Helpers

        /// <summary>
        /// C:\Docs\ becomes C:\Docs, and C:\ or C: becomes C:\. Only a path with no backslash left
        /// gets one appended, so roots keep exactly one separator and other folders none. An empty
        /// string gives \, and null throws.
        /// </summary>
        public static String CleanPath(String path)
        {
            String p = "";
            p = path.TrimEnd('\\');
            if (!p.Contains("\\")) p += "\\";
            return p;
        }

        #endregion

        #region TreeView

        /// <summary>
        /// Both listeners are registered with a null source, so every FolderVM hears every select
        /// and expand request. After that the folder matches itself against the static
        /// currentTreePath: a folder lying on that path is expanded, and the folder equal to it is
        /// selected.
        /// </summary>
        private void SetupTreeViewHandlers()
        {
            selectTreeFolderListener = new WeakEventListener<SelectTreeFolderEventArgs>(FolderVM_SelectTreeFolder);
            SelectTreeFolderManager.AddListener(null, selectTreeFolderListener);

            expandTreeFolderListener = new WeakEventListener<ExpandTreeFolderEventArgs>(FolderVM_ExpandTreeFolder);
            ExpandTreeFolderManager.AddListener(null, expandTreeFolderListener);

            //note: no matter what, we include the seperator in our string and this function 
            //does not, so we add a trailing seperator
            if (currentTreePath.Contains(Folder.Path.ToLower() + "\\"))
                IsTreeExpanded = true;

            if (currentTreePath.Equals(Folder.Path, StringComparison.InvariantCultureIgnoreCase))
                IsTreeSelected = true;
        }

        bool isTreeSelected;
        /// <summary>
        /// Notifies only on an actual change, so setting the same value again raises nothing; this
        /// flag is separate from IsSelected.
        /// </summary>
        public bool IsTreeSelected
        {
            get { return isTreeSelected; }
            set
            {
                if (isTreeSelected != value)
                {
                    isTreeSelected = value;
                    DoPropertyChanged("IsTreeSelected");
                }
            }
        }

        bool isTreeExpanded;
        public bool IsTreeExpanded
        {
            get { return isTreeExpanded; }
            set
            {
                if (isTreeExpanded != value)
                {
                    isTreeExpanded = value;
                    DoPropertyChanged("IsTreeExpanded");
                }
            }
        }

        WeakEventListener<SelectTreeFolderEventArgs> selectTreeFolderListener;

        /// <summary>
        /// Each instance receives every request, and only one whose path matches after trimming
        /// trailing backslashes and ignoring case selects itself; a request for C:\Docs\ selects
        /// the folder at C:\Docs. Requests never clear the flag.
        /// </summary>
        private void FolderVM_SelectTreeFolder(object sender, SelectTreeFolderEventArgs args)
        {
            if (!IsTreeSelected)
            {
                String reqPath = args.Path.TrimEnd('\\');
                String mPath = Folder.Path.TrimEnd('\\');
                if (reqPath.Equals(mPath, StringComparison.InvariantCultureIgnoreCase))
                    IsTreeSelected = true;
            }
        }

        WeakEventListener<ExpandTreeFolderEventArgs> expandTreeFolderListener;

        /// <summary>
        /// Works like the select handler, matching paths the same way and only ever setting the
        /// flag to true.
        /// </summary>
        private void FolderVM_ExpandTreeFolder(object sender, ExpandTreeFolderEventArgs args)
        {
            if (!IsTreeExpanded)
            {
                String reqPath = args.Path.TrimEnd('\\');
                String mPath = Folder.Path.TrimEnd('\\');
                if (reqPath.Equals(mPath, StringComparison.InvariantCultureIgnoreCase))
                    IsTreeExpanded = true;
            }
        }

        static SelectTreeFolder selectTreeFolder;
        /// <summary>
        /// The handler list is static, so subscriptions are shared by all folders and last until
        /// removed, independent of any instance.
        /// </summary>
        public static event SelectTreeFolder SelectTreeFolder
        {
            add { selectTreeFolder += value; }
            remove { selectTreeFolder -= value; }
        }

        static ExpandTreeFolder expandTreeFolder;
        public static event ExpandTreeFolder ExpandTreeFolder
        {
            add { expandTreeFolder += value; }
            remove { expandTreeFolder -= value; }
        }

        /// <summary>
        /// Shared by every instance, and read in the shown code only when each instance is
        /// constructed, in SetupTreeViewHandlers.
        /// </summary>
        static String currentTreePath = "";

        #endregion

        #region ITreeItem Members

        /// <summary>
        /// Fires on every change to all, including each insert during ResetItems, so one load can
        /// raise ExpandableChanged many times.
        /// </summary>
        private void items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (ExpandableChanged != null)
                ExpandableChanged(this, new ITreeItemEventArgs(IsExpandable));
        }

        public bool IsExpandable
        {
            // Reports false until the contents are first read, even for a folder that has children
            // on disk; after that it is true whenever all holds anything.
            get { return all == null ? false : all.Count > 0; }
        }

        public event ExpandableChanged ExpandableChanged;

        bool isExpanded;
        public bool IsExpanded
        {
            get { return isExpanded; }
            // Unlike IsTreeExpanded, this raises ExpandedChanged on every assignment, even when
            // the value is unchanged; the two flags are independent.
            set
            {
                isExpanded = value;
                if (ExpandedChanged != null)
                    ExpandedChanged(this, new ITreeItemEventArgs(IsExpanded));
            }
        }

        public event ExpandedChanged ExpandedChanged;


        public bool IsEnabled
        {
            get { return true; }
        }

        public event EnabledChanged EnabledChanged;

        public bool LevelOverride
        {
            get { return false; }
        }

        public int LevelIncrement
        {
            get { return -1; }
        }

        /// <summary>
        /// A plain property with no change notification, kept apart from IsTreeSelected.
        /// </summary>
        public bool IsSelected { get; set; }

        #endregion
    }
}
