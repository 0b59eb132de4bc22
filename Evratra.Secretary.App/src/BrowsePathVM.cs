/*
 * Serves a collection of browse groups as the root of a tree model and drops a group when its path
 * is reported deleted on disk. The constructor records each group's path in lower case and hooks a
 * file system watcher on the first group's path. The deletion handler matches the deleted path
 * against that list and, on the application dispatcher, removes the matching group and retargets
 * the tracked collection. GetChildren and HasChildren answer the tree from the same collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Threading;
using System.Windows;
using System.Collections.ObjectModel;
using Evratra.Secretary.TreeListView.Tree;
using System.ComponentModel;
using Evratra.Secretary.Common;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    class SubPath
    {
        public string ParentPath { get; set; }
        public List<string> Paths { get; set; }

        public SubPath(string parentPath, List<string> paths)
        {
            this.ParentPath = parentPath;
            this.Paths = paths;
        }
    }
    

    class BrowsePathVM : ITreeModel, INotifyPropertyChanged
    {
        FileSystemWatcher fsw;
        WeakEventListener<FileSystemEventArgs> watcherDeletedListener;

        #region Read Only Private Fields
        private List<string> paths = new List<string>();
        private ObservableCollection<object> col = new ObservableCollection<object>();
        #endregion

        #region Read/Write Private Fields
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Read/Write Private Fields

        public BrowsePathVM(ObservableCollection<object> col)
        {
            // Keeps the caller's collection rather than copying it, so removals in fsw_Deleted
            // change the caller's collection as well.
            this.col = col;
            // Every item must be a BrowseGroupVM; any other item makes this cast throw out of the
            // constructor, since it lies outside the try.
            foreach (BrowseGroupVM b in col)
            {
                // Paths are stored in lower case so the deletion check ignores case, e.g. C:\Docs
                // and c:\docs match.
                paths.Add(b.Path.ToLower());
            }
            try
            {
                // With an empty collection, col[0] throws here; the exception is logged and no
                // watcher is set up.
                fsw = FSWatcherFactory.GetWatcher(((BrowseGroupVM)col[0]).Path);
                watcherDeletedListener = new WeakEventListener<FileSystemEventArgs>(fsw_Deleted);
                WatcherDeletedManager.AddListener(fsw, watcherDeletedListener);
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        void fsw_Deleted(object sender, FileSystemEventArgs e)
        {
            string path = e.FullPath.ToLower();
 
            //check if it contains, chances are that it doesnt contains, for when other folders or files are deleted or renamed.
            if (paths.Contains(path))
            {
                // The removal runs on the application dispatcher through RunImmd, which blocks the
                // watcher's thread until it finishes.
                RunImmd(delegate
                {
                    try
                    {
                        // Walks from the end so RemoveAt does not shift indexes still to be
                        // visited; the break stops after the first match, so only one group goes
                        // per event.
                        for (int i = Col.Count - 1; i >= 0; i--)
                        {
                            BrowseGroupVM b = (BrowseGroupVM)Col[i];
                            if (b.Path.ToLower() == path)
                            {
                                // paths and Col lose the entry together, so a later event for the
                                // same path fails the Contains check and is ignored.
                                paths.Remove(path);
                                Col.RemoveAt(i);
                                // Index 0 is left out of the context update, so removing the first
                                // group does not retarget the tracked collection. Otherwise the
                                // unit before the deleted one becomes the shown folder.
                                if (i > 0)
                                {//i'm avoiding updating where i'm showing archives, as it'll looks ugly. eg graphical.
                                    //update the tracked context
                                    Domain.Model.TrackedContext = null;

                                    Domain.Model.TrackedCollection = ((BrowseGroupVM)Col[i - 1]).Folder;
                                }
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LLog.ErrorException(ex.Message, ex);
                    }
                },
                    DispatcherPriority.Background);
            }
        }

        public ObservableCollection<object> Col
        {
            get { return col; }
        }

        #region ITreeModel Members

        public System.Collections.IEnumerable GetChildren(object parent)
        {
            // A null parent means the root, which is the group collection itself; items other than
            // VisualGroupVM get a new empty collection on each call.
            if (parent == null)
                return col;
            else if (parent is VisualGroupVM)
                return ((VisualGroupVM)parent).Items;
            else return new ObservableCollection<object>();
        }

        public bool HasChildren(object parent)
        {
            if (parent == null)
                return col.Count > 0;
            else
                return (parent is VisualGroupVM && ((VisualGroupVM)parent).Items.Count > 0);
        }

        #endregion

        protected delegate void ADelegate();

        protected void Run(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;

            if (dispatcher.CheckAccess())
            {
                // Both branches queue the delegate with BeginInvoke, so it runs later at the given
                // priority whichever thread calls.
                dispatcher.BeginInvoke(priority, d);
            }
            else
            {
                dispatcher.BeginInvoke(priority, d);
            }
        }

        protected void RunImmd(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;

            if (dispatcher.CheckAccess())
            {
                // Dispatcher.Invoke returns only after the delegate has run, unlike Run.
                dispatcher.Invoke(priority, d);
            }
            else
            {
                dispatcher.Invoke(priority, d);
            }
        }
    }
}
