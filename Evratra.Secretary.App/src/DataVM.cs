using System;
using System.Collections.Generic;
using System.Linq;
using Evratra.Secretary.Organise;
using Evratra.Secretary.Common;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using System.Threading;
using System.IO;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Base view model for an item shown in the data lists. Tag state and column text are read
    /// straight from the organiser, while the Delayed* properties hand back cached copies that a
    /// background thread refreshes.
    /// </summary>
    public abstract class DataVM : BaseVM
    {
        #region Read Only Static Members

        /// <summary>
        /// Shared by every DataVM. UI-side callers push and the background thread pops, each under
        /// the stack's lock, so the most recently requested item is loaded first.
        /// </summary>
        private static Stack<DataVM> delaydatavmstack = new Stack<DataVM>();
        
        #endregion
        
        #region Read/Write Protected Members
        protected Organise.OrgItem orgitem;
        protected Organise.OrgItem parentorgitem;
        protected object domainItem;
        protected int orgID = -1;
        protected int parentOrgID = -1;
        /// <summary>
        /// Takes a snapshot of the orgid before delete because the objects shouldnt' be used after deleted.
        /// </summary>
        private int beforeDeletionOrgID = -1;
        #endregion Read/Write Protected Members

        #region Read/Write Private Members
        private string group;
        private bool gray = false;
        private bool dIsFetched, dIsKIS, dIsIMP, dIsINT, dIsInUserGroup;
        private string dColumnA = "";
        private string dColumnB = "";
        private string dColumnC = "";
        private ImageSource dIcon;
        private bool checkedOrg = false;

        #endregion

        #region Read/Write Public Members
        public object Tag { get; set; }
        #endregion

        /// <summary>
        /// Note that the thread never stops. 
        /// Upon adding an item into the stack, a new delay load sequence starts.
        /// Once the stack is empty, the sequence stops. The thread itself doesn't
        /// stop, it sleeps, and waits for a new sequence to kick it off.
        /// </summary>
        static DataVM()
        {
            // Runs once per process, before the first DataVM is used, so exactly one loader thread
            // serves all instances.
            StartDelayLoadThread();
        }

        private static void StartDelayLoadThread()
        {                
            ThreadStart dl = () =>
            {
                // The loop never exits. Every 100 ms it drains whatever has been pushed and then
                // sleeps again.
                while (true)
                {
                    try
                    {
                        Thread.Sleep(100);
                        while (delaydatavmstack.Count > 0)
                        {
                            // The UI side pushes while this thread pops, so both take the stack's
                            // lock.
                            DataVM dvm;
                            lock (delaydatavmstack) dvm = delaydatavmstack.Pop();
                            dvm.LoadDelayedValues();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing item is logged and the loop carries on, so one bad item cannot
                        // stop delayed loading for the rest.
                        LLog.ErrorException(e.Message, e);
                    }
                }
            };

            // As a background thread it does not keep the process alive at shutdown, and its lower
            // priority keeps the UI responsive.
            new Thread(dl) { Priority = ThreadPriority.BelowNormal, IsBackground = true }.Start();
        }

        #region Events Handlers
        protected void LOrganise_orgItemAdded(object sender, OrgParentItemEventArgs args)
        {
            OrgItem item = args.Item;

            try
            {
                // An item matches by cached organiser ID or, when there is no ID yet, by comparing
                // its mapped data string with the item's data, ignoring case.
                if ((orgID != -1 && orgitem != null && orgID == item.ID)
                    || (domainItem != null &&
                        DataMapUtils.ToData(domainItem).Equals(item.Data, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // Clearing the flag makes the next OrgItem read query the organiser again, so
                    // a newly added item gets picked up.
                    checkedOrg = false;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsKIS"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsINT"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsIMP"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOrg"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOrgOnly"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsInUserGroup"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsNewlyAdded"));
                    // Reset before CheckLoadDelayedDataVM, otherwise the guard there would skip
                    // the re-queue and the Delayed* copies would stay stale.
                    dIsFetched = false;
                    CheckLoadDelayedDataVM();
                }
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        protected void LOrganise_orgItemChanged(object sender, OrgItemEventArgs args)
        {
            OrgItem item = args.Item;

            try
            {
                if ((orgID != -1 && orgitem != null && orgID == item.ID)
                    || (domainItem != null &&
                        DataMapUtils.ToData(domainItem).Equals(item.Data, StringComparison.InvariantCultureIgnoreCase)))
                {
                    OnPropertyChanged(new PropertyChangedEventArgs("IsKIS"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsINT"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsIMP"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOrg"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOrgOnly"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsInUserGroup"));
                    dIsFetched = false;
                    CheckLoadDelayedDataVM();
                }
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        protected void LOrganise_orgItemDataChanged(object sender, OrgItemEventArgs args)
        {
            OrgItem item = args.Item;

            try
            {
                if ((orgID != -1 && orgitem != null && orgID == item.ID)
                    || (domainItem != null &&
                        DataMapUtils.ToData(domainItem).Equals(item.Data, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // Dropping domainItem as well makes DomainItem rebuild it from the item's new
                    // data on the next read.
                    if (orgID != -1)
                    {
                        orgitem = null; //orgitem was removed, thus need to regrab it by calling the property orgitem
                        domainItem = null;
                    }
                    //always null out orgitem, and clear the flag so the next OrgItem read finds it again
                    orgitem = null;
                    checkedOrg = false;
                    // Data changes can alter the icon and the columns, so these are raised here
                    // and not in the other handlers.
                    OnPropertyChanged(new PropertyChangedEventArgs("Icon"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsKIS"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsINT"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsIMP"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOrg"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOrgOnly"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsInUserGroup"));
                    OnPropertyChanged(new PropertyChangedEventArgs("ColumnA"));
                    OnPropertyChanged(new PropertyChangedEventArgs("ColumnB"));
                    OnPropertyChanged(new PropertyChangedEventArgs("ColumnC"));
                    dIsFetched = false;
                    CheckLoadDelayedDataVM();
                }
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        protected void LOrganise_orgItemDeleted(object sender, OrgItemEventArgs args)
        {
            OrgItem item = args.Item;

            try
            {
                if ((orgID != -1 && orgitem != null && orgID == item.ID)
                    || (domainItem != null &&
                    DataMapUtils.ToData(domainItem).Equals(item.Data, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // Kept so callers can still identify the item after the ID and cached objects
                    // are reset below.
                    beforeDeletionOrgID = orgID;
                    // With both IDs at -1, IsNewlyAdded turns false and OrgItem falls back to
                    // lookup by domain data.
                    orgID = -1;
                    parentOrgID = -1;
                    orgitem = null;
                    parentorgitem = null;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsKIS"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsINT"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsIMP"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOrg"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOrgOnly"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsInUserGroup"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsNewlyAdded"));
                    dIsFetched = false;
                    CheckLoadDelayedDataVM();
                }
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }        

        protected void Model_ClipboardChanged(object sender, EventArgs args)
        {
            DoPropertyChanged("IsOpaque");
        }

        protected void OrgAdded_OrgAddedChanged(object sender, EventArgs args)
        {
            DoPropertyChanged("IsNewlyAdded");
        }
        #endregion

        #region Read Only Properties

        /// <summary>
        /// Resolves the organiser item lazily, by ID when known and otherwise by the domain item's
        /// data. It returns null when neither is available.
        /// </summary>
        public OrgItem OrgItem
        {
            get
            {
                // Once a lookup by data has been done, including one that found nothing, the
                // cached result is returned without locking until the add or data-changed handler
                // clears the flag.
                if (checkedOrg)
                    return orgitem;

                lock (this)
                {
                    if (orgitem == null)
                    {//When the application is started, this item is still null, as default
                        //get the orgitem fresh
                        if (orgID != -1)
                            orgitem = OrgItem.Get(orgID);
                        //should be there incase there are no id's, 
                        //let it fetch from the domain object which may not be null
                        else if (domainItem != null)
                        {
                            string data = DataMapUtils.ToData(domainItem);
                            orgitem = OrgItem.GetUnique(data);

                            if (orgitem != null)
                                orgID = orgitem.ID;

                            // Set even when nothing was found, so items that are not in the
                            // organiser do not repeat the data lookup on every read.
                            checkedOrg = true;
                        }
                        else
                            return null;
                    }
                    return orgitem;
                }
            }
        }

        /// <summary>
        /// Resolved lazily from parentOrgID and never by domain data, so it stays null while the
        /// parent ID is -1.
        /// </summary>
        public OrgItem OrgParent
        {
            get
            {
                if (parentorgitem == null)
                {
                    //When the application is started, this item is still null, as default
                    //get the orgitem fresh
                    if (parentOrgID != -1)
                        parentorgitem = OrgItem.Get(parentOrgID);
                    else
                        return null;
                }
                return parentorgitem;
            }
        }

        //has been changed to public because the FolderDirOVM wasn't able to get the folder object for 
        //glancing into a folder when double clicked.
        public object DomainItem
        {
            // Rebuilt from the organiser item's data only when an ID is known. Otherwise it stays
            // whatever was assigned.
            get
            {
                if (domainItem == null)
                {
                    if (orgID != -1 && OrgItem != null)
                        domainItem = DataMapUtils.ToObject(OrgItem.Data);
                }
                return domainItem;
            }
        }

        public string ToolTip
        {
            get
            {
                return "Name: " + ColumnA + System.Environment.NewLine + 
                    "Location: " + ColumnB + System.Environment.NewLine + 
                    "Modified: " + ColumnC;
            }
        }
        
        public string Group 
        {
            get { return group; }
            set
            {
                group = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Group"));
            }
        }

        /// <summary>
        /// whether the data was visited (this is set by the history page)
        /// </summary>
        public bool IsVisited
        {
            get 
            {
                // DomainItem can be null here when no ID or domain item is set, and it goes
                // straight into the mapping.
                return VisitedVM.IsVisited(DataMapUtils.ToData(DomainItem));
            }
            set
            {
                VisitedVM.AddVisited(DataMapUtils.ToData(DomainItem));
                OnPropertyChanged(new PropertyChangedEventArgs("IsVisited"));
            }
        }

        public bool IsInMatches
        {
            get
            {
                return InMatchesVM.IsInMatches(DataMapUtils.ToData(DomainItem));
            }
            set
            {
                if (value)
                    InMatchesVM.AddInMatches(DataMapUtils.ToData(DomainItem));
                else
                    InMatchesVM.RemoveInMatches(DataMapUtils.ToData(DomainItem));

                OnPropertyChanged(new PropertyChangedEventArgs("IsInMatches"));
            }
        }

        public string InMatchesString
        {
            get
            {
                // Gives "Matches: "a" + "b"" for phrases a and b, and just "Matches: " when
                // nothing is ticked.
                string ret = "Matches: ";
                foreach (Search.PhraseCriteria p in Domain.Model.LSearch.Matches.TickedPhrases)
                {
                    ret += "\"" + p.Phrase + "\" + ";
                }
                // Strips the trailing separator left after the last phrase. Three characters is
                // the length of " + ".
                if (ret.EndsWith(" + "))
                    ret = ret.Substring(0, ret.Length - 3);
                return ret;
            }
        }

        public bool IsGray
        {
            get
            {
                return gray;
            }
            set
            {
                gray = value;
            }
        }

        //hopefully this call doesnt slow things to the ground.
        public bool IsOpaque
        {
            get
            {
                if (LClipboard.IsCut &&
                    LClipboard.GetDomain().Contains(this)) //note: we could compare the most underlying domain 
                {
                    return false;
                }

                // Hidden files that still exist are shown faded, the same as items cut to the
                // clipboard.
                if (this is FileVM && ((FileVM)this).File.FileInfo.Exists && 
                    (((FileVM)this).File.FileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    return false;
                }

                if (this is FolderVM)
                {
                    //if its a folder and if its hidden
                    if (((FolderVM)this).Folder.Path.TrimEnd('\\').Contains('\\') && 
                        ((FolderVM)this).Folder.DirInfo.Exists &&
                        (((FolderVM)this).Folder.DirInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool IsMah
        {
            get
            {
                return false;
            }
        }

        public bool IsKIS
        {
            get
            {
                //use a snapshot instance of the orgitem
                OrgItem orgitem = OrgItem;
                return orgitem != null && orgitem.IsTagged((int)OrgRes.OrgBits.KIS);
            }
        }

        public bool IsINT
        {
            get
            {
                //use a snapshot instance of the orgitem
                OrgItem orgitem = OrgItem;
                return orgitem != null && orgitem.IsTagged((int)OrgRes.OrgBits.INT);
            }
        }

        public bool IsIMP
        {
            get
            {
                //use a snapshot instance of the orgitem
                OrgItem orgitem = OrgItem;
                return orgitem != null && orgitem.IsTagged((int)OrgRes.OrgBits.IMP);
            }
        }

        public bool IsOrgOnly
        {
            get
            {
                //use a snapshot instance of the orgitem
                OrgItem orgitem = OrgItem;
                // True only when the item sits in an organiser group and carries none of the three
                // tags.
                if (orgitem != null && !IsKIS && !IsINT && !IsIMP && orgitem.HasHoldingParents())
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsInUserGroup
        {
            get
            {
                //use a snapshot instance of the orgitem
                OrgItem orgitem = OrgItem;
                if (orgitem != null)
                {
                    // Builds the whole ancestor tree on every read, which costs more than the
                    // other tag getters.
                    List<OrgItemCollection> coltree = orgitem.GetAscendantsTree(); //this should be brought some where in limbo, not accessed evey gotten
                    foreach (OrgItemCollection c in coltree)
                    {
                        // A collection counts as a user group when its entry at index 1 or 2 is
                        // not a KII item. Shorter collections are skipped.
                        if (c.Count > 2 && c[2].IsKII == false)
                        {
                            return true;
                        }
                        if (c.Count > 1 && c[1].IsKII == false)
                        {
                            return true;
                        }     
                    }
                }
                return false;
            }
        }

        public bool IsOrg
        {
            get
            {
                //use a snapshot instance of the orgitem
                OrgItem orgitem = OrgItem;
                if (orgitem != null && orgitem.HasHoldingParents())
                    return true;

                return false;
            }
        }
        
        public bool IsFolder
        {
            get
            {
                return this is FolderVM;
            }
        }

        public bool IsNewlyAdded
        {
            get
            {
                // Needs both IDs, so an item that is unresolved or deleted never shows as newly
                // added.
                return orgID != -1 && parentOrgID != -1 &&
                    OrgAdded.IsNewlyAdded(parentOrgID, orgID);
            }
        }

        public bool DelayedIsKIS
        {
            get
            {
                // Each read queues a background refresh if one is not already pending, then
                // returns the current cached value without waiting.
                CheckLoadDelayedDataVM();
                return dIsKIS;
            }
        }

        public bool DelayedIsINT
        {
            get
            {
                CheckLoadDelayedDataVM();
                return dIsINT;
            }
        }
        
        public bool DelayedIsIMP
        {
            get
            {
                CheckLoadDelayedDataVM();
                return dIsIMP;
            }
        }

        public bool DelayedIsInUserGroup
        {
            get
            {
                CheckLoadDelayedDataVM();
                return dIsInUserGroup;
            }
        }

        public string DelayedColumnA
        {
            get
            {
                CheckLoadDelayedDataVM();
                return dColumnA;
            }
        }

        public string DelayedColumnB
        {
            get
            {
                CheckLoadDelayedDataVM();
                return dColumnB;
            }
        }

        public string DelayedColumnC
        {
            get
            {
                CheckLoadDelayedDataVM();
                return dColumnC;
            }
        }
        
        public ImageSource DelayedIcon
        {
            get
            {
                // A set dIcon, such as the not-found icon, overrides Icon from then on. Nothing
                // here clears it again.
                if (dIcon != null)
                    return dIcon;
                CheckLoadDelayedDataVM();
                return Icon;
            }
        }

        public int BeforeDeletionOrgID
        {
            get
            {
                return beforeDeletionOrgID;
            }
            set
            {
                beforeDeletionOrgID = value;
            }
        }

        #endregion

        #region Read/Write Properties

        //relevance, 0 being the most relevant (stroke bolded). An item in the datalist with
        //0 will be place on top. The higher the number, the less relevant it is.
        public int Relevance { get; set; }

        #endregion

        public DataVMColumns Columns
        {
            get
            {
                return DataVMColumns.GetDataVMColumns();
            }
        }

        /// <summary>
        /// checks whether delayed values need to be loaded. If so, the stack gets pushed with this DataVM,
        /// which will get popped. The popped dataVM will deal with loading delayed values.
        /// </summary>
        public void CheckLoadDelayedDataVM()
        {
            //if its already fetched but the items were changed with the property changed events, then don't re-fetch it
            if (dIsFetched)
                return;

            // Set before the push so repeated getter calls queue the item only once. The event
            // handlers clear it to allow another refresh.
            dIsFetched = true;
            lock (delaydatavmstack) delaydatavmstack.Push(this);
        }


        /// <summary>
        /// Runs on the loader thread. It reads the live values and raises change notifications only
        /// for those that differ from the cached copies.
        /// </summary>
        public void LoadDelayedValues()
        {
            try
            {
                //WE ALWAYS QUERY THE DB for the latest.
                //we always query IsKIS, IsIMP, IsINT, 1st because isorgonly refers to all 4 boolean vals
                bool b_new_k = IsKIS;
                bool b_new_imp = IsIMP;
                bool b_new_int = IsINT;
                bool b_new_usrgrp = IsInUserGroup;
                // ColumnC must not be null, because Equals is called on it below.
                string c_new = ColumnC; //to calculate overlay, yeah
                string a_new = ColumnA;
                string b_new = ColumnB;

                if (b_new_k != dIsKIS)
                {
                    dIsKIS = b_new_k;
                    OnPropertyChanged(new PropertyChangedEventArgs("DelayedIsKIS"));
                }

                if (b_new_imp != dIsIMP)
                {
                    dIsIMP = b_new_imp;
                    OnPropertyChanged(new PropertyChangedEventArgs("DelayedIsIMP"));
                }

                if (b_new_int != dIsINT)
                {
                    dIsINT = b_new_int;
                    OnPropertyChanged(new PropertyChangedEventArgs("DelayedIsINT"));
                }

                if (b_new_usrgrp != dIsInUserGroup)
                {
                    dIsInUserGroup = b_new_usrgrp;
                    OnPropertyChanged(new PropertyChangedEventArgs("DelayedIsInUserGroup"));
                }

                // A case-only difference in a column's text is not treated as a change.
                if (!c_new.Equals(dColumnC, StringComparison.InvariantCultureIgnoreCase))
                {
                    dColumnC = c_new;
                    OnPropertyChanged(new PropertyChangedEventArgs("DelayedColumnC"));
                }

                if (!String.Equals(a_new, dColumnA, StringComparison.InvariantCultureIgnoreCase))
                {
                    dColumnA = a_new;
                    OnPropertyChanged(new PropertyChangedEventArgs("DelayedColumnA"));
                }

                if (!String.Equals(b_new, dColumnB, StringComparison.InvariantCultureIgnoreCase))
                {
                    dColumnB = b_new;
                    OnPropertyChanged(new PropertyChangedEventArgs("DelayedColumnB"));
                }

                // if the object is not found (eg. deleted. moved to some place else not with the secretary)
                if ((this is FileVM && !File.Exists(((FileVM)this).File.Path)) ||
                    (this is FolderVM && !Directory.Exists(((FolderVM)this).Folder.Path)))
                {
                    //display a notexist icon
                    dIcon = IconManager.GetNotFound();
                    OnPropertyChanged(new PropertyChangedEventArgs("DelayedIcon"));
                }
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }
        
        #region Read Only Abstract Properties
        public abstract ImageSource Icon { get; }

        public abstract string ColumnA { get; }

        public abstract string ColumnB { get; }

        public abstract string ColumnC { get; }

        #endregion Read Only Abstract Properties
    }
}
