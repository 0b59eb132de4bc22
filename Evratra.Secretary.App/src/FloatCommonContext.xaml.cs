/*
 * A floating WPF context menu whose entries adapt to the current selection in one of three views
 * (search, organiser, browse) or to an empty state. Each SetSearchItems, SetOrganiserItems or
 * SetBrowseItems call first flushes any pending add-to-groups choices for the previous selection,
 * then replaces cItems, precomputes selection flags in ResetValues, and finally shows, hides and
 * enables entries from those flags. Click handlers act on cItems through the domain model, the
 * clipboard, shell utilities or queued tasks, and log a usage statistic chosen by mode. Organiser,
 * clipboard and file system events re-evaluate parts of the menu, and slower updates are posted to
 * the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interop;
using Evratra.Secretary.Common;
using Evratra.Secretary.UTMod;
using Evratra.Secretary.Organise;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    public partial class FloatCommonContext : Menu
    {
        /// <summary>
        /// Values stored in mode. LogUsage picks its statistic set from them, and MODE_EMPTY
        /// records no statistics.
        /// </summary>
        const int MODE_EMPTY = 0;
        const int MODE_SEARCH = 1;
        const int MODE_ORGANISER = 2;
        const int MODE_BROWSE = 3;

        /// <summary>
        /// Which view filled cItems last. Each Set method assigns it before its try block, so it
        /// changes even if the menu update throws.
        /// </summary>
        int mode;
        /// <summary>
        /// Parameterless callback that Run and RunImmd hand to the application dispatcher.
        /// </summary>
        delegate void ADelegate();

        /// <summary>
        /// True when the add-to-groups submenu must be rebuilt before it is next shown. Every
        /// selection change and organiser change sets it, and InitAddGroup clears it.
        /// </summary>
        bool flagAddGroupDirty;
        /// <summary>
        /// The watcher FSWatcherFactory returned most recently for a single selected file or
        /// folder.
        /// </summary>
        FileSystemWatcher watcher;
        /// <summary>
        /// Static, so shared by all instances: it records each watcher already subscribed, so
        /// handlers are attached once per watcher object.
        /// </summary>
        static List<object> watchers = new List<object>();
        /// <summary>
        /// The "new group" row the user pressed in the add-to-groups submenu. AddPendingAddToGroup
        /// consumes and clears it.
        /// </summary>
        NewGroupVM addToGroupsNewGroup;
        /// <summary>
        /// Groups whose check boxes are ticked in the add-to-groups submenu. They stay pending
        /// until the submenu closes or the selection changes.
        /// </summary>
        List<OrgGroupVM> addToGroupsGroups;
        /// <summary>
        /// The current selection of view-model objects that every predicate and click handler
        /// reads. After the constructor has run SetEmpty it is a list, possibly empty.
        /// </summary>
        List<object> cItems;

        /// <summary>
        /// Selection flags that ResetValues fills in one pass over cItems. While a flag is
        /// non-null, the matching predicate returns it instead of scanning again.
        /// </summary>
        bool? _ALL_FileVM_FolderVM_MailVM;
        bool? _OrgItems_No_Sys;            //All items are in org and non is sys
        bool? _OrgItems_Not_All_Groups;
        bool? _OrgItems_All;
        bool? _Has_Groups;
        bool? _OrgItems_Not_All_Sys;
        bool? _ALL_FolderVM_FileVM;
        bool? _ALL_FileVM_FolderVM_MailVM_Exist;

        public FloatCommonContext()
        {
            InitializeComponent();

            // SetEmpty runs before the event subscriptions, so cItems is already a list when any
            // organiser or clipboard event reaches a handler. Failures are logged and swallowed,
            // so the menu object is still created.
            try
            {
                SetEmpty();
                SetupOrganiserEvents();
                SetupDomainEvents();
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }

        /// <summary>
        /// Clears the selection and dims the menu to 30% opacity. It leaves the visibility of every
        /// entry as it was.
        /// </summary>
        public void SetEmpty()
        {
            mode = MODE_EMPTY;

            try
            {
                cItems = new List<object>();

                ResetValues();
                
                this.Opacity = 0.3;
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }


        /// <summary>
        /// Search-results layout: organiser editing entries are hidden, the search section is
        /// shown, and browse file operations are limited to open, explore and properties.
        /// </summary>
        public void SetSearchItems(List<object> objs)
        {
            mode = MODE_SEARCH;

            try
            {
                // Marking the submenu dirty and flushing pending choices happen before cItems is
                // replaced, so ticked groups are applied to the previous selection, not the new
                // one.
                flagAddGroupDirty = true;
                AddPendingAddToGroup();

                cItems = objs;

                // ResetValues must follow the assignment because it scans cItems, and every
                // predicate below reads the flags it sets.
                ResetValues();

                // An empty selection keeps the menu visible but at 30% opacity.
                if (objs.Count == 0)
                {
                    this.Opacity = 0.3;
                }
                else
                {
                    this.Opacity = 1;
                }

                SepInView.Visibility = Visibility.Visible;
                MenuAddToInView.Visibility = Visibility.Visible;
                MenuViewAllInView.Visibility = Visibility.Collapsed;

                SetAddToInView();
                SetKII();

                SepOrg.Visibility = Visibility.Visible;
                MenuAddToGroups.Visibility = Visibility.Visible;
                MenuCreateNewGroup.Visibility = Visibility.Collapsed;
                MenuRenameGroup.Visibility = Visibility.Collapsed;
                MenuRemoveOrgItem.Visibility = Visibility.Collapsed;
                MenuCopyOrgItem.Visibility = Visibility.Collapsed;
                MenuPasteOrgItem.Visibility = Visibility.Collapsed;

                // Adding to groups needs a non-empty selection made only of files, folders and
                // mails.
                MenuAddToGroups.IsEnabled = ALL_FileVM_FolderVM_MailVM();

                MenuShowOrgPlaces.Visibility = Visibility.Visible;
                MenuShowBrowseLocation.Visibility = Visibility.Visible;
                // Only a single file that still exists on disk can be shown at its browse
                // location.
                MenuShowBrowseLocation.IsEnabled = One_FileVM_Exist();
                SetOrgLoc();

                SepBrowseEmpty.Visibility = Visibility.Visible;
                // For a single mail item the file section is collapsed and the mail section
                // further down is shown instead. B2V turns each predicate into Visible or
                // Collapsed.
                SepBrowse.Visibility = B2V(Not_One_Item_MailVM());
                MenuBrowseExploreInBrowse.Visibility = Visibility.Collapsed;
                MenuBrowseOpen.Visibility = B2V(Not_One_Item_MailVM());
                MenuBrowseExplore.Visibility = B2V(Not_One_Item_MailVM());
                MenuBrowseCut.Visibility = Visibility.Collapsed;
                MenuBrowseCopy.Visibility = Visibility.Collapsed;
                MenuBrowsePaste.Visibility = Visibility.Collapsed;
                MenuBrowseDelete.Visibility = Visibility.Collapsed;
                MenuBrowseRename.Visibility = Visibility.Collapsed;
                MenuBrowseProperties.Visibility = B2V(Not_One_Item_MailVM());
                // These three entries need exactly one selected file or folder that exists on
                // disk. A mail or a missing path leaves them disabled.
                MenuBrowseOpen.IsEnabled = One_FileVM_FolderVM_Exist();
                MenuBrowseExplore.IsEnabled = One_FileVM_FolderVM_Exist();
                MenuBrowseProperties.IsEnabled = One_FileVM_FolderVM_Exist();
                // Must follow the IsEnabled assignments above, because the tool tip is only set
                // when explore is enabled.
                SetMenuBrowseToolTip();
                MenuBrowseOpen.FontWeight = FontWeights.Bold;

                SepSearch.Visibility = Visibility.Visible;
                MenuSearchCopy.Visibility = Visibility.Visible;
                // Copy is enabled only when every selected item is a mail, or a file or folder
                // that exists.
                MenuSearchCopy.IsEnabled = ALL_FileVM_FolderVM_MailVM_Exist();
                MenuSearchGroupSelected.Visibility = Visibility.Visible;
                MenuSearchGroupSelected.IsEnabled = ALL_FileVM_FolderVM_MailVM();

                SepBrowseMail.Visibility = B2V(One_Item_MailVM());
                MenuBrowseOpenMail.Visibility = B2V(One_Item_MailVM());
                MenuBrowseOpenMailFolder.Visibility = B2V(One_Item_MailVM());
                MenuBrowseOpenMail.IsEnabled = One_MailVM_Exist();
                MenuBrowseOpenMailFolder.IsEnabled = One_MailVM_Exist();
                

                this.Visibility = Visibility.Visible;
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }


        /// <summary>
        /// Organiser layout: it shows group editing, copy, paste and view-all entries, and hides
        /// the search section.
        /// </summary>
        public void SetOrganiserItems(List<object> objs)
        {
            mode = MODE_ORGANISER;

            try
            {
                flagAddGroupDirty = true;
                AddPendingAddToGroup();

                cItems = objs;

                ResetValues();

                if (objs.Count == 0)
                {
                    this.Opacity = 0.3;
                }
                else
                {
                    this.Opacity = 1;
                }

                SepInView.Visibility = Visibility.Visible;
                MenuAddToInView.Visibility = Visibility.Visible;
                MenuViewAllInView.Visibility = Visibility.Visible;
                // View-all is enabled only for a single group that holds at least one file or mail
                // view model.
                MenuViewAllInView.IsEnabled = One_Item_OrgGroupVM_Has_Files();

                SetAddToInView();
                SetKII();

                SepOrg.Visibility = Visibility.Visible;
                MenuAddToGroups.Visibility = Visibility.Visible;
                MenuCreateNewGroup.Visibility = Visibility.Visible;
                MenuRenameGroup.Visibility = Visibility.Visible;
                MenuRemoveOrgItem.Visibility = Visibility.Visible;
                MenuCopyOrgItem.Visibility = Visibility.Visible;
                MenuPasteOrgItem.Visibility = Visibility.Visible;

                MenuAddToGroups.IsEnabled = ALL_FileVM_FolderVM_MailVM();

                // New groups are created inside the one selected group, so exactly one group must
                // be selected.
                MenuCreateNewGroup.IsEnabled = One_Item_OrgGroupVM();
                // Rename needs one group that the organiser does not report as a system group.
                MenuRenameGroup.IsEnabled = One_Item_OrgGroupVM_Not_Sys();
                // Remove is enabled when every selected item maps to an organiser item and none of
                // them is a system item.
                MenuRemoveOrgItem.IsEnabled = OrgItems_No_Sys();
                // Copy needs every item to be in the organiser and at least one of them not to be
                // a group view model.
                MenuCopyOrgItem.IsEnabled = OrgItems_Not_All_Groups();
                // Paste targets the single selected group; ItemsInClipboard_Org decides which
                // clipboard states are accepted.
                MenuPasteOrgItem.IsEnabled = ItemsInClipboard_Org();

                MenuShowOrgPlaces.Visibility = Visibility.Visible;
                MenuShowBrowseLocation.Visibility = Visibility.Visible;
                MenuShowBrowseLocation.IsEnabled = One_FileVM_Exist();
                SetOrgLoc();

                SepBrowseEmpty.Visibility = Visibility.Visible;
                SepBrowse.Visibility = B2V(Not_One_Item_MailVM());
                MenuBrowseExploreInBrowse.Visibility = Visibility.Collapsed;
                MenuBrowseOpen.Visibility = B2V(Not_One_Item_MailVM());
                MenuBrowseExplore.Visibility = B2V(Not_One_Item_MailVM());
                MenuBrowseCut.Visibility = Visibility.Collapsed;
                MenuBrowseCopy.Visibility = Visibility.Collapsed;
                MenuBrowsePaste.Visibility = Visibility.Collapsed;
                MenuBrowseDelete.Visibility = Visibility.Collapsed;
                MenuBrowseRename.Visibility = Visibility.Collapsed;
                MenuBrowseProperties.Visibility = B2V(Not_One_Item_MailVM());
                MenuBrowseOpen.IsEnabled = One_FileVM_FolderVM_Exist();
                MenuBrowseExplore.IsEnabled = One_FileVM_FolderVM_Exist();
                MenuBrowseProperties.IsEnabled = One_FileVM_FolderVM_Exist();
                SetMenuBrowseToolTip();
                MenuBrowseOpen.FontWeight = FontWeights.Bold;

                SepSearch.Visibility = Visibility.Collapsed;
                MenuSearchCopy.Visibility = Visibility.Collapsed;
                MenuSearchGroupSelected.Visibility = Visibility.Collapsed;

                SepBrowseMail.Visibility = B2V(One_Item_MailVM());
                MenuBrowseOpenMail.Visibility = B2V(One_Item_MailVM());
                MenuBrowseOpenMailFolder.Visibility = B2V(One_Item_MailVM());
                MenuBrowseOpenMail.IsEnabled = One_MailVM_Exist();
                MenuBrowseOpenMailFolder.IsEnabled = One_MailVM_Exist();

                this.Visibility = Visibility.Visible;
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }


        /// <summary>
        /// Browse layout: it shows the full file operations and explore-in-browse, hides the search
        /// and mail sections, and hides show-browse-location.
        /// </summary>
        public void SetBrowseItems(List<object> objs)
        {
            mode = MODE_BROWSE;

            try
            {
                flagAddGroupDirty = true;
                AddPendingAddToGroup();

                cItems = objs;

                ResetValues();

                if (objs.Count == 0)
                {
                    this.Opacity = 0.3;
                }
                else
                {
                    this.Opacity = 1;
                }

                SepInView.Visibility = Visibility.Visible;
                MenuAddToInView.Visibility = Visibility.Visible;
                MenuViewAllInView.Visibility = Visibility.Collapsed;

                SetAddToInView();
                SetKII();

                SepOrg.Visibility = Visibility.Visible;
                MenuAddToGroups.Visibility = Visibility.Visible;
                MenuCreateNewGroup.Visibility = Visibility.Collapsed;
                MenuRenameGroup.Visibility = Visibility.Collapsed;
                MenuRemoveOrgItem.Visibility = Visibility.Collapsed;
                MenuCopyOrgItem.Visibility = Visibility.Collapsed;
                MenuPasteOrgItem.Visibility = Visibility.Collapsed;

                MenuAddToGroups.IsEnabled = ALL_FileVM_FolderVM_MailVM();

                MenuShowOrgPlaces.Visibility = Visibility.Visible;
                MenuShowBrowseLocation.Visibility = Visibility.Collapsed;
                SetOrgLoc();

                SepBrowseEmpty.Visibility = Visibility.Visible;
                SepBrowse.Visibility = Visibility.Visible;
                MenuBrowseExploreInBrowse.Visibility = Visibility.Visible;         
                MenuBrowseOpen.Visibility = Visibility.Visible;
                MenuBrowseExplore.Visibility = Visibility.Visible;
                MenuBrowseCut.Visibility = Visibility.Visible;
                MenuBrowseCopy.Visibility = Visibility.Visible;
                MenuBrowsePaste.Visibility = Visibility.Visible;
                MenuBrowseDelete.Visibility = Visibility.Visible;
                MenuBrowseRename.Visibility = Visibility.Visible;
                MenuBrowseProperties.Visibility = Visibility.Visible;
                // Only a single folder that is not a BrowseGroupVM can be opened inside the browse
                // pane.
                MenuBrowseExploreInBrowse.IsEnabled = One_Item_FolderVM_Not_BrowseVM();
                MenuBrowseOpen.IsEnabled = One_FileVM_FolderVM_Exist();
                MenuBrowseExplore.IsEnabled = One_FileVM_FolderVM_Exist();
                // Cut, copy and delete need every selected item to be a file or folder view model.
                // For these entries, existence on disk is not checked.
                MenuBrowseCut.IsEnabled = ALL_FolderVM_FileVM();
                MenuBrowseCopy.IsEnabled = ALL_FolderVM_FileVM();
                // Paste needs one target folder and a clipboard that is not holding
                // organiser-internal content.
                MenuBrowsePaste.IsEnabled = ItemsInClipboard_Browse();
                MenuBrowseDelete.IsEnabled = ALL_FolderVM_FileVM();
                MenuBrowseRename.IsEnabled = One_FileVM_FolderVM_Exist();
                MenuBrowseProperties.IsEnabled = One_FileVM_FolderVM_Exist();
                SetMenuBrowseToolTip();
                // Open is bold except when the selection is a single plain folder, the case where
                // explore-in-browse is enabled.
                MenuBrowseOpen.FontWeight = B2FW(!One_Item_FolderVM_Not_BrowseVM());

                SepSearch.Visibility = Visibility.Collapsed;
                MenuSearchCopy.Visibility = Visibility.Collapsed;
                MenuSearchGroupSelected.Visibility = Visibility.Collapsed;

                SepBrowseMail.Visibility = Visibility.Collapsed;
                MenuBrowseOpenMail.Visibility = Visibility.Collapsed;
                MenuBrowseOpenMailFolder.Visibility = Visibility.Collapsed;

                this.Visibility = Visibility.Visible;
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }


        /// <summary>
        /// Computes all cached selection flags in one pass. Start values assume "all" until an item
        /// disproves them, and the three derived organiser flags are set after the loop. As a side
        /// effect it creates file system watchers for files and folders. Example: one existing
        /// FileVM with no organiser item gives _OrgItems_All false, so _OrgItems_No_Sys,
        /// _OrgItems_Not_All_Sys and _OrgItems_Not_All_Groups all end false, while
        /// _ALL_FolderVM_FileVM and both file/folder/mail flags stay true.
        /// </summary>
        public void ResetValues()
        {
            _ALL_FileVM_FolderVM_MailVM = true;
            _OrgItems_No_Sys = true;
            _OrgItems_Not_All_Groups = true;
            _OrgItems_All = true;
            _Has_Groups = false;
            _OrgItems_Not_All_Sys = true;
            _ALL_FolderVM_FileVM = true;
            _ALL_FileVM_FolderVM_MailVM_Exist = true;
            // These track organiser-item properties across the loop and only count items that map
            // to an organiser item.
            bool someNotGroup = false;
            bool someNotSys = false;
            bool someSys = false;

            foreach (object o in cItems)
            {
                OrgItem oi = DataHelper.GetOrgItem(o);

                if (oi != null)
                {
                    if (oi.Type != OrgType.Group)
                        someNotGroup = true;
                    if (!oi.IsSystem())
                        someNotSys = true;
                    if (oi.IsSystem())
                        someSys = true;
                }
                else
                {
                    // One item outside the organiser forces all three derived organiser flags to
                    // false below.
                    _OrgItems_All = false;
                }

                // Groups are neither files, folders nor mails, so they clear all three type flags.
                if (o is OrgGroupVM)
                {
                    _Has_Groups = true;
                    _ALL_FolderVM_FileVM = false;
                    _ALL_FileVM_FolderVM_MailVM = false;
                    _ALL_FileVM_FolderVM_MailVM_Exist = false;
                }
                else if (o is FileVM)
                {
                    if (!FileVM_Exist(o))
                        _ALL_FileVM_FolderVM_MailVM_Exist = false;
                    // CreateWatcher only acts when cItems holds exactly one item and the path
                    // exists.
                    CreateWatcher(((FileVM)o).File.Path);
                }
                else if (o is FolderVM)
                {
                    if (!FolderVM_Exist(o))
                        _ALL_FileVM_FolderVM_MailVM_Exist = false;
                    CreateWatcher(((FolderVM)o).Folder.Path);                    
                }
                else if (o is MailVM)
                {         
                    // Mails count for the file/folder/mail flags but not for the file/folder-only
                    // flag, and a mail always counts as existing.
                    _ALL_FolderVM_FileVM = false;
                    if (!MailVM_Exist(o))
                        _ALL_FileVM_FolderVM_MailVM_Exist = false;
                }
                else
                {
                    // Any other view-model type clears all three type flags.
                    _ALL_FolderVM_FileVM = false;
                    _ALL_FileVM_FolderVM_MailVM = false;
                    _ALL_FileVM_FolderVM_MailVM_Exist = false;
                }
            }

            // Example: two organiser items, one of them system. someSys is true, so
            // _OrgItems_No_Sys is false; someNotSys is true, so _OrgItems_Not_All_Sys is true.
            _OrgItems_No_Sys = _OrgItems_All.Value && !someSys;
            _OrgItems_Not_All_Sys = (!_OrgItems_All.Value) ? false : someNotSys;
            _OrgItems_Not_All_Groups = (!_OrgItems_All.Value) ? false : someNotGroup;
        }

        /// <summary>
        /// Queues the tag entries refresh at Send, the highest dispatcher priority. It is posted
        /// with BeginInvoke, so it runs ahead of queued normal work but only after the current call
        /// returns.
        /// </summary>
        public void SetKII()
        {
            // UpdateTagItems reads cItems when it runs, not when it was posted. A selection change in between
            // makes it show the newer selection.
            Run(UpdateTagItems, DispatcherPriority.Send);
        }

        /// <summary>
        /// Add-to-view is enabled only for a single file or mail that the view pane does not
        /// already show as a tab. It is cleared first, so every other selection leaves it disabled.
        /// </summary>
        public void SetAddToInView()
        {
            MenuAddToInView.IsEnabled = false;
            if (cItems != null && (cItems.Count == 1))
            {
                if (cItems[0] is FileVM || cItems[0] is MailVM)
                {
                    ViewPane pane = Domain.Model.ViewPane;
                    MenuAddToInView.IsEnabled = !pane.ContainsTab(((DataVM)cItems[0]).DomainItem);
                }
            }
        }

        /// <summary>
        /// Sets the explore entry's tool tip to the containing folder: the parent path for files
        /// and folders, the folder path for mails.
        /// </summary>
        void SetMenuBrowseToolTip()
        {
            if (MenuBrowseExplore.IsEnabled)
            {
                // Guards cItems[0]. The cast below also expects the first item to be a DataVM.
                if (cItems.Count == 0)
                    return;

                DataVM dataVM = (DataVM)cItems[0];
                object o = dataVM.DomainItem;
                string path = "";
                if (o is LFile)
                {
                    LFile lFile = (LFile)o;
                    path = lFile.ParentPath;
                }
                if (o is LFolder)
                {
                    LFolder lFolder = (LFolder)o;
                    path = lFolder.ParentPath;
                }
                if (o is LMail)
                {
                    LMail lMail = (LMail)o;
                    path = lMail.FolderPath;
                }
                if (path != "")
                {
                    ToolTip toolTipExplore = new ToolTip();
                    toolTipExplore.Content = path;
                    MenuBrowseExplore.ToolTip = toolTipExplore;
                    // The tool tip stays up for 60000 ms, one minute.
                    MenuBrowseExplore.SetValue(ToolTipService.ShowDurationProperty, 60000);
                }
            }
        }

        /// <summary>
        /// Maps a predicate to bold or normal weight, used to mark the default entry.
        /// </summary>
        public FontWeight B2FW(bool val)
        {
            return (val) ? FontWeights.Bold : FontWeights.Normal;
        }

        public Visibility B2V(bool val)
        {
            return (val) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// True when the selection is non-empty and every item is a file, folder or mail view
        /// model. The cached flag from ResetValues answers when set, and the loop only runs when it
        /// is null. An empty selection always gives false, whatever the flag says.
        /// </summary>
        public bool ALL_FileVM_FolderVM_MailVM()
        {
            if (cItems.Count == 0)                           //Need NOT-operator => for not empty results
                return false;
            if (_ALL_FileVM_FolderVM_MailVM != null)
                return _ALL_FileVM_FolderVM_MailVM.Value;
            foreach (object o in cItems)
            {                
                if (o is FileVM || o is FolderVM || o is MailVM)  
                    continue;       
                return SetReturnBool(_ALL_FileVM_FolderVM_MailVM, false);
            }            
            return SetReturnBool(_ALL_FileVM_FolderVM_MailVM, true);
        }

        public bool One_Item_MailVM()
        {
            return ((cItems.Count == 1) && (cItems[0] is MailVM));
        }

        /// <summary>
        /// A BrowseGroupVM item does not count here, even when it passes the FolderVM check.
        /// </summary>
        public bool One_Item_FolderVM_Not_BrowseVM()
        {
            return ((cItems.Count == 1) && (cItems[0] is FolderVM) && !(cItems[0] is BrowseGroupVM));
        }

        public bool Not_One_Item_MailVM()
        {
            return !(One_Item_MailVM());            //Needs to be NOT-operator
        }

        public bool One_Item_OrgGroupVM()
        {
            return ((cItems.Count == 1) && (cItems[0] is OrgGroupVM));
        }

        /// <summary>
        /// Looks at the group's view-model children. Only a FileVM or MailVM child counts, so a
        /// group holding only folders or subgroups gives false.
        /// </summary>
        public bool One_Item_OrgGroupVM_Has_Files()
        {
            if ((cItems.Count == 1) && (cItems[0] is OrgGroupVM))
            {
                OrgGroupVM group = (OrgGroupVM)cItems[0];
                if (group.Items.Count > 0)
                {
                    foreach (object o in group.Items)
                    {
                        if (o is FileVM || o is MailVM)  
                            return true;       
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The system status of a group comes from LOrganise by the group's ID; see IsSystem.
        /// </summary>
        public bool One_Item_OrgGroupVM_Not_Sys()
        {
            return ((cItems.Count == 1) && (cItems[0] is OrgGroupVM) && !IsSystem(cItems[0])) ;
        }

        /// <summary>
        /// True when the selection is non-empty and every item maps to a non-system organiser item.
        /// An item outside the organiser makes it false.
        /// </summary>
        public bool OrgItems_No_Sys()
        {
            if (cItems.Count == 0)
                return false;
            if (_OrgItems_No_Sys != null)
                return _OrgItems_No_Sys.Value;
            foreach (object o in cItems)
            {
                OrgItem oi = DataHelper.GetOrgItem(o);
                if (oi == null || oi.IsSystem())
                    return SetReturnBool(_OrgItems_No_Sys, false);
            }
            return SetReturnBool(_OrgItems_No_Sys, true);
        }

        /// <summary>
        /// False when any item is outside the organiser; otherwise true if at least one item is not
        /// a group view model. Example: two groups give false, while a group and an organiser file
        /// give true.
        /// </summary>
        public bool OrgItems_Not_All_Groups()
        {
            if (cItems.Count == 0)
                return false;
            if (_OrgItems_Not_All_Groups != null)
                return _OrgItems_Not_All_Groups.Value;
            bool allGroups = true;
            foreach (object o in cItems)
            {
                OrgItem oi = DataHelper.GetOrgItem(o);
                if (oi == null)
                {
                    return SetReturnBool(_OrgItems_Not_All_Groups, false);
                }

                if (allGroups && !(o is OrgGroupVM))
                    allGroups = false;
            }
            return SetReturnBool(_OrgItems_Not_All_Groups, (!allGroups));
        }

        public bool OrgItems_All()
        {
            if (cItems.Count == 0)
                return false;
            if (_OrgItems_All != null)
                return _OrgItems_All.Value;
            foreach (object o in cItems)
            {
                OrgItem oi = DataHelper.GetOrgItem(o);
                if (oi == null)
                {
                    return SetReturnBool(_OrgItems_All, false);
                }
            }
            return SetReturnBool(_OrgItems_All, false);
        }

        /// <summary>
        /// Has no empty check: the loop finds no group, so an empty selection gives false.
        /// </summary>
        public bool Has_Groups()
        {
            if (_Has_Groups != null)
                return _Has_Groups.Value;
            foreach (object o in cItems)
            {
                if (o is OrgGroupVM)
                    return SetReturnBool(_Has_Groups, true);
            }
            return SetReturnBool(_Has_Groups, false);
        }

        public bool OrgItems_Not_All_Sys()
        {
            if (cItems.Count == 0)
                return false;
            if (_OrgItems_Not_All_Sys != null)
                return _OrgItems_Not_All_Sys.Value;
            bool allSys = true;
            foreach (object o in cItems)
            {
                OrgItem oi = DataHelper.GetOrgItem(o);
                if (oi == null)
                {
                    return SetReturnBool(_OrgItems_Not_All_Sys, false);
                }

                if (allSys && oi != null && !oi.IsSystem())
                    allSys = false;
            }
            return SetReturnBool(_OrgItems_Not_All_Sys, allSys);
        }

        /// <summary>
        /// Paste into an organiser group needs one selected group and a non-empty domain clipboard.
        /// The clipboard must hold either a copy with IsIntra set or a cut with IsOrgIntra set.
        /// </summary>
        public bool ItemsInClipboard_Org()
        {
            return ((cItems.Count == 1) && (cItems[0] is OrgGroupVM) && 
                        ((!LClipboard.IsCut && LClipboard.IsIntra && (LClipboard.GetDomain().Count > 0)) ||
                        (LClipboard.IsCut && LClipboard.IsOrgIntra && (LClipboard.GetDomain().Count > 0))));
        }

        /// <summary>
        /// Paste into a browse folder needs one selected folder and a non-empty domain clipboard
        /// that does not have IsOrgIntra set.
        /// </summary>
        public bool ItemsInClipboard_Browse()
        {
            return ((cItems.Count == 1) && (cItems[0] is FolderVM)
                        && !LClipboard.IsOrgIntra && (LClipboard.GetDomain().Count > 0));
        }

        public bool One_OrgItem()
        {
            return ((cItems.Count == 1) && In_Org(cItems[0]));
        }

        /// <summary>
        /// Each existence check reads the file system at call time, so the result reflects the disk
        /// now, not the cached flags.
        /// </summary>
        public bool One_FileVM_Exist()
        {
            if (cItems.Count == 1 && FileVM_Exist(cItems[0]))
                return true;
            return false;
        }

        public bool One_FileVM_FolderVM_Exist()
        {
            if (cItems.Count == 1)
                if (FileVM_Exist(cItems[0]) || FolderVM_Exist(cItems[0]))
                    return true;
            return false;
        }

        public bool One_FolderVM_Exist()
        {
            if (cItems.Count == 1 && FolderVM_Exist(cItems[0]))
                return true;
            return false;
        }

        public bool ALL_FolderVM_FileVM()
        {
            if (cItems.Count == 0)              
                return false;
            if (_ALL_FolderVM_FileVM != null)
                return _ALL_FolderVM_FileVM.Value;
            foreach (object o in cItems)
            {
                if (o is FileVM || o is FolderVM)  
                    continue;       
                return SetReturnBool(_ALL_FolderVM_FileVM, false);
            }            
            return SetReturnBool(_ALL_FolderVM_FileVM, true);
        }

        public bool ALL_FileVM_FolderVM_MailVM_Exist()
        {
            if (cItems.Count == 0)            
                return false;
            if (_ALL_FileVM_FolderVM_MailVM_Exist != null)
                return _ALL_FileVM_FolderVM_MailVM_Exist.Value;
            foreach (object o in cItems)
            {
                // A mail always passes, while files and folders must exist on disk.
                if (FileVM_Exist(o) || FolderVM_Exist(o) || MailVM_Exist(o)) 
                    continue;       
                return SetReturnBool(_ALL_FileVM_FolderVM_MailVM_Exist, false);
            }            
            return SetReturnBool(_ALL_FileVM_FolderVM_MailVM_Exist, true);
        }

        public bool One_MailVM_Exist()
        {
            if (cItems.Count == 1 && MailVM_Exist(cItems[0]))
                return true;
            return false;
        }

        /// <summary>
        /// Mails are not checked against any store, so any MailVM counts as existing.
        /// </summary>
        public bool MailVM_Exist(object o)
        {
            return (o is MailVM);
        }

        public bool FileVM_Exist(object o)
        {
            return ((o is FileVM) && File.Exists(((FileVM)o).File.Path));
        }

        public bool FolderVM_Exist(object o)
        {
            return ((o is FolderVM) && Directory.Exists(((FolderVM)o).Folder.Path) );
        }

        /// <summary>
        /// A group view model always counts as in the organiser, and a DataVM counts when it
        /// carries an organiser item.
        /// </summary>
        public bool In_Org(object o)
        {
            if (o is OrgGroupVM)
                return true;
            if (o is DataVM)
                return ((DataVM)o).OrgItem != null;
            return false;
        }

        /// <summary>
        /// Groups are looked up in LOrganise by ID. A DataVM is system only when it has an
        /// organiser item that reports so, and anything else is not system.
        /// </summary>
        public bool IsSystem(object o)
        {
            if (o is OrgGroupVM)
                return Domain.Model.LOrganise.IsSystem(((OrgGroupVM)o).ID);
            if (o is DataVM)
                return ((DataVM)o).OrgItem != null && ((DataVM)o).OrgItem.IsSystem();
            return false;
        }

        public bool SetReturnBool(bool? val, bool v)
        {
            val = v;
            return v;
        }

        /// <summary>
        /// Opens the single selected item in a new document tab, then disables the entry because
        /// that tab now exists.
        /// </summary>
        void MenuAddToInView_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuAddToInView_Click");

            Domain.Model.DoDocumentNewTab(DataHelper.GetDomainObject(cItems[0]));
            
            MenuAddToInView.IsEnabled = false;
        }

        /// <summary>
        /// Opens every direct child of the selected group that is a plain organiser item resolving
        /// to an existing file or to a mail. Each is paired with a display context of the group ID
        /// and child ID; subgroups are not descended.
        /// </summary>
        void MenuViewAllInView_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuViewAllInView_Click");


            if (cItems[0] is OrgGroupVM)
            {
                List<object> files = new List<object>();
                List<object> dispacts = new List<object>();
                OrgGroupVM ogvm = (OrgGroupVM)cItems[0];
                OrgItem oi = ogvm.OrgItem;
                foreach (OrgItem oic in oi.Items)
                {                    
                    if (oic.Type == OrgType.Item)
                    {
                        object o = DataMapUtils.ToObject(oic.Data);
                        if ( (o is LFile && File.Exists(((LFile)o).Path)) || o is LMail)
                        {                            
                            files.Add(o);
                            dispacts.Add(new OrganiserDisplayContext(ogvm.ID, oic.ID));
                        }
                    }
                }
                // DoDocumentNewTabs is only called with at least one file, and the entry is
                // disabled either way.
                if (files.Count > 0)
                {
                    Domain.Model.DoDocumentNewTabs(files, dispacts);
                }
            }
            MenuViewAllInView.IsEnabled = false;
        }

        void MenuInSight_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuInSight_Click");

            SetTag(OrgItem.SYS_TAG_IN_SIGHT);
        }

        void MenuImportant_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuImportant_Click");

            SetTag(OrgItem.SYS_TAG_IMPORTANT);
        }

        void MenuInteresting_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuInteresting_Click");

            SetTag(OrgItem.SYS_TAG_INTERESTING);
        }

        /// <summary>
        /// The tag change runs as a queued task over the current selection. The three tag handlers
        /// differ only in the tag constant they pass.
        /// </summary>
        void SetTag(int tag)
        {
            TaskManager.AddTask(new FCCOrgSetTagTask(cItems, tag));
        }

        void MenuAddToGroups_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuAddToGroups_Click");

            //Menu dont closes if Tag is not set
        }

        /// <summary>
        /// The add-to-groups submenu is rebuilt lazily on hover, and only when a selection or
        /// organiser change has marked it dirty.
        /// </summary>
        void MenuAddToGroups_MouseEnter(object sender, MouseEventArgs e)
        {
            if (flagAddGroupDirty)
                InitAddGroup();
        }        

        /// <summary>
        /// Records which "new group" row was pressed. AddPendingAddToGroup later prompts for the
        /// name and creates the group under that row's ParentGroup.
        /// </summary>
        void NewAddGroup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            addToGroupsNewGroup = (NewGroupVM)((FrameworkElement)sender).DataContext;
        }

        /// <summary>
        /// Creates a child group in the single selected group. Cancelling the input box, which
        /// returns null, changes nothing.
        /// </summary>
        void MenuCreateNewGroup_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuCreateNewGroup_Click");
            
            OrgItem parent = ((OrgGroupVM)cItems[0]).OrgItem;

            string name = AppInput.ShowInputBox("Enter group name: ", DataHelper.GetNewGroupName("Group", parent.ID));

            if (name != null)
            {
                OrgItem ngi = OrgItem.CreateNew();
                // The group's data carries the new item's own ID, so the LGroup and the OrgItem
                // share one identifier.
                ngi.SetData(DataMapUtils.ToData(new LGroup(name, ngi.ID)));
                    
                parent.AddItem(ngi);
                    
                // The new group inherits every tag that is set on its parent.
                foreach (int key in parent.Tags.Keys)
                    if (parent.Tags[key])
                        ngi.SetTag(key);

                // The link is recorded for undo after the item is attached. Clearing redo
                // afterwards drops redo entries recorded before this change.
                OrgLinkAction ola = new OrgLinkAction(new List<OrgLink>() { new OrgLink(parent, ngi, false) }, ngi);
                GlobalOrgAction.Instance.PushUndo(ola);
                GlobalOrgAction.Instance.ClearRedo();
                
                Domain.Model.LOrganise.InformOrgModified();
            }
        }

        void MenuRenameGroup_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuRenameGroup_Click");

            // Renaming needs exactly one selected item and an organiser that passes CheckOrg.
            if (cItems.Count != 1 || !CheckOrg.IsOrgOK())
                return;

            // The cast expects the selected item's domain object to be an LGroup; the entry is
            // only enabled for a single non-system group.
            LGroup group = (LGroup)DataHelper.GetDomainObject(cItems[0]);
            
            OrgItem item = OrgItem.Get(group.ID);

            string oldname = group.Name;
            // The input box opens at a point 16 units below the rename entry's top-left corner,
            // converted to screen coordinates.
            Point p = MenuRenameGroup.PointToScreen(new Point(0, 16));
            string name = AppInput.ShowInputBox("Enter new group name: ", group.Name, p, false);

            if (name != null)
            {
                // Replaces the group data with a new LGroup that keeps the same ID. Old and new
                // names are recorded so undo can restore the old one.
                item.SetData(DataMapUtils.ToData(new LGroup(name, group.ID)));
                Domain.Model.LOrganise.InformOrgModified();
                OrgRenameGroupAction ora = new OrgRenameGroupAction(item, oldname, name);

                GlobalOrgAction.Instance.PushUndo(ora);
                GlobalOrgAction.Instance.ClearRedo();
            }
        }

        void MenuRemoveOrgItem_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuRemoveOrgItem_Click");
            
            // The selection is copied to an array for the task. The menu is then reset to an empty
            // organiser selection, so no entry stays enabled for the removed items.
            TaskManager.AddTask(new FCCOrgRemoveItemsTask(cItems.ToArray()));

            Domain.Model.FloatContext.SetOrganiserItems(new List<object>());
        }

        void MenuCutOrgItem_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuCutOrgItem_Click");

            LClipboard.Cut(cItems, true);
        }

        void MenuCopyOrgItem_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuCopyOrgItem_Click");

            LClipboard.Copy(cItems);
        }

        void MenuPasteOrgItem_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuPasteOrgItem_Click");
            
            // The paste task receives the cut and IsOrgIntra flags as they are at click time,
            // together with the domain clipboard content.
            TaskManager.AddTask(new FCCOrgPasteTask(cItems, LClipboard.IsCut, LClipboard.IsOrgIntra, LClipboard.GetDomain()));
        }

        void MenuShowBrowseLocation_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuShowBrowseLocation_Click");

            // Runs synchronously on the dispatcher at Background priority, so it waits for pending
            // higher-priority work first.
            RunImmd(() =>
            {
                try
                {                    
                    PaneFocus.GetFocused();
                    
                    string path = "";
                    string ppath = "";
                    object o = cItems[0];
                    if (o is FileVM)
                    {
                        path = ((FileVM)o).File.Path;
                        ppath = ((FileVM)o).File.ParentPath;
                    }
                    if (o is FolderVM)
                    {
                        path = "";
                        ppath = ((FolderVM)o).Folder.Path;
                    }

                    // Only the FileVM branch sets path to a file path, so DoWhere is reached only
                    // for a single selected file that exists on disk.
                    if (File.Exists(path))
                    {
                        Domain.Model.DoWhere(new BrowseDisplayContext(path, ppath));
                    }
                }
                catch (Exception ex) { LLog.ErrorException(ex.Message, ex); }
            }, DispatcherPriority.Background);
        }

        void MenuShowOrgPlacess_Click(object sender, RoutedEventArgs e)
        {
            // The click only logs; the submenu entries built in InitOrganiserLocations do the
            // navigation.
            LogUsage("MenuShowOrgPlacess_Click");

            //On subitem click
        }


        void MenuSearchCopy_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuSearchCopy_Click");

            LClipboard.Copy(cItems);
        }

        void MenuSearchGroupSelected_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuSearchGroupSelected_Click");

            SaveSearch();
        }

        void MenuBrowseExploreInBrowse_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseExploreInBrowse_Click");

            RunImmd(() =>
            {
                try
                {
                    object context = cItems[0];
                    // BrowsePane.sInternal is raised only around the two assignments, and
                    // TrackedContext is cleared before TrackedDocument is set to the folder.
                    BrowsePane.sInternal = true;
                    Domain.Model.TrackedContext = null;
                    Domain.Model.TrackedDocument = ((FolderVM)context).DomainItem;
                    BrowsePane.sInternal = false;
                }
                catch (Exception ex) { LLog.ErrorException(ex.Message, ex); }
            }, DispatcherPriority.Background);
        }
        void MenuBrowseOpen_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseOpen_Click");

            DataShellUtils.Open(DataHelper.GetDomainObject(cItems[0]));
        }
        void MenuBrowseExplore_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseExplore_Click");

            DataShellUtils.Explore(DataHelper.GetDomainObject(cItems[0]));
        }
        void MenuBrowseCut_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseCut_Click");

            LClipboard.Cut(cItems);
        }
        void MenuBrowseCopy_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseCopy_Click");

            LClipboard.Copy(cItems);
        }
        /// <summary>
        /// Pastes the system clipboard paths into the single selected folder. Any failure is logged
        /// and the paste stops.
        /// </summary>
        void MenuBrowsePaste_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowsePaste_Click");            

            try
            {
                string path = "";
                if (cItems.Count == 1 && (cItems[0] is FolderVM))
                {
                    path = ((FolderVM)cItems[0]).Folder.Path;
                }
                else
                {
                    return;
                }

                bool cut = LClipboard.IsCut;
                List<string> paths = LClipboard.GetSystem();
                if (paths.Count == 0)
                {
                    return;
                }

                // The source folder is taken from the first path only: a file gives its directory,
                // and a folder gives its parent. If the first path no longer exists, the paste is
                // aborted. Example: a first path "C:\a\b.txt" gives "C:\a".
                string sourceDir = "";
                if (File.Exists(paths[0]))
                {
                    sourceDir = new FileInfo(paths[0]).DirectoryName;
                }
                else if (Directory.Exists(paths[0]))
                {
                    sourceDir = new DirectoryInfo(paths[0]).Parent.FullName;
                }
                else
                {
                    return;
                }

                DataShellUtils.Paste(paths, path, cut, sourceDir, this);

                // After a cut-paste the clipboard is cleared and paste is disabled, so the same
                // cut cannot be pasted twice.
                if (cut)
                {
                    LClipboard.Clear();
                    MenuBrowsePaste.IsEnabled = false;
                }
            }
            catch (Exception ex) { LLog.ErrorException(ex.Message, ex); }
        }
        void MenuBrowseDelete_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseDelete_Click");

            // With one item this explores that item. With several, it launches the parent folder
            // of the first item, and only a file or folder as first item sets that path.
            if (cItems.Count == 1)
            {
                DataShellUtils.Explore(DataHelper.GetDomainObject(cItems[0]));
            }
            else
            {
                string path = "";
                if (cItems[0] is FileVM)
                {
                    path = ((FileVM)cItems[0]).File.ParentPath;
                }

                if (cItems[0] is FolderVM)
                {
                    path = ((FolderVM)cItems[0]).Folder.ParentPath;
                }

                DataShellUtils.Launch(path);
            }
        }
        void MenuBrowseRename_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseRename_Click");
                        
            List<string> paths = GetBrowsePaths();
            DataShellUtils.Rename(paths);
        }
        void MenuBrowseProperties_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseProperties_Click");

            DataShellUtils.OpenProperties(DataHelper.GetDomainObject(cItems[0]));
        }
        /// <summary>
        /// Collects the paths of file and folder items in selection order; mails and groups are
        /// skipped.
        /// </summary>
        List<string> GetBrowsePaths()
        {
            List<string> paths = new List<string>();
            foreach (object o in cItems)
            {
                if (o is FileVM)
                {
                    paths.Add(((FileVM)o).File.Path);
                }
                if (o is FolderVM)
                {
                    paths.Add(((FolderVM)o).Folder.Path);
                }
            }
            return paths;
        }

        void MenuBrowseOpenMail_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseOpenMail_Click");
                        
            DataShellUtils.Open(DataHelper.GetDomainObject(cItems[0]));
        }
                
        void MenuBrowseExploreMail_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseExploreMail_Click");
           
            DataShellUtils.Explore(DataHelper.GetDomainObject(cItems[0]));
        }

        /// <summary>
        /// Maps a handler name to a usage statistic for the current mode. Names not listed for a
        /// mode, and every name in MODE_EMPTY, record nothing. In each mode both copy entries share
        /// one statistic, and explore-in-browse is never counted.
        /// </summary>
        void LogUsage(string name)
        {
            if (mode == MODE_SEARCH)
            {
                if (name == "MenuAddToInView_Click")
                    UsageTracker.AddStat(LSStats.fccSearchAddSelectedItem);

                if (name == "MenuInSight_Click")
                    UsageTracker.AddStat(LSStats.fccSearchInSight);

                if (name == "MenuImportant_Click")
                    UsageTracker.AddStat(LSStats.fccSearchImportant);

                if (name == "MenuInteresting_Click")
                    UsageTracker.AddStat(LSStats.fccSearchInteresting);

                if (name == "MenuAddToGroups_Click")
                    UsageTracker.AddStat(LSStats.fccSearchAddToGroups);

                if (name == "MenuShowBrowseLocation_Click")
                    UsageTracker.AddStat(LSStats.fccSearchFileLocation);

                if (name == "MenuShowOrgPlacess_Click")
                    UsageTracker.AddStat(LSStats.fccSearchOrganiserPlaces);

                if (name == "MenuSearchCopy_Click")
                    UsageTracker.AddStat(LSStats.fccSearchCopy);

                if (name == "MenuSearchGroupSelected_Click")
                    UsageTracker.AddStat(LSStats.fccSearchSaveSelectedItems);

                if (name == "MenuBrowseOpen_Click")
                    UsageTracker.AddStat(LSStats.fccSearchOpen);

                if (name == "MenuBrowseExplore_Click")
                    UsageTracker.AddStat(LSStats.fccSearchOpenInFolder);

                if (name == "MenuBrowseCopy_Click")
                    UsageTracker.AddStat(LSStats.fccSearchCopy);

                if (name == "MenuBrowseProperties_Click")
                    UsageTracker.AddStat(LSStats.fccSearchProperties);

                if (name == "MenuBrowseOpenMail_Click")
                    UsageTracker.AddStat(LSStats.fccSearchOpenMail);

                if (name == "MenuBrowseExploreMail_Click")
                    UsageTracker.AddStat(LSStats.fccSearchOpenMailInFolder);
            }
            // Organiser mode also counts view-all, group creation, rename, remove, cut, copy and
            // paste.
            if (mode == MODE_ORGANISER)
            {
                if (name == "MenuAddToInView_Click")
                    UsageTracker.AddStat(LSStats.fccOrgAddSelectedItem);

                if (name == "MenuViewAllInView_Click")
                    UsageTracker.AddStat(LSStats.fccOrgAddGroupItems);

                if (name == "MenuInSight_Click")
                    UsageTracker.AddStat(LSStats.fccOrgInSight);

                if (name == "MenuImportant_Click")
                    UsageTracker.AddStat(LSStats.fccOrgImportant);

                if (name == "MenuInteresting_Click")
                    UsageTracker.AddStat(LSStats.fccOrgInteresting);

                if (name == "MenuAddToGroups_Click")
                    UsageTracker.AddStat(LSStats.fccOrgAddToGroups);

                if (name == "MenuCreateNewGroup_Click")
                    UsageTracker.AddStat(LSStats.fccOrgCreateNewGroup);

                if (name == "MenuRenameGroup_Click")
                    UsageTracker.AddStat(LSStats.fccOrgEditName);

                if (name == "MenuRemoveOrgItem_Click")
                    UsageTracker.AddStat(LSStats.fccOrgRemove);

                if (name == "MenuCutOrgItem_Click")
                    UsageTracker.AddStat(LSStats.fccOrgCut);

                if (name == "MenuCopyOrgItem_Click")
                    UsageTracker.AddStat(LSStats.fccOrgCopy);

                if (name == "MenuPasteOrgItem_Click")
                    UsageTracker.AddStat(LSStats.fccOrgPaste);

                if (name == "MenuShowBrowseLocation_Click")
                    UsageTracker.AddStat(LSStats.fccOrgFileLocation);

                if (name == "MenuShowOrgPlacess_Click")
                    UsageTracker.AddStat(LSStats.fccOrgOrganiserPlaces);

                if (name == "MenuSearchCopy_Click")
                    UsageTracker.AddStat(LSStats.fccOrgCopy);

                if (name == "MenuBrowseOpen_Click")
                    UsageTracker.AddStat(LSStats.fccOrgOpen);

                if (name == "MenuBrowseExplore_Click")
                    UsageTracker.AddStat(LSStats.fccOrgOpenInFolder);

                if (name == "MenuBrowseCopy_Click")
                    UsageTracker.AddStat(LSStats.fccOrgCopy);

                if (name == "MenuBrowseProperties_Click")
                    UsageTracker.AddStat(LSStats.fccOrgProperties);

                if (name == "MenuBrowseOpenMail_Click")
                    UsageTracker.AddStat(LSStats.fccOrgOpenMail);

                if (name == "MenuBrowseExploreMail_Click")
                    UsageTracker.AddStat(LSStats.fccOrgOpenMailInFolder);
            }
            // Browse mode adds file cut, paste, delete and rename. Show-browse-location and the
            // mail entries record nothing here.
            if (mode == MODE_BROWSE)
            {
                if (name == "MenuAddToInView_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseAddSelectedItem);

                if (name == "MenuInSight_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseInSight);

                if (name == "MenuImportant_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseImportant);

                if (name == "MenuInteresting_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseInteresting);

                if (name == "MenuAddToGroups_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseAddToGroups);

                if (name == "MenuShowOrgPlacess_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseOrganiserPlaces);

                if (name == "MenuSearchCopy_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseCopy);

                if (name == "MenuBrowseOpen_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseOpen);

                if (name == "MenuBrowseExplore_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseOpenInFolder);

                if (name == "MenuBrowseCut_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseCut);

                if (name == "MenuBrowseCopy_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseCopy);

                if (name == "MenuBrowsePaste_Click")
                    UsageTracker.AddStat(LSStats.fccBrowsePaste);

                if (name == "MenuBrowseDelete_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseDeleteFromExplorer);

                if (name == "MenuBrowseRename_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseRename);

                if (name == "MenuBrowseProperties_Click")
                    UsageTracker.AddStat(LSStats.fccBrowseProperties);
            }
        }

        /// <summary>
        /// The organiser-places submenu is rebuilt at Background priority, so building the
        /// ascendant tree does not hold up the menu update. Like UpdateTagItems, it reads cItems at the time it
        /// runs.
        /// </summary>
        void SetOrgLoc()
        {
            Run(() =>
            {
                try
                {
                    // Places is enabled only for a single DataVM whose organiser item has holding
                    // parents, and only then is the submenu rebuilt. A null selection leaves the
                    // entry unchanged.
                    if (cItems != null)
                        if (cItems.Count == 1 && cItems[0] is DataVM
                             && ((DataVM)cItems[0]).OrgItem != null && ((DataVM)cItems[0]).OrgItem.HasHoldingParents())
                        {
                            MenuShowOrgPlaces.IsEnabled = true;
                            InitOrganiserLocations();
                        }
                        else
                        {
                            MenuShowOrgPlaces.IsEnabled = false;
                        }
                }
                catch (Exception e) { LLog.ErrorException(e.Message, e); }
            }, DispatcherPriority.Background);
        }
        
        /// <summary>
        /// Adds one submenu entry per ascendant path of the selected item. Each header joins the
        /// names of the path's nodes other than ID 0, each prefixed with " » ". The Tag stores the
        /// item ID and the ID of the last such node. Example: a path through root 0, "Work" 5 and
        /// "Projects" 9 gives header " » Work » Projects" and Tag {item ID, 9}.
        /// </summary>
        void InitOrganiserLocations()
        {
            if (MenuShowOrgPlaces.IsEnabled)
            {
                MenuShowOrgPlaces.Items.Clear();

                DataVM dataVM = (DataVM)cItems[0];
                OrgItem oi = dataVM.OrgItem;
                List<OrgItemCollection> ascendants = oi.GetAscendantsTree();
                foreach (OrgItemCollection oicp in ascendants)
                {
                    // If every node in a path has ID 0, the entry keeps parent ID -1 and an empty
                    // header.
                    int parentId = -1;
                    string parentName = "";                    
                    foreach (OrgItem item in oicp)
                    {
                        if (item.ID != 0)
                        {
                            DataMapGroup group = new DataMapGroup();
                            group.Data = item.Data;
                            parentId = item.ID;
                            parentName = parentName + " » " + group.Name;
                        }
                    }

                    MenuItem mi = new MenuItem();
                    mi.Header = parentName;
                    mi.Tag = new List<int>() { oi.ID, parentId };
                    mi.Click += OrgLocItem_Clicked;
                    MenuShowOrgPlaces.Items.Add(mi);
                }
            }
        }

        /// <summary>
        /// Reads the ID pair stored by InitOrganiserLocations and shows the item inside that parent
        /// group, passing the parent ID first.
        /// </summary>
        void OrgLocItem_Clicked(object sender, RoutedEventArgs e)
        {
            RunImmd(() =>
            {
                try
                {
                    List<int> idpair = (sender as MenuItem).Tag as List<int>;
                    Domain.Model.DoWhere(new OrganiserDisplayContext(idpair[1], idpair[0]));
                }
                catch (Exception ex) { LLog.ErrorException(ex.Message, ex); }
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Publishes the selection as TrackedContextData, then builds the group tree from the
        /// system root. StaysOpenOnClick keeps the submenu open while check boxes are ticked.
        /// </summary>
        void InitAddGroup()
        {
            Domain.Model.TrackedContextData = cItems;
            MenuAddToGroups.StaysOpenOnClick = true;
            MenuAddToGroups.ItemsSource = (new AddOrgGroupVM(Domain.Model.LOrganise.SystemRoot.ID)).Groups;
            flagAddGroupDirty = false;
            // Each rebuild hooks the handlers once, dropping the pair of the previous build.
            MenuAddToGroups.SubmenuClosed -= new RoutedEventHandler(MenuAddToGroups_SubmenuClosed);
            MenuAddToGroups.SubmenuOpened -= MenuAddToGroups_SubMenuBrowseOpened;
            MenuAddToGroups.SubmenuClosed += new RoutedEventHandler(MenuAddToGroups_SubmenuClosed);
            MenuAddToGroups.SubmenuOpened += MenuAddToGroups_SubMenuBrowseOpened;            
        }

        void MenuAddToGroups_SubMenuBrowseOpened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// SubmenuClosed is a routed event, so closing a nested group submenu also reaches this
        /// handler. Only the add-to-groups submenu itself commits the choices, and marking the
        /// event handled stops it travelling further.
        /// </summary>
        void MenuAddToGroups_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == MenuAddToGroups)
            {
                AddPendingAddToGroup();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the ticked groups, and an optional new group, to the selection. Pending state is
        /// moved into locals and cleared before anything else, so each choice is applied at most
        /// once. The selection is copied, so later changes to cItems do not reach the queued task.
        /// </summary>
        void AddPendingAddToGroup()
        {
            if (cItems == null)
                return;
            OrgItem parentOrgItem = null;
            List<OrgGroupVM> groups = addToGroupsGroups;
            List<object> items = new List<object>(cItems);
            NewGroupVM ngvm = addToGroupsNewGroup;
            addToGroupsGroups = new List<OrgGroupVM>();
            addToGroupsNewGroup = null;

            if (groups == null)
                groups = new List<OrgGroupVM>();

            // With nothing ticked and no new-group row pressed, there is nothing to do.
            if (groups.Count == 0 && ngvm == null)
                return;

            // If the organiser check fails, the pending choices are dropped, because they were
            // already cleared above.
            if (CheckOrg.IsOrgOK())
            {

                if (ngvm != null)
                {
                    OrgItem parent = ngvm.ParentGroup;
                    string name = AppInput.ShowInputBox("Enter group name: ", DataHelper.GetNewGroupName("Group", parent.ID));
                    // Cancelling the name leaves the new group uncreated. The task below still
                    // runs for any ticked groups, with a null parent item.
                    if (name != null)
                    {
                        OrgItem newItem = OrgItem.CreateNew();
                        newItem.SetData(DataMapUtils.ToData(new LGroup(name, newItem.ID)));

                        parent.AddItem(newItem);

                        foreach (int key in parent.Tags.Keys)
                            if (parent.Tags[key])
                                newItem.SetTag(key);

                        {
                            // The new group joins the target list and becomes the task's parent
                            // item.
                            OrgGroupVM newGroup = new OrgGroupVM(newItem.ID);
                            groups.Add(newGroup);
                            ngvm = null;
                            parentOrgItem = newItem;

                            Domain.Model.LOrganise.InformOrgModified();
                        }
                    }
                }

                TaskManager.AddTask(new FCCOrgAddToGroupTask(parentOrgItem, groups, items));
            }
        }

        /// <summary>
        /// Uses IsChecked to decide between adding and removing, so one handler can serve both
        /// ticking and unticking. Only group view models are tracked.
        /// </summary>
        void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (addToGroupsGroups == null)
            {
                addToGroupsGroups = new List<OrgGroupVM>();
            }

            CheckBox cb = (CheckBox)sender;
            object o = ((FrameworkElement)sender).DataContext;
           
            if (o is OrgGroupVM)
            {
                if (cb.IsChecked.Value)
                {
                    addToGroupsGroups.Add((OrgGroupVM)o);
                }
                else
                {
                    addToGroupsGroups.Remove((OrgGroupVM)o);
                }                
            }
        }

        void SaveSearch()
        {
            TaskManager.AddTask(new FCCSaveSearchTask(cItems));
        }

        void SetupOrganiserEvents()
        {
            // Every organiser change event below ends in SetOrgDirty.
            Domain.Model.LOrganise.orgItemAdded += new OrgItemAdded(LOrganise_orgItemAdded);
            Domain.Model.LOrganise.orgItemDeleted += new OrgItemDeleted(LOrganise_orgItemDeleted);            
            Domain.Model.LOrganise.orgItemRemoved += new OrgItemRemoved(LOrganise_orgItemRemoved);
            Domain.Model.LOrganise.orgItemInserted += new OrgItemInserted(LOrganise_orgItemInserted);            
            Domain.Model.LOrganise.orgItemPropertiesChanged += new OrgItemPropertiesChanged(LOrganise_orgItemPropertiesChanged);
            Domain.Model.LOrganise.orgEndRangeModification += new OrgEndRangeModification(LOrganise_orgEndRangeModification);
        }

        /// <summary>
        /// Marks the add-to-groups submenu for rebuild and re-queues the places and tag refreshes,
        /// which read cItems when they run.
        /// </summary>
        void SetOrgDirty()
        {
            flagAddGroupDirty = true;
            SetOrgLoc();
            SetKII();
        }

        void LOrganise_orgItemInserted(OrgItem parent, OrgItem item, int pos)
        {
            try
            {
                // Single change events are ignored during a range modification;
                // orgEndRangeModification refreshes once when the range ends.
                if (Domain.Model.LOrganise.InRangeModification == false)
                {
                    SetOrgDirty();
                }
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }

        void LOrganise_orgItemRemoved(object sender, OrgParentItemEventArgs args)
        {
            try
            {
                if (Domain.Model.LOrganise.InRangeModification == false)
                {
                    SetOrgDirty();
                }
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }

        void LOrganise_orgItemDeleted(object sender, OrgItemEventArgs args)
        {
            try
            {
                if (Domain.Model.LOrganise.InRangeModification == false)
                {
                    SetOrgDirty();
                }
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }

        void LOrganise_orgItemAdded(object sender, OrgParentItemEventArgs args)
        {
            try
            {
                if (Domain.Model.LOrganise.InRangeModification == false)
                {
                    SetOrgDirty();
                }
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }

        void LOrganise_orgItemPropertiesChanged(object sender, OrgItemEventArgs args)
        {
            try
            {
                if (Domain.Model.LOrganise.InRangeModification == false)
                {
                    SetOrgDirty();
                }
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }

        void LOrganise_orgEndRangeModification(object sender, EventArgs args)
        {
            try
            {
                // Refreshes unconditionally once the batch of changes is complete.
                SetOrgDirty();
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }

        /// <summary>
        /// Watches only a single-item selection whose path exists. The factory may hand out the
        /// same watcher again, and the static list ensures its handlers are added only the first
        /// time.
        /// </summary>
        void CreateWatcher(string path)
        {
            if (cItems != null && (cItems.Count == 1) && (File.Exists(path) || Directory.Exists(path)))
            {
                watcher = FSWatcherFactory.GetWatcher(path);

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
        /// FileSystemWatcher raises these events on a thread-pool thread, not on the UI thread.
        /// </summary>
        void watcher_Created(object sender, FileSystemEventArgs e)
        {
            NotifyCreated(e.FullPath);
        }

        void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            NotifyRenamed(e.OldFullPath, e.FullPath);
        }

        void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            NotifyDeleted(e.FullPath);
        }

        /// <summary>
        /// When a path appears on disk, re-checks on the UI thread whether the file entries should
        /// be enabled.
        /// </summary>
        void NotifyCreated(string path)
        {
            ADelegate method = null;

            // The UI thread may replace cItems meanwhile, so this watcher thread reads one list.
            List<object> items = cItems;
            if (items != null && (items.Count == 1))
            {
                if ( (items[0] is FolderVM) || (items[0] is FileVM) )
                {
                    if (method == null)
                    {
                        method = () =>
                        {
                            try
                            {
                                // Runs on the UI thread and reads the current cItems. The path
                                // comparison ignores case.
                                if ((cItems[0] is FileVM) && ((FileVM)cItems[0]).File.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase) ||
                                    (cItems[0] is FolderVM) && ((FolderVM)cItems[0]).Folder.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    MenuBrowseOpen.IsEnabled = One_FileVM_FolderVM_Exist();
                                    MenuBrowseExplore.IsEnabled = One_FileVM_FolderVM_Exist();
                                    MenuBrowseProperties.IsEnabled = One_FileVM_FolderVM_Exist();
                                    MenuShowBrowseLocation.IsEnabled = One_FileVM_Exist();
                                }
                            }
                            catch (Exception e) { LLog.ErrorException(e.Message, e); }
                        };
                    }
                    // Invoke blocks the watcher thread until the UI update finishes; Send is the
                    // highest dispatcher priority.
                    RunImmd(method, DispatcherPriority.Send);
                }
            }
        }

        void NotifyRenamed(string path, string newpath)
        {
        }

        /// <summary>
        /// Same as NotifyCreated, for a deletion. The entries are recomputed, so a deleted selected
        /// file disables open, explore, properties and show-location.
        /// </summary>
        void NotifyDeleted(string path)
        {
            ADelegate method = null;

            List<object> items = cItems;
            if (items != null && (items.Count == 1))
            {
                if ((items[0] is FolderVM) || (items[0] is FileVM))
                {
                    if (method == null)
                    {
                        method = () =>
                        {
                            try
                            {
                                if ((cItems[0] is FileVM) && ((FileVM)cItems[0]).File.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase) ||
                                    (cItems[0] is FolderVM) && ((FolderVM)cItems[0]).Folder.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    MenuBrowseOpen.IsEnabled = One_FileVM_FolderVM_Exist();
                                    MenuBrowseExplore.IsEnabled = One_FileVM_FolderVM_Exist();
                                    MenuBrowseProperties.IsEnabled = One_FileVM_FolderVM_Exist();
                                    MenuShowBrowseLocation.IsEnabled = One_FileVM_Exist();
                                }
                            }
                            catch (Exception e) { LLog.ErrorException(e.Message, e); }
                        };
                    }
                    RunImmd(method, DispatcherPriority.Send);
                }
            }
        }

        void SetupDomainEvents()
        {
            Domain.Model.ClipboardChanged += new ClipboardChanged(Model_ClipboardChanged);
        }

        /// <summary>
        /// Clipboard changes only affect the two paste entries, which are recomputed here.
        /// </summary>
        void Model_ClipboardChanged(object sender, EventArgs args)
        {
            MenuPasteOrgItem.IsEnabled = ItemsInClipboard_Org();
            MenuBrowsePaste.IsEnabled = ItemsInClipboard_Browse();
        }        

        /// <summary>
        /// For each of the three system tags, shows either the tagged entry or its "No"
        /// counterpart. A tagged entry is shown only when every selected item is in the organiser
        /// and contained in that tag's system item.
        /// </summary>
        void UpdateTagItems()
        {
            try
            {
                if (cItems == null)
                    return;

                // An empty or mixed selection shows only the disabled "No" variants.
                if (!ALL_FileVM_FolderVM_MailVM())      //Meaning KII -> Info
                {
                    NoMenuImportant.Visibility = NoMenuInSight.Visibility = NoMenuInteresting.Visibility = Visibility.Visible;
                    MenuImportant.Visibility = MenuInSight.Visibility = MenuInteresting.Visibility = Visibility.Collapsed;
                    NoMenuImportant.IsEnabled = NoMenuInSight.IsEnabled = NoMenuInteresting.IsEnabled = false;
                    return;
                }

                MenuImportant.IsEnabled = MenuInSight.IsEnabled = MenuInteresting.IsEnabled = true;
                NoMenuImportant.IsEnabled = NoMenuInSight.IsEnabled = NoMenuInteresting.IsEnabled = true;                
                if (cItems.Count == 0)
                {
                    MenuImportant.IsEnabled = MenuInSight.IsEnabled = MenuInteresting.IsEnabled = false;
                    NoMenuImportant.IsEnabled = NoMenuInSight.IsEnabled = NoMenuInteresting.IsEnabled = false;
                }

                //Form value of radio pushes
                bool[] sel = new bool[] { true, true, true };

                // Items without an organiser item are left out here, and the count comparison
                // below detects them.
                List<OrgItem> ois = new List<OrgItem>();
                foreach (object o in cItems)
                {
                    OrgItem oi = DataHelper.GetOrgItem(o);
                    if (oi != null)
                        ois.Add(oi);
                }

                for (int i = OrgItem.SYS_TAG_IN_SIGHT; i <= OrgItem.SYS_TAG_INTERESTING; i++)
                {
                    bool allTagged = true;
                    // Example: three items with only two in the organiser gives 2 != 3, so no tag
                    // counts as set for the selection.
                    if (ois.Count != cItems.Count)
                        allTagged = false;

                    if (allTagged)
                    {
                        // The tag constant is also the ID of the organiser item that holds the
                        // tagged items.
                        OrgItem tagsList = OrgItem.Get(i);
                        foreach (OrgItem oi in ois)
                        {
                            if (!tagsList.Items.Contains(oi))
                            {
                                allTagged = false;
                                break;
                            }
                        }
                    }
                    // The slot is i - SYS_TAG_IN_SIGHT. The entries below read slot 0 as in-sight,
                    // 1 as important and 2 as interesting.
                    sel[i - OrgItem.SYS_TAG_IN_SIGHT] = allTagged;
                }

                NoMenuInSight.Visibility = (sel[0]) ? Visibility.Collapsed : Visibility.Visible;
                NoMenuImportant.Visibility = (sel[1]) ? Visibility.Collapsed : Visibility.Visible;
                NoMenuInteresting.Visibility = (sel[2]) ? Visibility.Collapsed : Visibility.Visible;

                MenuInSight.Visibility = (!sel[0]) ? Visibility.Collapsed : Visibility.Visible;
                MenuImportant.Visibility = (!sel[1]) ? Visibility.Collapsed : Visibility.Visible;
                MenuInteresting.Visibility = (!sel[2]) ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception ex) { LLog.ErrorException(ex.Message, ex); }
        }

        /// <summary>
        /// BeginInvoke returns at once; d runs later on the UI thread at Normal priority.
        /// </summary>
        void Run(ADelegate d)
        {
            Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                dispatcher.BeginInvoke(DispatcherPriority.Normal, d);
            else
                dispatcher.BeginInvoke(DispatcherPriority.Normal, d);
        }

        /// <summary>
        /// Like Run above, but queued at the given priority.
        /// </summary>
        void Run(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                dispatcher.BeginInvoke(priority, d);
            else
                dispatcher.BeginInvoke(priority, d);
        }

        /// <summary>
        /// Dispatcher.Invoke runs d on the UI thread and waits for it to finish before returning.
        /// </summary>
        void RunImmd(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                dispatcher.Invoke(priority, d);
            else
                dispatcher.Invoke(priority, d);
        }
    }
}
