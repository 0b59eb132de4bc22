/*
 * Runs a search pane: typed text becomes phrase criteria on the domain model, a filter panel
 * narrows results by type and date, and a results list shows matches and links the chosen item to
 * other panes. The model's phrases, search type and results reach the screen through
 * criteriaListVM, filterVM and resultsVM, whose PropertyChanged events drive the guidance tips,
 * the indexing banner and the header text. The constructor's Init calls depend on each other's
 * fields: resultsVM, filterVM and criteriaListVM must exist before the handlers that read them are
 * attached. Selecting a result sets pane relations and the tracked document. WhereInResults and
 * RestoreState bring an earlier result back into view and select it once loading has settled, and
 * SaveState writes what RestoreState reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;
using System.Windows.Data;
using System.Windows.Threading;
using System.Threading;

using LOrg = Evratra.Secretary.Organise;

using Evratra.Secretary.Common;
using Evratra.Secretary.Search;
using Evratra.Secretary.TreeListView.Tree;
using Evratra.Secretary.DragDrop;
using Evratra.Secretary.UTMod;
using Evratra.Secretary.IndexingService;
using LBB = Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    public partial class SearchPane : Pane, IDragSource
    {
        /// <summary>
        /// Holds the column model; its widths are copied to and from Headers grid columns 2, 4 and
        /// 6 by InitColumns and the two Sync methods.
        /// </summary>
        private EmptyVM colVM = new EmptyVM();
        /// <summary>
        /// Guidance tip beside the search box, created in InitCriteriaEntry; it is triggered,
        /// closed and marked as tried from several handlers below.
        /// </summary>
        private CommandEntryTip commandEntryTip;
        /// <summary>
        /// Back/forward navigation over criteria lists; btnBack and btnForward bind to this one
        /// instance.
        /// </summary>
        private CriteriaListHistoryVM history;
        /// <summary>
        /// Shared by the type buttons, the filter fields and the details arrow; two PropertyChanged
        /// handlers hang off it, one from InitFilters and one from InitDetails.
        /// </summary>
        private FilterVM filterVM;
        /// <summary>
        /// Starts at 1, matching the collapsed panel, so the first click on detailsEx sets
        /// ShowFilter to true.
        /// </summary>
        private int detailsState = 1;
        /// <summary>
        /// The date preset menu, lifted off DateDropBtn in InitDateDropDown and opened by hand in
        /// DateDropDown_MouseUp.
        /// </summary>
        private System.Windows.Controls.ContextMenu dateMenu;
        /// <summary>
        /// Its Count decides which tip appears, caps phrases at 15, gates filter-field entry and
        /// hides the indexing banner when empty.
        /// </summary>
        private CriteriaListVM criteriaListVM;
        /// <summary>
        /// Include/exclude guidance tip over the criteria list; closed before include, exclude and
        /// entry tips so two tips never overlap.
        /// </summary>
        private TickUntickTip tickUntickTip;
        /// <summary>
        /// Created in InitResultsList; InitResultsHeader, InitAddToGroup and InitCriteriaEntry all
        /// read it, so they must run after that call.
        /// </summary>
        private ResultsVM resultsVM;

        private static ADelegate fw;

        #region init
        public SearchPane()
        {
            // Must come first: every Init method below touches named XAML elements that do not
            // exist until this call.
            InitializeComponent();

            // InitModel subscribes to model events; InitFilters and InitCriterias then create
            // filterVM and criteriaListVM before InitResultsList creates resultsVM.
            InitModel();
            InitPane();

            InitFilters();
            InitHistory();
            InitCriterias();
            InitColumns();
            InitResultsList();
            InitResultsHeader();
            InitDragDrop();
            InitFunctionPane();
            // InitCriteriaEntry and InitDetails come last because they attach handlers to
            // resultsVM and filterVM built above; commandEntryTip only exists after
            // InitCriteriaEntry.
            InitAddToGroup();

            InitCriteriaEntry();
            InitDetails();

            // Runs once the pane is fully wired, because the deferred restore may trigger
            // WhereInResults.
            RestoreState();
        }

        /// <summary>
        /// Both handlers are attached to the shared domain model.
        /// </summary>
        private void InitModel()
        {
            // Routes the model's "Where" request to WhereInResults, which acts only on a
            // SearchDisplayContext.
            Domain.Model.WhereEvent += Model_DoWhereEvent;
            // Keeps the highlighted type button in step when the model changes the search type.
            Domain.Model.LSearch.SearchQuery.SearchTypeChanged += Model_SearchQuery_SearchTypeChanged;
        }

        private void Model_DoWhereEvent(object docContext)
        {
            WhereInResults(docContext);
        }

        private void Model_SearchQuery_SearchTypeChanged(object sender, SearchTypeEventArgs args)
        {
            SetSearchType(args.SearchType);
        }

        private void InitPane()
        {
            // Registers the pane under the name "Search", the same key used later with
            // SetRelation, IsFocus, Activate and Focus.
            CreatePaneFocus("Search");
            // Only the IsFocused property is watched; other focus-state changes are ignored by the
            // handler.
            panefocus.State.PropertyChanged += FocusState_PropertyChanged;
        }

        /// <summary>
        /// When the pane gains focus, the current results selection is pushed to the float context
        /// again; losing focus leaves the float context as it is.
        /// </summary>
        private void FocusState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFocused")
            {
                if (panefocus.State.IsFocused)
                    SetSearchFCC();
            }
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Preview event, so it sees keys on their way to child controls; e.Handled is never set,
        /// so the key continues to its target.
        /// </summary>
        private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Letters, number-pad digits, and top-row digits without Shift send focus to the
            // search box, so typing anywhere starts a phrase; any modifier at all stops this.
            bool alphaNumLogic = (e.Key >= Key.A) && (e.Key <= Key.Z); //A-Z
            bool numPadLogic = (e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9); //NumPad keys
            bool digitLogic = (e.Key >= Key.D0) && (e.Key <= Key.D9) && (Keyboard.Modifiers != ModifierKeys.Shift);

            if (alphaNumLogic || numPadLogic || digitLogic)
            {
                // With any modifier held, for example Ctrl+A or Alt+F, focus stays where it is.
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    FocusCriteriaEntry();
                }
            }
        }

        /// <summary>
        /// F12 empties the search box, then every phrase, then the type and date filter, logged as
        /// one clear action; F5 reruns the active query.
        /// </summary>
        private void pane_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12)
            {
                UsageTracker.AddStat(LSStats.searchCommandEntrySetClear);
                this.ClearCriteriaEntry();
                this.ClearCriterias();
                this.ClearFilter();
            }

            // Checked separately from F12, so each key-up is tested against both keys.
            if (e.Key == Key.F5)
            {
                RefreshSearchResults();
            }
        }

        /// <summary>
        /// Passing null as the second argument unlinks Search from whichever pane it was tied to.
        /// </summary>
        private void ClearRelations()
        {
            PaneFocus.SetRelation("Search", null);
        }
        #endregion

        #region command entry
        private void InitCriteriaEntry()
        {
            // The tip is drawn on EntryTipsCanvas and uses this pane's focus object.
            commandEntryTip = new CommandEntryTip(EntryTipsCanvas, this.PaneFocus, this);
            // This handler sees every resultsVM property change; HandleCommandEntryTip filters for
            // TotalItems.
            resultsVM.PropertyChanged += resultsVM_PropertyChanged;
        }

        /// <summary>
        /// Enter submits the text; AddCriteriaEntry clears the box before anything else.
        /// </summary>
        private void searchTxt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                UsageTracker.AddStat(LSStats.searchCommandEntryAdd);
                this.AddCriteriaEntry(searchTxt.Text);
            }
        }

        /// <summary>
        /// Example: typing "a" into an empty box gives "A". Setting Text raises TextChanged again,
        /// but the nested call finds an upper-case first character and changes nothing.
        /// </summary>
        private void searchTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a single character typed at position 0 triggers capitalisation, so pasting or
            // editing later characters leaves the text as typed.
            foreach (TextChange tf in e.Changes)
            {
                if (tf.Offset == 0 && tf.AddedLength == 1)
                {
                    TextBox txt = searchTxt;

                    if (txt.Text.Length > 0 && Char.IsLower(txt.Text[0]))
                    {
                        // Replacing Text resets the caret, so its position is saved and restored.
                        int selectionStart = txt.SelectionStart;
                        txt.Text = Char.ToUpper(txt.Text[0]) + txt.Text.Substring(1);
                        txt.SelectionStart = selectionStart;
                    }
                    // Only the first change at offset 0 is handled; any further changes in the
                    // same event are skipped.
                    break;
                }
            }
        }

        /// <summary>
        /// The button is logged and handled exactly like Enter in the search box.
        /// </summary>
        private void searchBtn_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchCommandEntryAdd);
            this.AddCriteriaEntry(searchTxt.Text);
        }

        void resultsVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HandleCommandEntryTip(e);
        }

        /// <summary>
        /// Public entry point for showing the entry tip. It closes the tick tip and clears the
        /// tip's flags first, so a tip already marked as tried can show again.
        /// </summary>
        public void ShowCommandEntryTip()
        {
            tickUntickTip.Close();
            commandEntryTip.ClearFlags();

            // The instance text is set only when there are no phrases; otherwise the tip keeps
            // whatever text it last held.
            if (criteriaListVM.Count == 0)
                commandEntryTip.InstanceText = "Firstly, enter a search phrase";
            
            commandEntryTip.Trigger();
            // Focus moves to the search box so the user can type the suggested phrase at once.
            Keyboard.Focus(searchTxt);
        }

        /// <summary>
        /// Example: with 2 phrases and 35 results the tip triggers; with 5 phrases it is marked
        /// tried; with 0 results, or the -1 set on a criteria selection change, it closes.
        /// </summary>
        private void HandleCommandEntryTip(PropertyChangedEventArgs e)
        {
            // Send priority runs the tip handling ahead of other pending dispatcher work.
            RunImmd(() =>
            {
                try
                {
                    if (e.PropertyName == "TotalItems")
                    {
                        if (resultsVM.TotalItems > 0)
                        {
                            // The entry tip is shown while there are under 4 phrases and over 20
                            // results; with 4 or more phrases it is marked as tried.
                            if (criteriaListVM.Count < 4 && resultsVM.TotalItems > 20)
                            {
                                commandEntryTip.Trigger();
                            }

                            if (criteriaListVM.Count > 3)
                            {
                                commandEntryTip.IsTried = true;
                            }
                        }
                        else
                        {
                            commandEntryTip.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LBB.LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Send);
        }

        /// <summary>
        /// Each call queues its own Background work item, so FilterField_KeyUp's several calls are
        /// handled one after another. The 15-phrase limit is checked when the work runs, not when
        /// the call is made.
        /// </summary>
        private void AddCriteriaEntry(string text)
        {
            // Cleared synchronously so the box is empty at once, before the queued work runs; the
            // text itself is held by the closure.
            searchTxt.Text = "";

            RunImmd(() =>
            {

                // Trimming first means whitespace-only input, or an empty field from
                // FilterField_KeyUp, returns without adding anything.
                text = text.Trim();

                if (text.Length == 0)
                    return;
                
                try
                {
                    // At most 15 phrases are allowed; beyond that the user is told and nothing is
                    // added.
                    if (criteriaListVM.Count < 15)
                    {
                        string joinedText = "";
                        // Spaces and commas both separate words and empty pieces are dropped, so "
                        // red,, car " becomes "red car"; this normalised form is the key for the
                        // duplicate lookup below.
                        string[] splittedText = text.Split(new char[] { ' ', ',' });
                        // Example: " red,, car " splits into "", "red", "", "", "car", ""; the
                        // empty pieces are skipped and joinedText becomes "red car".
                        foreach (string t in splittedText)
                        {
                            if (t.Length > 0)
                            {
                                joinedText += " " + t;
                            }
                        }

                        joinedText = joinedText.Trim();

                        // Text of only spaces and commas leaves no phrase to add.
                        if (joinedText.Length == 0)
                            return;

                        // An existing phrase with the same text is ticked again instead of being
                        // added twice.
                        PhraseCriteria p = Domain.Model.LSearch.Phrases[joinedText];

                        // The lookup uses the normalised text, so "red, car" and "red car" resolve
                        // to the same phrase.
                        if (p != null)
                        {
                            Domain.Model.LSearch.Matches.Tick(p);
                            return;
                        }

                        // Only the model's Phrases collection is changed here; criteriaListVM is
                        // not touched directly.
                        PhraseCriteria pc = new PhraseCriteria(joinedText);
                        Domain.Model.LSearch.Phrases.Add(pc);
                    }
                    else
                    {
                        // A Windows Forms message box is used; it is modal, so the queued work
                        // waits until the user closes it.
                        System.Windows.Forms.MessageBox.Show(
                            "The search query can contain only a maximum of 15 search criteria.\nPlease remove some criteria (Right click criteria -> Remove) or start a new search.",
                            "Search query limit reached",
                            System.Windows.Forms.MessageBoxButtons.OK);
                    }
                }
                catch (Exception ex)
                {
                    LBB.LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Background);
        }

        private void ClearCriteriaEntry()
        {
            searchTxt.Text = "";
        }

        private void FocusCriteriaEntry()
        {
            if (!searchTxt.IsFocused)
            {
                searchTxt.Focus();
            }
        }
        #endregion

        #region add to group
        private void InitAddToGroup()
        {
            // Bindings declared on the button in XAML resolve against resultsVM.
            btnGroup.DataContext = resultsVM;
        }

        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchAddToGroup);
            AddToGroup();
        }

        /// <summary>
        /// Returns null if the user cancels. Example: ticked phrases "tax" and "bank", search type
        /// All and a results filter give "tax + bank (All - Filtered)".
        /// </summary>
        private string GetAddToGroupName()
        {
            string name = "";

            // With a MatchesCriteria active the name comes from every ticked phrase; otherwise
            // from the single active phrase.
            if (Domain.Model.LSearch.SearchQuery.ActiveCriteria is MatchesCriteria)
            {
                // The ticked phrases joined as "a + b"; with none ticked the name is empty.
                foreach (PhraseCriteria pc in Domain.Model.LSearch.Matches.TickedPhrases)
                {
                    name += (name.Length > 0 ? " + " : "") + pc.Phrase;
                }
            }
            else
            {
                // Assumes any active criteria that is not MatchesCriteria is a PhraseCriteria;
                // another type would fail this cast.
                name = ((PhraseCriteria)Domain.Model.LSearch.SearchQuery.ActiveCriteria).Phrase;
            }

            name += " (" + Domain.Model.LSearch.SearchQuery.SearchType;

            // A non-empty ResultsFilter adds " - Filtered" inside the brackets.
            if (Domain.Model.LSearch.SearchQuery.ResultsFilter.Count > 0)
            {
                name += " - Filtered";
            }

            name += ")";

            // Screen coordinates of a point 16 units below the button's top-left corner.
            System.Windows.Point p = btnGroup.PointToScreen(new System.Windows.Point(0, 16));
            // The input box is pinned 16 px below the button's top and kept at least 350 px from
            // the right edge of the primary screen's working area, so a box near the screen edge
            // stays visible.
            string newName = AppInput.ShowInputBox("Save search results into new group: ", DataHelper.GetNewGroupName(name, Domain.Model.LOrganise.SavedSearches.ID), new System.Windows.Point(Math.Min(p.X, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - 350), p.Y), false);

            // Null means the input box was cancelled, and null is passed back to AddToGroup.
            if (newName != null)
            {
                // If the user's name does not already contain the generated name
                // (case-insensitively), the generated one is appended in brackets, e.g. "Invoices"
                // becomes "Invoices (tax + bank (All))".
                if (!newName.ToLower().Contains(name.ToLower()))
                {
                    // If the user keeps a name that already includes the generated text, such as
                    // "Tax (All) 2", it is used unchanged by the else branch.
                    name = newName + " (" + name + ")";
                }
                else
                {
                    name = newName;
                }

                return name;
            }

            return null;
        }

        /// <summary>
        /// Does nothing with no active criteria or when the name prompt is cancelled; otherwise
        /// creates one group under SavedSearches.
        /// </summary>
        private void AddToGroup()
        {
            if (Domain.Model.LSearch.SearchQuery.ActiveCriteria == null)
                return;

            string name = this.GetAddToGroupName();

            if (name != null)
            {
                // Starts a range modification on the organiser before the new item is added and
                // tagged.
                Domain.Model.LOrganise.BeginRangeModification();

                // The new group always goes under the SavedSearches organiser item.
                LOrg.OrgItem parent = Domain.Model.LOrganise.SavedSearches;
                LOrg.OrgItem item = LOrg.OrgItem.CreateNew();
                // The item's data is an LGroup carrying the chosen name and the item's own ID.
                item.SetData(DataMapUtils.ToData(new LGroup(name, item.ID)));

                // The item is attached to its parent before the parent's tags are copied onto it.
                parent.AddItem(item);

                // The new group inherits every tag that is set on the SavedSearches parent.
                foreach (int tag in parent.Tags.Keys)
                {
                    // Only tags whose value is true are copied; false entries are skipped.
                    if (parent.Tags[tag])
                    {
                        item.SetTag(tag);
                    }
                }

                // Filling the group with results is left to a queued task; only the empty group is
                // created here.
                TaskManager.AddTask(new SearchOrgAddToGroupTask(item, resultsVM));
            }
        }

        private void AddToGroupDelegate(object sender, DoWorkEventArgs e)
        {
        }
        #endregion

        #region history
        private void InitHistory()
        {
            // One history object serves both buttons.
            history = new CriteriaListHistoryVM();
            btnBack.DataContext = history;
            btnForward.DataContext = history;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchBack);
            HistoryBack();
        }

        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchForward);
            HistoryForward();
        }

        private void HistoryBack()
        {
            // Moving through the history is left to the history view model; this pane only
            // forwards the click.
            history.Back();
        }

        private void HistoryForward()
        {
            history.Forward();
        }
        #endregion

        #region filters
        /// <summary>
        /// Seven buttons in a fixed order; SetSearchType relies on this order by using indexes 0 to
        /// 6.
        /// </summary>
        private void InitFilters()
        {
            filterVM = new FilterVM();
            // Any filterVM property change scrolls the results back to the top; InitDetails later
            // adds a second handler to the same event.
            filterVM.PropertyChanged += filterVM_PropertyChanged;
            List<FilterItemVM> filterItems = new List<FilterItemVM>();
            // The lower-case keys such as "all" and "email" are the same strings FilterField_KeyUp
            // compares against filterVM.FilterType.
            filterItems.Add(new FilterItemVM("All", "/Evratra.Secretary.App;component/Images/FilterAll.png", "all", filterVM));
            filterItems.Add(new FilterItemVM("Documents", "/Evratra.Secretary.App;component/Images/FilterDocument.png", "document", filterVM));
            filterItems.Add(new FilterItemVM("Emails", "/Evratra.Secretary.App;component/Images/FilterEmail.png", "email", filterVM));
            filterItems.Add(new FilterItemVM("Pictures", "/Evratra.Secretary.App;component/Images/FilterPicture.png", "picture", filterVM));
            filterItems.Add(new FilterItemVM("Music", "/Evratra.Secretary.App;component/Images/FilterMusic.png", "music", filterVM));
            filterItems.Add(new FilterItemVM("Videos", "/Evratra.Secretary.App;component/Images/FilterVideo.png", "video", filterVM));
            filterItems.Add(new FilterItemVM("Unclassified", "/Evratra.Secretary.App;component/Images/FilterUnclassified.png", "other", filterVM));
            FilterPane.DataContext = filterVM;
            FilterListVisual.ItemsSource = filterItems;
            // Runs last because it takes over DateDropBtn's context menu.
            InitDateDropDown();
        }

        /// <summary>
        /// Clears only the type and date filter; the phrases are kept.
        /// </summary>
        private void BtnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsClear);
            ClearFilter();
        }

        /// <summary>
        /// Acts on mouse-down, before the list's own selection logic; the sender's DataContext is
        /// the button's FilterItemVM.
        /// </summary>
        private void FilterBtns_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FilterItemVM f = (FilterItemVM)((Grid)sender).DataContext;
            filterVM.ChangeFilter(f.FilterType);
        }

        private void FilterListVisual_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Deselection, such as SetSearchType setting index -1, adds no items and so changes
            // nothing.
            if (e.AddedItems.Count > 0)
            {
                FilterItemVM f = (FilterItemVM)FilterListVisual.SelectedItem;
                // The check stops a selection set from the model echoing back into another
                // ChangeFilter call.
                if (filterVM.FilterType != f.FilterType)
                {
                    filterVM.ChangeFilter(f.FilterType);
                }
            }
        }

        /// <summary>
        /// Reacts to every filterVM property, not only the filter type.
        /// </summary>
        void filterVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            resultsList.ScrollToOrigin();
        }

        private void FilterField_KeyUp(object sender, KeyEventArgs e)
        {
            // Filter fields turn into phrases on Enter only while no criteria exist; each
            // non-empty field becomes its own phrase, and empty ones are dropped by
            // AddCriteriaEntry.
            if (e.Key == Key.Enter && criteriaListVM.Count == 0)
            {
                // The current filter type chooses which fields become phrases. Example: with
                // "email" selected, "invoice" in Subject and "bank" in From add two phrases, and
                // Filename is ignored.
                string filterType = filterVM.FilterType;

                string filename = FilterFilename.Text;
                string foldername = FilterFoldername.Text;
                string subject = FilterSubject.Text;
                string filetype = FilterFiletype.Text;
                string from = FilterFrom.Text;
                string to = FilterTo.Text;

                if (filterType == "all" || filterType == "document" || filterType == "picture" || filterType == "music" || filterType == "video" || filterType == "other")
                {
                    AddCriteriaEntry(filename);
                    AddCriteriaEntry(filetype);
                }
                if (filterType == "email")
                {
                    AddCriteriaEntry(subject);
                    AddCriteriaEntry(from);
                    AddCriteriaEntry(to);
                }
                // FilterListVisual has no "folder" item, so this branch runs only if the filter
                // type is set to "folder" elsewhere.
                if (filterType == "folder")
                {
                    AddCriteriaEntry(foldername);
                }
            }
        }

        /// <summary>
        /// This and the following mouse-down handlers only record a usage statistic; the fields
        /// handle input themselves.
        /// </summary>
        private void FilterFilename_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsFilename);
        }

        private void FilterFoldername_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsFoldername);
        }

        private void FilterSubject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsSubject);
        }

        private void FilterFiletype_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsFiletype);
        }

        private void FilterFrom_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsFrom);
        }

        private void FilterTo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsTo);
        }

        private void DateStart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsDatestart);
        }

        private void DateEnd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsDateend);
        }

        private void DateDropBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsDatelist);
        }

        /// <summary>
        /// The combo box logs the file-size statistic.
        /// </summary>
        private void ComboBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchFilterDetailsFilesize);
        }

        /// <summary>
        /// The date text boxes are not part of filterVM, so they are emptied here by hand.
        /// </summary>
        private void ClearFilter()
        {
            this.filterVM.Clear();
            this.DateStart.Text = "";
            this.DateEnd.Text = "";
        }

        private void SetSearchType(string type)
        {
            // Maps model search type names to the indexes of the seven items built in InitFilters;
            // a name with no button ("Folders") or an unknown one gives -1, which clears the
            // selection.
            int i = -1;
            // Model names differ from the button labels, e.g. "Email" maps to the "Emails" button
            // at index 2; the checks are independent ifs, and at most one of them matches.
            if (type == "All") i = 0;
            if (type == "Documents") i = 1;
            if (type == "Email") i = 2;
            if (type == "Pictures") i = 3;
            if (type == "Music") i = 4;
            if (type == "Videos") i = 5;
            if (type == "Unclassified") i = 6;

            // The comparison avoids re-raising SelectionChanged when the list already matches.
            if (FilterListVisual.SelectedIndex != i)
                FilterListVisual.SelectedIndex = i;
        }

        private void InitDateDropDown()
        {
            // The menu is detached from the button so a right-click no longer opens it; it opens
            // only from the button's mouse-up handler.
            dateMenu = DateDropBtn.ContextMenu;
            DateDropBtn.ContextMenu = null;

            // Headers are plain strings matched exactly in cmDateDropDownItem_Click; renaming one
            // here means renaming it there too.
            dateMenu.Items.Add("Any");
            dateMenu.Items.Add("Today");
            dateMenu.Items.Add("Yesterday");
            dateMenu.Items.Add("This Week");
            dateMenu.Items.Add("This Month");
            dateMenu.Items.Add("This Year");
        }

        private void DateDropDown_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The target is set on every open so the menu is placed at the button.
            dateMenu.PlacementTarget = DateDropBtn;
            dateMenu.IsOpen = true;
        }

        /// <summary>
        /// The click bubbles up from a MenuItem; its Header is cast to string, which matches the
        /// string items added in InitDateDropDown.
        /// </summary>
        private void cmDateDropDownItem_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is MenuItem)
            {
                string item = (string)((MenuItem)e.OriginalSource).Header;

                if (item == "Any")
                {
                    // "Any" empties both fields, so no date range applies.
                    DateStart.Text = "";
                    DateEnd.Text = "";
                }
                else if (item == "Today")
                {
                    // Today and Yesterday give a one-day range: both fields hold the same day.
                    DateStart.Text = StringFromDateTime(DateTime.Now);
                    DateEnd.Text = StringFromDateTime(DateTime.Now);
                }
                else if (item == "Yesterday")
                {
                    DateStart.Text = StringFromDateTime(DateTime.Now.Subtract(TimeSpan.FromDays(1)));
                    DateEnd.Text = StringFromDateTime(DateTime.Now.Subtract(TimeSpan.FromDays(1)));
                }
                else if (item == "This Week")
                {
                    // Weeks run Sunday to Saturday: on a Wednesday (3) the range is 3 days back to
                    // 3 days ahead.
                    DateTime weekStart = DateTime.Now.Subtract(TimeSpan.FromDays(IntDayOfWeek(DateTime.Now)));
                    // 6 minus the day index reaches Saturday, e.g. on a Wednesday (3) the end lies
                    // 3 days ahead.
                    DateTime weekEnd = DateTime.Now.Add(TimeSpan.FromDays(6 - IntDayOfWeek(DateTime.Now)));
                    DateStart.Text = StringFromDateTime(weekStart);
                    DateEnd.Text = StringFromDateTime(weekEnd);
                }
                else if (item == "This Month")
                {
                    // From the 1st to the month's last day; DaysInMonth gives 28 to 31, e.g. 29
                    // for February in a leap year.
                    DateStart.Text = StringFromDateTime(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1));
                    DateEnd.Text = StringFromDateTime(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)));
                }
                else if (item == "This Year")
                {
                    DateStart.Text = StringFromDateTime(new DateTime(DateTime.Now.Year, 1, 1));
                    // The range runs from 1 January to 31 December of the current year.
                    DateEnd.Text = StringFromDateTime(new DateTime(DateTime.Now.Year, 12, DateTime.DaysInMonth(DateTime.Now.Year, 12)));
                }
            }
        }

        /// <summary>
        /// In a .NET custom format the '/' is the current culture's date separator, so a culture
        /// that uses dots writes dots here.
        /// </summary>
        private string StringFromDateTime(DateTime dt)
        {
            // Dates are written as day/month/year, e.g. 05/03/2024 for 5 March.
            return dt.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Returns 0 to 6, Sunday first, used as a day offset by the "This Week" preset; the
        /// default case is never reached by any DayOfWeek name.
        /// </summary>
        private int IntDayOfWeek(DateTime date)
        {
            // Compares the enum's name rather than its value; the result matches the numeric
            // DayOfWeek, with Sunday as 0.
            switch (date.DayOfWeek.ToString())
            {
                case ("Sunday") : { return 0; }
                case ("Monday") : { return 1; }
                case ("Tuesday") : { return 2; }
                case ("Wednesday") : { return 3; }
                case ("Thursday") : { return 4; }
                case ("Friday") : { return 5; }
                case ("Saturday") : { return 6; }
                default : { return 0; }
            }
        }
        #endregion

        #region criterias
        private void InitCriterias()
        {
            criteriaListVM = new CriteriaListVM();
            // The list uses criteriaListVM both as its DataContext and as its items.
            critieriaList.DataContext = criteriaListVM;
            critieriaList.ItemsSource = criteriaListVM;
            // The Clear button binds to the same list model.
            BtnClear.DataContext = criteriaListVM;

            tickUntickTip = new TickUntickTip(CriteriaTipsCanvas, critieriaList, this.PaneFocus);
            criteriaListVM.PropertyChanged += new PropertyChangedEventHandler(criteriaListVM_PropertyChanged);
            // Removing a phrase anywhere in the model marks the tick tip as tried and closes the
            // entry tip.
            Domain.Model.LSearch.Matches.PhraseRemoved += new PhraseRemoved(Matches_PhraseRemoved);
        }

        /// <summary>
        /// Clears the float context's search items; SetSearchFCC sets them again on the next
        /// results selection or when the pane regains focus.
        /// </summary>
        private void criteriaList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ClearFCC();
        }

        private void criteriaList_KeyDown(object sender, KeyEventArgs e)
        {
            // F2 on the criteria list opens the rename prompt, the same path as the context menu's
            // Rename.
            if (e.Key == Key.F2)
            {
                UsageTracker.AddStat(LSStats.searchCommandEntryRename);
                RenameCriteria();
            }
        }

        /// <summary>
        /// Runs on every criteriaListVM property change; with 3 or fewer phrases nothing happens.
        /// </summary>
        void criteriaListVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The include/exclude tip is offered only once there are more than 3 phrases.
            if (criteriaListVM.Count > 3)
                RunImmd(() => 
                {
                    try 
                    {
                        tickUntickTip.Trigger(); 
                    }
                    catch (Exception ex) 
                    {
                        LBB.LLog.ErrorException(ex.Message, ex);
                    }
                }, DispatcherPriority.Send); 
        }

        /// <summary>
        /// Uses commandEntryTip, which exists only after InitCriteriaEntry has run.
        /// </summary>
        void Matches_PhraseRemoved(object sender, SearchPhraseCriteriaEventArgs args)
        {
            tickUntickTip.IsTried = true;
            commandEntryTip.Close();
        }

        private void critieriaList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the selected criteria starts a new results run and empties the list;
            // TotalItems of -1 marks the count as unknown rather than zero.
            this.resultsVM.BeginNewRun();
            this.resultsVM.Results.Clear();
            this.resultsVM.TotalItems = -1;
        }

        /// <summary>
        /// Clears phrases and results; the type and date filter stays as it is.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchCommandEntrySetClear);
            ClearCriterias();
        }

        /// <summary>
        /// The tick tip is closed before the include, since the user has now found that action.
        /// </summary>
        private void MenuIncludeCriteria_Click(object sender, RoutedEventArgs e)
        {
            tickUntickTip.Close();
            UsageTracker.AddStat(LSStats.searchCommandEntryInclude);
            IncludeSelectedCriteria();
        }

        private void MenuExcludeCriteria_Click(object sender, RoutedEventArgs e)
        {
            tickUntickTip.Close();
            UsageTracker.AddStat(LSStats.searchCommandEntryExclude);
            ExcludeSelectedCriteria();
        }

        private void MenuRenameCriteria_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchCommandEntryRename);
            RenameCriteria();
        }

        private void MenuRemoveCriteria_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without a selection; a selected item whose Criteria is not a
            // PhraseCriteria is left in place.
            if (this.critieriaList.SelectedItem != null)
            {
                commandEntryTip.Close();
                CriteriaVM cvm = (CriteriaVM)this.critieriaList.SelectedItem;

                if (cvm.Criteria is PhraseCriteria)
                {
                    UsageTracker.AddStat(LSStats.searchCommandEntryRemove);
                    // Removal goes through the model, which also raises PhraseRemoved and so
                    // reaches Matches_PhraseRemoved.
                    Domain.Model.LSearch.Phrases.Remove((PhraseCriteria)cvm.Criteria);
                }
            }
        }

        /// <summary>
        /// Public entry point. With 4 or more phrases the include/exclude tip shows; with 0 the
        /// entry tip asks for a first phrase, and with 1 to 3 it asks for more.
        /// </summary>
        public void ShowTickUntickTip()
        {
            commandEntryTip.Close();
            tickUntickTip.ClearFlags();
            
            if (criteriaListVM.Count > 3)
            {
                tickUntickTip.Trigger();
            }
            else
            {
                // Flags are cleared so the entry tip can show even if it was already marked as
                // tried.
                commandEntryTip.ClearFlags();

                if (criteriaListVM.Count == 0)
                    commandEntryTip.InstanceText = "Firstly, enter a search phrase";
                else
                    commandEntryTip.InstanceText = "Firstly, enter more phrases to refine results";

                commandEntryTip.Trigger();
                Keyboard.Focus(searchTxt);
            }
        }

        /// <summary>
        /// Ticking puts the selected phrase back into the match; non-phrase criteria are ignored.
        /// </summary>
        private void IncludeSelectedCriteria()
        {
            if (this.critieriaList.SelectedItem != null)
            {
                CriteriaVM cvm = (CriteriaVM)this.critieriaList.SelectedItem;

                if (cvm.Criteria is PhraseCriteria)
                {
                    Domain.Model.LSearch.Matches.Tick((PhraseCriteria)cvm.Criteria);
                }
            }
        }

        /// <summary>
        /// Unticking leaves the phrase in the list but takes it out of the match.
        /// </summary>
        private void ExcludeSelectedCriteria()
        {
            if (this.critieriaList.SelectedItem != null)
            {
                CriteriaVM cvm = (CriteriaVM)this.critieriaList.SelectedItem;

                if (cvm.Criteria is PhraseCriteria)
                {
                    Domain.Model.LSearch.Matches.UnTick((PhraseCriteria)cvm.Criteria);
                }
            }
        }

        /// <summary>
        /// The prompt is pre-filled with the current phrase; null, from a cancel, leaves the phrase
        /// as it is.
        /// </summary>
        private void RenameCriteria()
        {
            if(this.critieriaList.SelectedItem != null)
            {
                CriteriaVM cvm = (CriteriaVM)this.critieriaList.SelectedItem;

                if (cvm.Criteria is PhraseCriteria)
                {
                    string newName = AppInput.ShowInputBox("Enter new criteria name: ", ((PhraseCriteria)cvm.Criteria).Phrase);

                    if (newName != null)
                    {
                        Domain.Model.LSearch.Phrases.Rename((PhraseCriteria)cvm.Criteria, newName);
                        // Reassigning ActiveCriteria to itself is there to make the query react to
                        // the renamed phrase; removing it can leave results under the old phrase.
                        Domain.Model.LSearch.SearchQuery.ActiveCriteria = Domain.Model.LSearch.SearchQuery.ActiveCriteria;
                    }
                }
            }
        }

        /// <summary>
        /// Tips close first, then the list view and results empty, and finally the model's phrases
        /// are cleared.
        /// </summary>
        private void ClearCriterias()
        {
            tickUntickTip.Close();
            commandEntryTip.Close();
            this.criteriaListVM.Clear();
            this.resultsVM.Results.Clear();
            
            Domain.Model.LSearch.Phrases.Clear();
            // A full collection is forced after clearing, presumably to release the cleared result
            // data promptly.
            GC.Collect();
        }
        #endregion
    
        #region results list columns
        /// <summary>
        /// Column A's header uses ColumnAAddIconWidth, while SyncColumnsFromVisual stores
        /// ColumnAWidth net of ColumnAIconWidth; only grid columns 2, 4 and 6 are sized here.
        /// </summary>
        private void InitColumns()
        {
            Headers.DataContext = colVM;

            Headers.ColumnDefinitions[2].Width = new GridLength(colVM.Columns.ColumnAAddIconWidth);
            Headers.ColumnDefinitions[4].Width = new GridLength(colVM.Columns.ColumnBWidth);
            Headers.ColumnDefinitions[6].Width = new GridLength(colVM.Columns.ColumnCWidth);

            // Later changes to the column model reach the headers through SyncVisualFromColumns.
            colVM.Columns.ColumnsSet += Columns_ColumnsSet;
        }

        /// <summary>
        /// Header cells A, B and C sort on mouse-up, each logging its own statistic.
        /// </summary>
        private void cA_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchColumnSortA);
            SortAColumn();
        }

        private void cB_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchColumnSortB);
            SortBColumn();
        }

        private void cC_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchColumnSortC);
            SortCColumn();
        }

        /// <summary>
        /// Model to visual; Columns_SizeChanged carries the opposite direction, visual to model.
        /// </summary>
        private void Columns_ColumnsSet()
        {
            SyncVisualFromColumns();
        }

        /// <summary>
        /// Every header resize writes the new widths into the column model.
        /// </summary>
        private void Columns_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SyncColumnsFromVisual();
        }

        private void resultsList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.HorizontalChange != 0)
            {
                // Only horizontal scrolling moves the header row, keeping headers aligned with
                // result columns.
                SyncColumnsWithHorizontalScroll(e.HorizontalOffset);
            }
        }

        private void SortAColumn()
        {
            // The other two labels lose any direction suffix, so only the sorted column shows one.
            this.ColBText.Text = "Location";
            this.ColCText.Text = "Date";

            // Clicking a column sorts by it; clicking again while it is already the sort and
            // descending goes back to relevance. The label shows the direction ResultsVM reports
            // after the change.
            if ((resultsVM.SortBy == DataVMSorter.ComparisonType.Title && resultsVM.Increasing) || (resultsVM.SortBy != DataVMSorter.ComparisonType.Title))
            {
                // Cycle: any other sort, or Title while increasing, sets Title, and ResultsVM
                // reports the resulting direction; Title while decreasing falls back to Relevance.
                resultsVM.SortBy = DataVMSorter.ComparisonType.Title;
                ColAText.Text = "Name" + (resultsVM.Increasing ? "(a-z)" : "(z-a)");
            }
            else
            {
                resultsVM.SortBy = DataVMSorter.ComparisonType.Relevance;
                ColAText.Text = "Name";
            }
        }

        private void SortBColumn()
        {
            this.ColAText.Text = "Name";
            this.ColCText.Text = "Date";

            // Same cycle as SortAColumn, applied to the Location column and Folder sorting.
            if ((resultsVM.SortBy == DataVMSorter.ComparisonType.Folder && resultsVM.Increasing) || (resultsVM.SortBy != DataVMSorter.ComparisonType.Folder))
            {
                resultsVM.SortBy = DataVMSorter.ComparisonType.Folder;
                ColBText.Text = "Location" + (resultsVM.Increasing ? "(a-z)" : "(z-a)");
            }
            else
            {
                resultsVM.SortBy = DataVMSorter.ComparisonType.Relevance;
                ColBText.Text = "Location";
            }
        }

        private void SortCColumn()
        {
            this.ColAText.Text = "Name";
            this.ColBText.Text = "Location";

            // Same cycle for the Date column, with a time-order suffix instead of a-z.
            if ((resultsVM.SortBy == DataVMSorter.ComparisonType.Date && resultsVM.Increasing) || (resultsVM.SortBy != DataVMSorter.ComparisonType.Date))
            {
                resultsVM.SortBy = DataVMSorter.ComparisonType.Date;
                ColCText.Text = "Date" + (resultsVM.Increasing ? "(then to now)" : "(now to then)");
            }
            else
            {
                resultsVM.SortBy = DataVMSorter.ComparisonType.Relevance;
                ColCText.Text = "Date";
            }
        }

        private void SyncVisualFromColumns()
        {
            DataVMColumns c = colVM.Columns;

            // Widths are copied only when all three are positive, so an unset or zero column model
            // never collapses the headers.
            if (c.ColumnAAddIconWidth > 0 && c.ColumnBWidth > 0 && c.ColumnCWidth > 0)
            {
                // Width is set only where the rendered width differs from the model, so matching
                // columns are left untouched.
                if (Headers.ColumnDefinitions[2].ActualWidth != c.ColumnAAddIconWidth)
                {
                    Headers.ColumnDefinitions[2].Width = new GridLength(c.ColumnAAddIconWidth);
                }
                if (Headers.ColumnDefinitions[4].ActualWidth != c.ColumnBWidth)
                {
                    Headers.ColumnDefinitions[4].Width = new GridLength(c.ColumnBWidth);
                }
                if (Headers.ColumnDefinitions[6].ActualWidth != c.ColumnCWidth)
                {
                    Headers.ColumnDefinitions[6].Width = new GridLength(c.ColumnCWidth);
                }
            }
        }

        /// <summary>
        /// The int casts drop fractions: a header 120.7 wide is stored as 120.
        /// </summary>
        private void SyncColumnsFromVisual()
        {
            // Column A's stored width excludes its icon, so the header width minus
            // ColumnAIconWidth is saved.
            colVM.Columns.ColumnAWidth = ((int)this.cA.ActualWidth)- colVM.Columns.ColumnAIconWidth;
            colVM.Columns.ColumnBWidth = (int)this.cB.ActualWidth;
            colVM.Columns.ColumnCWidth = (int)this.cC.ActualWidth;
        }

        private void SyncColumnsWithHorizontalScroll(double hOffset)
        {
            // The header row's scroll viewer follows the results list's horizontal offset.
            ColScroll.ScrollToHorizontalOffset(hOffset);
        }
        #endregion

        #region results list header
        /// <summary>
        /// Both header texts are bound in code, one-way, with resultsVM as the source.
        /// </summary>
        private void InitResultsHeader()
        {
            Binding criteriaNameBinding = new Binding();
            criteriaNameBinding.Source = resultsVM;
            criteriaNameBinding.Path = new PropertyPath("CriteriaName");
            criteriaNameBinding.Mode = BindingMode.OneWay;
            headerCriteriaName.SetBinding(TextBlock.TextProperty, criteriaNameBinding);

            Binding totalItemsBinding = new Binding();
            totalItemsBinding.Source = resultsVM;
            totalItemsBinding.Path = new PropertyPath("TotalItemsString");
            totalItemsBinding.Mode = BindingMode.OneWay;
            headerNumberDocuments.SetBinding(TextBlock.TextProperty, totalItemsBinding);
            // A second resultsVM handler, added beside the one from InitCriteriaEntry; both run on
            // each change.
            resultsVM.PropertyChanged += new PropertyChangedEventHandler(resultsVM_TotalItemsChanged);
        }

        void resultsVM_TotalItemsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Recomputed on every TotalItems change, so the banner refreshes each time a search
            // updates its count.
            if (e.PropertyName == "TotalItems")
            {
                try
                {
                    // Any exception from the index server lands in the catch below, which shows
                    // the error text instead.
                    if (IndexServer.IsRunning())
                    {
                        // Indexing counts as incomplete below 90% of items, e.g. 850 indexed of
                        // 1000.
                        if (IndexServer.GetTotalIndexed() < IndexServer.GetTotalItems() * 0.9)
                        {
                            // The warning is shown only when there are criteria, so an empty
                            // search shows no banner.
                            IndexStatus.Visibility = criteriaListVM.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                            IndexStatusText.Text = "Indexing is not completed. You may not be able to find all documents.";
                        }
                        else
                        {
                            IndexStatus.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // A stopped service shows its message whenever criteria exist, whatever
                        // the indexed counts.
                        IndexStatus.Visibility = criteriaListVM.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                        IndexStatusText.Text = "Indexing service is not running, please contact Evratra Support";
                    }
                }
                catch (Exception)
                {
                    IndexStatus.Visibility = criteriaListVM.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    IndexStatusText.Text = "Error in indexing service, please contact Evratra Support";
                }
            }
        }
        #endregion
    
        #region results list
        private void InitResultsList()
        {
            resultsVM = new ResultsVM();
            // The results list draws from this view model through its Model property.
            resultsList.Model = resultsVM;
        }

        private void resultsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HandleSelection();
        }

        private void resultsList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click opens; the action depends on the Name of the element that
            // was hit, and any other name does nothing.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                if (e.OriginalSource is FrameworkElement)
                {
                    UsageTracker.AddStat(LSStats.searchItemsOpen);
                    string name = ((FrameworkElement)e.OriginalSource).Name;
                    object item = ((FrameworkElement)e.OriginalSource).DataContext;

                    // ColumnA opens the item, ColumnB shows its location and ColumnC opens its
                    // properties.
                    if (name == "ColumnA")
                    {
                        this.OpenResultItem(item);
                    }
                    if (name == "ColumnB")
                    {
                        this.ExploreResultItem(item);
                    }
                    if (name == "ColumnC")
                    {
                        this.OpenPropertiesResultItem(item);
                    }
                }
            }
            // Any button's single click reaches here, including a right-click.
            if (e.ClickCount == 1)
            {
                if (e.OriginalSource is FrameworkElement)
                {
                    string name = ((FrameworkElement)e.OriginalSource).Name;
                    object item = ((FrameworkElement)e.OriginalSource).DataContext;

                    if (resultsList.SelectedItem != null)
                    {
                        // A single click on the already selected row raises no SelectionChanged,
                        // so selection handling runs here instead; the item may be the node or its
                        // Tag.
                        if ((TreeNode)resultsList.SelectedItem == item || ((TreeNode)resultsList.SelectedItem).Tag == item)
                        {
                            HandleSelection();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The context menu is refilled from the current selection just before it opens.
        /// </summary>
        private void resultsList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            UsageTracker.AddStat(LSStats.searchItemsContext);
            SetContextMenu();
        }

        /// <summary>
        /// Three branches by the number of selected items: none clears relations, one links the
        /// item, more than one clears relations. SetSearchFCC runs afterwards unless the pane lacks
        /// focus.
        /// </summary>
        private void HandleSelection()
        {
            try
            {
                // Selection changes while another pane has focus are ignored, so its relations are
                // not overwritten.
                if (!PaneFocus.IsFocus("Search"))
                    return;

                if (resultsList.SelectedItems.Count == 0)
                {
                    ClearRelations();
                }
                
                if (resultsList.SelectedItems.Count == 1)
                {
                    UsageTracker.AddStat(LSStats.searchItemsSelect);
                    
                    // Group rows carry a SearchGroupVM and no document, so relations are cleared
                    // for them.
                    if (((TreeNode)resultsList.SelectedItem).Tag is SearchGroupVM)
                    {
                        ClearRelations();
                        SearchGroupVM r = (SearchGroupVM)((TreeNode)resultsList.SelectedItem).Tag;
                        // The "Similar" group is filled lazily, the first time it is selected
                        // while still empty.
                        if (r.GroupName.Equals("Similar") && r.Items.Count == 0)
                        {
                            FetchSimilar();
                        }
                    }
                    else
                    {
                        TreeNode node = (TreeNode)resultsList.SelectedItems[0];
                        // The row's tag is turned into a domain object so it can be classified
                        // below.
                        object domainObject = DataHelper.GetDomainObjectFromTag(node);

                        // A shortcut pointing to a folder is treated as that folder so it opens in
                        // the browse view.
                        if (domainObject is LFile && DataShellUtils.IsFolderShortcut((LFile)domainObject))
                        {
                            domainObject = new LFolder(DataShellUtils.GetShortcut(((LFile)domainObject).Path));
                        }

                        // Deferred at Background priority; node and domainObject are captured by
                        // the closure.
                        Run(() =>
                        {
                            try
                            {
                                // Only folders, files and mails link to another pane; any other
                                // object clears the relations instead.
                                if (domainObject is LFolder || domainObject is LFile || domainObject is LMail)
                                {
                                    ((DataVM)node.Tag).IsVisited = true;

                                    // Before linking Search to a view, the other view's link is
                                    // cleared, so only one of Browse and InView stays tied.
                                    if (DataViewSync.DataToView(domainObject) == "Browse")
                                    {
                                        PaneFocus.SetRelation(null, "InView");
                                    }
                                    if (DataViewSync.DataToView(domainObject) == "InView")
                                    {
                                        PaneFocus.SetRelation(null, "Browse");
                                    }

                                    PaneFocus.SetRelation("Search", DataViewSync.DataToView(domainObject));
                                    // The tracked context keeps the row's data, so a later "Where"
                                    // can find it again through WhereInResults.
                                    Domain.Model.TrackedContext = new SearchDisplayContext((DataVM)node.Tag);
                                    Domain.Model.TrackedDocument = domainObject;
                                }
                                else
                                {
                                    ClearRelations();
                                }
                            }
                            catch (Exception ex)
                            {
                                LBB.LLog.ErrorException(ex.Message, ex);
                            }
                        }, DispatcherPriority.Background);
                    }
                }
                
                if (resultsList.SelectedItems.Count > 1)
                {
                    UsageTracker.AddStat(LSStats.searchItemsSelect);

                    // The set is built, but afterwards only relations are cleared.
                    LDocumentSet docSet = new LDocumentSet();
                    docSet.AddRange(DataHelper.GetSelectedDomainObjects(resultsList));

                    ClearRelations();
                }

                SetSearchFCC();
            }
            catch (Exception e)
            {
                LBB.LLog.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// The DataContext of the clicked element is turned into its domain object before the shell
        /// call.
        /// </summary>
        private void OpenResultItem(object o)
        {
            DataShellUtils.Open(DataHelper.GetDomainObject(o));
        }

        /// <summary>
        /// Shows the item's location through the shell.
        /// </summary>
        private void ExploreResultItem(object o)
        {
            DataShellUtils.Explore(DataHelper.GetDomainObject(o));
        }

        /// <summary>
        /// Opens the shell's properties for the item.
        /// </summary>
        private void OpenPropertiesResultItem(object o)
        {
            DataShellUtils.OpenProperties(DataHelper.GetDomainObject(o));
        }

        private void SetContextMenu()
        {
            // Loads the menu with the view models of every selected row.
            cm.SetSearchItems(DataHelper.GetSelectedVMObjects(resultsList));
        }
        #endregion

        #region where context
        private void RefreshSearchResults()
        {
            Domain.Model.LSearch.ClearCache();
            AbstractCriteria c = Domain.Model.LSearch.SearchQuery.ActiveCriteria;
            // Setting the active criteria to null and back forces the query to notice a change and
            // rerun, after the cache has been cleared; assigning the same value once may raise no
            // change.
            Domain.Model.LSearch.SearchQuery.ActiveCriteria = null;
            Domain.Model.LSearch.SearchQuery.ActiveCriteria = c;
        }

        /// <summary>
        /// Restores the saved search, links Search to Browse for folders and to InView otherwise,
        /// focuses the pane, then waits on a worker thread before highlighting.
        /// </summary>
        private void WhereInResults(object docContext)
        {
            if (docContext is SearchDisplayContext)
            {
                try
                {
                    SearchDisplayContext c = (SearchDisplayContext)docContext;
                    c.Restore();

                    if (c.Data is FolderVM)
                    {
                        PaneFocus.SetRelation("Search", "Browse");
                    }
                    else
                    {
                        PaneFocus.SetRelation("Search", "InView");
                    }

                    PaneFocus.Activate("Search");
                    PaneFocus.Focus("Search");

                    // Polls on a background thread so the UI thread stays free while results load:
                    // up to about 81 checks of IsCompleted at 100 ms each (roughly 8 seconds),
                    // then gives up and highlights whatever is present.
                    new Thread(() =>
                    {
                        try
                        {
                            // Trace: while not complete, waits goes 0, 1, 2 and so on with a 100
                            // ms sleep each time; when it reaches 81 the check 81 > 80 breaks the
                            // loop. If the results are already complete, waits stays 0 and there
                            // is no delay.
                            int waits = 0;
                            while (!resultsVM.IsCompleted)
                            {
                                if (waits++ > 80)
                                {
                                    break;
                                }

                                Thread.Sleep(100);
                            }

                            // When at least one wait happened, results were still arriving, so an
                            // extra 400 ms lets the list finish populating before the match is
                            // searched for.
                            if(waits > 0)
                                Thread.Sleep(400);

                            // Called from the worker thread; HighlightInResults marshals onto the
                            // dispatcher itself before touching resultsList.
                            HighlightInResults(c.Data);
                        }
                        catch (Exception e)
                        {
                            LBB.LLog.ErrorException(e.Message, e);
                        }
                    }) { IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = "SearchPaneHighlight" }.Start();
                }
                catch (Exception e)
                {
                    LBB.LLog.ErrorException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Scans the list's items in order and selects the first match; with no match the selection
        /// is left unchanged.
        /// </summary>
        private void HighlightInResults(DataVM data)
        {
            RunImmd(() =>
            {
                try
                {
                    foreach (TreeNode t in resultsList.Items)
                    {
                        // Rows without a DataVM tag, such as group rows, are skipped.
                        if (t.Tag is DataVM)
                        {
                            // Files and folders are matched by ColumnA and ColumnB together, so
                            // two results with the same name in different locations are told
                            // apart.
                            if (((data is FileVM) && t.Tag is FileVM) || ((data is FolderVM) && t.Tag is FolderVM))
                            {
                                if (((DataVM)t.Tag).ColumnA.Equals(data.ColumnA) && ((DataVM)t.Tag).ColumnB.Equals(data.ColumnB))
                                {
                                    resultsList.SelectedItem = t;
                                    resultsList.ScrollIntoView(t);
                                    resultsList.Focus();
                                    break;
                                }
                            }
                            if ((data is MailVM) && t.Tag is MailVM)
                            {
                                // Mail results are matched by OutlookID rather than by displayed
                                // columns, because subjects and senders can repeat.
                                if (((MailVM)t.Tag).Mail.OutlookID == ((MailVM)data).Mail.OutlookID)
                                {
                                    resultsList.SelectedItem = t;
                                    resultsList.ScrollIntoView(t);
                                    resultsList.Focus();
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LBB.LLog.ErrorException(e.Message, e);
                }
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Asks the query for similar items at Background priority; the "Similar" group then fills
        /// from the query.
        /// </summary>
        private void FetchSimilar()
        {
            RunImmd(() =>
            {
                try
                {
                    Domain.Model.LSearch.SearchQuery.FetchSimilar();
                    // Resetting TotalItems raises its change so the header and tips refresh after
                    // the similar items are fetched.
                    resultsVM.TotalItems = 0;
                }
                catch (Exception e)
                {
                    LBB.LLog.ErrorException(e.Message, e);
                }
            }, DispatcherPriority.Background);
        }
        #endregion

        #region drag drop
        private void InitDragDrop()
        {
            // The results list becomes a drag source, and this pane answers its drag calls through
            // IDragSource.
            DragDrop.DragDrop.SetIsDragSource(resultsList, true);
            DragDrop.DragDrop.SetDragHandler(resultsList, this);
        }

        /// <summary>
        /// Drags copy only; the data object carries the domain objects behind the dragged tree
        /// nodes, placed there by LDragDropManager.SetSearch.
        /// </summary>
        void IDragSource.StartDrag(DragInfo dragInfo)
        {
            dragInfo.Data = new DataObject();
            dragInfo.Effects = DragDropEffects.Copy;

            LDragDropManager.SetSearch((IDataObject)dragInfo.Data, DataHelper.GetDomainObjectsFromTreeNodes(dragInfo.SourceItems));
        }
        #endregion

        #region details
        private void InitDetails()
        {
            // This handler reruns on every filterVM property change and redraws the arrow from
            // ShowFilter.
            filterVM.PropertyChanged += filterVM_ShowFilterChanged;
        }

        void filterVM_ShowFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            // True shows the upward blue arrow and sets detailsState to 0; false shows the
            // downward orange arrow and sets it to 1.
            if (filterVM.ShowFilter)
            {
                ShowDetails();
            }
            else
            {
                HideDetails();
            }
        }

        private void detailsEx_Click(object sender, RoutedEventArgs e)
        {
            // detailsState follows which arrow is drawn: 0 after ShowDetails and 1 after
            // HideDetails, so each click flips the filter panel.
            if (detailsState == 0)
                filterVM.ShowFilter = false;
            else
                filterVM.ShowFilter = true;
        }

        private void HideDetails()
        {
            // A downward-pointing triangle sized to the 61×9 button.
            System.Windows.Shapes.Polygon poly = new System.Windows.Shapes.Polygon();
            poly.Points.Add(new Point(0, 0));
            poly.Points.Add(new Point(59, 0));
            poly.Points.Add(new Point(29, 7));
            poly.Fill = new SolidColorBrush(Colors.Orange);
            poly.StrokeThickness = 0;
            detailsEx.Content = poly;
            detailsState = 1;
        }

        /// <summary>
        /// An upward-pointing triangle on the same 59 by 7 box as HideDetails.
        /// </summary>
        private void ShowDetails()
        {
            System.Windows.Shapes.Polygon poly = new System.Windows.Shapes.Polygon();
            poly.Points.Add(new Point(29, 0));
            poly.Points.Add(new Point(0, 7));
            poly.Points.Add(new Point(59, 7));
            poly.Fill = new SolidColorBrush(Color.FromRgb(49, 106, 197));
            poly.StrokeThickness = 0;
            detailsEx.Content = poly;
            detailsState = 0;
        }
        #endregion

        #region float context
        private void ClearFCC()
        {
            // An empty list, rather than null, is sent so the float context holds no search items.
            Domain.Model.FloatContext.SetSearchItems(new List<Object>());
        }

        private void SetSearchFCC()
        {
            // Sends the view models of the selected rows; called on selection and when the pane
            // gains focus.
            Domain.Model.FloatContext.SetSearchItems(DataHelper.GetSelectedVMObjects(resultsList));
        }
        #endregion

        #region state
        /// <summary>
        /// The column width is restored at once; restoring the search and reselecting its item are
        /// deferred.
        /// </summary>
        private void RestoreState()
        {
            try
            {
                // Restores the width of the left column of the pane's content grid.
                this.ContentsGrid.ColumnDefinitions[0].Width = AppState.State.Searchpane_col0_width;

                if (AppState.State.DisplayedSearchData != null)
                {                
                    // Restoring is deferred to Background priority so it runs after construction
                    // has finished.
                    Run(() =>
                    {
                        try
                        {
                            // Rebuilds the search that was displayed; WhereInResults then waits
                            // for it to finish loading before selecting the saved object.
                            AppState.State.DisplayedSearchData.Restore();
                            // The result selected when the program closed is selected again, as
                            // "Where" does, once the restored search has found it.
                            if (AppState.State.SearchSelectedObject != null)
                                WhereInResults(new SearchDisplayContext(DataHelper.GetDataVM(AppState.State.SearchSelectedObject)));
                        }
                        catch (Exception e)
                        {
                            LBB.LLog.ErrorException(e.Message, e);
                        }
                    }, DispatcherPriority.Background);
                }
            }
            catch (Exception e)
            {
                LBB.LLog.ErrorException(e.Message, e);
            }
        }
        
        /// <summary>
        /// Saves the left column width, a snapshot of the displayed search and, while the pane is
        /// primary, the selected object.
        /// </summary>
        internal void SaveState()
        {
            try
            {
                // Saved first, in the outer try, so a failure below does not lose it.
                AppState.State.Searchpane_col0_width = this.ContentsGrid.ColumnDefinitions[0].Width;

                try
                {
                    // If building the snapshot throws, null is stored so RestoreState skips
                    // restoring it.
                    AppState.State.DisplayedSearchData = new DisplayedSearchData();
                }
                catch 
                {
                    AppState.State.DisplayedSearchData = null;
                }

                // A selected object is saved only while this pane is primary; otherwise it is
                // cleared.
                if (this.PaneFocus.IsPrimary)
                {
                    // A group row or an empty selection saves nothing, leaving any earlier
                    // SearchSelectedObject in place.
                    if (resultsList.SelectedItem != null && resultsList.SelectedItem is TreeNode && ((TreeNode)resultsList.SelectedItem).Tag is DataVM)
                    {
                        DataVM vm = (DataVM)((TreeNode)resultsList.SelectedItem).Tag;
                        AppState.State.SearchSelectedObject = vm.DomainItem;
                    }
                }
                else
                {
                    AppState.State.SearchSelectedObject = null;
                }
            }
            catch (Exception e)
            {
                LBB.LLog.ErrorException(e.Message, e);
            }
        }
        #endregion
    }
}
