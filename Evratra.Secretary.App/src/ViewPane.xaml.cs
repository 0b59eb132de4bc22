/*
 * Shows files and mails in a row of tabs: the tab at index 0 follows the model's tracked document,
 * and the other tabs keep pinned documents. Model events, drops, the bin, history and restored
 * state all put documents into tabs, and LoadTab then fills the details, the where text, the
 * organiser path, the view and, for the first tab only, the history buttons. File watchers and
 * organiser events record recent deletions and removals in two static lists, which later text
 * checks to add "just deleted" or "just removed". A find box searches the shown view, and
 * SaveState and RestoreState keep the tabs, selection and details toggle across runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Search;
using Evratra.Secretary.UTMod;
namespace Evratra.Secretary.App
{
    public partial class ViewPane : Pane, IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every pane. It holds each watcher already given handlers. The
        /// Contains check in CreateWatcher keeps a watcher from getting the same three handlers
        /// twice when FSWatcherFactory hands it out again for another file. A null watcher is
        /// stored once and gets no handlers.
        /// </summary>
        private static List<Object> watchers = new List<Object>();
        /// <summary>
        /// Static keys of the form "parentID-itemID" for organiser links that were just removed,
        /// for example "12-40". HandleOrgItemRemoved adds a key and HandleOrgItemAdded drops it.
        /// While a key is present, SetOrgContext adds " (just removed)" to the organiser text of
        /// the matching tab.
        /// </summary>
        private static List<string> deleteOrgID = new List<string>();
        /// <summary>
        /// Static lower-cased full paths that watchers reported as deleted. A path can be a folder
        /// that held the shown file. HandlePathDeleted adds entries and HandlePathCreated removes
        /// them. SetDetails uses them to keep the details of a missing file on screen with a "just
        /// deleted" mark.
        /// </summary>
        private static List<string> deleteFileName = new List<string>();
        /// <summary>
        /// The tab-name element that last got a left button press. A release opens the document
        /// only when it lands on this same element. A context menu or a tab move clears it, so a
        /// right-click or a drag never opens the document.
        /// </summary>
        private Object lastMouseDown;
        
        /// <summary>
        /// Press position relative to the pressed element. Tab_StartDrag measures the mouse
        /// movement from this point.
        /// </summary>
        private Point startPT;
        /// <summary>
        /// The tab that got the last press. Tab_StartDrag and Tab_MouseEnter only act on this tab.
        /// </summary>
        private DocDataVM dragtab;
        /// <summary>
        /// Index of the dragged tab, kept up to date as Tab_MouseEnter moves it. It starts at -1,
        /// and a value of 0 or less never starts a move, so the first tab can't be dragged.
        /// </summary>
        private int curDragPos = -1;

        /// <summary>
        /// The first entry is the tracking tab that CreateFirstTab makes on demand. Every later
        /// entry is a pinned tab. Search and limit checks treat index 0 apart from the rest.
        /// </summary>
        private ObservableCollection<DocDataVM> tabs = new ObservableCollection<DocDataVM>();
        /// <summary>
        /// Copies of closed tabs, with data and context but no view manager. Restoring one loads
        /// its document into the first tab.
        /// </summary>
        private ObservableCollection<DocDataVM> binTabs = new ObservableCollection<DocDataVM>();
        private ContextMenu binMenu;

        /// <summary>
        /// Backs the organiser combo box and its text. SetOrgContext and RenameOrgContext fill it
        /// from the tab's organiser item.
        /// </summary>
        private OrgLocVM olvm = new OrgLocVM();
        private string cmboxoldtext;

        /// <summary>
        /// Created in InitWhere. SetContext sets its DisplayStr from the shown tab's context.
        /// </summary>
        private WhereVM whereVM;

        /// <summary>
        /// History of the first tab only. LoadTab binds the back and forward buttons to it only
        /// while the first tab is shown.
        /// </summary>
        private HistoryVM<DocViewHistory> historyTabs = new HistoryVM<DocViewHistory>();

        /// <summary>
        /// Background thread that animates dots in SearchCountText while the view still reports a
        /// search count of -1.
        /// </summary>
        private Thread findProgress;
        /// <summary>
        /// Stops findProgress: it ends at its next step once this is cancelled.
        /// </summary>
        private CancellationTokenSource findProgressStop = new CancellationTokenSource();
        private FindTextTip findTextTip;

        /// <summary>
        /// 0 while the details row is shown, 1 while it is hidden. SaveState stores it as a bool.
        /// </summary>
        private int detailsState;

        /// <summary>
        /// Order matters. InitPane runs CreatePaneFocus before InitWhere reads panefocus.State.
        /// InitWhere and InitFindText must run before RestoreState, because RestoreState calls
        /// LoadTab, and LoadTab uses whereVM through SetContext and findTextTip through LoadFile.
        /// </summary>
        public ViewPane()
        {
            InitializeComponent();
            InitModel();
            InitPane();
            InitFixedPane();
            InitTabs();
            InitAddToGroup();
            InitBin();
            InitWorkOrganiser();
            InitWhere();
            InitHistory();
            InitFindText();
            InitDetails();
            InitFileView();
            RestoreState();
        }

        /// <summary>
        /// With no Domain.Model the pane registers nothing and never hears about tracked documents
        /// or organiser changes. Otherwise it registers as the model's ViewPane and subscribes to
        /// the model's document and organiser events.
        /// </summary>
        private void InitModel()
        {
            if (Domain.Model != null)
            {
                Domain.Model.ViewPane = this;

                Domain.Model.TrackedDocumentChanged += new TrackedDocumentChanged(Model_DocumentChanged);
                Domain.Model.DocumentNewTabEvent += new DocumentNewTab(Model_DocumentNewTab);
                Domain.Model.DocumentNewTabsEvent += new DocumentNewTabs(Model_DocumentNewTabsEvent);

                Domain.Model.LOrganise.orgItemRemoved += new Organise.OrgItemRemoved(LOrganise_orgItemRemoved);
                Domain.Model.LOrganise.orgItemAdded += new Organise.OrgItemAdded(LOrganise_orgItemAdded);
            }
        }

        /// <summary>
        /// Loads the newly tracked document into the first tab. The work is handed to Run at Send
        /// priority. Errors are logged and not rethrown.
        /// </summary>
        private void Model_DocumentChanged(Object sender, TrackedDocumentEventArgs args)
        {
            Run(new ADelegate(delegate()
            {
                try
                {

                    IDataDisplayContext c = (IDataDisplayContext)Domain.Model.TrackedContext;

                    CreateFirstTab();

                    // Both sides are typed Object, so == compares references. Only the same
                    // document object counts as unchanged. In that case the view is not reloaded
                    // and no history entry is added; any other object reloads and records history.
                    bool sameAsFirst = (tabs[0].DataVM.DomainItem == args.Document);

                    SetTabData(tabs[0], args.Document, c);
                    LoadTab(tabs[0], !sameAsFirst, !sameAsFirst);

                    // Only file documents are watched. ColumnB is passed as the path, and
                    // CreateWatcher ignores it unless a file exists there.
                    if (tabs[0].DataVM is FileVM)
                    {
                        CreateWatcher(tabs[0].DataVM.ColumnB);
                    }
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// The document argument is not used. The new tab pins whatever the first tab is showing.
        /// </summary>
        private void Model_DocumentNewTab(Object document)
        {
            CreateNewTab();
        }

        /// <summary>
        /// Opens each document as a pinned tab. The contexts list is matched by position through
        /// IndexOf, so a repeated object gets the context of its first occurrence.
        /// </summary>
        private void Model_DocumentNewTabsEvent(List<Object> documents, List<Object> contexts)
        {
            if (documents != null)
            {
                CreateFirstTab();
                foreach (object o in documents)
                {
                    if (o is LFile)
                    {
                        LFile file = (LFile)o;
                        // Files missing on disk are skipped silently. Mails are added without a
                        // disk check.
                        if (File.Exists(file.Path))
                        {
                            // Count includes the first tab, so up to 21 tabs can exist. With 21
                            // tabs the next document shows the warning and the loop stops, leaving
                            // any remaining documents unopened.
                            if (tabs.Count > 20)
                            {
                                System.Windows.Forms.MessageBox.Show("Number of added tabs is limited to 20", "Warning",
                                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                                     System.Windows.Forms.MessageBoxIcon.Information);
                                break;
                            }
                            // ContainsTab compares only pinned tabs, so a document already shown
                            // in the first tab still gets its own pinned tab.
                            if (!ContainsTab(file))
                            {
                                AddTab(file, (IDataDisplayContext)contexts[documents.IndexOf(o)]);
                            }
                        }
                    }
                    if (o is LMail)
                    {
                        LMail mail = (LMail)o;
                        if (tabs.Count > 20)
                        {
                            System.Windows.Forms.MessageBox.Show("Number of added tabs is limited to 20", "Warning",
                                                                 System.Windows.Forms.MessageBoxButtons.OK,
                                                                 System.Windows.Forms.MessageBoxIcon.Information);
                            break;
                        }
                        if (!ContainsTab(mail))
                        {
                            AddTab(mail, (IDataDisplayContext)contexts[documents.IndexOf(o)]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Watcher events arrive on the watcher's own thread. These three handlers only pass the
        /// paths on, and the Handle methods send UI changes through RunImmd.
        /// </summary>
        private void watcher_Created(Object sender, FileSystemEventArgs e)
        {
            HandlePathCreated(e.FullPath);
        }

        private void watcher_Renamed(Object sender, RenamedEventArgs e)
        {
            HandleFileRenamed(e.OldFullPath, e.FullPath);
        }

        private void watcher_Deleted(Object sender, FileSystemEventArgs e)
        {
            HandlePathDeleted(e.FullPath);
        }

        private void LOrganise_orgItemAdded(Object sender, Organise.OrgParentItemEventArgs args)
        {
            OrgItem item = args.Item;
            OrgItem parent = args.Parent;

            HandleOrgItemAdded(parent, item);
        }

        private void LOrganise_orgItemRemoved(Object sender, Organise.OrgParentItemEventArgs args)
        {
            OrgItem item = args.Item;
            OrgItem parent = args.Parent;

            HandleOrgItemRemoved(parent, item);
        }

        /// <summary>
        /// Only existing files get a watcher. The factory may return a watcher shared with other
        /// paths, which is why membership in the static list is checked before handlers are
        /// attached.
        /// </summary>
        private void CreateWatcher(string path)
        {
            if (File.Exists(path))
            {
                FileSystemWatcher watcher = FSWatcherFactory.GetWatcher(path);
                if (!watchers.Contains(watcher))
                {
                    watchers.Add(watcher);
                    if (watcher != null)
                    {
                        watcher.EnableRaisingEvents = true;
                        watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
                        watcher.Created += new FileSystemEventHandler(watcher_Created);
                        watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
                    }
                }
            }
        }

        /// <summary>
        /// A path created again can undo a "just deleted" mark. The path may be the file itself or
        /// a folder above it: re-creating "C:\docs" while "C:\docs\a.txt" is shown and exists again
        /// restores the plain location text.
        /// </summary>
        private void HandlePathCreated(string path)
        {
            ADelegate fl = null;
            try
            {
                // && binds tighter than ||. The test passes for a selected file tab under the
                // created path whose file exists, or for any path still recorded as deleted. This
                // test runs on the calling thread; the changes below run through RunImmd.
                if (this.GetSelectedTab().DataVM is FileVM
                    && this.GetSelectedTab().DataVM.ColumnB.StartsWith(path, StringComparison.InvariantCultureIgnoreCase) 
                    && File.Exists(this.GetSelectedTab().DataVM.ColumnB)
                    || deleteFileName.Contains(path.ToLower()))
                {
                    if (fl == null)
                    {
                        fl = new ADelegate(delegate()
                        {
                            try
                            {
                                if (this.GetSelectedTab().DataVM is FileVM
                                    && this.GetSelectedTab().DataVM.ColumnB.StartsWith(path, StringComparison.InvariantCultureIgnoreCase)
                                    && File.Exists(this.GetSelectedTab().DataVM.ColumnB))
                                {
                                    // Rewriting Location.Text with the bare path drops the " (just
                                    // deleted)" suffix that HandlePathDeleted appended.
                                    this.Location.Text = this.GetSelectedTab().DataVM.ColumnB;
                                    deleteFileName.Remove(this.GetSelectedTab().DataVM.ColumnB.ToLower());
                                }
                                // The created path itself is removed separately from the tab's
                                // path, because a folder and the file under it are recorded as two
                                // entries.
                                if (deleteFileName.Contains(path.ToLower()))
                                {
                                    deleteFileName.Remove(path.ToLower());
                                }
                            }
                            catch (Exception ex)
                            {
                                LLog.ErrorException(ex.Message, ex);
                            }
                        });
                    }
                    RunImmd(fl, DispatcherPriority.Send);
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Only a rename whose new full path equals the selected file tab's path, ignoring case,
        /// matters. That is a file moved back into the shown location, so the location text is
        /// reset to that path.
        /// </summary>
        private void HandleFileRenamed(string path, string newpath)
        {
            ADelegate fl = null;
            try
            {
                if (this.GetSelectedTab().DataVM is FileVM && this.GetSelectedTab().DataVM.ColumnB.Equals(newpath, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (fl == null)
                    {
                        fl = new ADelegate(delegate()
                        {
                            try
                            {
                                this.Location.Text = newpath;
                            }
                            catch (Exception ex)
                            {
                                LLog.ErrorException(ex.Message, ex);
                            }
                        });
                    }
                    RunImmd(fl, DispatcherPriority.Send);
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The delegate always runs. It marks the shown file when it sat at or under the deleted
        /// path and is now gone, and it always records the deleted path. Deleting folder "C:\docs"
        /// while "C:\docs\a.txt" is shown records both "c:\docs\a.txt" and "c:\docs".
        /// </summary>
        private void HandlePathDeleted(string path)
        {
            ADelegate fd = null;
            try
            {
                if (fd == null)
                {
                    fd = new ADelegate(delegate()
                    {
                        try
                        {
                            if (this.GetSelectedTab().DataVM is FileVM
                                && this.GetSelectedTab().DataVM.ColumnB.StartsWith(path, StringComparison.InvariantCultureIgnoreCase)
                                && !File.Exists(this.GetSelectedTab().DataVM.ColumnB))
                            {
                                if (!deleteFileName.Contains(this.GetSelectedTab().DataVM.ColumnB.ToLower()))
                                {
                                    deleteFileName.Add(this.GetSelectedTab().DataVM.ColumnB.ToLower());
                                }
                                // The Where button is hidden, since the location it would show no
                                // longer exists.
                                Location.Text += " (just deleted)";
                                btnWhere.Visibility = Visibility.Collapsed;
                            }
                            if (!deleteFileName.Contains(path.ToLower()))
                            {
                                deleteFileName.Add(path.ToLower());
                            }
                        }
                        catch (Exception ex)
                        {
                            LLog.ErrorException(ex.Message, ex);
                        }
                    });
                }
                RunImmd(fd, DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Handles a link added back in the organiser. Groups and items whose data contains
        /// "FOLDER" in any case are ignored. With no selected tab the method returns before
        /// recording anything.
        /// </summary>
        private void HandleOrgItemAdded(OrgItem parent, OrgItem item)
        {
            try
            {
                if (item.Type == OrgType.Group || item.Data.ToUpper().Contains("FOLDER"))
                {
                    return;
                }
                DocDataVM tab = this.GetSelectedTab();
                if (tab == null)
                {
                    return;
                }
                // The key joins the parent ID and item ID with a dash, for example parent 12 and
                // item 40 give "12-40". HandleOrgItemRemoved and the organiser branch of
                // SetOrgContext use the same format.
                string orglistid = parent.ID + "-" + item.ID;
                if (deleteOrgID.Contains(orglistid))
                {
                    // This list update and the refresh below go to Run in this order at the same
                    // Background priority. The rebuilt organiser text then no longer finds the key
                    // and loses " (just removed)".
                    Run(new ADelegate(delegate()
                    {
                        try
                        {
                            deleteOrgID.Remove(orglistid);
                        }
                        catch (Exception ex)
                        {
                            LLog.ErrorException(ex.Message, ex);
                        }
                    }), DispatcherPriority.Background);
                }
                // Only the selected tab is refreshed, and only when its organiser item has the
                // same ID. Other tabs pick up the change the next time LoadTab runs for them.
                if (tab.DataVM.OrgItem != null)
                {
                    if (tab.DataVM.OrgItem.ID == item.ID)
                    {
                        Run(new ADelegate(delegate()
                        {
                            try
                            {
                                this.SetOrgContext(tab);
                            }
                            catch (Exception ex)
                            {
                                LLog.ErrorException(ex.Message, ex);
                            }
                        }), DispatcherPriority.Background);
                    }
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Mirror of HandleOrgItemAdded. It records the removed link's key, then rebuilds the
        /// selected tab's organiser text so the " (just removed)" mark appears. Groups, folders and
        /// the no-selection case are skipped in the same way.
        /// </summary>
        private void HandleOrgItemRemoved(OrgItem parent, OrgItem item)
        {
            try
            {
                if (item.Type == OrgType.Group || item.Data.ToUpper().Contains("FOLDER"))
                {
                    return;
                }
                DocDataVM tab = this.GetSelectedTab();
                if (tab == null)
                {
                    return;
                }
                string orglistid = parent.ID + "-" + item.ID;
                if (!deleteOrgID.Contains(orglistid))
                {
                    Run(new ADelegate(delegate()
                    {
                        try
                        {
                            deleteOrgID.Add(orglistid);
                        }
                        catch (Exception ex)
                        {
                            LLog.ErrorException(ex.Message, ex);
                        }
                    }), DispatcherPriority.Background);
                }
                if (tab.DataVM.OrgItem != null)
                {
                    if (tab.DataVM.OrgItem.ID == item.ID)
                    {
                        Run(new ADelegate(delegate()
                        {
                            try
                            {
                                this.SetOrgContext(tab);
                            }
                            catch (Exception ex)
                            {
                                LLog.ErrorException(ex.Message, ex);
                            }
                        }), DispatcherPriority.Background);
                    }
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Registers this pane's focus state under the name "InView", which the focus calls below
        /// refer to.
        /// </summary>
        private void InitPane()
        {
            this.CreatePaneFocus("InView");
        }

        /// <summary>
        /// Makes this pane the focused one. It clears its relation, defocuses every element,
        /// focuses "InView", moves keyboard focus to the neutral DeFocusElement and empties the
        /// model's float context, in that order.
        /// </summary>
        private void SetPaneFocused()
        {
            Evratra.Secretary.App.PaneFocus.SetRelation(null, "InView");
            Evratra.Secretary.App.PaneFocus.DefocusAllElements();
            Evratra.Secretary.App.PaneFocus.Focus("InView");
            Keyboard.Focus(Evratra.Secretary.App.PaneFocus.DeFocusElement);
            Domain.Model.FloatContext.SetEmpty();
        }

        /// <summary>
        /// Hands focus back to the parent pane state when there is one and clears this pane's
        /// relation. With no parent it does nothing.
        /// </summary>
        private void SetPaneNoneSecondary()
        {
            if (this.panefocus.State.Parent != null)
            {
                PaneState parent = this.panefocus.State.Parent;
                Evratra.Secretary.App.PaneFocus.DefocusAllElements();
                Evratra.Secretary.App.PaneFocus.Focus(parent.Name);
                Evratra.Secretary.App.PaneFocus.SetRelation(null, "InView");
                Keyboard.Focus(Evratra.Secretary.App.PaneFocus.DeFocusElement);
            }
        }

        private void InitTabs()
        {
            this.viewtabs.ItemsSource = tabs;
            this.viewtabs.DataContext = tabs;
        }

        /// <summary>
        /// Pins the first tab's document. The find tip is closed first so it does not stay over the
        /// old view.
        /// </summary>
        private void Tabs_AddTab(object sender, MouseButtonEventArgs e)
        {
            this.findTextTip.Close();
            UsageTracker.AddStat(LSStats.inviewTabsAdd);
            CreateNewTab();
        }

        /// <summary>
        /// A click on the tab already selected is left unhandled and does nothing here. A click on
        /// another tab is marked handled and selected, loading its file only if it was deferred.
        /// </summary>
        private void Tabs_SelectTab(object sender, MouseButtonEventArgs e)
        {
            DocDataVM dvm = (DocDataVM)(((FrameworkElement)sender).DataContext);
            if (!dvm.IsSelected)
            {
                this.findTextTip.Close();
                UsageTracker.AddStat(LSStats.inviewTabsSelect);
                e.Handled = true;
                SelectTab(dvm, false);
            }
        }

        /// <summary>
        /// The first tab is never removed: its document goes to the bin and the tab is emptied. A
        /// pinned tab is closed, binned and removed, and a neighbour takes the selection when it
        /// was selected.
        /// </summary>
        private void Tabs_CloseTab(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.inviewTabsClose);
            DocDataVM dvm = (DocDataVM)(((FrameworkElement)sender).DataContext);
            bool isSel = dvm.IsSelected;
            if (dvm == tabs[0])
            {
                this.findTextTip.Close();
                if (isSel)
                {
                    // When the closed first tab was selected, focus is handed back to the parent
                    // pane before the deferred work runs.
                    SetPaneNoneSecondary();
                }
                // The first-tab reset waits 400 ms on a background thread, then runs on the UI
                // thread through RunImmd at Background priority. When the tab was selected it is
                // loaded again with a file load and no history, showing the emptied tab.
                ThreadStart t = new ThreadStart(delegate()
                    {
                        Thread.Sleep(400);
                        RunImmd(new ADelegate(delegate()
                        {
                            try
                            {
                                AddToBin(dvm);
                                EmptyFirstTab();
                                if (tabs[0].ViewManager != null)
                                {
                                    tabs[0].CloseView();
                                }
                                if (isSel)
                                {
                                    LoadTab(dvm, true, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                LLog.ErrorException(ex.Message, ex);
                            }
                        }), DispatcherPriority.Background);
                    });
                new Thread(t) { IsBackground = true, Priority = ThreadPriority.BelowNormal }.Start();
            }
            else
            {
                int ind = tabs.IndexOf(dvm);
                // When the closed tab is the one shown, the host child is detached before its view
                // is closed; another tab's view stays in the host.
                if (isSel) this.viewhost.Child = null;
                // The first tab loses its same-as-pinned flag when the closed tab showed the same
                // document.
                if (tabs[0].DataVM != null && !(tabs[0].DataVM is EmptyVM) && dvm.DataVM.DomainItem.Equals(tabs[0].DataVM.DomainItem))
                {
                    tabs[0].IsSameFirsttab = false;
                }
                dvm.CloseView();
                AddToBin(dvm);
                tabs.Remove(dvm);
                if (tabs.Count > 0)
                {
                    // The tab that slides into the closed index is selected, or the last tab when
                    // the closed one was last. With tabs [first, A, B, C], closing selected B
                    // selects C; closing selected C selects B.
                    if (isSel)
                    {
                        if (tabs.Count > ind)
                        {
                            tabs[ind].IsSelected = true;
                            LoadTab(tabs[ind], true, false);
                        }
                        else
                        {
                            tabs[tabs.Count - 1].IsSelected = true;
                            LoadTab(tabs[tabs.Count - 1], true, false);
                        }
                        SetPaneFocused();
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only existing files are opened, so dropped folders and other data are skipped. Files
        /// already pinned are not added again. The tab limit check returns on the first file over
        /// the limit, so later files in the drop are not opened.
        /// </summary>
        private void viewtabs_Drop(object sender, DragEventArgs e)
        {
            string[] list = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (list != null)
            {
                UsageTracker.AddStat(LSStats.inviewTabsDrop);
                this.CreateFirstTab();
                foreach (string f in list)
                {
                    if (File.Exists(f))
                    {
                        if (tabs.Count > 20)
                        {
                            System.Windows.Forms.MessageBox.Show("Number of added tabs is limited to 20", "Warning",
                                                                 System.Windows.Forms.MessageBoxButtons.OK,
                                                                 System.Windows.Forms.MessageBoxIcon.Information);
                            return;
                        }
                        LFile file = new LFile(f);
                        if (!ContainsTab(file))
                        {
                            AddTab(file, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The tab menu is shown only when the click landed on an element bound to a tab. Empty
        /// tabs get an empty item list. Clearing lastMouseDown stops the release that follows from
        /// opening the document.
        /// </summary>
        private void viewtabs_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            lastMouseDown = null;
            if (e.OriginalSource is FrameworkElement && (((FrameworkElement)e.OriginalSource).DataContext is DocDataVM))
            {
                cm.Visibility = Visibility.Visible;
                DocDataVM dvm = (DocDataVM)((FrameworkElement)e.OriginalSource).DataContext;
                if (dvm != null && dvm.DataVM != null && !(dvm.DataVM is EmptyVM))
                {
                    cm.SetInViewItems(new List<Object>() { dvm.DataVM });
                }
                else
                {
                    cm.SetInViewItems(new List<Object>() { });
                }
            }
            else
            {
                cm.Visibility = Visibility.Collapsed;
            }
        }

        private void viewtabs_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            lastMouseDown = null;
        }

        /// <summary>
        /// Opens the document in the shell only when the press and release hit the same name
        /// element with no menu or tab move in between.
        /// </summary>
        private void tabfname_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (lastMouseDown == sender)
            {
                DocDataVM dvm = (DocDataVM)(((FrameworkElement)sender).DataContext);
                DataShellUtils.Open(dvm.DataVM.DomainItem);
                lastMouseDown = null;
            }
        }

        private void tabfname_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            lastMouseDown = sender;
        }

        /// <summary>
        /// The grid's menu always acts on the selected tab, not on the element clicked.
        /// </summary>
        private void viewtabsGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            lastMouseDown = null;
            DocDataVM dvm = GetSelectedTab();
            if (dvm != null && dvm.DataVM != null && !(dvm.DataVM is EmptyVM))
            {
                gcm.SetInViewItems(new List<Object>() { dvm.DataVM });
            }
            else
            {
                gcm.SetInViewItems(new List<Object>() { });
            }
        }

        /// <summary>
        /// Records which tab was pressed, its index and the press position, for Tab_StartDrag and
        /// Tab_MouseEnter.
        /// </summary>
        private void Tab_StartPossibleDrag(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement el = e.Source as FrameworkElement;
            DocDataVM tab = (DocDataVM)el.DataContext;
            curDragPos = tabs.IndexOf(tab);
            startPT = e.GetPosition((IInputElement)sender);
            dragtab = tab;
        }

        /// <summary>
        /// A drag starts only for the pressed tab, not the first tab, while the left button is
        /// held, after the pointer moves more than 3 units. A move of (2, 2) gives 2.83 and does
        /// not start it; (3, 1) gives 3.16 and does.
        /// </summary>
        private void Tab_StartDrag(object sender, MouseEventArgs e)
        {
            FrameworkElement el = e.Source as FrameworkElement;
            DocDataVM tab = (DocDataVM)el.DataContext;
            if (e.LeftButton == MouseButtonState.Pressed && dragtab == tab && tabs.IndexOf(tab) > 0)
            {
                Point ePT = e.GetPosition((IInputElement)sender);
                if (Distance(startPT, ePT) > 3 && tab != null)
                {
                    tab.IsDragging = true;
                }
            }
        }

        /// <summary>
        /// Reorders live while the button is held: entering another pinned tab moves the dragged
        /// tab to that index. Dragging from index 3 over index 1 calls Move(3, 1) and sets
        /// curDragPos to 1. Index 0 is never a source or target, so the first tab stays first.
        /// </summary>
        private void Tab_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && curDragPos > 0)
            {
                FrameworkElement el = e.Source as FrameworkElement;
                DocDataVM tabto = (DocDataVM)el.DataContext;
                int posto = tabs.IndexOf(tabto);
                if (posto > 0 && posto != curDragPos && tabs.Count > curDragPos)
                {
                    dragtab.IsDragging = true;
                    tabs.Move(curDragPos, posto);
                    curDragPos = posto;
                    // A tab that has been moved must not be opened by the release that ends the
                    // drag.
                    lastMouseDown = null;
                }
            }
        }

        private void Tab_MouseLeave(object sender, MouseEventArgs e)
        {
            if (dragtab != null && dragtab.IsDragging == true)
            {
                dragtab.IsDragging = false;
            }
        }

        /// <summary>
        /// Counts a drag only when the tab actually entered the dragging state.
        /// </summary>
        private void Tab_EndDrag(object sender, MouseButtonEventArgs e)
        {
            if (dragtab != null && dragtab.IsDragging == true)
            {
                UsageTracker.AddStat(LSStats.inviewTabsDrag);
                dragtab.IsDragging = false;
            }
        }

        /// <summary>
        /// Straight-line distance between the two points.
        /// </summary>
        private double Distance(Point p1, Point p2)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// The first tab always exists once any of these paths run. It starts empty and is built
        /// with true in the constructor, as RestoreState does for index 0.
        /// </summary>
        private void CreateFirstTab()
        {
            if (tabs.Count == 0)
            {
                tabs.Add(new DocDataVM(new EmptyVM(), true));
            }
        }

        /// <summary>
        /// Pins the first tab's document into a new tab at index 1 and empties the first tab.
        /// Creates the first tab when there is none. Does nothing when the first tab is empty or
        /// its document already has a kept tab.
        /// </summary>
        private void CreateNewTab()
        {
            CreateFirstTab();
            // Same limit as the other add paths: with 21 tabs already, a pin only shows the
            // warning.
            if (tabs.Count > 20)
            {
                System.Windows.Forms.MessageBox.Show("Number of added tabs is limited to 20", "Warning",
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }
            // GetTab searches from index 1, so this only asks whether a pinned tab already shows
            // the document. An empty first tab has nothing to pin.
            if (tabs[0].DataVM != null && !(tabs[0].DataVM is EmptyVM) && (GetTab(tabs[0].DataVM.DomainItem) == null))
            {
                // The new tab takes the first tab's data, context and view manager, so the loaded
                // view moves over without a reload, which is why LoadTab is called with no file
                // load. EmptyFirstTab then drops the first tab's references.
                DocDataVM ndvm = new DocDataVM(tabs[0].DataVM, tabs[0].DataVMContext);
                ndvm.ViewManager = tabs[0].ViewManager;
                tabs.Insert(1, ndvm);
                ndvm.IsSelected = true;
                EmptyFirstTab();
                LoadTab(ndvm, false, false);
            }
        }

        /// <summary>
        /// Already selected tabs are left alone. A tab with ToLoadFile set, from AddTab or
        /// RestoreState, loads its file on its first selection; the flag is then cleared so later
        /// selections reuse the view. Selecting a pinned tab also focuses the pane.
        /// </summary>
        private void SelectTab(DocDataVM dvm, bool loadFile)
        {
            if (!dvm.IsSelected)
            {
                LoadTab(dvm, loadFile || (dvm.ToLoadFile), false);
                if (dvm.ToLoadFile)
                {
                    dvm.ToLoadFile = false;
                }
                if (tabs[0] != dvm)
                {
                    SetPaneFocused();
                }
                if (dvm.DataVMContext is SearchDisplayContext)
                {
                    SearchDisplayContext sdc = (SearchDisplayContext)dvm.DataVMContext;
                    if (sdc.Data != null)
                    {
                        if (sdc.Data is FileVM || sdc.Data is MailVM)
                        {
                            string data = DataMapUtils.ToData(sdc.Data.DomainItem);
                            OrgItem orgitem = OrgItem.GetUnique(data);
                        }
                    }
                }
                if (dvm.DataVMContext is BrowseDisplayContext)
                {
                    BrowseDisplayContext bdc = (BrowseDisplayContext)dvm.DataVMContext;
                    DataMapFile dm = new DataMapFile(bdc.Path);
                    OrgItem orgitem = OrgItem.GetUnique(dm.Data);
                }
            }
        }

        /// <summary>
        /// Leaves the first tab empty and pushes an empty history entry. AddHistory steps back
        /// over such an entry before adding the next one.
        /// </summary>
        private void EmptyFirstTab()
        {
            tabs[0].DataVM = new EmptyVM();
            tabs[0].DataVMContext = null;
            tabs[0].ViewManager = null;
            historyTabs.Add(new DocViewHistory(new EmptyVM(), null));
        }

        /// <summary>
        /// All tab switches pass through here. It marks the tab selected, clears the find box, then
        /// fills details, context and organiser text before the view. The file loads only when
        /// asked, so already loaded views keep their state. History is added only when asked.
        /// </summary>
        private void LoadTab(DocDataVM tab, bool loadFile, bool history)
        {
            tab.IsSelected = true;
            SetSearchEmpty();

            SetDetails(tab);
            SetContext(tab);
            SetOrgContext(tab);

            if (loadFile)
            {
                this.LoadFile(tab);
            }
            SetView(tab);

            if (history)
            {
                AddHistory(tab);
            }

            // The back and forward buttons are bound to history only for the first tab. For pinned
            // tabs their DataContext is null.
            if (tabs.IndexOf(tab) == 0)
            {
                this.btnBack.DataContext = this.btnForward.DataContext = this.historyTabs;
            }
            else
            {
                this.btnBack.DataContext = this.btnForward.DataContext = null;
            }
        }

        /// <summary>
        /// Anything that is neither an LFile nor an LMail, null included, becomes an EmptyVM.
        /// IsSameFirsttab is true when a pinned tab already shows the same document, matched by its
        /// data string.
        /// </summary>
        private void SetTabData(DocDataVM tab, Object document, IDataDisplayContext context)
        {
            DataVM newDataVM = new EmptyVM();
            if (document is LFile)
            {
                newDataVM = new FileVM((LFile)document);
            }
            if (document is LMail)
            {
                newDataVM = new MailVM((LMail)document);
            }
            tab.DataVM = newDataVM;
            tab.DataVMContext = context;
            tab.IsSameFirsttab = this.ContainsTab(document);
        }

        private void SetContext(DocDataVM tab)
        {
            // The pane's DataContext is the shown tab. FindPhrase, FindSearchPhrase and
            // DocumentView_SearchOutChanged read it back to reach the current view manager.
            this.DataContext = tab;

            if (tab != null && tab.DataVMContext != null)
            {
                // The Where button is only made visible here, for browse, search and organiser
                // contexts. Hiding it is left to the deletion and organiser paths.
                if (tab.DataVMContext is BrowseDisplayContext || tab.DataVMContext is SearchDisplayContext || tab.DataVMContext is OrganiserDisplayContext)
                {
                    btnWhere.Visibility = Visibility.Visible;
                }
                this.whereVM.DisplayStr = tab.DataVMContext.Display;
            }
            else
            {
                this.whereVM.DisplayStr = "";
            }
        }

        /// <summary>
        /// Rebuilds the organiser text for a browse-context tab with a new name in place of the
        /// stored one. Other contexts get empty text, and any failure also empties it.
        /// </summary>
        private void RenameOrgContext(DocDataVM tab, string newname)
        {
            // Keeps only the text after the last backslash: "C:\docs\plan.txt" becomes "plan.txt".
            // With no backslash, LastIndexOf gives -1, nothing is removed and the whole string
            // stays.
            newname = newname.Remove(0, newname.LastIndexOf("\\") + 1);
            string text = "";
            if (tab.DataVMContext is BrowseDisplayContext)
            {
                BrowseDisplayContext bdc = (BrowseDisplayContext)tab.DataVMContext;
                DataMapFile dm = new DataMapFile(bdc.Path);
                string data = dm.Data;
                try
                {
                    OrgItem item = OrgItem.GetUnique(data);
                    if (item == null)
                    {
                        cmText.Text = "";
                        olvm.ComboText = "";
                        return;
                    }
                    OrgItem itemByID = OrgItem.Get(item.ID);
                    List<OrgItemCollection> ascendants = itemByID.GetAscendantsTree();
                    // Each ancestor except ID 0 adds its group name and the character 187, the
                    // right guillemet, so the text reads like "Projects » Client » plan.txt".
                    foreach (OrgItem p in ascendants[0])
                    {
                        if (p.ID == 0)
                        {
                            continue;
                        }
                        DataMapGroup parentName = new DataMapGroup();
                        parentName.Data = p.Data;
                        text += parentName.Name + " " + ((char)187) + " ";
                    }
                    Object ditem = DataMapUtils.ToObject(OrgItem.GetUnique(data).Data);
                    if (ditem is LMail)
                    {
                        text += newname;
                    }
                    if (ditem is LFile)
                    {
                        text += newname;
                    }
                    if (tab.DataVM is FileVM || tab.DataVM is MailVM)
                    {
                        this.olvm.SetOrgItem(tab.DataVM.OrgItem);
                        this.olvm.ComboText = text;
                    }
                    else
                    {
                        this.olvm.SetOrgItem(null);
                        this.olvm.ComboText = "";
                    }
                }
                catch
                {
                    this.olvm.ComboText = "";
                }
            }
            else
            {
                this.olvm.ComboText = "";
            }
        }

        /// <summary>
        /// Builds the organiser path text for the tab. The organiser item is found from the
        /// context: by IDs for organiser contexts, by the browsed path for browse contexts, from
        /// the search data for search contexts, and from the tab's own item otherwise. Group names
        /// are joined with "»" and end with the mail subject or file name.
        /// </summary>
        private void SetOrgContext(DocDataVM tab)
        {
            if (tab == null)
            {
                return;
            }

            string text = "";
            // For organiser contexts the path is the ancestors of the parent, then the parent
            // itself unless its ID is 0, then the item given by ItemID. The " (just removed)"
            // check uses the context's own parent and item IDs.
            if (tab.DataVMContext is OrganiserDisplayContext)
            {
                try
                {
                    OrganiserDisplayContext odc = (OrganiserDisplayContext)tab.DataVMContext;
                    OrgItem parent = OrgItem.Get(odc.ParentID);
                    List<OrgItemCollection> ascendants = parent.GetAscendantsTree();
                    foreach (OrgItem p in ascendants[0])
                    {
                        if (p.ID == 0)
                        {
                            continue;
                        }
                        DataMapGroup parentName = new DataMapGroup();
                        parentName.Data = p.Data;
                        text += parentName.Name + " " + ((char)187) + " ";
                    }
                    if (parent.ID != 0)
                    {
                        DataMapGroup parentName = new DataMapGroup();
                        parentName.Data = parent.Data;
                        text += parentName.Name + " " + ((char)187) + " ";
                    }
                    Object ditem = DataMapUtils.ToObject(OrgItem.Get(odc.ItemID).Data);
                    if (ditem is LMail)
                    {
                        text += ((LMail)ditem).Subject;
                    }
                    if (ditem is LFile)
                    {
                        text += ((LFile)ditem).Name;
                    }
                    if (tab.DataVM is FileVM || tab.DataVM is MailVM)
                    {
                        this.olvm.SetOrgItem(tab.DataVM.OrgItem);
                        this.olvm.ComboText = text;
                        if(deleteOrgID.Contains(odc.ParentID+"-"+odc.ItemID)){
                            olvm.ComboText = olvm.ComboText + " (just removed)";
                            btnWhere.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        this.olvm.SetOrgItem(null);
                        this.olvm.ComboText = "";
                        btnWhere.Visibility = Visibility.Collapsed;
                    }
                    // Any failure clears the organiser item and text and hides the Where button.
                    cmboxoldtext = cmText.Text;
                }
                catch
                {
                    this.olvm.SetOrgItem(null);
                    this.olvm.ComboText = "";
                    btnWhere.Visibility = Visibility.Collapsed;
                }
            }
            else if (tab.DataVMContext is BrowseDisplayContext)
            {
                BrowseDisplayContext bdc = (BrowseDisplayContext)tab.DataVMContext;
                DataMapFile dm = new DataMapFile(bdc.Path);
                string data = dm.Data;
                try
                {
                    OrgItem item = OrgItem.GetUnique(data);
                    // When the browsed file has no organiser item, the text is cleared and the
                    // method returns, leaving olvm's current item as it was.
                    if (item == null)
                    {
                        cmText.Text = "";
                        olvm.ComboText = "";
                        return;
                    }
                    OrgItem itemByID = OrgItem.Get(item.ID);
                    List<OrgItemCollection> ascendants = itemByID.GetAscendantsTree();
                    foreach (OrgItem p in ascendants[0])
                    {
                        if (p.ID == 0)
                        {
                            continue;
                        }
                        DataMapGroup parentName = new DataMapGroup();
                        parentName.Data = p.Data;
                        text += parentName.Name + " " + ((char)187) + " ";
                    }
                    Object ditem = DataMapUtils.ToObject(OrgItem.GetUnique(data).Data);
                    if (ditem is LMail)
                    {
                        text += ((LMail)ditem).Subject;
                    }
                    if (ditem is LFile)
                    {
                        text += ((LFile)ditem).Name;
                    }
                    if (tab.DataVM is FileVM || tab.DataVM is MailVM)
                    {
                        this.olvm.SetOrgItem(tab.DataVM.OrgItem);
                        this.olvm.ComboText = text;
                        // In this branch, and in the two after it, the first entry of
                        // ascendants[0] stands in as the parent ID when the "parentID-itemID" key
                        // is built.
                        if (deleteOrgID.Contains(ascendants[0][0].ID + "-" + item.ID))
                        {
                            olvm.ComboText = olvm.ComboText + " (just removed)";
                        }
                    }
                    else
                    {
                        this.olvm.SetOrgItem(null);
                        this.olvm.ComboText = "";
                    }
                }
                catch
                {
                    this.olvm.ComboText = "";
                }
            }
            else if (tab.DataVMContext is SearchDisplayContext)
            {
                SearchDisplayContext sdc = (SearchDisplayContext)tab.DataVMContext;
                try
                {
                    // Search results are mapped to their organiser item through DataHelper rather
                    // than through a file path.
                    OrgItem item = DataHelper.GetOrgItem(sdc.Data);
                    if (item == null)
                    {
                        cmText.Text = "";
                        olvm.ComboText = "";
                        return;
                    }
                    OrgItem itemByID = OrgItem.Get(item.ID);
                    List<OrgItemCollection> ascendants = itemByID.GetAscendantsTree();
                    foreach (OrgItem p in ascendants[0])
                    {
                        if (p.ID == 0)
                        {
                            continue;
                        }
                        DataMapGroup parentName = new DataMapGroup();
                        parentName.Data = p.Data;
                        text += parentName.Name + " " + ((char)187) + " ";
                    }
                    Object ditem = DataMapUtils.ToObject(item.Data);
                    if (ditem is LMail)
                    {
                        text += ((LMail)ditem).Subject;
                    }
                    if (ditem is LFile)
                    {
                        text += ((LFile)ditem).Name;
                    }
                    if (tab.DataVM is FileVM || tab.DataVM is MailVM)
                    {
                        this.olvm.SetOrgItem(tab.DataVM.OrgItem);
                        this.olvm.ComboText = text;
                        if (deleteOrgID.Contains(ascendants[0][0].ID + "-" + item.ID))
                        {
                            olvm.ComboText = olvm.ComboText + " (just removed)";
                        }
                    }
                    else
                    {
                        this.olvm.SetOrgItem(null);
                        this.olvm.ComboText = "";
                    }
                }
                catch
                {
                    this.olvm.ComboText = "";
                }
            }
            else
            {
                // Contexts of any other type use the tab's own organiser item. A tab with null
                // DataVM throws here and ends in the catch with empty text.
                try
                {
                    OrgItem item = tab.DataVM.OrgItem;
                    if (item == null)
                    {
                        cmText.Text = "";
                        olvm.ComboText = "";
                        return;
                    }
                    OrgItem itemByID = OrgItem.Get(item.ID);
                    List<OrgItemCollection> ascendants = itemByID.GetAscendantsTree();
                    foreach (OrgItem p in ascendants[0])
                    {
                        if (p.ID == 0)
                        {
                            continue;
                        }
                        DataMapGroup parentName = new DataMapGroup();
                        parentName.Data = p.Data;

                        text += parentName.Name + " " + ((char)187) + " ";
                    }
                    Object ditem = DataMapUtils.ToObject(item.Data);
                    if (ditem is LMail)
                    {
                        text += ((LMail)ditem).Subject;
                    }
                    if (ditem is LFile)
                    {
                        text += ((LFile)ditem).Name;
                    }
                    if (tab.DataVM is FileVM || tab.DataVM is MailVM)
                    {
                        this.olvm.SetOrgItem(tab.DataVM.OrgItem);
                        this.olvm.ComboText = text;
                        if (deleteOrgID.Contains(ascendants[0][0].ID + "-" + item.ID))
                        {
                            olvm.ComboText = olvm.ComboText + " (just removed)";
                        }
                    }
                    else
                    {
                        this.olvm.SetOrgItem(null);
                        this.olvm.ComboText = "";
                    }
                }
                catch
                {
                    this.olvm.ComboText = "";
                }
            }
        }

        /// <summary>
        /// Appends a pinned tab without selecting it. ToLoadFile defers loading the view until the
        /// tab is first selected. Objects other than LFile and LMail add nothing.
        /// </summary>
        private void AddTab(Object o, IDataDisplayContext context)
        {
            DocDataVM tab = null;
            if (context != null)
            {
                if (o is LFile)
                {
                    tab = new DocDataVM(new FileVM((LFile)o), context, false);
                }
                if (o is LMail)
                {
                    tab = new DocDataVM(new MailVM((LMail)o), context, false);
                }
            }
            else
            {
                if (o is LFile)
                {
                    tab = new DocDataVM(new FileVM((LFile)o), false);
                }
                if (o is LMail)
                {
                    tab = new DocDataVM(new MailVM((LMail)o), false);
                }
            }
            if (tab != null)
            {
                tabs.Add(tab);
                tab.ToLoadFile = true;
            }
        }

        /// <summary>
        /// Returns the first tab with IsSelected set, or null when none is.
        /// </summary>
        private DocDataVM GetSelectedTab()
        {
            foreach (Object o in tabs)
            {
                DocDataVM tab = (DocDataVM)o;
                if (tab.IsSelected)
                {
                    return tab;
                }
            }
            return null;
        }

        /// <summary>
        /// Tabs are matched by the strings DataMapUtils.ToData builds, so two distinct objects for
        /// the same document match. The search starts at index 1, so the first tab is never
        /// returned.
        /// </summary>
        private DocDataVM GetTab(Object document)
        {
            string data = DataMapUtils.ToData(document);
            for (int i = 1; i < tabs.Count; ++i)
            {
                string datatab = DataMapUtils.ToData(tabs[i].DataVM.DomainItem);
                if (datatab.Equals(data))
                {
                    return tabs[i];
                }
            }
            return null;
        }

        public bool ContainsTab(Object document)
        {
            return (GetTab(document) != null);
        }

        private void InitAddToGroup()
        {
            this.btnGroup.DataContext = this.tabs;
        }

        /// <summary>
        /// Saves the tabs into a new organiser group under InView, or under SavedSearches when
        /// InView is null. Nothing happens unless CheckOrg.IsOrgOK() passes. A null result from the
        /// input box means the user cancelled, and no group is made.
        /// </summary>
        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.inviewAddToGroup);
            if (CheckOrg.IsOrgOK())
            {
                // The orange border spans the pinned tabs' share of the strip while the name is
                // asked. With a width of 600 and 5 tabs it is 600 / 5 * 4 = 480. With 2 tabs the
                // minimums give 600 / 3 * 2 = 400.
                this.tabsOrangeBorder.Width = this.viewtabs.ActualWidth / Math.Max(this.tabs.Count, 3) * Math.Max(this.tabs.Count - 1, 2);
                this.tabsOrangeBorder.Visibility = Visibility.Visible;
                OrgItem parent = Domain.Model.LOrganise.InView;
                if (parent == null)
                {
                    parent = Domain.Model.LOrganise.SavedSearches;
                }
                string groupName = AppInput.ShowInputBox("Save tabs into new group: ", DataHelper.GetNewGroupName("InView Group", parent.ID), this.btnGroup.PointToScreen(new Point(-350, 16)), true);
                this.tabsOrangeBorder.Visibility = Visibility.Collapsed;
                if (groupName != null)
                {
                    // Ended by the task.
                    Domain.Model.LOrganise.BeginRangeModification();
                    OrgItem item = OrgItem.CreateNew();
                    item.SetData(DataMapUtils.ToData(new LGroup(groupName, item.ID)));
                    parent.AddItem(item);
                    // The new group copies every tag that is set to true on its parent.
                    foreach (int tag in parent.Tags.Keys)
                    {
                        if (parent.Tags[tag])
                        {
                            item.SetTag(tag);
                        }
                    }
                    Domain.Model.LOrganise.InformOrgModified();
                    // InViewOrgAddToGroupTask receives the live tab collection and adds the tab
                    // documents under the new item.
                    TaskManager.AddTask(new InViewOrgAddToGroupTask(item, this.tabs));
                }
            }
        }

        /// <summary>
        /// The button's own context menu is removed, so a right-click does not open it. The bin
        /// menu opens only from btnBin_ShowBinMenu, placed at the button.
        /// </summary>
        private void InitBin()
        {
            this.binMenu = this.cmBin;
            this.binMenu.ItemsSource = this.binTabs;
            this.btnBin.ContextMenu = null;
            this.btnBin.DataContext = this.binTabs;
        }

        /// <summary>
        /// An empty bin opens no menu.
        /// </summary>
        private void btnBin_ShowBinMenu(object sender, RoutedEventArgs e)
        {
            if (this.binTabs.Count > 0)
            {
                UsageTracker.AddStat(LSStats.inviewBin);
                this.binMenu.PlacementTarget = btnBin;
                this.binMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// A restored document always goes into the first tab. The tab is rebuilt from the domain
        /// item and context and reloaded with no history entry. The bin entry is removed.
        /// </summary>
        private void btnBin_RestoreTab(object sender, RoutedEventArgs e)
        {
            FrameworkElement target = (FrameworkElement)e.OriginalSource;
            if (target.DataContext is DocDataVM)
            {
                UsageTracker.AddStat(LSStats.inviewBinRestore);
                DocDataVM docTab = (DocDataVM)(target.DataContext);
                binTabs.Remove(docTab);
                CreateFirstTab();
                tabs[0].IsSelected = true;
                SetTabData(tabs[0], docTab.DataVM.DomainItem, docTab.DataVMContext);
                this.LoadTab(tabs[0], true, false);
            }
        }

        /// <summary>
        /// Empty tabs are not binned. The copy shares the DataVM and context but has no view
        /// manager.
        /// </summary>
        private void AddToBin(DocDataVM dvm)
        {
            if (!(dvm.DataVM is EmptyVM) && dvm.DataVM != null)
            {
                binTabs.Add(new DocDataVM(dvm.DataVM, dvm.DataVMContext));
            }
        }

        private void InitWorkOrganiser()
        {
            this.cmbox.DataContext = olvm;
            this.cmText.DataContext = olvm;
        }

        /// <summary>
        /// The chosen item's Tag holds an ID list. Its second and first values, in that order,
        /// build the organiser context to show, and focus then moves to the "Organiser" pane. The
        /// combo text is cleared afterwards.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object selected = this.cmbox.SelectedItem;
            if (selected is ComboBoxItem)
            {
                UsageTracker.AddStat(LSStats.inviewWorkOrg);
                List<int> path = ((ComboBoxItem)selected).Tag as List<int>;
                Domain.Model.DoWhere(new OrganiserDisplayContext(path[1], path[0]));
                Evratra.Secretary.App.PaneFocus.Focus("Organiser");
                this.cmbox.Text = "";
            }
        }

        private void btnOrg_Click(object sender, RoutedEventArgs e)
        {
            this.cmbox.IsDropDownOpen = true;
        }

        private void InitWhere()
        {
            whereVM = new WhereVM(this.panefocus.State);
            this.btnWhere.DataContext = whereVM;
        }

        /// <summary>
        /// Asks the model to show the source of the selected tab's document. Tabs with no context
        /// are ignored.
        /// </summary>
        private void btnWhere_Click(object sender, RoutedEventArgs e)
        {
            DocDataVM dvm = GetSelectedTab();
            if (dvm != null && dvm.DataVMContext != null)
            {
                UsageTracker.AddStat(LSStats.inviewWhere);
                Domain.Model.DoWhere(dvm.DataVMContext);
            }
        }

        /// <summary>
        /// At ContextIdle priority: when this pane is secondary and the first tab is not empty, the
        /// model shows where the first tab's document came from.
        /// </summary>
        public void ActivateFile()
        {
            RunImmd(new ADelegate(delegate()
            {
                try
                {
                    if (tabs.Count > 0 && this.PaneFocus.IsSecondary
                        && !tabs[0].IsEmptyFirsttab)
                    {
                        Domain.Model.DoWhere(tabs[0].DataVMContext);
                    }
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }), DispatcherPriority.ContextIdle);
        }

        private void InitHistory()
        {
            this.btnForward.DataContext = historyTabs;
            this.btnBack.DataContext = historyTabs;
        }

        /// <summary>
        /// Moves through the history and loads the entry into the first tab.
        /// </summary>
        private void History_NextTab(Object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.inviewForward);
            historyTabs.Forward();
            SetCurrentHistoryItem();
        }

        private void History_PreviousTab(Object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.inviewBack);
            historyTabs.Back();
            SetCurrentHistoryItem();
        }

        /// <summary>
        /// A null DataVM is not recorded. When the current entry is the empty one left by
        /// EmptyFirstTab, it is stepped over, so the next document does not follow a blank.
        /// </summary>
        private void AddHistory(DocDataVM tab)
        {
            if (tab.DataVM == null)
            {
                return;
            }

            if (historyTabs.GetCurrent() != null && historyTabs.GetCurrent().IsEmpty())
            {
                historyTabs.Back();
            }
            historyTabs.Add(new DocViewHistory(tab.DataVM, tab.DataVMContext));
        }

        /// <summary>
        /// Loads the current history entry into the first tab with a file load but no new history
        /// entry, so moving back and forward does not add entries. It then focuses this pane.
        /// </summary>
        private void SetCurrentHistoryItem()
        {
            if (historyTabs.GetCurrent().DataVM != null)
            {
                Object document = historyTabs.GetCurrent().DataVM.DomainItem;
                IDataDisplayContext context = historyTabs.GetCurrent().DataContext;

                SetTabData(tabs[0], document, context);
                this.LoadTab(tabs[0], true, false);
                this.SetPaneFocused();
            }
        }

        private void InitFindText()
        {
            // ViewManager.SearchOutChanged is a static event, so this pane hears search changes
            // from any view and reads counts from its own DataContext tab.
            this.findTextTip = new FindTextTip(SearchTipsCanvas, this.PaneFocus, this);
            this.phrases.DataContext = Domain.Model.LSearch.Phrases;
            ViewManager.SearchOutChanged += new Evratra.Secretary.UniView.SearchOutChanged(DocumentView_SearchOutChanged);
            Domain.Model.LSearch.Phrases.PhrasesChanged += new PhrasesChanged(Phrases_PhrasesChanged);
        }

        private void Phrases_PhrasesChanged()
        {
            RefreshPhrases();
        }

        private void Phrase_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.inviewYellow);
            FindSearchPhrase(sender);
        }

        /// <summary>
        /// Each edit starts a fresh search for the new text instead of stepping to the next match.
        /// </summary>
        private void Phrase_TextChanged(object sender, TextChangedEventArgs e)
        {
            findTextTip.SetIsTriedDelayed(true);
            FindPhrase(true, true);
        }

        private void SearchUp_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.inviewFindTextUp);
            FindPhrase(false);
        }

        private void SearchDown_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.inviewFindTextDown);
            FindPhrase(true);
        }

        /// <summary>
        /// Up searches backward; Down and Return search forward.
        /// </summary>
        private void SearchText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                FindPhrase(false);
            }
            else if (e.Key == Key.Down || e.Key == Key.Return)
            {
                FindPhrase(true);
            }
        }

        private void SearchText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.inviewFindText);
        }

        /// <summary>
        /// Updates the match counter after each search change. A count of -1 means counting is
        /// still running and shows animated dots. A known count with search text shows "index of
        /// count". Empty search text clears the counter. The step buttons stay disabled while
        /// counting and when there is at most one match.
        /// </summary>
        private void DocumentView_SearchOutChanged(Object sender, EventArgs args)
        {
            RunImmd(new ADelegate(delegate()
            {
                try
                {
                    DocDataVM dvm = (DocDataVM)this.DataContext;
                    if (dvm.ViewManager.View.SearchCount == -1)
                    {
                        // A new dots thread starts only when none is alive or the last one was
                        // told to stop. Each thread gets its own token source and keeps its token,
                        // so a later Cancel stops the current thread.
                        if (findProgress == null || !findProgress.IsAlive || findProgressStop.IsCancellationRequested)
                        {
                            findProgressStop = new CancellationTokenSource();
                            CancellationToken stop = findProgressStop.Token;
                            findProgress = new Thread(new ThreadStart(delegate()
                            {
                                try
                                {
                                    String ptext = "";
                                    while (true)
                                    {
                                        // The thread ends by itself once the count is known. It is
                                        // also stopped when results arrive or the search text is
                                        // empty.
                                        if (stop.WaitHandle.WaitOne(800) || dvm.ViewManager.View.SearchCount != -1)
                                        {
                                            return;
                                        }
                                        // The dots run from one to five and start again: "." grows
                                        // to ".....", whose length 5 is over 4, so the next step
                                        // resets to ".".
                                        if (ptext.Length > 4)
                                        {
                                            ptext = "";
                                        }
                                        ptext += ".";
                                        this.Dispatcher.Invoke(DispatcherPriority.Send, new ADelegate(delegate()
                                        {
                                            // The thread writes through a blocking Invoke, and the
                                            // token is checked again there, so a count text
                                            // written after cancelling is not overwritten with
                                            // dots.
                                            if (!stop.IsCancellationRequested) SearchCountText.Text = ptext;
                                        }));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LLog.ErrorException(ex.Message, ex);
                                }
                            }));
                            findProgress.IsBackground = true;
                            findProgress.Name = "ViewPaneFindProgress";
                            findProgress.Start();
                        }
                        btndownsearch.IsEnabled = false;
                        btnupsearch.IsEnabled = false;
                    }
                    else if (this.SearchText.Text.Trim().Length > 0)
                    {
                        // Once the count is known the dots stop. Negative counts other than -1 are
                        // shown as 0.
                        findProgressStop.Cancel();
                        int sc = dvm.ViewManager.View.SearchCount;
                        if (sc < 0)
                        {
                            sc = 0;
                        }
                        SearchCountText.Text = dvm.ViewManager.View.SearchIndex + " of " + sc;
                        // A result of "0 of 0" or "1 of 1" leaves nowhere to step, so both buttons
                        // are disabled.
                        if (SearchCountText.Text.Equals("0 of 0") || SearchCountText.Text.Equals("1 of 1"))
                        {
                            btndownsearch.IsEnabled = false;
                            btnupsearch.IsEnabled = false;
                        }
                        else
                        {
                            btndownsearch.IsEnabled = true;
                            btnupsearch.IsEnabled = true;
                        }
                    }
                    else
                    {
                        findProgressStop.Cancel();
                        SearchCountText.Text = "";
                        btndownsearch.IsEnabled = false;
                        btnupsearch.IsEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Loads the demo.html that sits beside the running assembly as the tracked document, then
        /// shows the find tip. TrimEnd avoids a doubled backslash when the directory is a drive
        /// root: "C:\" gives "C:\demo.html". TriggerHard is queued at Background priority, so it
        /// runs after the tip's flags are cleared.
        /// </summary>
        public void ShowFindTextTip()
        {
            Keyboard.Focus(Evratra.Secretary.App.PaneFocus.DeFocusElement);
            Domain.Model.TrackedContext = null;
            Domain.Model.TrackedContextData = null;
            Domain.Model.TrackedDocument = new LFile(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName.TrimEnd('\\') + @"\demo.html");
            this.findTextTip.ClearFlags();
            RunImmd(new ADelegate(delegate()
            {
                this.findTextTip.TriggerHard();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// LoadTab calls this on every tab load, so each shown document starts with an empty find
        /// box, no count and disabled step buttons.
        /// </summary>
        private void SetSearchEmpty()
        {
            this.SearchText.Text = "";
            this.SearchCountText.Text = "";
            this.btnupsearch.IsEnabled = false;
            this.btndownsearch.IsEnabled = false;
        }

        /// <summary>
        /// The phrase list is rebuilt by hand through Items each time the model's phrases change.
        /// </summary>
        private void RefreshPhrases()
        {
            this.phrases.Items.Clear();
            foreach (PhraseCriteria phrase in Domain.Model.LSearch.Phrases)
            {
                this.phrases.Items.Add(phrase);
            }
        }

        private void FindPhrase(bool forward)
        {
            FindPhrase(forward, false);
        }

        /// <summary>
        /// A tab without a view manager ignores the request. The text is trimmed before being
        /// passed on.
        /// </summary>
        private void FindPhrase(bool forward, bool newPhrase)
        {
            DocDataVM dvm = (DocDataVM)this.DataContext;
            if (dvm.ViewManager == null)
            {
                return;
            }
            string text = this.SearchText.Text.Trim();
            if (newPhrase)
            {
                dvm.ViewManager.FindNew(text);
            }
            else
            {
                if (forward)
                {
                    dvm.ViewManager.FindNext(text);
                }
                else
                {
                    dvm.ViewManager.FindPrevious(text);
                }
            }
        }

        /// <summary>
        /// Clicking a phrase puts it into the find box. When the box already holds that phrase, the
        /// view steps to the next match instead.
        /// </summary>
        private void FindSearchPhrase(Object sender)
        {
            DocDataVM dvm = (DocDataVM)this.DataContext;
            if (dvm.ViewManager == null)
            {
                return;
            }
            PhraseCriteria crit = (PhraseCriteria)((FrameworkElement)sender).DataContext;
            String newText = crit.Phrase.Trim();
            if (!this.SearchText.Text.Equals(newText))
            {
                this.SearchText.Text = newText;
            }
            else
            {
                dvm.ViewManager.FindNext(newText);
            }
        }

        private void InitDetails()
        {
        }

        /// <summary>
        /// The stat names follow the arrow's colour before the click: hiding is clicked on the
        /// state ShowDetails drew, recorded as Blue, and showing on the orange arrow HideDetails
        /// drew.
        /// </summary>
        private void detailsEx_Click(object sender, RoutedEventArgs e)
        {
            if (detailsState == 0)
            {
                HideDetails();
                UsageTracker.AddStat(LSStats.inviewDetailsBlue);
            }
            else
            {
                ShowDetails();
                UsageTracker.AddStat(LSStats.inviewDetailsOrange);
            }
        }

        /// <summary>
        /// Draws a downward triangle 59 wide and 7 high and gives the third grid row zero height,
        /// hiding the details.
        /// </summary>
        private void HideDetails()
        {
            Polygon p = new Polygon();
            p.Points.Add(new Point(0, 0));
            p.Points.Add(new Point(59, 0));
            p.Points.Add(new Point(29, 7));
            p.Fill = new SolidColorBrush(Colors.Orange);
            p.StrokeThickness = 0;
            detailsEx.Content = p;
            DocPropGrid.RowDefinitions[2].SetValue(RowDefinition.HeightProperty, new GridLength(0, GridUnitType.Pixel));
            detailsState = 1;

        }

        /// <summary>
        /// Draws an upward triangle of the same size and gives the third grid row Auto height,
        /// showing the details.
        /// </summary>
        private void ShowDetails()
        {
            Polygon p = new Polygon();
            p.Points.Add(new Point(29, 0));
            p.Points.Add(new Point(0, 7));
            p.Points.Add(new Point(59, 7));
            p.Fill = new SolidColorBrush(Color.FromRgb(0x31, 0x6a, 0xc5));
            p.StrokeThickness = 0;
            detailsEx.Content = p;
            DocPropGrid.RowDefinitions[2].SetValue(RowDefinition.HeightProperty, new GridLength(0, GridUnitType.Auto));
            detailsState = 0;
        }

        /// <summary>
        /// A tab with no data hides the finder, the details and the toggle. A missing file that was
        /// not recorded as just deleted, or an unknown item, hides them too.
        /// </summary>
        private void SetDetails(DocDataVM tab)
        {
            if (tab.DataVM == null)
            {
                DocGrid.Visibility = Visibility.Collapsed;
                expander.Visibility = Visibility.Collapsed;
                detailsEx.Visibility = Visibility.Collapsed;
            }
            else
            {
                // File tabs show location, size and date. Mail tabs show folder, subject, date,
                // sender, recipients, CC and attachments. Any other item hides the details.
                object o = tab.DataVM.DomainItem;
                if (o is LFile)
                {
                    FileInfo f = ((LFile)o).FileInfo;
                    // An entry matches when it is the file's own path, or a folder above the file
                    // while the file is missing. With "c:\docs" recorded, a missing
                    // "C:\Docs\a.txt" matches. The added "\" stops "c:\doc" from matching
                    // "c:\docs\a.txt".
                    Func<string, bool> justDeleted = df => df.Equals(f.FullName, StringComparison.InvariantCultureIgnoreCase) || (f.FullName.StartsWith(df + "\\", StringComparison.InvariantCultureIgnoreCase) && !File.Exists(f.FullName));
                    // A missing file keeps its details only when it was recorded as just deleted,
                    // so that mark can be shown; it then has no size or date to show.
                    if (f != null && (f.Exists || deleteFileName.Any(justDeleted)))
                    {
                        Location.Text = f.FullName;
                        // Shortcuts show their target after the path.
                        if (DataShellUtils.IsShortcut((LFile)o))
                        {
                            Location.Text = f.FullName + " (Shortcut to " + DataShellUtils.GetShortcut(((LFile)o).Path) + ")";
                        }
                        // A matching entry in the deleted list overrides the text above, so a
                        // shortcut that was just deleted shows only the path and the mark.
                        if (deleteFileName.Count > 0)
                        {
                            foreach (String df in deleteFileName)
                            {
                                if (justDeleted(df))
                                {
                                    Location.Text = f.FullName + " (just deleted)";
                                    break;
                                }
                            }
                        }
                        Size.Text = f.Exists ? StringUtils.SizeToString(f.Length) : "";
                        Modified.Text = f.Exists ? f.LastWriteTime.ToShortDateString() + ", " + f.LastWriteTime.ToShortTimeString() : "";
                        EmailDetails.Visibility = Visibility.Collapsed;
                        FileDetails.Visibility = Visibility.Visible;
                        expander.Visibility = Visibility.Visible;
                        detailsEx.Visibility = Visibility.Visible;
                        textfinder.Visibility = Visibility.Visible;
                        DocGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        expander.Visibility = Visibility.Collapsed;
                        detailsEx.Visibility = Visibility.Collapsed;
                        DocGrid.Visibility = Visibility.Collapsed;
                    }
                }
                else if (o is LMail)
                {
                    LMail em = (LMail)o;
                    EmailLocation.Text = em.FolderPath;
                    Subject.Text = em.Subject;
                    ReceivedOn.Text = em.ReceivedOn.ToShortDateString() + ", " + em.ReceivedOn.ToShortTimeString();
                    string from = em.SenderName;
                    // The address is shown after the name only when the two differ.
                    if (!em.SenderName.Equals(em.SenderEmail))
                    {
                        from += " (" + em.SenderEmail + ")";
                    }
                    From.Text = from;
                    To.Text = em.To;
                    CC.Text = em.CC;
                    // CC and attachment rows are hidden when their text is empty.
                    if (CC.Text.Length > 0)
                    {
                        CC.Visibility = Visibility.Visible;
                        CCLabel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CC.Visibility = Visibility.Collapsed;
                        CCLabel.Visibility = Visibility.Collapsed;
                    }
                    Attachments.Text = em.Attachments;

                    if (Attachments.Text.Length > 0)
                    {
                        Attachments.Visibility = Visibility.Visible;
                        AttachmentsLabel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Attachments.Visibility = Visibility.Collapsed;
                        AttachmentsLabel.Visibility = Visibility.Collapsed;
                    }

                    FileDetails.Visibility = Visibility.Collapsed;
                    EmailDetails.Visibility = Visibility.Visible;
                    expander.Visibility = Visibility.Visible;
                    detailsEx.Visibility = Visibility.Visible;
                    textfinder.Visibility = Visibility.Visible;
                    DocGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    expander.Visibility = Visibility.Collapsed;
                    detailsEx.Visibility = Visibility.Collapsed;
                    DocGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void InitFileView()
        {
        }

        /// <summary>
        /// The host child is replaced only when it differs, so the same control is not set again.
        /// The view is a Windows Forms control and sits in the host as it is.
        /// </summary>
        private void SetView(DocDataVM tab)
        {
            // A null tab clears the host. A tab's view manager is expected to exist here.
            if (tab != null)
            {
                if (viewhost.Child != tab.ViewManager.View)
                {
                    viewhost.Child = tab.ViewManager.View;
                }

            }
            else
            {
                viewhost.Child = null;
            }
        }

        /// <summary>
        /// Loads the tab's document into its view manager. A missing file shows an empty view. Any
        /// error is logged and also ends in an empty view.
        /// </summary>
        private void LoadFile(DocDataVM tab)
        {
            try
            {
                object o = tab.DataVM.DomainItem;
                if (o is LFile)
                {
                    string s = ((LFile)o).Path;
                    if (File.Exists(s))
                    {
                        tab.ViewManager.LoadFile(s);
                    }
                    else
                    {
                        tab.ViewManager.LoadEmpty();
                    }
                    // The file type check works on the path alone, so the find tip is triggered
                    // for HTML, Office, rich text and text files even when the file is missing.
                    if (FileTypeTester.IsHtmlFile(s) || FileTypeTester.IsOfficeFile(s) || FileTypeTester.IsRichTextFile(s)
                        || FileTypeTester.IsTextFile(s))
                    {
                        findTextTip.Trigger();
                    }
                    else
                    {
                        findTextTip.Close();
                    }
                }
                else if (o is LMail)
                {
                    // A mail with an internal file uses the cached HTML body read from that file.
                    // Otherwise the body is rebuilt from the mail's string form.
                    if(File.Exists(((LMail)o).InternalPath)){
                        tab.ViewManager.LoadHtml(OutlookAccess.GetHtmlBodyCached(((LMail)o).InternalPath));
                    }
                    else
                    {
                        tab.ViewManager.LoadHtml(OutlookAccess.GetHtmlBodyFromString(((LMail)o).GetString()));
                    }
                }
                else
                {
                    tab.ViewManager.LoadEmpty();
                }
            }
            catch (Exception ex)
            {
                LLog.Error(ex.Message);
                tab.ViewManager.LoadEmpty();
            }
        }

        /// <summary>
        /// Rebuilds the tabs saved by SaveState. Entries with no document become empty tabs, and
        /// every restored tab defers loading its view. Any error is logged, and the tabs made so
        /// far are kept.
        /// </summary>
        private void RestoreState()
        {
            try
            {
                int i = 0;
                foreach (ViewTabInfo o in AppState.State.DisplayedTabs)
                {
                    // A null entry adds no tab but still advances i. Only the entry at position 0
                    // of the saved list is built with true.
                    if (o != null)
                    {
                        DocDataVM newtab = null;

                        if (o.obj is LFile)
                        {
                            tabs.Add(newtab = new DocDataVM(new FileVM((LFile)o.obj), o.context, (i == 0)));
                        }
                        else if (o.obj is LMail)
                        {
                            tabs.Add(newtab = new DocDataVM(new MailVM((LMail)o.obj), o.context, (i == 0)));
                        }
                        else
                        {
                            tabs.Add(newtab = new DocDataVM(new EmptyVM(), (i == 0)));
                        }
                        newtab.ToLoadFile = true;
                    }
                    // IsSameFirsttab is checked again after each added tab, so its final value
                    // covers all pinned tabs.
                    if (tabs.Count > 1)
                    {
                        tabs[0].IsSameFirsttab = this.ContainsTab(tabs[0].DataVM.DomainItem);
                    }
                    ++i;
                }
                // The saved selection is shown again (the first tab when there is none), so the
                // pane always has a current tab.
                CreateFirstTab();
                int sel = AppState.State.InViewSelectedIndex;
                // An index outside 1..Count-1 falls back to the first tab. A saved -1 or 0 gives
                // index 0, and a saved 3 with only 2 tabs also gives 0.
                DocDataVM seltab = tabs[(sel > 0 && sel < tabs.Count) ? sel : 0];
                LoadTab(seltab, seltab.ToLoadFile, false);
                seltab.ToLoadFile = false;
                RefreshPhrases();
                if (AppState.State.InView_Details_Shown)
                {
                    this.ShowDetails();
                }
                else
                {
                    this.HideDetails();
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes every tab, the empty first tab included, as an entry with no document. The
        /// selected index is -1 when no tab is selected, which RestoreState turns into the first
        /// tab.
        /// </summary>
        internal void SaveState()
        {
            try
            {
                List<ViewTabInfo> saveList = new List<ViewTabInfo>();
                foreach (DocDataVM vdt in tabs)
                {
                    ViewTabInfo vti = new ViewTabInfo();
                    if (vdt.DataVM != null && !(vdt.DataVM is EmptyVM) && vdt.DataVM.DomainItem != null)
                    {
                        vti.obj = vdt.DataVM.DomainItem;
                        vti.context = vdt.DataVMContext;
                    }
                    saveList.Add(vti);
                }
                AppState.State.DisplayedTabs = saveList;
                AppState.State.InViewSelectedIndex = (tabs.IndexOf(GetSelectedTab()));
                AppState.State.InView_Details_Shown = (detailsState == 0) ? true : false;
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// For each tab the host's child is detached before that tab's view control is disposed.
        /// Failures are logged per tab so the remaining views are still disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (DocDataVM dvm in tabs)
            {
                try
                {
                    this.viewhost.Child = null;
                    if (dvm.ViewManager != null && dvm.ViewManager.View != null)
                    {
                        dvm.ViewManager.View.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }
        }
    }
}
