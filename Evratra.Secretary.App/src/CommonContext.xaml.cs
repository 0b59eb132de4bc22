/*
 * Drives one WPF context menu that four selection contexts share. Each Set*Items call stores the
 * selected view models, lets ResetValues work out cached type and organiser flags, and then shows,
 * hides and enables every entry from those flags and from predicate methods that read the same
 * list. Click handlers act on that list: they open documents, queue organiser tasks, use the app
 * clipboard or shell helpers, and record a usage statistic chosen by the current mode. Groups
 * picked in the add-to-groups submenu are gathered while it is open and applied when it closes or
 * when the next selection arrives. Organiser, clipboard and file-watcher events update parts of
 * the menu again, and code that touches controls goes to the application dispatcher through Run
 * and RunImmd.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using Evratra.Secretary.UTMod;
using EvratraMod = Evratra.Secretary.UTMod;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Common context menu for the search, organiser, browse and view contexts.
    /// </summary>
    public partial class CommonContext : ContextMenu
    {
        /// <summary>
        /// Each Set*Items method sets this first, even when the list turns out to be empty.
        /// LogUsage maps handler names to statistics only for modes 1 to 3, so clicks in mode 0 or
        /// 4 record nothing.
        /// </summary>
        private int mode; // reflects calling context, 0-empty 1-search, 2-org, 3-browse, 4-view

        /// <summary>
        /// Watchers list reference
        /// </summary>
        private static List<FileSystemWatcher> watchers=new List<FileSystemWatcher>();

        /// <summary>
        /// Holds the last watcher returned by FSWatcherFactory in CreateWatcher. The static
        /// watchers list above is shared by every instance and decides whether events are hooked,
        /// so handlers are attached once per distinct watcher object.
        /// </summary>
        private FileSystemWatcher watcher;

        /// <summary>
        /// Flag to determine if the add to groups menu needs to be initialized.
        /// </summary>
        private bool flagAddGroupDirty;

        /// <summary>
        /// Reference to the current group the new group is added to.
        /// </summary>
        private NewGroupVM addToGroupsNewGroup;

        /// <summary>
        /// List of OrgGroups the current context items want to be added to
        /// </summary>
        private List<OrgGroupVM> addToGroupsGroups;

        /// <summary>
        /// Handle on items in context menu
        /// </summary>
        private List<Object> cItems;

        // values

        /// <summary>
        /// All items in the collection are FileVM, FolderVM or MailVM (even if not same type)
        /// </summary>
        private Nullable<bool> _ALL_FileVM_FolderVM_MailVM;

        /// <summary>
        /// Flag that determines if the OrgItems in the list are not system items
        /// </summary>
        private Nullable<bool> _OrgItems_No_Sys;

        /// <summary>
        /// Flag that determines if the OrgItems in the list are not ALL_Groups items
        /// </summary>
        private Nullable<bool> _OrgItems_Not_All_Groups;

        /// <summary>
        /// Flag that determines if the OrgItems are in the organizer
        /// </summary>
        private Nullable<bool> _OrgItems_All;

        /// <summary>
        /// Flag that determines if one of the OrgItems are a Group
        /// </summary>
        private Nullable<bool> _Has_Groups;

        /// <summary>
        /// Flag that determines if the OrgItems have not only system items (COLLECTION_TAG)
        /// </summary>
        private Nullable<bool> _OrgItems_Not_All_Sys;

        /// <summary>
        /// All items in the collection are FileVM or FolderVM (even if not same type)
        /// </summary>
        private Nullable<bool> _ALL_FolderVM_FileVM;

        /// <summary>
        /// All items in the collection are existing FileVM, FolderVM or MailVM (even if not same type)
        /// </summary>
        private Nullable<bool> _ALL_FileVM_FolderVM_MailVM_Exist;

        /// <summary>
        /// Public constructor
        /// </summary>
        public CommonContext()
        {
            // Loads the XAML-declared menu entries that the rest of this class refers to by name.
            // It must run before anything reads or sets them.
            InitializeComponent();

            try
            {
                // SetEmpty gives cItems an empty list before the event subscriptions below. An
                // organiser or clipboard event that arrives at once then finds a list to read
                // instead of null.
                this.SetEmpty();

                this.SetupOrganiserEvents();
                this.SetupDomainEvents();
            }
            catch (Exception x)
            {
                // Failures are logged and swallowed, so the menu is still constructed. Any
                // subscription after the failing step is then left out.
                LLog.ErrorException(x.Message, x);
            }
            
        }

        /// <summary>
        /// Resets the items and hides the menu
        /// </summary>
        public void SetEmpty()
        {
            // With mode 0, LogUsage records nothing for clicks until a Set*Items call picks a
            // context.
            this.mode = 0;

            try
            {
                // A fresh empty list rather than null, so ResetValues and the predicate methods
                // can read Count without a null check.
                cItems = new List<Object>();

                // On an empty list the loop in ResetValues does nothing, so only the default
                // values are stored and every cache field ends up non-null.
                this.ResetValues();

                // Hidden keeps the menu's layout space. The Set*Items methods use Collapsed
                // instead for an empty selection.
                this.Visibility = Visibility.Hidden;
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }
        
        /// <summary>
        /// Sets menu items visibilites depending on the items are selected in each context
        /// </summary>
        /// <param name="objs"></param>
        public void SetSearchItems(List<Object> objs)
        {
            // The mode is set before the try, so LogUsage credits later clicks to the search
            // context even if the setup below fails part way.
            mode = 1;

            try
            {
                // init add to group
                this.flagAddGroupDirty = true;
                // Applies the add-to-group picks from the previous submenu visit while cItems
                // still holds the previous selection. If this ran after the assignment below,
                // those picks would be applied to the newly selected items instead.
                this.AddPendingAddToGroup();

                // The caller's list is kept by reference. Every predicate and click handler reads
                // it until the next Set*Items or SetEmpty call.
                cItems = objs;

                // Recomputes the cached flags for the new list. The enable checks below read those
                // caches, so this step must come before them.
                this.ResetValues();

                // set visibility
                if (objs.Count == 0)
                {
                    // An empty selection collapses the whole menu and returns without touching the
                    // child entries, which keep the states from the previous selection.
                    this.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    // In search mode the view, organiser, file and search groups are all shown.
                    // MenuViewAllInView and the organiser editing entries belong to organiser mode
                    // and stay collapsed.
                    SepInView.Visibility = Visibility.Visible;
                    MenuAddToInView.Visibility = Visibility.Visible;
                    MenuViewAllInView.Visibility = Visibility.Collapsed; // Only special mode
                    // SetAddToInView decides at once. SetKII and SetOrgLoc only queue work on the
                    // dispatcher, so the tag entries and the organiser places entry settle after
                    // this method has returned.
                    this.SetAddToInView();
                    this.SetKII();

                    SepOrg.Visibility = Visibility.Visible;
                    MenuAddToGroups.Visibility = Visibility.Visible;
                    MenuCreateNewGroup.Visibility = Visibility.Collapsed; // Only special mode
                    MenuRenameGroup.Visibility = Visibility.Collapsed; // Only special mode
                    MenuRemoveOrgItem.Visibility = Visibility.Collapsed; // Only special mode
                    MenuCopyOrgItem.Visibility = Visibility.Collapsed; // Only special mode
                    MenuPasteOrgItem.Visibility = Visibility.Collapsed; // Only special mode
                    // False as soon as any selected item is a group or another kind of view model,
                    // because ResetValues clears this cache for those types.
                    MenuAddToGroups.IsEnabled = this.ALL_FileVM_FolderVM_MailVM(); // Not file or folders inside collection
                    MenuShowOrgPlaces.Visibility = Visibility.Visible; // Only special mode
                    MenuShowBrowseLocation.Visibility = Visibility.Visible;
                    // Enabled only for a single FileVM whose path exists on disk at this moment.
                    // The file watcher handlers check this again later when the file is created or
                    // deleted.
                    MenuShowBrowseLocation.IsEnabled = this.One_FileVM_Exist();
                    this.SetOrgLoc();

                    SepBrowseEmpty.Visibility = Visibility.Visible;
                    // A lone MailVM hides the file commands and shows the mail commands instead.
                    // With two or more items, even if all are mails, the file commands stay
                    // visible, but the checks below disable them.
                    SepBrowse.Visibility = this.B2V(this.Not_One_Item_MailVM());
                    MenuBrowseExploreInBrowse.Visibility = Visibility.Collapsed; // Can't reveal in browse for search
                    MenuBrowseOpen.Visibility = this.B2V(this.Not_One_Item_MailVM());
                    MenuBrowseExplore.Visibility = this.B2V(this.Not_One_Item_MailVM());
                    MenuBrowseCut.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseCopy.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowsePaste.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseDelete.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseRename.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseProperties.Visibility = this.B2V(this.Not_One_Item_MailVM());

                    // All three need exactly one file or folder that exists on disk. A mail or a
                    // multi-selection leaves them disabled.
                    MenuBrowseOpen.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    MenuBrowseExplore.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    MenuBrowseProperties.IsEnabled = this.One_FileVM_FolderVM_Exist(); ;
                    // Must come after the IsEnabled assignments, because the tooltip is only built
                    // while MenuBrowseExplore is enabled.
                    this.SetMenuBrowseToolTip();
                    // In every context except browse, Open is the bold default entry. In browse
                    // the weight depends on the selection.
                    MenuBrowseOpen.FontWeight = FontWeights.Bold;

                    SepSearch.Visibility = Visibility.Visible;
                    MenuSearchCopy.Visibility = Visibility.Visible;
                    // Copy needs every item to be an existing file or folder, or a mail. A single
                    // missing file disables it.
                    MenuSearchCopy.IsEnabled = this.ALL_FileVM_FolderVM_MailVM_Exist();
                    MenuSearchGroupSelected.Visibility = Visibility.Visible; // Only special mode
                    MenuSearchGroupSelected.IsEnabled = this.ALL_FileVM_FolderVM_MailVM();

                    // The mail block is shown only for exactly one MailVM. Its entries are enabled
                    // by the same type test, since a mail has no path to check.
                    SepBrowseMail.Visibility = this.B2V(this.One_Item_MailVM());
                    MenuBrowseOpenMail.Visibility = this.B2V(this.One_Item_MailVM());
                    MenuBrowseOpenMailFolder.Visibility = this.B2V(this.One_Item_MailVM());
                    MenuBrowseOpenMail.IsEnabled = this.One_MailVM_Exist();
                    MenuBrowseOpenMailFolder.IsEnabled = this.One_MailVM_Exist();

                    // The menu is made visible last, after every child entry has its state.
                    this.Visibility = Visibility.Visible;
                }
            }
            catch (Exception x)
            {
                // Any exception is logged, and the menu keeps whatever states were already
                // applied.
                LLog.ErrorException(x.Message, x);
            }
        }

        /// <summary>
        /// Sets menu items visibilites depending on the items are selected in each context
        /// </summary>
        /// <param name="objs"></param>
        public void SetOrganiserItems(List<Object> objs)
        {
            // Organiser mode (2). The same setup steps as search, in the same order, but with the
            // organiser editing entries shown and the search entries hidden.
            mode = 2;

            try
            {
                // init add to group
                this.flagAddGroupDirty = true;
                this.AddPendingAddToGroup();

                cItems = objs;

                this.ResetValues();

                // set visibility
                if (objs.Count == 0)
                {
                    this.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    SepInView.Visibility = Visibility.Visible;
                    MenuAddToInView.Visibility = Visibility.Visible;
                    MenuViewAllInView.Visibility = Visibility.Visible; // Only special mode
                    // View-all needs one selected group with at least one FileVM or MailVM among
                    // its direct child view models.
                    MenuViewAllInView.IsEnabled = this.One_Item_OrgGroupVM_Has_Files();
                    this.SetAddToInView();
                    this.SetKII();

                    SepOrg.Visibility = Visibility.Visible;
                    MenuAddToGroups.Visibility = Visibility.Visible;
                    MenuCreateNewGroup.Visibility = Visibility.Visible; // Only special mode
                    MenuRenameGroup.Visibility = Visibility.Visible; // Only special mode
                    MenuRemoveOrgItem.Visibility = Visibility.Visible; // Only special mode
                    MenuCopyOrgItem.Visibility = Visibility.Visible; // Only special mode
                    MenuPasteOrgItem.Visibility = Visibility.Visible; // Only special mode
                    MenuAddToGroups.IsEnabled = this.ALL_FileVM_FolderVM_MailVM(); // Not file or folders inside collection
                    // Creating a group needs exactly one selected group, which becomes the
                    // container of the new group.
                    MenuCreateNewGroup.IsEnabled = this.One_Item_OrgGroupVM(); // Only special mode
                    // Renaming is blocked for system groups, judged by LOrganise.IsSystem on the
                    // group ID.
                    MenuRenameGroup.IsEnabled = this.One_Item_OrgGroupVM_Not_Sys(); // Only special mode
                    // Remove needs every item to have an org item and none of them to be a system
                    // item. ResetValues derives this from _OrgItems_All and hasSys.
                    MenuRemoveOrgItem.IsEnabled = this.OrgItems_No_Sys(); // Only special mode
                    // Copy needs every item to have an org item and at least one that is not of
                    // group type. A group plus a tagged file enables it; two groups do not.
                    MenuCopyOrgItem.IsEnabled = this.OrgItems_Not_All_Groups(); // Only special mode
                    // Paste needs one target group and a clipboard that holds a copy made in the
                    // app or a cut made in the organiser.
                    MenuPasteOrgItem.IsEnabled = this.ItemsInClipboard_Org(); // Only special mode
                    MenuShowOrgPlaces.Visibility = Visibility.Visible; // Only special mode
                    MenuShowBrowseLocation.Visibility = Visibility.Visible;
                    MenuShowBrowseLocation.IsEnabled = this.One_FileVM_Exist();
                    this.SetOrgLoc();

                    SepBrowseEmpty.Visibility = Visibility.Visible;
                    SepBrowse.Visibility = this.B2V(this.Not_One_Item_MailVM());
                    MenuBrowseExploreInBrowse.Visibility = Visibility.Collapsed; // Can't reveal in browse for org
                    MenuBrowseOpen.Visibility = this.B2V(this.Not_One_Item_MailVM());
                    MenuBrowseExplore.Visibility = this.B2V(this.Not_One_Item_MailVM());
                    MenuBrowseCut.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseCopy.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowsePaste.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseDelete.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseRename.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseProperties.Visibility = this.B2V(this.Not_One_Item_MailVM());

                    MenuBrowseOpen.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    MenuBrowseExplore.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    MenuBrowseProperties.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    this.SetMenuBrowseToolTip();
                    MenuBrowseOpen.FontWeight = FontWeights.Bold;

                    // The search-only entries stay hidden outside search mode.
                    SepSearch.Visibility = Visibility.Collapsed; // Special mode
                    MenuSearchCopy.Visibility = Visibility.Collapsed; // Special mode
                    MenuSearchGroupSelected.Visibility = Visibility.Collapsed; // Special mode

                    SepBrowseMail.Visibility = this.B2V(this.One_Item_MailVM());
                    MenuBrowseOpenMail.Visibility = this.B2V(this.One_Item_MailVM());
                    MenuBrowseOpenMailFolder.Visibility = this.B2V(this.One_Item_MailVM());
                    MenuBrowseOpenMail.IsEnabled = this.One_MailVM_Exist();
                    MenuBrowseOpenMailFolder.IsEnabled = this.One_MailVM_Exist();

                    this.Visibility = Visibility.Visible;
                }
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        /// <summary>
        /// Sets menu items visibilites depending on the items are selected in each context
        /// </summary>
        /// <param name="objs"></param>
        public void SetBrowseItems(List<Object> objs)
        {
            // Browse mode (3). Here all file-system commands are shown and the mail commands are
            // hidden.
            mode = 3;

            try
            {
                // init add to group
                this.flagAddGroupDirty = true;
                this.AddPendingAddToGroup();

                cItems = objs;

                this.ResetValues();

                // set visibility
                if (objs.Count == 0)
                {
                    this.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    SepInView.Visibility = Visibility.Visible;
                    MenuAddToInView.Visibility = Visibility.Visible;
                    MenuViewAllInView.Visibility = Visibility.Collapsed; // Only special mode
                    this.SetAddToInView();
                    this.SetKII();

                    SepOrg.Visibility = Visibility.Visible;
                    MenuAddToGroups.Visibility = Visibility.Visible;
                    MenuCreateNewGroup.Visibility = Visibility.Collapsed; // Only special mode
                    MenuRenameGroup.Visibility = Visibility.Collapsed; // Only special mode
                    MenuRemoveOrgItem.Visibility = Visibility.Collapsed; // Only special mode
                    MenuCopyOrgItem.Visibility = Visibility.Collapsed; // Only special mode
                    MenuPasteOrgItem.Visibility = Visibility.Collapsed; // Only special mode
                    MenuAddToGroups.IsEnabled = this.ALL_FileVM_FolderVM_MailVM(); // Not file or folders inside collection
                    MenuShowOrgPlaces.Visibility = Visibility.Visible; // Only special mode
                    // Browse already shows the file's location, so that entry is hidden in this
                    // mode.
                    MenuShowBrowseLocation.Visibility = Visibility.Collapsed;
                    this.SetOrgLoc();

                    SepBrowseEmpty.Visibility = Visibility.Visible;
                    // Browse shows every file command whatever is selected. The enabled states
                    // below decide which ones can be used.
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

                    // Revealing in browse needs one FolderVM that is not a BrowseGroupVM.
                    MenuBrowseExploreInBrowse.IsEnabled=this.One_Item_FolderVM_Not_BrowseVM();
                    MenuBrowseOpen.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    MenuBrowseExplore.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    // Cut, copy and delete need every item to be a FileVM or FolderVM. This comes
                    // from the cached _ALL_FolderVM_FileVM, which a group, a mail or any other
                    // view model clears.
                    MenuBrowseCut.IsEnabled = this.ALL_FolderVM_FileVM();
                    MenuBrowseCopy.IsEnabled = this.ALL_FolderVM_FileVM();
                    // Paste needs one folder as the target and a non-empty clipboard that is not
                    // marked as organiser-internal.
                    MenuBrowsePaste.IsEnabled = this.ItemsInClipboard_Browse();
                    MenuBrowseDelete.IsEnabled = this.ALL_FolderVM_FileVM();
                    MenuBrowseRename.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    MenuBrowseProperties.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    this.SetMenuBrowseToolTip();
                    // For one folder that is not a BrowseGroupVM, Open is drawn normal. For
                    // anything else, including a BrowseGroupVM or several items, it is bold.
                    MenuBrowseOpen.FontWeight = this.B2FW(!this.One_Item_FolderVM_Not_BrowseVM()); // Make only bold, if exists and is not a browse group

                    SepSearch.Visibility = Visibility.Collapsed; // Special mode
                    MenuSearchCopy.Visibility = Visibility.Collapsed; // Special mode
                    MenuSearchGroupSelected.Visibility = Visibility.Collapsed; // Special mode

                    // Mail commands never appear in browse mode.
                    SepBrowseMail.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseOpenMail.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseOpenMailFolder.Visibility = Visibility.Collapsed; // Special mode

                    this.Visibility = Visibility.Visible;
                }
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        /// <summary>
        /// Sets the menu up for the document view context (mode 4). It follows the search layout
        /// without the search entries, and LogUsage records no statistics for this mode.
        /// </summary>
        public void SetInViewItems(List<Object> objs)
        {
            mode = 4;

            try
            {
                // init add to group
                this.flagAddGroupDirty = true;
                this.AddPendingAddToGroup();

                cItems = objs;

                this.ResetValues();

                // set visibility
                if (objs.Count == 0)
                {
                    this.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    SepInView.Visibility = Visibility.Visible;
                    MenuAddToInView.Visibility = Visibility.Visible;
                    MenuViewAllInView.Visibility = Visibility.Collapsed; // Special mode
                    this.SetAddToInView();
                    this.SetKII();

                    SepOrg.Visibility = Visibility.Visible;
                    MenuAddToGroups.Visibility = Visibility.Visible;
                    MenuCreateNewGroup.Visibility = Visibility.Collapsed; // Only special mode
                    MenuRenameGroup.Visibility = Visibility.Collapsed; // Only special mode
                    MenuRemoveOrgItem.Visibility = Visibility.Collapsed; // Only special mode
                    MenuCopyOrgItem.Visibility = Visibility.Collapsed; // Only special mode
                    MenuPasteOrgItem.Visibility = Visibility.Collapsed; // Only special mode
                    MenuAddToGroups.IsEnabled = this.ALL_FileVM_FolderVM_MailVM(); // Not file or folders inside collection
                    MenuShowOrgPlaces.Visibility = Visibility.Visible; // Only special mode
                    MenuShowBrowseLocation.Visibility = Visibility.Visible;
                    MenuShowBrowseLocation.IsEnabled = this.One_FileVM_Exist();
                    this.SetOrgLoc();

                    SepBrowseEmpty.Visibility = Visibility.Visible;
                    SepBrowse.Visibility = this.B2V(this.Not_One_Item_MailVM());
                    MenuBrowseExploreInBrowse.Visibility = Visibility.Collapsed; // Can't reveal in browse for view
                    MenuBrowseOpen.Visibility = this.B2V(this.Not_One_Item_MailVM());
                    MenuBrowseExplore.Visibility = this.B2V(this.Not_One_Item_MailVM());
                    MenuBrowseCut.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseCopy.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowsePaste.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseDelete.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseRename.Visibility = Visibility.Collapsed; // Special mode
                    MenuBrowseProperties.Visibility = this.B2V(this.Not_One_Item_MailVM());

                    MenuBrowseOpen.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    MenuBrowseExplore.IsEnabled = this.One_FileVM_FolderVM_Exist();
                    MenuBrowseProperties.IsEnabled = this.One_FileVM_FolderVM_Exist(); ;
                    this.SetMenuBrowseToolTip();
                    MenuBrowseOpen.FontWeight = FontWeights.Bold;

                    SepSearch.Visibility = Visibility.Collapsed; // Special mode
                    MenuSearchCopy.Visibility = Visibility.Collapsed; // Special mode
                    MenuSearchGroupSelected.Visibility = Visibility.Collapsed; // Special mode

                    SepBrowseMail.Visibility = this.B2V(this.One_Item_MailVM());
                    MenuBrowseOpenMail.Visibility = this.B2V(this.One_Item_MailVM());
                    MenuBrowseOpenMailFolder.Visibility = this.B2V(this.One_Item_MailVM());
                    MenuBrowseOpenMail.IsEnabled = this.One_MailVM_Exist();
                    MenuBrowseOpenMailFolder.IsEnabled = this.One_MailVM_Exist();

                    this.Visibility = Visibility.Visible;
                }
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        /// <summary>
        /// Resets value cache
        /// </summary>
        public void ResetValues()
        {
            // Each flag starts at the value it keeps for a selection made only of existing files
            // and folders, and the loop lowers or raises it item by item. An empty list therefore
            // leaves these defaults, which the predicate methods get around by checking Count
            // first.
            this._ALL_FileVM_FolderVM_MailVM = true;
            this._OrgItems_No_Sys = true;
            this._OrgItems_Not_All_Groups = true;
            this._OrgItems_All = true;
            this._Has_Groups = false;
            this._OrgItems_Not_All_Sys = true;
            this._ALL_FolderVM_FileVM = true;
            this._ALL_FileVM_FolderVM_MailVM_Exist = true;

            // Check OrgItems
            bool hasNonGroup=false;
            bool hasOrgItemExclSys = false;
            bool hasSys = false;
            Organise.OrgItem i;
            foreach (Object o in cItems)
            {
                // GetOrgItem gives null for an item with no organiser entry. One such item clears
                // _OrgItems_All, which in turn forces the three combined organiser flags below to
                // false.
                i = DataHelper.GetOrgItem(o);
                
                if (i != null)
                {
                    // hasNonGroup is set when an org item is not a group. This makes
                    // _OrgItems_Not_All_Groups true only when at least one item is something
                    // other than a group.
                    if (i.Type != OrgType.Group)
                        hasNonGroup = true;

                    // An item sets only one of the two flags, so a mix of system and non-system
                    // items sets both.
                    if (!i.IsSystem())
                        hasOrgItemExclSys = true;

                    if (i.IsSystem())
                        hasSys = true;
                }
                else
                    this._OrgItems_All = false;

                // A group rules the selection out of every file-type flag. Once a group is
                // selected, add-to-groups, tagging, search copy and the browse file commands are
                // all disabled.
                if (o is OrgGroupVM)
                {
                    this._Has_Groups = true;
                    this._ALL_FolderVM_FileVM = false;
                    this._ALL_FileVM_FolderVM_MailVM = false;
                    this._ALL_FileVM_FolderVM_MailVM_Exist = false;
                }

                // Existence is checked on disk for each file. A missing file keeps the selection
                // taggable but disables the commands that need existing items.
                if (o is FileVM)
                {
                    if (!this.FileVM_Exist(o))
                        _ALL_FileVM_FolderVM_MailVM_Exist = false;

                    // create watcher
                    this.CreateWatcher(((FileVM)o).File.Path);
                }

                // As with files, a folder missing on disk clears only the existence flag.
                // CreateWatcher hooks the path only when this is the only selected item and the
                // path exists.
                if (o is FolderVM)
                {
                    if (!this.FolderVM_Exist(o))
                        _ALL_FileVM_FolderVM_MailVM_Exist = false;

                    // create watcher
                    this.CreateWatcher(((FolderVM)o).Folder.Path);
                }

                // A mail can be tagged and copied but is not a file-system item, so only the
                // file-and-folder flag is cleared. MailVM_Exist is a pure type test, so a mail
                // never clears the existence flag here.
                if (o is MailVM)
                {
                    this._ALL_FolderVM_FileVM = false;
                    if (!this.MailVM_Exist(o))
                        this._ALL_FileVM_FolderVM_MailVM_Exist = false;
                }

                // Any view model that is none of the four handled types clears all three file-type
                // flags. Groups are left out of this test because the OrgGroupVM branch above has
                // already handled them.
                if(!(o is FileVM) && !(o is FolderVM) && !(o is MailVM) && !(o is OrgGroupVM))
                {
                    this._ALL_FolderVM_FileVM = false;
                    this._ALL_FileVM_FolderVM_MailVM = false;
                    this._ALL_FileVM_FolderVM_MailVM_Exist = false;
                }
            }

            // Worked example: a tagged file and a system group both have org items, so
            // _OrgItems_All stays true. hasSys is true, so _OrgItems_No_Sys is false.
            // hasOrgItemExclSys and hasNonGroup are both true, so the other two flags are true.
            this._OrgItems_No_Sys = this._OrgItems_All == true && !hasSys;
            this._OrgItems_Not_All_Sys = this._OrgItems_All==false?false:hasOrgItemExclSys;
            this._OrgItems_Not_All_Groups = this._OrgItems_All == false ? false : hasNonGroup;
        }

        /// <summary>
        /// This method inits the user control of the KII menu items.
        /// </summary>
        public void SetKII()
        {
            // wait so value gets set
            this.Run(new ADelegate(UpdateKIIStates), System.Windows.Threading.DispatcherPriority.Send);
        }
        /// <summary>
        /// Sets the three tag entries, each of which comes as a pair. The Menu* entry is shown when
        /// every selected item already carries that tag, and the NoMenu* entry otherwise, so one of
        /// each pair is visible.
        /// </summary>
        private void UpdateKIIStates()
        {
            try
            {
                // init
                if (cItems == null)
                    return;

                // only files, folders and mails can be tagged
                if (!this.ALL_FileVM_FolderVM_MailVM())
                {
                    // Groups and other view models cannot be tagged. Only the NoMenu* entries are
                    // shown, and all of them are disabled.
                    NoMenuImportant.Visibility = NoMenuInSight.Visibility = NoMenuInteresting.Visibility = Visibility.Visible;
                    MenuImportant.Visibility = MenuInSight.Visibility = MenuInteresting.Visibility = Visibility.Collapsed;
                    NoMenuImportant.IsEnabled = NoMenuInSight.IsEnabled = NoMenuInteresting.IsEnabled = false;
                    return;
                }

                // Both variants are enabled before the per-tag pass, which afterwards changes only
                // visibility.
                MenuImportant.IsEnabled = MenuInSight.IsEnabled = MenuInteresting.IsEnabled = true;
                NoMenuImportant.IsEnabled = NoMenuInSight.IsEnabled = NoMenuInteresting.IsEnabled = true;
                if (cItems.Count == 0)
                {
                    MenuImportant.IsEnabled = MenuInSight.IsEnabled = MenuInteresting.IsEnabled = false;
                    NoMenuImportant.IsEnabled = NoMenuInSight.IsEnabled = NoMenuInteresting.IsEnabled = false;
                }

                // Index 0 is in-sight, 1 is important and 2 is interesting, matching the
                // assignments after the loop. Each starts true and is lowered tag by tag.
                bool[] kiiStates = new bool[3] { true, true, true };

                // Collects the org items of the selection. Items with no organiser entry add
                // nothing, so a shorter list shows that not every item can carry a tag.
                List<Organise.OrgItem> ois = new List<Organise.OrgItem>();
                Organise.OrgItem oi;
                foreach (Object o in cItems)
                {
                    oi = DataHelper.GetOrgItem(o);
                    
                    if (oi != null)
                        ois.Add(oi);
                }
                
                int i;
                bool iterState;
                // Walks the tag ids from SYS_TAG_IN_SIGHT to SYS_TAG_INTERESTING and stores each
                // state at offset i - SYS_TAG_IN_SIGHT. This relies on the three ids being
                // consecutive, with SYS_TAG_IMPORTANT in the middle. A wider range would index
                // past the three-element array.
                for (i = OrgItem.SYS_TAG_IN_SIGHT; i <= OrgItem.SYS_TAG_INTERESTING; i++)
                {
                    // init
                    iterState = true;
                    Organise.OrgItem kiiItem;

                    // only works if all selected items are org items
                    if (ois.Count != cItems.Count)
                        iterState = false;

                    // if all selected ois then test if all ois are in the kii item else set to false
                    if (iterState)
                    {
                        // The tag's own org item lists the items that carry it, and one selected
                        // item missing from that list makes the state false. For example, three
                        // files of which only two are tagged important leave Important in its
                        // NoMenu variant.
                        kiiItem = OrgItem.Get(i);
                        foreach (Organise.OrgItem o in ois)
                            if (!kiiItem.Items.Contains(o))
                            {
                                iterState = false;
                                break;
                            }
                    }

                    // set
                    kiiStates[i - OrgItem.SYS_TAG_IN_SIGHT] = iterState;
                }

                // A true state shows the Menu* variant and collapses the NoMenu* one. A false
                // state does the reverse.
                NoMenuInSight.Visibility = kiiStates[0] ? Visibility.Collapsed : Visibility.Visible;
                NoMenuImportant.Visibility = kiiStates[1] ? Visibility.Collapsed : Visibility.Visible;
                NoMenuInteresting.Visibility = kiiStates[2] ? Visibility.Collapsed : Visibility.Visible;

                MenuInSight.Visibility = !kiiStates[0] ? Visibility.Collapsed : Visibility.Visible;
                MenuImportant.Visibility = !kiiStates[1] ? Visibility.Collapsed : Visibility.Visible;
                MenuInteresting.Visibility = !kiiStates[2] ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        /// <summary>
        /// Enabled only for exactly one FileVM or MailVM whose domain item is not already a tab in
        /// the view pane. Groups, folders and multi-selections leave it disabled.
        /// </summary>
        public void SetAddToInView()
        {
            this.MenuAddToInView.IsEnabled = false;

            // handle context to false (avoid 2 tabs with same nav context)
            if (cItems != null)
                if (cItems.Count == 1)
                {
                    if (cItems[0] is FileVM || cItems[0] is MailVM)
                    {
                        ViewPane vp = Domain.Model.ViewPane;
                        this.MenuAddToInView.IsEnabled = !vp.ContainsTab(((DataVM)cItems[0]).DomainItem);
                    }      
                }
        }

        /// <summary>
        /// Puts the folder that holds the first item into the Explore entry's tooltip: the parent
        /// path for an LFile or LFolder, and the folder path for an LMail. When there is no path,
        /// or the Explore entry is disabled, the earlier tooltip stays in place.
        /// </summary>
        private void SetMenuBrowseToolTip()
        {
            if (MenuBrowseExplore.IsEnabled)
            {
                if (cItems.Count == 0)
                    return;

                DataVM dvm = (DataVM)cItems[0];
                Object o=dvm.DomainItem;
                string path = "";
                if(o is LFile)
                {
                    LFile lfile = (LFile)o;
                    path=lfile.ParentPath;
                }
                if (o is LFolder)
                {
                    LFolder lfolder = (LFolder)o;
                    path=lfolder.ParentPath;
                }
                if (o is LMail)
                {
                    LMail lmail = (LMail)o;
                    path=lmail.FolderPath;
                }
                if (path != "")
                {
                    // Build the tooltip
                    System.Windows.Controls.ToolTip tt = new System.Windows.Controls.ToolTip();
                    tt.Content = path;

                    // Add the tooltip to the MenuItem
                    MenuBrowseExplore.ToolTip = tt;
                    // ShowDuration is given in milliseconds, so the tooltip stays up for 60
                    // seconds.
                    MenuBrowseExplore.SetValue(System.Windows.Controls.ToolTipService.ShowDurationProperty, 60000);
                }
            }
        }

        public FontWeight B2FW(bool val)
        {
            return val ? FontWeights.Bold : FontWeights.Normal;
        }
        /// <summary>
        /// Uses Collapsed rather than Hidden, so a false condition removes the entry from the
        /// menu's layout.
        /// </summary>
        public Visibility B2V(bool val)
        {
            return val ? Visibility.Visible :Visibility.Collapsed;
        }

        /// <summary>
        /// An empty selection gives false. Otherwise ResetValues has already stored the answer for
        /// the current list, and that cached value is returned. The loop is reached only when the
        /// field is null.
        /// </summary>
        public bool ALL_FileVM_FolderVM_MailVM()
        {
            if (this.cItems.Count == 0)
                return false;

            if (this._ALL_FileVM_FolderVM_MailVM != null)
                return (bool)this._ALL_FileVM_FolderVM_MailVM;

            foreach (Object o in cItems)
            {
                if (!(o is FileVM) && !(o is FolderVM) && !(o is MailVM))
                {
                    return SetReturnBool(this._ALL_FileVM_FolderVM_MailVM, false);
                }
            }

            return SetReturnBool(this._ALL_FileVM_FolderVM_MailVM, true);
        }

        /// <summary>
        /// True for exactly one MailVM. The Set*Items methods use it to swap the file commands for
        /// the mail commands.
        /// </summary>
        public bool One_Item_MailVM()
        {
            return (this.cItems.Count == 1 && this.cItems[0] is MailVM);
        }

        /// <summary>
        /// A BrowseGroupVM is rejected even when it also passes the FolderVM test.
        /// </summary>
        public bool One_Item_FolderVM_Not_BrowseVM()
        {
            return (this.cItems.Count == 1 && this.cItems[0] is FolderVM && !(this.cItems[0] is BrowseGroupVM));
        }

        public bool Not_One_Item_MailVM()
        {
            return !this.One_Item_MailVM();
        }

        public bool One_Item_OrgGroupVM()
        {
            return (this.cItems.Count == 1 && this.cItems[0] is OrgGroupVM);
        }

        /// <summary>
        /// Looks only at the group's direct child view models and stops at the first FileVM or
        /// MailVM. Folders and nested groups do not count.
        /// </summary>
        public bool One_Item_OrgGroupVM_Has_Files()
        {
            if (this.cItems.Count == 1 && this.cItems[0] is OrgGroupVM)
            {
                OrgGroupVM lgvm=(OrgGroupVM)this.cItems[0];
                if (lgvm.Items.Count > 0)
                    foreach (Object o in lgvm.Items)
                        if (o is FileVM || o is MailVM)
                            return true;
            }

            return false;
        }

        /// <summary>
        /// Whether a group is a system group is asked from LOrganise by ID, not from the view
        /// model; see IsSystem.
        /// </summary>
        public bool One_Item_OrgGroupVM_Not_Sys()
        {
            return (this.cItems.Count == 1 && this.cItems[0] is OrgGroupVM && !this.IsSystem(this.cItems[0]));
        }

        /// <summary>
        /// An empty selection gives false. Otherwise the value stored by ResetValues is returned:
        /// true only when every item has an org item and none is a system item.
        /// </summary>
        public bool OrgItems_No_Sys()
        {
            if (this.cItems.Count == 0)
                return false;

            if (this._OrgItems_No_Sys != null)
                return (bool)this._OrgItems_No_Sys;

            Organise.OrgItem i;
            foreach (Object o in cItems)
            {
                i = DataHelper.GetOrgItem(o);
                if (i == null || i.IsSystem())
                {
                    return SetReturnBool(this._OrgItems_No_Sys, false);
                }
            }

            return SetReturnBool(this._OrgItems_No_Sys, true);
        }

        public bool OrgItems_Not_All_Groups()
        {
            if (this.cItems.Count == 0)
                return false;

            if (this._OrgItems_Not_All_Groups != null)
                return (bool)this._OrgItems_Not_All_Groups;

            bool allGroups = true;
            Organise.OrgItem i;
            foreach (Object o in cItems)
            {
                i = DataHelper.GetOrgItem(o);
                if (i == null)
                {
                    return SetReturnBool(this._OrgItems_Not_All_Groups, false);
                }

                if (allGroups && !(o is OrgGroupVM))
                {
                    allGroups = false;
                }
            }

            return SetReturnBool(this._OrgItems_Not_All_Groups, !allGroups);
        }

        public bool OrgItems_All()
        {
            if (this.cItems.Count == 0)
                return false;

            if (this._OrgItems_All != null)
                return (bool)this._OrgItems_All;

            Organise.OrgItem i;
            foreach (Object o in cItems)
            {
                i = DataHelper.GetOrgItem(o);
                if (i == null)
                {
                    return SetReturnBool(this._OrgItems_All, false);
                }
            }

            return SetReturnBool(this._OrgItems_All, false);
        }

        /// <summary>
        /// There is no Count check here. For an empty list ResetValues leaves this cache false.
        /// </summary>
        public bool Has_Groups()
        {
            if (this._Has_Groups != null)
                return (bool)this._Has_Groups;

            foreach (Object o in cItems)
            {
                if (o is OrgGroupVM)
                {
                    return SetReturnBool(this._Has_Groups, true);
                }
            }

            return SetReturnBool(this._Has_Groups, false);
        }

        /// <summary>
        /// allSys stays true only while every item seen so far is a system item. Any item without
        /// an org item ends the check with false.
        /// </summary>
        public bool OrgItems_Not_All_Sys()
        {
            if (this.cItems.Count == 0)
                return false;

            if (this._OrgItems_Not_All_Sys != null)
                return (bool)this._OrgItems_Not_All_Sys;

            bool allSys = true;
            Organise.OrgItem i;
            foreach (Object o in cItems)
            {
                i = DataHelper.GetOrgItem(o);

                if (i == null)
                {
                    return SetReturnBool(this._OrgItems_Not_All_Sys, false);
                }

                if (allSys && i != null && !i.IsSystem())
                {
                    allSys = false;
                }
            }

            return SetReturnBool(this._OrgItems_Not_All_Sys, allSys);
        }

        /// <summary>
        /// Organiser paste needs one selected group and a non-empty clipboard: a copy made inside
        /// the app, or a cut made in the organiser.
        /// </summary>
        public bool ItemsInClipboard_Org()
        {
            return (this.cItems.Count == 1 && this.cItems[0] is OrgGroupVM && ((!LClipboard.IsCut && LClipboard.IsIntra && LClipboard.GetDomain().Count > 0) || 
                (LClipboard.IsCut && LClipboard.IsOrgIntra && LClipboard.GetDomain().Count > 0)));
        }

        /// <summary>
        /// Browse paste needs one FolderVM as the target and a non-empty clipboard that is not
        /// marked as organiser-internal.
        /// </summary>
        public bool ItemsInClipboard_Browse()
        {
            return (this.cItems.Count == 1 && this.cItems[0] is FolderVM && !LClipboard.IsOrgIntra && LClipboard.GetDomain().Count > 0);
        }

        /// <summary>
        /// True for one item that In_Org accepts.
        /// </summary>
        public bool One_OrgItem()
        {
            return (this.cItems.Count == 1 && this.In_Org(this.cItems[0]));
        }

        /// <summary>
        /// Checks the disk on every call, so the result can change between calls as files appear or
        /// vanish.
        /// </summary>
        public bool One_FileVM_Exist()
        {
            if (this.cItems.Count == 1 && this.FileVM_Exist(this.cItems[0]))
                return true;
            else
                return false;
        }

        public bool One_FileVM_FolderVM_Exist()
        {
            if (this.cItems.Count == 1)
            {
                if (this.FileVM_Exist(this.cItems[0]) || this.FolderVM_Exist(this.cItems[0]))
                    return true;
            }

            return false;
        }

        public bool One_FolderVM_Exist()
        {
            if (this.cItems.Count == 1 && this.FolderVM_Exist(this.cItems[0]))
                return true;
            else
                return false;
        }

        /// <summary>
        /// An empty selection gives false. Otherwise the value cached by ResetValues is returned,
        /// which any group, mail or other view model clears.
        /// </summary>
        public bool ALL_FolderVM_FileVM()
        {
            if (this.cItems.Count == 0)
                return false;

            if (this._ALL_FolderVM_FileVM != null)
                return (bool)this._ALL_FolderVM_FileVM;

            foreach (Object o in cItems)
            {
                if (!(o is FileVM) && !(o is FolderVM))
                {
                    return SetReturnBool(this._ALL_FolderVM_FileVM, false);
                }
            }

            return SetReturnBool(this._ALL_FolderVM_FileVM, true);
        }

        /// <summary>
        /// An empty selection gives false. Otherwise the cached flag is returned. A missing file or
        /// folder, a group or another view model clears it, while mails keep it true.
        /// </summary>
        public bool ALL_FileVM_FolderVM_MailVM_Exist()
        {
            if (this.cItems.Count == 0)
                return false;

            if (this._ALL_FileVM_FolderVM_MailVM_Exist != null)
                return (bool)this._ALL_FileVM_FolderVM_MailVM_Exist;

            foreach (Object o in cItems)
            {
                if (!this.FileVM_Exist(o) && !this.FolderVM_Exist(o) && !this.MailVM_Exist(o))
                {
                    return SetReturnBool(this._ALL_FileVM_FolderVM_MailVM_Exist, false);
                }
            }

            return SetReturnBool(this._ALL_FileVM_FolderVM_MailVM_Exist, true);
        }

        public bool One_MailVM_Exist()
        {
            if (this.cItems.Count == 1 && this.MailVM_Exist(this.cItems[0]))
                return true;
            else
                return false;
        }

        /// <summary>
        /// A mail has no file path to check, so existence here is only the type test.
        /// </summary>
        public bool MailVM_Exist(Object o)
        {
            return (o is MailVM);
        }

        /// <summary>
        /// Checks the disk through File.Exists on each call. File.Exists returns false, rather than
        /// throwing, for a missing or inaccessible path.
        /// </summary>
        public bool FileVM_Exist(Object o)
        {
            return (o is FileVM && System.IO.File.Exists(((FileVM)o).File.Path));
        }

        public bool FolderVM_Exist(Object o)
        {
            return (o is FolderVM && System.IO.Directory.Exists(((FolderVM)o).Folder.Path));
        }

        /// <summary>
        /// A group counts as being in the organiser without looking at an org item. Any other
        /// DataVM needs a non-null OrgItem.
        /// </summary>
        public bool In_Org(Object o)
        {
            if (o is OrgGroupVM)
                return true;
            else
                return (o is DataVM && ((DataVM)o).OrgItem != null);
        }

        /// <summary>
        /// Groups are checked by ID through LOrganise, and other DataVMs through their own org
        /// item. Anything else, or a DataVM with no org item, is not a system item.
        /// </summary>
        public bool IsSystem(Object o)
        {
            if (o is OrgGroupVM)
                return Domain.Model.LOrganise.IsSystem(((OrgGroupVM)o).ID);
            else
                return (o is DataVM && ((DataVM)o).OrgItem != null && ((DataVM)o).OrgItem.IsSystem());
        }

        public bool SetReturnBool(Nullable<bool> val, bool v)
        {
            val = v;
            return v;
        }

        #region menu events

        /// <summary>
        /// Opens the first item in a new tab and then disables the entry, so the same item cannot
        /// be opened twice from one opening of the menu.
        /// </summary>
        private void MenuAddToInView_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuAddToInView_Click");

            // GetDomainObject maps the view model to the domain object that becomes the tab's
            // document.
            Domain.Model.DoDocumentNewTab(DataHelper.GetDomainObject(this.cItems[0]));

            this.MenuAddToInView.IsEnabled = false;
        }

        /// <summary>
        /// Opens every direct child of the selected group that is an existing file or a mail, each
        /// in a tab of its own.
        /// </summary>
        private void MenuViewAllInView_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuViewAllInView_Click");
            if (this.cItems[0] is OrgGroupVM)
            {
                // docs and conItems are filled together, so entry n of conItems is the organiser
                // context (group id, item id) of document n.
                List<Object> docs = new List<Object>();
                List<Object> conItems = new List<Object>();

                OrgGroupVM lgvm = (OrgGroupVM)this.cItems[0];
                Organise.OrgItem current = lgvm.OrgItem;

                foreach (Organise.OrgItem item in current.Items)
                {
                    // Only OrgType.Item children are opened. Nested groups are not searched.
                    if (item.Type == OrgType.Item)
                    {
                        Object o = DataMapUtils.ToObject(item.Data);
                        // Files missing on disk are skipped, and mails are always taken.
                        if ((o is LFile && System.IO.File.Exists(((LFile)o).Path)) || o is LMail)
                        {
                            docs.Add(o);
                            conItems.Add(new OrganiserDisplayContext(lgvm.ID, item.ID));
                        }
                    }
                }

                // Nothing is opened when no child qualifies.
                if(docs.Count>0)
                    Domain.Model.DoDocumentNewTabs(docs, conItems);
            }

            // The entry is disabled after use, whether or not anything was opened.
            this.MenuViewAllInView.IsEnabled = false;
        }

        private void MenuInSight_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuInSight_Click");
            SetTag(OrgItem.SYS_TAG_IN_SIGHT);
        }

        private void MenuImportant_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuImportant_Click");
            SetTag(OrgItem.SYS_TAG_IMPORTANT);
        }

        private void MenuInteresting_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuInteresting_Click");
            SetTag(OrgItem.SYS_TAG_INTERESTING);
        }

        /// <summary>
        /// Hands the current selection list and the tag id to a queued task. No menu state is
        /// changed here.
        /// </summary>
        private void SetTag(int tag)
        {
            TaskManager.AddTask(new FCCOrgSetTagTask(cItems, tag));
        }

        /// <summary>
        /// Only logs the click. The additions are made in AddPendingAddToGroup when the submenu
        /// closes.
        /// </summary>
        private void MenuAddToGroups_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuAddToGroups_Click");
        }

        /// <summary>
        /// The submenu's group list is rebuilt on hover, and only when the selection or the
        /// organiser has changed since the last build.
        /// </summary>
        private void MenuAddToGroups_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.flagAddGroupDirty)
                this.InitAddGroup();
        }

        private void NewAddGroup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Remembers which new-group placeholder was pressed. AddPendingAddToGroup asks for its
            // name when the submenu closes.
            this.addToGroupsNewGroup = (NewGroupVM)((FrameworkElement)sender).DataContext;
        }

        private void MenuCreateNewGroup_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuCreateNewGroup_Click");
            // The entry is enabled only when one OrgGroupVM is selected, so the cast holds for
            // clicks made in that state.
            OrgItem containerItem = ((OrgGroupVM)this.cItems[0]).OrgItem;

            // Suggests a name built from "Group" and the container ID. A cancelled prompt returns
            // null, and then nothing is created.
            string name = AppInput.ShowInputBox("Enter group name: ", DataHelper.GetNewGroupName("Group", containerItem.ID));
            if (name != null)
            {
                // The new org item gets an LGroup carrying its own ID as data before it is added
                // under the container.
                OrgItem groupItem = OrgItem.CreateNew();
                groupItem.SetData(DataMapUtils.ToData(new LGroup(name, groupItem.ID)));
                containerItem.AddItem(groupItem);

                // copy permanent tags first (to store correct CollectionTags)
                foreach (int tag in containerItem.Tags.Keys)
                    if (containerItem.Tags[tag])
                        groupItem.SetTag(tag);

                // Records the container-to-group link as one undo step. The redo stack is then
                // cleared, so steps undone earlier cannot be replayed over the new state.
                OrgLink lnk = new OrgLink(containerItem, groupItem, false);
                List<OrgLink> lnks = new List<OrgLink>();lnks.Add(lnk);
                OrgLinkAction action = new OrgLinkAction(lnks, groupItem);
                GlobalOrgAction.Instance.PushUndo(action);
                GlobalOrgAction.Instance.ClearRedo();

                // Signals the organiser change once the group, its tags and the undo entry are all
                // in place.
                Domain.Model.LOrganise.InformOrgModified();
            }
        }

        private void MenuRenameGroup_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuRenameGroup_Click");
            // Renaming needs one selected item and a passing CheckOrg.IsOrgOK. Otherwise the click
            // does nothing.
            if (this.cItems.Count == 1 && CheckOrg.IsOrgOK())
            {
                // The selected item's domain object is read as an LGroup, and its ID finds the org
                // item to rewrite.
                LGroup lg = (LGroup)DataHelper.GetDomainObject(this.cItems[0]);
                OrgItem groupItem = OrgItem.Get(lg.ID);

                string old = lg.Name;

                // PointToScreen turns the offset into screen coordinates, so the input box opens
                // 16 pixels below the top-left corner of the rename entry.
                string name = AppInput.ShowInputBox("Enter new group name: ", old, this.MenuRenameGroup.PointToScreen(new Point(0, 16)), false);
                if (name != null)
                {
                    // Renaming replaces the whole data with a new LGroup that keeps the same ID.
                    // The undo step keeps both the old and the new name.
                    groupItem.SetData(DataMapUtils.ToData(new LGroup(name, lg.ID)));

                    Domain.Model.LOrganise.InformOrgModified();

                    OrgRenameGroupAction action = new OrgRenameGroupAction(groupItem, old, name);
                    GlobalOrgAction.Instance.PushUndo(action);
                    GlobalOrgAction.Instance.ClearRedo();
                }
            }
        }

        private void MenuRemoveOrgItem_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuRemoveOrgItem_Click");

            // ToArray copies the selection into an array, so the queued task keeps its own item
            // list whatever happens to cItems afterwards.
            Object[] objs = cItems.ToArray();
            TaskManager.AddTask(new FCCOrgRemoveItemsTask(objs));

            // Once the removal is queued, the floating context is reset with an empty organiser
            // selection.
            Domain.Model.FloatContext.SetOrganiserItems(new List<Object>());
        }

        private void MenuCutOrgItem_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuCutOrgItem_Click");
            LClipboard.Cut(cItems, true);
        }

        private void MenuCopyOrgItem_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuCopyOrgItem_Click");
            LClipboard.Copy(cItems);
        }

        private void MenuPasteOrgItem_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuPasteOrgItem_Click");

            // The clipboard's cut flag, organiser-internal flag and domain contents are read at
            // click time and passed with the target selection to the queued paste task.
            TaskManager.AddTask(new FCCOrgPasteTask(cItems, LClipboard.IsCut, LClipboard.IsOrgIntra, LClipboard.GetDomain()));
        }

        private void MenuShowBrowseLocation_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuShowBrowseLocation_Click");            

            // Invoke at Background priority waits until the dispatcher has done its
            // higher-priority work, then runs the lookup.
            this.RunImmd(new ADelegate(delegate
            {
                try
                {
                    PaneFocus.GetFocused();

                    string path = "";
                    string folderPath = "";
                    Object o = this.cItems[0];
                    if (o is FileVM)
                    {
                        path = ((FileVM)o).File.Path;
                        folderPath = ((FileVM)o).File.ParentPath;
                    }
                    // For a folder the path stays empty, so File.Exists fails below and nothing
                    // happens. Only one existing file reaches DoWhere, which matches the
                    // One_FileVM_Exist rule that enables this entry.
                    if (o is FolderVM)
                    {
                        path = "";
                        folderPath = ((FolderVM)o).Folder.Path;
                    }

                    if (System.IO.File.Exists(path))
                        Domain.Model.DoWhere(new BrowseDisplayContext(path, folderPath));
                }
                catch (Exception x)
                {
                    LLog.ErrorException(x.Message, x);
                }
                

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Only logs the click. The places themselves are submenu entries built by
        /// InitOrganiserLocations and handled by OrgLocItem_Clicked.
        /// </summary>
        private void MenuShowOrgPlacess_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuShowOrgPlacess_Click");
        }

        /// <summary>
        /// Copies the selection to the app clipboard. The entry is enabled only when every item is
        /// an existing file or folder, or a mail.
        /// </summary>
        private void MenuSearchCopy_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuSearchCopy_Click");
            LClipboard.Copy(cItems);
        }

        /// <summary>
        /// Queues a task that saves the selected items. The entry is enabled only when all items
        /// are files, folders or mails.
        /// </summary>
        private void MenuSearchGroupSelected_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuSearchGroupSelected_Click");
            this.SaveSearch();
        }

        private void MenuBrowseExploreInBrowse_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseExploreInBrowse_Click");

            this.RunImmd(new ADelegate(delegate
            {
                try
                {
                    Object o = cItems[0];

                    // BrowsePane.sInternal is true only while the tracked context is cleared and
                    // the folder's domain item becomes the tracked document.
                    BrowsePane.sInternal = true;

                    Domain.Model.TrackedContext = null;
                    // The cast holds because the entry is enabled only for one FolderVM that is
                    // not a BrowseGroupVM.
                    Domain.Model.TrackedDocument = ((FolderVM)o).DomainItem;

                    BrowsePane.sInternal = false;
                }
                catch (Exception x)
                {
                    LLog.ErrorException(x.Message, x);
                }
                

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void MenuBrowseOpen_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseOpen_Click");
            // Opens the first item's domain object through the shell. The entry is enabled only
            // for one existing file or folder.
            DataShellUtils.Open(DataHelper.GetDomainObject(this.cItems[0]));
        }

        private void MenuBrowseExplore_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseExplore_Click");
            DataShellUtils.Explore(DataHelper.GetDomainObject(this.cItems[0]));
        }

        private void MenuBrowseCut_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseCut_Click");
            // Browse cut and copy put the whole selection on the app clipboard. They are enabled
            // only when every item is a file or folder.
            LClipboard.Cut(this.cItems);
        }

        private void MenuBrowseCopy_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseCopy_Click");
            LClipboard.Copy(this.cItems);
        }

        private void MenuBrowsePaste_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowsePaste_Click");

            try
            {
                // destination
                string destinationPath = "";
                // Pasting needs exactly one FolderVM as the destination. Any other selection
                // returns without doing anything.
                if (this.cItems.Count == 1 && this.cItems[0] is FolderVM)
                    destinationPath = ((FolderVM)this.cItems[0]).Folder.Path;
                else
                    return;

                // is cut
                bool isCut = LClipboard.IsCut;

                // source
                List<string> paths = LClipboard.GetSystem();

                // The paths come from the system clipboard, so an empty list ends the paste.
                if (paths.Count == 0)
                    return;

                // The source folder is taken from the first path only: a file gives its directory
                // and a folder gives its parent. For example, a copied folder Docs inside Work
                // gives Work. If the first path no longer exists, the paste is cancelled.
                string sourcePath="";
                if (File.Exists(paths[0]))
                    sourcePath = (new FileInfo(paths[0])).DirectoryName;
                else
                    if (Directory.Exists(paths[0]))
                        sourcePath = (new DirectoryInfo(paths[0])).Parent.FullName;
                    else
                        return;

                // paste
                DataShellUtils.Paste(paths, destinationPath, isCut, sourcePath, this);

                // update
                if (isCut)
                {
                    // A cut can be pasted only once: the clipboard is emptied and the entry
                    // disabled. A copy stays pasteable.
                    LClipboard.Clear();
                    this.MenuBrowsePaste.IsEnabled = false;
                }
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        /// <summary>
        /// With one item, this hands the item to Explore. With several, the parent folder of the
        /// first item is launched through the shell, whether that item is a file or a folder.
        /// </summary>
        private void MenuBrowseDelete_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseDelete_Click");

            if (this.cItems.Count == 1)
            {
                DataShellUtils.Explore(DataHelper.GetDomainObject(this.cItems[0]));
            }
            else
            {
                string sourcePath = "";
                if (this.cItems[0] is FileVM)
                    sourcePath = ((FileVM)this.cItems[0]).File.ParentPath;
                if (this.cItems[0] is FolderVM)
                    sourcePath = ((FolderVM)this.cItems[0]).Folder.ParentPath;
                
                DataShellUtils.Launch(sourcePath);
            }
        }

        private void MenuBrowseRename_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseRename_Click");

            // GetBrowsePaths turns the selection into file-system paths for the shell rename.
            List<string> paths=this.GetBrowsePaths();

            DataShellUtils.Rename(paths);
        }

        private void MenuBrowseProperties_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseProperties_Click");
            DataShellUtils.OpenProperties(DataHelper.GetDomainObject(this.cItems[0]));
        }

        /// <summary>
        /// Collects the path of every FileVM and FolderVM in selection order. Mails, groups and
        /// other items are skipped, so the list can be shorter than cItems.
        /// </summary>
        private List<string> GetBrowsePaths()
        {
            List<string> paths = new List<string>();
            foreach (Object o in this.cItems)
            {
                if (o is FileVM)
                    paths.Add(((FileVM)o).File.Path);
                if (o is FolderVM)
                    paths.Add(((FolderVM)o).Folder.Path);
            }

            return paths;
        }

        private void MenuBrowseOpenMail_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseOpenMail_Click");
            // The mail entries pass the mail's domain object to the same shell helpers used for
            // files. They are enabled only for one MailVM.
            DataShellUtils.Open(DataHelper.GetDomainObject(this.cItems[0]));
        }

        private void MenuBrowseExploreMail_Click(object sender, RoutedEventArgs e)
        {
            LogUsage("MenuBrowseExploreMail_Click");
            DataShellUtils.Explore(DataHelper.GetDomainObject(this.cItems[0]));
        }

        /// <summary>
        /// Maps a handler name to the statistic for the current mode. Names with no match, and
        /// modes 0 and 4, record nothing. Names are compared as exact strings, so a renamed handler
        /// must be renamed here as well.
        /// </summary>
        private void LogUsage(string name)
        {
            if (mode == 1)
            {
                #region log usage
                // SearchContext
                if (name == "MenuAddToInView_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchAddSelectedItem);
                if (name == "MenuInSight_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchInSight);
                if (name == "MenuImportant_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchImportant);
                if (name == "MenuInteresting_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchInteresting);
                if (name == "MenuAddToGroups_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchAddToGroups);

                if (name == "MenuShowBrowseLocation_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchFileLocation);
                if (name == "MenuShowOrgPlacess_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchOrganiserPlaces);
                if (name == "MenuSearchCopy_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchCopy);
                if (name == "MenuSearchGroupSelected_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchSaveSelectedItems);
                if (name == "MenuBrowseOpen_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchOpen);
                if (name == "MenuBrowseExplore_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchOpenInFolder);
                if (name == "MenuBrowseCopy_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchCopy);
                if (name == "MenuBrowseProperties_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchProperties);
                if (name == "MenuBrowseOpenMail_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchOpenMail);
                if (name == "MenuBrowseExploreMail_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccSearchOpenMailInFolder);
                #endregion
            }
            if (mode == 2)
            {
                #region log usage
                // OrgContext
                if (name == "MenuAddToInView_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgAddSelectedItem);
                if (name == "MenuViewAllInView_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgAddGroupItems);
                if (name == "MenuInSight_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgInSight);
                if (name == "MenuImportant_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgImportant);
                if (name == "MenuInteresting_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgInteresting);
                if (name == "MenuAddToGroups_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgAddToGroups);
                if (name == "MenuCreateNewGroup_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgCreateNewGroup);
                if (name == "MenuRenameGroup_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgEditName);
                if (name == "MenuRemoveOrgItem_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgRemove);
                if (name == "MenuCutOrgItem_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgCut);
                if (name == "MenuCopyOrgItem_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgCopy);
                if (name == "MenuPasteOrgItem_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgPaste);

                if (name == "MenuShowBrowseLocation_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgFileLocation);
                if (name == "MenuShowOrgPlacess_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgOrganiserPlaces);
                // In organiser mode, the search copy and browse copy entries both count as
                // fccOrgCopy.
                if (name == "MenuSearchCopy_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgCopy);
                if (name == "MenuBrowseOpen_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgOpen);
                if (name == "MenuBrowseExplore_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgOpenInFolder);
                if (name == "MenuBrowseCopy_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgCopy);
                if (name == "MenuBrowseProperties_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgProperties);
                if (name == "MenuBrowseOpenMail_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgOpenMail);
                if (name == "MenuBrowseExploreMail_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccOrgOpenMailInFolder);
                #endregion
            }
            if (mode == 3)
            {
                #region log usage
                // BrowseContext
                if (name == "MenuAddToInView_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseAddSelectedItem);
                if (name == "MenuInSight_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseInSight);
                if (name == "MenuImportant_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseImportant);
                if (name == "MenuInteresting_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseInteresting);
                if (name == "MenuAddToGroups_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseAddToGroups);

                if (name == "MenuShowOrgPlacess_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseOrganiserPlaces);
                if (name == "MenuSearchCopy_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseCopy);
                if (name == "MenuBrowseOpen_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseOpen);
                if (name == "MenuBrowseExplore_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseOpenInFolder);
                if (name == "MenuBrowseCut_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseCut);
                if (name == "MenuBrowseCopy_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseCopy);
                if (name == "MenuBrowsePaste_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowsePaste);
                // Delete is counted only in browse mode, the only mode that shows it.
                if (name == "MenuBrowseDelete_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseDeleteFromExplorer);
                if (name == "MenuBrowseRename_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseRename);
                if (name == "MenuBrowseProperties_Click") EvratraMod.UsageTracker.AddStat(LSStats.fccBrowseProperties);
                #endregion
            }
        }

        /// <summary>
        /// Queued at Background priority, so it runs after the calling Set*Items has returned and
        /// higher-priority work is done. The places entry is enabled, and its submenu rebuilt, only
        /// for one DataVM whose org item has holding parents.
        /// </summary>
        private void SetOrgLoc()
        {
            this.Run(new ADelegate(delegate
            {
                try
                {
                    if (this.cItems != null)
                        if (this.cItems.Count == 1 && this.cItems[0] is DataVM && ((DataVM)this.cItems[0]).OrgItem != null && ((DataVM)this.cItems[0]).OrgItem.HasHoldingParents())
                        {
                            MenuShowOrgPlaces.IsEnabled = true;
                            // Must come after the IsEnabled assignment, because
                            // InitOrganiserLocations does nothing while the entry is disabled.
                            this.InitOrganiserLocations();
                        }
                        else
                        {
                            // A disabled entry keeps the submenu items from the last build. They
                            // are cleared only on the next rebuild.
                            MenuShowOrgPlaces.IsEnabled = false;
                        }

                    
                }
                catch (Exception x)
                {
                    LLog.ErrorException(x.Message, x);
                }
                

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Builds one submenu entry for each ascendant path of the selected item's org item. Each
        /// header lists the names of the containers on the path, and each Tag carries the item ID
        /// and the last container ID.
        /// </summary>
        private void InitOrganiserLocations()
        {
            if (this.MenuShowOrgPlaces.IsEnabled)
            {
                // Cleared first, so entries from an earlier selection or organiser state do not
                // pile up.
                this.MenuShowOrgPlaces.Items.Clear();

                DataVM m = (DataVM)this.cItems[0];
                OrgItem item = m.OrgItem;

                List<OrgItemCollection> ascs = item.GetAscendantsTree();

                int id;
                string str;
                foreach (OrgItemCollection oic in ascs)
                {
                    // id stays -1 and the header stays empty when a path has only containers with
                    // ID 0.
                    id = -1;
                    str = "";
                    foreach (OrgItem cont in oic)
                    {
                        // Containers with ID 0 are left out of the header and never become the
                        // target id. For a path of containers 0, 5 and 9, named A and B after the
                        // first, the header is " » A » B" and id ends as 9.
                        if (cont.ID != 0)
                        {
                            // DataMapGroup reads the container's Name from its Data.
                            DataMapGroup dmg=new DataMapGroup();
                            dmg.Data=cont.Data;
                            id = cont.ID;
                            str += " » " + dmg.Name;
                        }
                    }

                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = str;
                    // OrgLocItem_Clicked reads ids[1] as the group and ids[0] as the item, so the
                    // order here must be kept.
                    menuItem.Tag=new List<int>(){item.ID,id}; // Item id first, then parent id
                    menuItem.Click += new RoutedEventHandler(OrgLocItem_Clicked);

                    this.MenuShowOrgPlaces.Items.Add(menuItem);
                }
            }
        }

        private void OrgLocItem_Clicked(object sender, RoutedEventArgs e)
        {
            // The navigation runs through Invoke at Background priority. Any error, such as a Tag
            // that is not a List<int>, is logged.
            this.RunImmd(new ADelegate(delegate
            {
                try
                {
                    System.Collections.Generic.List<int> ids = ((MenuItem)sender).Tag as System.Collections.Generic.List<int>;
                    Domain.Model.DoWhere(new OrganiserDisplayContext(ids[1], ids[0]));

                }
                catch (Exception x)
                {
                    LLog.ErrorException(x.Message, x);
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion

        /// <summary>
        /// Inits the add to group menu item
        /// </summary>
        private void InitAddGroup()
        {
            // Publishes the selection as Domain.Model.TrackedContextData before the group list is
            // built.
            Domain.Model.TrackedContextData = cItems;

            // StaysOpenOnClick keeps the submenu open while checkboxes are toggled, so several
            // groups can be picked in one visit.
            this.MenuAddToGroups.StaysOpenOnClick = true;
            // The group list is built fresh from the organiser's system root on each rebuild.
            this.MenuAddToGroups.ItemsSource = (new AddOrgGroupVM(Domain.Model.LOrganise.SystemRoot.ID)).Groups;
            // Cleared here. Set*Items and SetOrgDirty set it again when the selection or the
            // organiser changes.
            this.flagAddGroupDirty = false;

            // Each rebuild hooks the handlers once, dropping the pair of the previous build.
            this.MenuAddToGroups.SubmenuClosed -= new RoutedEventHandler(MenuAddToGroups_SubmenuClosed);
            // Removing a handler that was never added does nothing, so the first build needs no
            // special case.
            this.MenuAddToGroups.SubmenuOpened -= new RoutedEventHandler(MenuAddToGroups_SubMenuBrowseOpened);
            this.MenuAddToGroups.SubmenuClosed += new RoutedEventHandler(MenuAddToGroups_SubmenuClosed);
            this.MenuAddToGroups.SubmenuOpened += new RoutedEventHandler(MenuAddToGroups_SubMenuBrowseOpened);
        }

        private void MenuAddToGroups_SubMenuBrowseOpened(object sender, RoutedEventArgs e)
        {
        }

        private void MenuAddToGroups_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            // SubmenuClosed bubbles up from nested submenus, so only the closing of this entry's
            // own submenu applies the picks. Marking the event handled stops it bubbling further.
            if (e.OriginalSource == this.MenuAddToGroups)
            {
                this.AddPendingAddToGroup();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the groups checked, and any new-group placeholder pressed, during the last
        /// submenu visit to the current selection through a queued task.
        /// </summary>
        private void AddPendingAddToGroup()
        {
            // no selection
            if (cItems == null)
                return;

            OrgItem item = null;

            // The pending state is copied into locals and reset before any prompt or task. A
            // second call, such as the one in the next Set*Items, therefore cannot apply the same
            // picks twice.
            List<OrgGroupVM> groups = this.addToGroupsGroups;
            // The selection is copied, so the task keeps these items even after cItems is
            // replaced.
            List<Object> items = new List<Object>(this.cItems);
            NewGroupVM newGroup = this.addToGroupsNewGroup;

            this.addToGroupsGroups = new List<OrgGroupVM>();
            this.addToGroupsNewGroup = null;

            if (groups == null)
                groups = new List<OrgGroupVM>();

            // Nothing was checked and no new group was pressed, so there is nothing to do.
            if (groups.Count == 0 && newGroup == null)
                return;

            // check
            if (CheckOrg.IsOrgOK())
            {

                // create the new group first
                if (newGroup != null)
                {
                    // The new group is created under the placeholder's parent group and joins the
                    // checked groups, so the items are added to it too.
                    OrgItem parentGroup = newGroup.ParentGroup;

                    // If this prompt is cancelled, item stays null and the task is queued with
                    // only the checked groups.
                    string name = AppInput.ShowInputBox("Enter group name: ", DataHelper.GetNewGroupName("Group", parentGroup.ID));
                    if (name != null)
                    {
                        OrgItem created = OrgItem.CreateNew();
                        created.SetData(DataMapUtils.ToData(new LGroup(name, created.ID)));
                        parentGroup.AddItem(created);

                        // copy permanent tags first (to store correct CollectionTags)
                        foreach (int tag in parentGroup.Tags.Keys)
                            if (parentGroup.Tags[tag])
                                created.SetTag(tag);

                        OrgGroupVM vm = new OrgGroupVM(created.ID);
                        // A fresh OrgGroupVM for the new ID lets the task treat the new group like
                        // any checked one.
                        groups.Add(vm);

                        newGroup = null;

                        // The created org item is passed to the task as its first argument.
                        item = created;
                        Domain.Model.LOrganise.InformOrgModified();
                    }
                }

                TaskManager.AddTask(new FCCOrgAddToGroupTask(item, groups, items));
            }
        }

        /// <summary>
        /// Reads IsChecked, so the same handler adds the box's group when it is checked and removes
        /// it when it is not. Boxes whose DataContext is not an OrgGroupVM are ignored.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if(this.addToGroupsGroups==null)
                this.addToGroupsGroups=new List<OrgGroupVM>();

            CheckBox cb = (CheckBox)sender;
            Object o=((FrameworkElement)sender).DataContext;

            if(o is OrgGroupVM)
            {
                if(cb.IsChecked==true)
                {
                    this.addToGroupsGroups.Add((OrgGroupVM)o);
                }
                else
                {
                    // List.Remove drops only the first matching entry.
                    this.addToGroupsGroups.Remove((OrgGroupVM)o);
                }
            }
        }

        private void SaveSearch()
        {
            TaskManager.AddTask(new FCCSaveSearchTask(cItems));
        }

        private void SetupOrganiserEvents()
        {
            // Subscribes to the organiser model's events. Every handler below leads to
            // SetOrgDirty.
            Domain.Model.LOrganise.orgItemAdded += new Evratra.Secretary.Organise.OrgItemAdded(LOrganise_orgItemAdded);
            Domain.Model.LOrganise.orgItemDeleted += new Evratra.Secretary.Organise.OrgItemDeleted(LOrganise_orgItemDeleted);
            Domain.Model.LOrganise.orgItemRemoved += new Evratra.Secretary.Organise.OrgItemRemoved(LOrganise_orgItemRemoved);
            Domain.Model.LOrganise.orgItemInserted += new Evratra.Secretary.Organise.OrgItemInserted(LOrganise_orgItemInserted);
            Domain.Model.LOrganise.orgItemPropertiesChanged += new Evratra.Secretary.Organise.OrgItemPropertiesChanged(LOrganise_orgItemPropertiesChanged);
            Domain.Model.LOrganise.orgEndRangeModification += new OrgEndRangeModification(LOrganise_orgEndRangeModification);
        }

        /// <summary>
        /// Marks the add-to-groups list for a rebuild on the next hover, and queues fresh
        /// organiser-places and tag states for the current selection.
        /// </summary>
        private void SetOrgDirty()
        {
            this.flagAddGroupDirty = true;
            this.SetOrgLoc();
            this.SetKII();
        }

        /// <summary>
        /// While a range modification is running, single events are ignored.
        /// LOrganise_orgEndRangeModification refreshes once at the end, so a batch of N changes
        /// causes one refresh instead of N.
        /// </summary>
        private void LOrganise_orgItemInserted(Evratra.Secretary.Organise.OrgItem parent, Evratra.Secretary.Organise.OrgItem item, int pos)
        {
            try
            {
                // End range modification will do all
                if (!Domain.Model.LOrganise.InRangeModification)
                    this.SetOrgDirty();
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        /// <summary>
        /// Follows the same rule as LOrganise_orgItemInserted: it refreshes only outside a range
        /// modification.
        /// </summary>
        private void LOrganise_orgItemRemoved(object sender, Evratra.Secretary.Organise.OrgParentItemEventArgs args)
        {
            try
            {
                // End range modification will do all
                if (!Domain.Model.LOrganise.InRangeModification)
                    this.SetOrgDirty();
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        private void LOrganise_orgItemDeleted(object sender, Evratra.Secretary.Organise.OrgItemEventArgs args)
        {
            try
            {
                // End range modification will do all
                if (!Domain.Model.LOrganise.InRangeModification)
                    this.SetOrgDirty();
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        private void LOrganise_orgItemAdded(object sender, Evratra.Secretary.Organise.OrgParentItemEventArgs args)
        {
            try
            {
                // End range modification will do all
                if (!Domain.Model.LOrganise.InRangeModification)
                    this.SetOrgDirty();
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        private void LOrganise_orgItemPropertiesChanged(object sender, Evratra.Secretary.Organise.OrgItemEventArgs args)
        {
            try
            {
                // End range modification will do all
                if (!Domain.Model.LOrganise.InRangeModification)
                    this.SetOrgDirty();
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        /// <summary>
        /// Refreshes without any condition, catching up on every item event that was skipped while
        /// InRangeModification was true.
        /// </summary>
        private void LOrganise_orgEndRangeModification(object sender, EventArgs args)
        {
            try
            {
                this.SetOrgDirty();
            }
            catch (Exception x)
            {
                LLog.ErrorException(x.Message, x);
            }
        }

        /// <summary>
        /// Creates a watcher if watching single item.
        /// </summary>
        /// <param name="path"></param>
        private void CreateWatcher(string path)
        {
            // Watchers are created only for a single selected item that exists on disk.
            if (cItems != null)
            {
                if (cItems.Count == 1)
                {
                    if (File.Exists(path) || Directory.Exists(path))
                    {
                        // The static list, shared by all instances, holds every watcher seen so
                        // far. Events are hooked only when this exact object is not listed yet, so
                        // if the factory returns the same object for a repeated path, no duplicate
                        // handlers are added.
                        watcher = FSWatcherFactory.GetWatcher(path);

                        if (!watchers.Contains(watcher))
                        {
                            watchers.Add(watcher);

                            if (watcher != null)
                            {
                                // EnableRaisingEvents starts monitoring. The handlers run on a
                                // worker thread, so the Notify methods pass their control updates
                                // to the dispatcher.
                                watcher.EnableRaisingEvents = true;
                                watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
                                watcher.Created += new FileSystemEventHandler(watcher_Created);
                                watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
                            }
                        }
                    }
                }
            }
        }

        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            NotifyCreated(e.FullPath);
        }

        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            NotifyRenamed(e.OldFullPath, e.FullPath);
        }

        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            NotifyDeleted(e.FullPath);
        }

        /// <summary>
        /// Runs on the watcher's thread. It passes a UI update to the dispatcher only when the
        /// current selection is one file or folder.
        /// </summary>
        private void NotifyCreated(string path)
        {
            ADelegate ad = null;
            // The UI thread may replace cItems meanwhile, so this watcher thread reads one list.
            List<Object> items = cItems;
            if (items != null)
            {
                if (items.Count == 1)
                {
                    if (items[0] is FolderVM || items[0] is FileVM)
                    {
                        if (ad == null)
                        {
                            // Inside the delegate, cItems is read again on the UI thread. The menu
                            // is updated only if the event's path matches the selected item's
                            // path, compared without regard to case, as Windows paths are.
                            ad = new ADelegate(delegate
                            {
                                try
                                {
                                    if (cItems[0] is FileVM && ((FileVM)cItems[0]).File.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase) ||
                                    cItems[0] is FolderVM && ((FolderVM)cItems[0]).Folder.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // Checks the existence-based entries again. For example, a
                                        // file created again after being deleted re-enables Open,
                                        // Explore, Properties and Show location.
                                        MenuBrowseOpen.IsEnabled = One_FileVM_FolderVM_Exist();
                                        MenuBrowseExplore.IsEnabled = One_FileVM_FolderVM_Exist();
                                        MenuBrowseProperties.IsEnabled = One_FileVM_FolderVM_Exist(); ;
                                        MenuShowBrowseLocation.IsEnabled = One_FileVM_Exist();
                                    }
                                }
                                catch (Exception x)
                                {
                                    LLog.ErrorException(x.Message, x);
                                }

                            });
                        }

                        // Invoke at Send priority blocks the watcher thread until the UI update
                        // has run.
                        this.RunImmd(ad, System.Windows.Threading.DispatcherPriority.Send);
                    }
                }
            }
        }

        private void NotifyRenamed(string path, string newpath)
        {
        }

        /// <summary>
        /// Works like NotifyCreated but for deletions. Once the selected file is gone, the
        /// existence checks disable Open, Explore, Properties and Show location.
        /// </summary>
        private void NotifyDeleted(string path)
        {
            ADelegate ad = null;
            // The UI thread may replace cItems meanwhile, so this watcher thread reads one list.
            List<Object> items = cItems;
            if (items != null)
            {
                if (items.Count == 1)
                {
                    if (items[0] is FolderVM || items[0] is FileVM)
                    {
                        if (ad == null)
                        {
                            ad = new ADelegate(delegate
                            {
                                try{
                                    if (cItems[0] is FileVM && ((FileVM)cItems[0]).File.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase) ||
                                    cItems[0] is FolderVM && ((FolderVM)cItems[0]).Folder.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        MenuBrowseOpen.IsEnabled = One_FileVM_FolderVM_Exist();
                                        MenuBrowseExplore.IsEnabled = One_FileVM_FolderVM_Exist();
                                        MenuBrowseProperties.IsEnabled = One_FileVM_FolderVM_Exist();
                                        MenuShowBrowseLocation.IsEnabled = One_FileVM_Exist();
                                    }
                                }
                                catch (Exception x)
                                {
                                    LLog.ErrorException(x.Message, x);
                                }
                            });
                        }

                        this.RunImmd(ad, System.Windows.Threading.DispatcherPriority.Send);
                    }
                }
            }
        }

        private void SetupDomainEvents()
        {
            // The paste entries depend on what the clipboard holds, so they are checked again on
            // every clipboard change, even while the menu is closed.
            Domain.Model.ClipboardChanged += Model_ClipboardChanged;
        }

        private void Model_ClipboardChanged(object sender, EventArgs args)
        {
            // Both are recomputed from the current selection whatever the mode. Hidden entries
            // simply change state unseen.
            this.MenuPasteOrgItem.IsEnabled = this.ItemsInClipboard_Org();
            this.MenuBrowsePaste.IsEnabled = this.ItemsInClipboard_Browse();
        }

        /// <summary>
        /// A parameterless delegate used to hand closures to the dispatcher.
        /// </summary>
        private delegate void ADelegate();
        /// <summary>
        /// Queues d on the application dispatcher at Normal priority and returns at once, whether
        /// it is called from the UI thread or another thread.
        /// </summary>
        private void Run(ADelegate d)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

            if (dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
            }
            else
            {
                dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d);
            }
        }

        /// <summary>
        /// Works like Run but uses the caller's priority. SetKII passes Send and SetOrgLoc passes
        /// Background.
        /// </summary>
        private void Run(ADelegate d, System.Windows.Threading.DispatcherPriority priority)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

            if (dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(priority, d);
            }
            else
            {
                dispatcher.BeginInvoke(priority, d);
            }
        }

        /// <summary>
        /// Invoke runs d on the UI thread and waits for it to finish, so a worker thread such as a
        /// file watcher sees its control update done before it goes on.
        /// </summary>
        private void RunImmd(ADelegate d, System.Windows.Threading.DispatcherPriority priority)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

            if (dispatcher.CheckAccess())
            {
                dispatcher.Invoke(priority, d);
            }
            else
            {
                dispatcher.Invoke(priority, d);
            }
        }
    }
}
