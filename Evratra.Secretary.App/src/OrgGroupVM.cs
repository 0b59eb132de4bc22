/*
 * View model for one organiser group, built from the organiser item with the given ID, exposing
 * its children as three sorted collections: child groups, data items (files, mails, folders) and
 * both together. ResetItems builds them lazily on first access; weak listeners on the organiser's
 * add, remove, change and range-modification events then keep them in step, and changes inside a
 * range modification only set toReset so a single rebuild follows. Static fields shared by all
 * instances hold the group to select and the ancestors to expand, read by nodes as they are
 * created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;

using Evratra.Secretary.TreeListView.Tree;
using Evratra.Secretary.Common;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    class OrgGroupVM : BaseVM, ITreeModel, ITreeItem

    {
        /// <summary>
        /// Set when an add or remove arrives during a range modification;
        /// LOrganise_orgEndRangeModification clears it and rebuilds the children once.
        /// </summary>
        protected bool toReset = false;

        protected int groupID = 0;

        protected OrgItem orgitem;
        protected OrgItem parentOrgItem;

        protected LGroup grp;
        /// <summary>
        /// Holds the organiser IDs of every child currently in the collections, so Contains can
        /// reject a second view model for an item already shown.
        /// </summary>
        protected ContainsChecker<int> containsChecker = new ContainsChecker<int>();

        protected bool isExpanded = false;

        /// <summary>
        /// Stay null until AllItems, Items or Groups is first read; until then the add and remove
        /// handlers return early because there is nothing to update.
        /// </summary>
        protected DynamicSortedObservableCollection<object> items = null;
        protected DynamicSortedObservableCollection<object> groups = null;
        protected DynamicSortedObservableCollection<object> allitems = null;

        public OrgGroupVM(int id)
        {
            groupID = id;

            orgitem = OrgItem.Get(id);
            // The group record is deserialised from the item's data; a cast failure here throws
            // out of the constructor.
            grp = (LGroup)DataMapUtils.ToObject(orgitem.Data);

            RegisterHandlers();

            SetupTreeViewHandlers();
        }

        /// <summary>
        /// Used for child groups, which also keep the organiser item of the group that contains
        /// them as OrgParent.
        /// </summary>
        public OrgGroupVM(int id, int pid)
        {
            groupID = id;

            orgitem = OrgItem.Get(id);
            parentOrgItem = OrgItem.Get(pid);

            grp = (LGroup)DataMapUtils.ToObject(orgitem.Data);

            RegisterHandlers();

            SetupTreeViewHandlers();
        }

        /// <summary>
        /// Kept in fields so each listener object stays referenced for as long as this view model
        /// exists.
        /// </summary>
        private WeakEventListener<OrgParentItemEventArgs> orgItemAddedListener;
        private WeakEventListener<OrgParentItemEventArgs> orgItemRemovedListener;
        private WeakEventListener<OrgItemEventArgs> orgItemPropertiesChangedListener;
        private WeakEventListener<OrgItemEventArgs> orgItemDataChangedListener;

        private WeakEventListener<EventArgs> orgEndRangeModificationListener;

        private WeakEventListener<EventArgs> clipboardChangedListener;

        private WeakEventListener<EventArgs> orgAddedChangedListener;

        private WeakEventListener<NotifyCollectionChangedEventArgs> objectCollectionChangedListener ;

        /// <summary>
        /// Subscribes to organiser and model events through the weak managers. Both the
        /// properties-changed and data-changed events go to the same handler.
        /// </summary>
        private void RegisterHandlers()
        {
            orgItemAddedListener = new WeakEventListener<OrgParentItemEventArgs>(LOrganise_orgItemAdded);
            OrgItemAddedManager.AddListener(Domain.Model.LOrganise, orgItemAddedListener);

            orgItemRemovedListener = new WeakEventListener<OrgParentItemEventArgs>(LOrganise_orgItemRemoved);
            OrgItemRemovedManager.AddListener(Domain.Model.LOrganise, orgItemRemovedListener);

            orgItemPropertiesChangedListener = new WeakEventListener<OrgItemEventArgs>(LOrganise_orgItemChanged);
            OrgItemPropertiesChangedManager.AddListener(Domain.Model.LOrganise, orgItemPropertiesChangedListener);

            orgItemDataChangedListener = new WeakEventListener<OrgItemEventArgs>(LOrganise_orgItemChanged);
            OrgItemDataChangedManager.AddListener(Domain.Model.LOrganise, orgItemDataChangedListener);

            orgEndRangeModificationListener = new WeakEventListener<EventArgs>(LOrganise_orgEndRangeModification);
            OrgEndRangeModificationManager.AddListener(Domain.Model.LOrganise, orgEndRangeModificationListener);

            clipboardChangedListener = new WeakEventListener<EventArgs>(Model_ClipboardChanged);
            ClipboardChangedManager.AddListener(Domain.Model, clipboardChangedListener);

            orgAddedChangedListener = new WeakEventListener<EventArgs>(OrgAdded_OrgAddedChanged);
            OrgAddedChangedManager.AddListener(Domain.Model, orgAddedChangedListener);
        }

        protected void Model_ClipboardChanged(object sender, EventArgs args)
        {
            DoPropertyChanged("IsOpaque");
        }

        /// <summary>
        /// Looks the child up by organiser ID. A DataVM whose OrgItem is already null falls back to
        /// BeforeDeletionOrgID, so an item being deleted can still be matched; any other object
        /// counts as not contained.
        /// </summary>
        private bool Contains(object o)
        {
            if (o is OrgGroupVM)
            {
                OrgGroupVM g = (OrgGroupVM)o;
                return containsChecker.Has(g.ID);
            }
            else if (o is DataVM)
            {
                DataVM d = (DataVM)o;
                int id = -1;
                if (d.OrgItem != null)
                {
                    id = d.OrgItem.ID;
                }
                else
                {
                    id = d.BeforeDeletionOrgID;
                }
                return containsChecker.Has(id);
            }
            return false;
        }

        /// <summary>
        /// Reacts only when the changed item is this group's own item, re-reading the group record
        /// and raising the properties that depend on it.
        /// </summary>
        protected void LOrganise_orgItemChanged(object sender, OrgItemEventArgs args)
        {
            OrgItem itm = args.Item;
            if (orgitem.Equals(itm))
            {
                grp = (LGroup)DataMapUtils.ToObject(itm.Data);
                DoPropertyChanged("Name", "Group");
                DoPropertyChanged("IsOpaque");
                DoPropertyChanged("IsBold");
            }
        }

        /// <summary>
        /// Handles removal of a direct child of this group; events for other parents, for a group
        /// whose children were never built, or arriving during a range modification are not applied
        /// here.
        /// </summary>
        protected void LOrganise_orgItemRemoved(object sender, OrgParentItemEventArgs args)
        {
            OrgItem itm = args.Item;
            OrgItem p = args.Parent;

            if (!orgitem.Equals(p))
            {
                return;
            }

            if (allitems == null)
                return;

            if (Domain.Model.LOrganise.InRangeModification)
            {
                toReset = true;
                return;
            }


            // The removal runs inside a delegate passed to Run, and any exception is logged rather
            // than rethrown.
            Run(new ADelegate(delegate
            {
                try
                {
                    foreach (object o in allitems)
                    {
                        if (o is OrgGroupVM)
                        {
                            OrgGroupVM g = (OrgGroupVM)o;
                            // A child group whose ID differs is skipped with continue, so it never
                            // reaches the data-item check below.
                            if (g.OrgItem.ID != itm.ID)
                            {
                                continue;
                            }

                            allitems.Remove(o);
                            groups.Remove(o);
                            containsChecker.Remove(itm.ID);
                            // The loop breaks right after the removal, so enumeration does not go
                            // on over a collection that has just changed.
                            break;
                        }

                        // Stays -1 for any object that is neither a group nor a DataVM.
                        int id = -1;

                        if (o is DataVM)
                        {
                            DataVM d = (DataVM)o;
                            if (d.OrgItem != null)
                            {
                                id = d.OrgItem.ID;
                            }
                            else
                            {
                                id = d.BeforeDeletionOrgID;
                            }

                        }
                        if (id == itm.ID)
                        {
                            allitems.Remove(o);
                            items.Remove(o);
                            containsChecker.Remove(itm.ID);
                            break;
                        }
                    }

                    DoPropertyChanged("IsOpaque");
                    DoPropertyChanged("IsBold");
                    DoPropertyChanged("AppendText");
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);                
                }
            }));
        }

        /// <summary>
        /// Handles a new direct child of this group, with the same early returns as the removal
        /// handler.
        /// </summary>
        protected void LOrganise_orgItemAdded(object sender, OrgParentItemEventArgs args)
        {
            OrgItem itm = args.Item;

            OrgItem parentOrg = args.Parent;

            if (!orgitem.Equals(parentOrg))
            {
                return;
            }

            if (allitems == null)
            {
                return;
            }

            if (Domain.Model.LOrganise.InRangeModification)
            {
                toReset = true;
                return;
            }

            Run(new ADelegate(delegate
            {
                try
                {
                    object o = DataMapUtils.ToObject(itm.Data);
                    if (o is LGroup)
                    {
                        // The child is created with this group's ID as its parent, then added to
                        // the sorted collections only if its ID is not already recorded.
                        OrgGroupVM g = new OrgGroupVM(itm.ID, groupID);

                        if (!Contains(g))
                        {
                            allitems.AddSorted(g);
                            groups.AddSorted(g);
                            containsChecker.Add(itm.ID);
                        }
                    }
                    else
                    {
                        // If the data is none of file, mail or folder, dataVM stays null and nothing
                        // is added.
                        object dataVM = null;

                        // Each type test may overwrite dataVM; the last matching test wins.
                        if (o is LFile)
                        {
                            dataVM = new FileVM(itm.ID, groupID);
                        }
                        if (o is LMail)
                        {
                            dataVM = new MailVM(itm.ID, groupID);
                        }

                        if (o is LFolder)
                        {
                            dataVM = new FolderVM(itm.ID, groupID);
                        }

                        if (dataVM != null && !Contains(dataVM))
                        {
                            items.AddSorted(dataVM);
                            allitems.AddSorted(dataVM);
                            // The ID is recorded after adding, keeping containsChecker in step
                            // with the collections for later Contains checks.
                            containsChecker.Add(itm.ID);
                        }
                    }
                    // The change notifications are raised even when nothing was added.
                    DoPropertyChanged("IsOpaque");
                    DoPropertyChanged("IsBold");
                    DoPropertyChanged("AppendText");
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);                
                }
            }));
        }

        /// <summary>
        /// Only the newly-added count text changes here, so just AppendText is raised.
        /// </summary>
        protected void OrgAdded_OrgAddedChanged(object sender, EventArgs args)
        {
            RunImmd(new ADelegate(delegate
            {
                try
                {
                    DoPropertyChanged("AppendText");
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);                
                }
            }));

        }

        /// <summary>
        /// Runs when a range modification ends; if an add or remove was deferred, it clears the
        /// flag first and then rebuilds all children and refreshes the derived properties.
        /// </summary>
        private void LOrganise_orgEndRangeModification(object sender, EventArgs args)
        {
            if (toReset)
            {
                toReset = false;

                Run(new ADelegate(delegate
                {
                    try
                    {
                        ResetItems();
                        DoPropertyChanged("IsOpaque");
                        DoPropertyChanged("IsBold");
                        DoPropertyChanged("AppendText");
                    }
                    catch (Exception ex)
                    {
                        LLog.ErrorException(ex.Message, ex);                
                    }
                }));
            }
        }

        public int ID
        {
            get
            {
                return (groupID);
            }
        }

        /// <summary>
        /// Returns an empty string and logs the error if reading the group's name throws, for
        /// example when grp is null.
        /// </summary>
        public string Name
        {
            get
            {
                try
                {
                    return (grp.Name);
                }
                catch (Exception e)
                {
                    LLog.ErrorException(e.Message, e);
                }

                return ("");
            }
        }

        public OrgItem OrgItem
        {
            get
            {
                return orgitem;
            }
        }

        public OrgItem OrgParent
        {
            get
            {
                return parentOrgItem;
            }
        }

        public LGroup Group
        {
            get
            {
                return grp;
            }
        }

        public ImageSource ImageSrc
        {
            get
            {
                return (IconManager.GetOrgGroupIcon(ID));
            }
        }

        /// <summary>
        /// First access to any of the three collections triggers ResetItems, which builds all three
        /// together.
        /// </summary>
        public ObservableCollection<object> AllItems
        {
            get
            {
                if (items == null || groups == null || allitems == null)
                {
                    ResetItems();
                }

                return (allitems);
            }
        }


        public ObservableCollection<object> Items
        {
            get
            {
                if (items == null || groups == null || allitems == null)
                {
                    ResetItems();
                }

                return (items);
            }
        }

        public ObservableCollection<object> Groups
        {
            get
            {
                if (items == null || groups == null || allitems == null)
                {
                    ResetItems();
                }

                return (groups);
            }
        }

        /// <summary>
        /// False only while the clipboard holds a cut whose domain includes this group, which lets
        /// the view draw cut groups differently; Model_ClipboardChanged re-raises it.
        /// </summary>
        public bool IsOpaque
        {
            get
            {
                if (LClipboard.IsCut && LClipboard.GetDomain().Contains(this))
                {
                    return false;
                }

                return (true);
            }
        }

        private bool isGray;

        public bool IsGray
        {
            get { return isGray; }
            set { isGray = value; DoPropertyChanged("IsGray"); }
        }

        public bool IsBold
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// True only when tracked context data exists and every tracked entry is a DataVM whose
        /// organiser item is a direct child of this group; an empty tracked list gives true, while
        /// a null one gives false.
        /// </summary>
        public bool ContainsContextData
        {
            get
            {
               if (Domain.Model.TrackedContextData != null)
               {
                    bool hasData = true;

                    foreach (object ob in Domain.Model.TrackedContextData)
                    {
                        DataVM d = (DataVM)ob;
                        // A tracked entry with no OrgItem ends the check at once with false.
                        if (d.OrgItem == null || !OrgItem.Items.Contains(d.OrgItem))
                        {
                            hasData = false;
                            break;
                        }
                    }

                    return hasData;
                }

                return false;
            }
        }


        /// <summary>
        /// Text shown after the group name for newly added items. The group with ID 0 gets a worded
        /// count, for example 3 gives "(3 items added)" and 1 gives "(1 item added)"; any other
        /// group gets a short form such as "(+3)". With nothing newly added it is empty.
        /// </summary>
        public string AppendText
        {
            get
            {
                if (OrgAdded.HasNewlyAdded(ID))
                {
                    int count = OrgAdded.TotalNewlyAdded(ID);
                    if (ID == 0)
                        if (count != 1)
                            return "(" + OrgAdded.TotalNewlyAdded(ID)  + " items added)" ;
                        else
                            return "(" + OrgAdded.TotalNewlyAdded(ID)  + " item added)" ;
                    else
                        return ("(+" + OrgAdded.TotalNewlyAdded(ID) + ")");
                }

                return ("");
            }
        }

        public bool Gray
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// On the first call it creates the three collections, each sorted with OrgItemsComparer,
        /// and hooks the collection listener on allitems; every call then clears them and refills
        /// from the organiser item's children.
        /// </summary>
        protected virtual void ResetItems()
        {
            if (items == null || groups == null || allitems == null)
            {
                items = new DynamicSortedObservableCollection<object>();
                items.Comparer = new OrgItemsComparer();
                groups = new DynamicSortedObservableCollection<object>();
                groups.Comparer = new OrgItemsComparer();
                allitems = new DynamicSortedObservableCollection<object>();
                allitems.Comparer = new OrgItemsComparer();

                objectCollectionChangedListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(items_CollectionChanged);
                ObjectCollectionChangedManager.AddListener(allitems, objectCollectionChangedListener);
            }

            groups.Clear();
            items.Clear();
            allitems.Clear();
            containsChecker.Clear();

            try
            {
                // Child groups are added in a first pass and data items in a second; each child
                // sits in its own try block, so one that fails to load is logged and skipped
                // without stopping the rest.
                foreach (OrgItem g in orgitem.Items)
                {
                    try
                    {
                        if (g.Type == OrgType.Group)
                        {
                            OrgGroupVM o = new OrgGroupVM(g.ID, groupID);

                            groups.AddSorted(o);
                            allitems.AddSorted(o);
                            containsChecker.Add(o.ID);
                        }
                    }
                    catch (Exception e)
                    {
                        LLog.ErrorException(e.Message, e);
                    }
                }

                foreach (OrgItem g in orgitem.Items)
                {
                    try
                    {
                        if (g.Type != OrgType.Group)
                        {
                            // Children whose data is not a file, mail or folder produce no view
                            // model and are left out.
                            object o = DataMapUtils.ToObject(g.Data);

                            object dataVM = null;

                            if (o is LFile)
                            {
                                dataVM = new FileVM(g.ID, groupID);
                            }

                            if (o is LMail)
                            {
                                dataVM = new MailVM(g.ID, groupID);
                            }

                            if (o is LFolder)
                            {
                                dataVM = new FolderVM(g.ID, groupID);
                            }
                            if (dataVM != null)
                            {
                                items.AddSorted(dataVM);
                                allitems.AddSorted(dataVM);
                                containsChecker.Add(g.ID);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LLog.ErrorException(e.Message, e);
                    }
                }
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// Only the root call, with a null parent, returns children; any other parent gets a new
        /// empty collection, so the tree stays one level deep from this model.
        /// </summary>
        public virtual IEnumerable GetChildren(object parent)
        {
            if (parent == null)
            {
                return (AllItems);
            }
            else if (parent is OrgGroupVM)
            {
                return (new ObservableCollection<object>());
            }


            return (new ObservableCollection<object>());
        }

        /// <summary>
        /// Mirrors GetChildren: only the root can have children, and reading AllItems here may
        /// itself trigger the first ResetItems.
        /// </summary>
        public virtual bool HasChildren(object parent)
        {
            if (parent == null)
            {
                return (AllItems.Count > 0);
            }
            else if (parent is OrgGroupVM)
            {
                return (false);
            }

            return (false);
        }

        /// <summary>
        /// Shared by all instances: the ID most recently passed to SelectGroup and the ancestor IDs
        /// to expand, so group nodes created later can pick them up.
        /// </summary>
        static int currentToSelect = -1;
        static List<int> currentToExpand = new List<int>();

        static SelectOrgGroup selectOrgGroupHandler;
        static ExpandOrgGroup expandOrgGroupHandler;

        bool isTreeSelected = false;

        public bool IsTreeSelected
        {
            get
            {
                return (isTreeSelected);
            }
            set
            {
                if (isTreeSelected != value)
                {
                    isTreeSelected = value;
                    DoPropertyChanged("IsTreeSelected");
                }
            }
        }

        bool isTreeExpanded = false;

        public bool IsTreeExpanded
        {
            get
            {
                return (isTreeExpanded);
            }
            set
            {
                if (isTreeExpanded != value)
                {
                    isTreeExpanded = value;
                    DoPropertyChanged("IsTreeExpanded");
                }
            }
        }

        private WeakEventListener<SelectOrgGroupEventArgs> selectOrgGroupListener;
        private WeakEventListener<ExpandOrgGroupEventArgs> expandOrgGroupListener;

        /// <summary>
        /// The listeners are registered with a null source, which matches the static events raised
        /// by SelectGroup and ExpandGroup with a null sender. A node created after SelectGroup
        /// checks the static fields right away and comes up expanded or selected without waiting
        /// for an event.
        /// </summary>
        private void SetupTreeViewHandlers()
        {
            selectOrgGroupListener = new WeakEventListener<SelectOrgGroupEventArgs>(OrgGroupVM_SelectOrgGroup);
            SelectOrgGroupManager.AddListener(null, selectOrgGroupListener);

            expandOrgGroupListener = new WeakEventListener<ExpandOrgGroupEventArgs>(OrgGroupVM_ExpandOrgGroup);
            ExpandOrgGroupManager.AddListener(null, expandOrgGroupListener);

            if (currentToExpand.Contains(ID))
            {
                IsTreeExpanded = true;
            }

            if (currentToSelect == ID)
            {
                IsTreeSelected = true;
            }
        }

        /// <summary>
        /// Records the target, replaces the expand list with the IDs of every item in every
        /// collection returned by GetAscendantsTree, raises an expand event for each, and finally
        /// raises the select event.
        /// </summary>
        public static void SelectGroup(int id)
        {
            currentToSelect = id;

            OrgItem itm = OrgItem.Get(id);
            List<OrgItemCollection> ascends = itm.GetAscendantsTree();

            // Cleared before refilling, so only the ancestors of the latest selection are kept.
            currentToExpand.Clear();

            if (ascends.Count > 0)
            {
                foreach (OrgItemCollection col in ascends)
                {
                    foreach (OrgItem o in col)
                    {
                        currentToExpand.Add(o.ID);
                        ExpandGroup(o.ID);
                    }
                }
            }

            if (selectOrgGroupHandler != null)
                selectOrgGroupHandler(null, new SelectOrgGroupEventArgs(id));
        }

        /// <summary>
        /// Only the node whose ID matches reacts; ID 0 is never selected this way, and a node
        /// already selected is left alone to avoid a redundant change notification.
        /// </summary>
        void OrgGroupVM_SelectOrgGroup(object sender, SelectOrgGroupEventArgs args)
        {
            if (!IsTreeSelected && ID == args.ID && args.ID != 0)
                IsTreeSelected = true;
        }

        public static void ExpandGroup(int id)
        {
            if (expandOrgGroupHandler != null)
                expandOrgGroupHandler(null, new ExpandOrgGroupEventArgs(id));
        }

        /// <summary>
        /// Same filter as selection: matching ID, never ID 0, and only when not already expanded.
        /// </summary>
        void OrgGroupVM_ExpandOrgGroup(object sender, ExpandOrgGroupEventArgs args)
        {
            if (!IsTreeExpanded && ID == args.ID && args.ID != 0)
                IsTreeExpanded = true;
        }

        /// <summary>
        /// Static event with synchronized accessors; every instance's handler receives each raised
        /// selection.
        /// </summary>
        public static event SelectOrgGroup SelectOrgGroup
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                selectOrgGroupHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                selectOrgGroupHandler -= value;
            }
        }

        public static event ExpandOrgGroup ExpandOrgGroup
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                expandOrgGroupHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                expandOrgGroupHandler -= value;
            }
        }

        private void items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        public bool IsExpandable
        {
            get
            {
                return (false);
            }
        }

        /// <summary>
        /// Declared to satisfy ITreeItem; raising of this event and EnabledChanged does not appear
        /// in this class.
        /// </summary>
        public event ExpandableChanged ExpandableChanged;

        /// <summary>
        /// The getter always returns false, so the value passed to ExpandedChanged is false
        /// whatever was assigned; the assigned value is only stored in isExpanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return false;
            }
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
            get
            {
                return (true);
            }
        }

        public event EnabledChanged EnabledChanged;

        public DataVMColumns Columns
        {
            get
            {
                return DataVMColumns.GetDataVMColumns();
            }
        }

        /// <summary>
        /// Defaults: no level override, with an increment of -1.
        /// </summary>
        private bool levelOverride = false;
        private int levelIncrement = -1;

        public bool LevelOverride
        {
            get
            {
                return levelOverride;
            }
            set
            {
                levelOverride = value;
                DoPropertyChanged("LevelOverride");
            }
        }

        public int LevelIncrement
        {
            get
            {
                return levelIncrement;
            }
            set
            {
                levelIncrement = value;
                DoPropertyChanged("LevelIncrement");
            }
        }

        public bool IsSelected { get; set; }
    }


    /// <summary>
    /// Carries the ID of the group to select to every SelectOrgGroup subscriber.
    /// </summary>
    public class SelectOrgGroupEventArgs : EventArgs
    {
        public SelectOrgGroupEventArgs(int id)
        {
            ID = id;
        }

        public int ID { get; set; }
    }

    /// <summary>
    /// Carries the ID of the group to expand to every ExpandOrgGroup subscriber.
    /// </summary>
    public class ExpandOrgGroupEventArgs : EventArgs
    {
        public ExpandOrgGroupEventArgs(int id)
        {
            ID = id;
        }

        public int ID { get; set; }
    }

    /// <summary>
    /// Sort order used by the three child collections: groups first, then folders, then other data
    /// items, with names compared naturally inside each kind.
    /// </summary>
    class OrgItemsComparer : IComparer<object>, IDisposable
    {
        public int Compare(object x, object y)
        {
            // For example, a group against a file gives -1 and a file against a group gives 1,
            // before any names are looked at.
            if (x is OrgGroupVM && !(y is OrgGroupVM))
            {
                return -1;
            }
            if (!(x is OrgGroupVM) && y is OrgGroupVM)
            {
                return 1;
            }
            // Among non-groups, folders come before files and mails; a folder against a mail gives
            // -1.
            if (x is FolderVM && !(y is FolderVM))
            {
                return -1;
            }
            if (!(x is FolderVM) && y is FolderVM)
            {
                return 1;
            }

            if (x is OrgGroupVM && y is OrgGroupVM)
            {
                return naturalComparer.Compare(((OrgGroupVM)x).Name, ((OrgGroupVM)y).Name);
            }
            // Two data items of the same rank are ordered by their ColumnA text.
            if (x is DataVM && y is DataVM)
            {
                return naturalComparer.Compare(((DataVM)x).ColumnA, ((DataVM)y).ColumnA);
            }

            // Any pair that matches none of the cases, such as two objects that are neither groups
            // nor data items, compares as equal.
            return 0;
        }

        NaturalComparer naturalComparer = new NaturalComparer();

        #region IDisposable Members

        /// <summary>
        /// Releases the natural comparer held by this instance.
        /// </summary>
        public void Dispose()
        {
            naturalComparer.Dispose();
        }

        #endregion
    }
}
