/*
 * Presents one file as a row in the app's lists, wrapping an LFile as its domain item with name,
 * path and last-modified date as columns and a cached icon. Every constructor first registers weak
 * listeners for the organise model's item events and the model's clipboard event, then attaches
 * weak listeners to a file system watcher for the file's path. Watcher events refresh the icon
 * when the file is created or deleted and swap in a new LFile on rename, but only for items
 * without an OrgParent.
 */
using System;
using System.ComponentModel;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using System.IO;
using System.Windows.Media;
using System.Windows;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    class FileVM : DataVM, INotifyPropertyChanged
    {

        public FileVM(string path)
        {

            domainItem = new LFile(path);
            RegisterHandlers();
            SetupWatcher(path);
        }

        public FileVM(LFile file)
        {
            domainItem = file;
            RegisterHandlers();
            SetupWatcher(file.Path);
        }

        /// <summary>
        /// No domainItem is assigned here, so orgID must be set before SetupWatcher reads the path
        /// through File.
        /// </summary>
        public FileVM(int id)
        {
            orgID = id;
            RegisterHandlers();
            SetupWatcher(File.Path);
        }

        public FileVM(int id, int pid)
        {
            // The parent id must be set before RegisterHandlers, because that method only adds the
            // OrgAdded listener when parentOrgID is not -1.
            orgID = id;
            parentOrgID = pid;
            RegisterHandlers();
            SetupWatcher(File.Path);
        }

        /// <summary>
        /// Each listener is kept in a field so it stays reachable for as long as this view model
        /// is.
        /// </summary>
        private WeakEventListener<OrgParentItemEventArgs> orgItemAddedListener;
        private WeakEventListener<OrgItemEventArgs> orgItemPropertiesChangedListener;
        private WeakEventListener<OrgItemEventArgs> orgItemDataChangedListener;
        private WeakEventListener<OrgItemEventArgs> orgItemDeletedListener;
        private WeakEventListener<EventArgs> clipboardChangedListener;
        private WeakEventListener<EventArgs> orgAddedChangedListener;
        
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
            
            // Only items given a parent id other than -1 before this call listen for OrgAdded
            // changes.
            if (parentOrgID != -1)
            {
                orgAddedChangedListener = new WeakEventListener<EventArgs>(OrgAdded_OrgAddedChanged);
                OrgAddedChangedManager.AddListener(Domain.Model, orgAddedChangedListener);
            }
           

        }

        private bool checkForExistence = true;

        /// <summary>
        /// Hides the base member and casts DomainItem to LFile, so a domain item of another type
        /// makes this getter throw.
        /// </summary>
        public new LFile File
        {
            get
            {
                return (LFile)DomainItem;
            }
        }
        
        public bool CheckForExistence
        {
            get
            {
                return checkForExistence;
            }
            set
            {
                checkForExistence = value;
            }
        }
     
		private ImageSource icon;
		public override ImageSource Icon
		{
			get
			{
				// The icon is looked up on first read and cached until the file is created or deleted.
				if (icon == null)
				{
					icon = IconManager.GetFileIcon(File.Path, false);

				}
				return icon;
			}

		}
    
		public override string ColumnA
		{
			get
			{
				return File.Name;
			}

        }

		public override string ColumnB
		{
			get
			{
				return File.Path;
			}
        }

        public override string ColumnC
        {
            get
            {
                // ToShortDateString formats with the current culture, so the column text depends
                // on the user's settings.
                return File.LastModified.ToShortDateString();
            }
        }




		
        private FileSystemWatcher watcher;
		public FileSystemWatcher Watcher
		{
			get
			{
				return watcher;
			}
		}


        private WeakEventListener<RenamedEventArgs> watcherRenamedListener;
        private WeakEventListener<FileSystemEventArgs> watcherDeletedListener;
        private WeakEventListener<FileSystemEventArgs> watcherCreatedListener;
        
        void SetupWatcher(string path)
		{
			try
			{
					// The factory may return null, in which case no file events are handled; any
					// exception here is logged rather than thrown, so construction still
					// completes.
					watcher = FSWatcherFactory.GetWatcher(path);
				if (watcher != null)
				{
					watcher.EnableRaisingEvents = true;

					watcherRenamedListener = new WeakEventListener<RenamedEventArgs>(watcher_Renamed);
					WatcherRenamedManager.AddListener(watcher, watcherRenamedListener);

					watcherDeletedListener = new WeakEventListener<FileSystemEventArgs>(watcher_Deleted);
					WatcherDeletedManager.AddListener(watcher, watcherDeletedListener);

					watcherCreatedListener = new WeakEventListener<FileSystemEventArgs>(watcher_Created);
					WatcherCreatedManager.AddListener(watcher, watcherCreatedListener);
					
				}
			}
			catch (Exception ex)
			{
				LLog.ErrorException(ex.Message, ex);
			}
		}

		void watcher_Created(object sender, FileSystemEventArgs e)
		{
			try
			{
                // Items placed under an OrgParent ignore watcher events entirely.
                if (this.OrgParent != null)
                    return;

               

                // Paths are compared ignoring case, so an event for "C:\Docs\a.txt" matches a
                // stored "c:\docs\A.TXT".
                if (e.FullPath.Equals(File.Path, StringComparison.InvariantCultureIgnoreCase))
				{
					

					// The cached icon is dropped and "Icon" raised, so bindings read it again after
					// the file appears on disk.
					icon = null;
					DoPropertyChanged("Icon");


				}
			}
			catch (Exception ex)
			{
				LLog.ErrorException(ex.Message, ex);
			}
		}

		/// <summary>
		/// A deletion clears the cached icon in the same way as a creation, so the next read of
		/// Icon looks it up again.
		/// </summary>
		void watcher_Deleted(object sender, FileSystemEventArgs e)
		{
			try
			{

                if (this.OrgParent != null)
                    return;
                if (e.FullPath.Equals(File.Path, StringComparison.InvariantCultureIgnoreCase))
				{
					icon = null;
					DoPropertyChanged("Icon");

				}
			}
			catch (Exception ex)
			{
				LLog.ErrorException(ex.Message, ex);
			}
		}

		void watcher_Renamed(object sender, RenamedEventArgs e)
		{
			try
			{

                if (this.OrgParent != null)
                    return;

                // The event is matched against the old path, since File still holds the name from
                // before the rename.
                if (File.Path.Equals(e.OldFullPath, StringComparison.InvariantCultureIgnoreCase))
				{
					

                    // A new LFile is built from the new path rather than changing the existing
                    // one.
                    domainItem = new LFile(e.FullPath);

					if (OrgItem != null)
					{
						// A linked org item is updated so its stored data follows the new file
						// path.
						DataHelper.UpdateOrgItem(OrgItem);
					}

					// Every value derived from the file is raised, so bindings reread the name,
					// path, date and tooltip; the cached icon is kept.
					DoPropertyChanged("DomainItem");
					DoPropertyChanged("ColumnA");
					DoPropertyChanged("ColumnB");
					DoPropertyChanged("ColumnC");
					DoPropertyChanged("ToolTip");

				}
			}
			catch (Exception ex)
			{
				LLog.ErrorException(ex.Message, ex);
			}
		}

    }
}
