/*
 * Lets the user browse organiser groups in a WPF pane: a tree of groups on the left, and a results
 * list on the right showing a breadcrumb path group and the current group's items, with back and
 * forward history. Tree clicks, list double clicks, icon clicks, the Return key and history steps
 * all end in SetGroup. SetGroup records history, selects the tree node, points the results model
 * at the group and rebuilds the two slots of finalRes on the dispatcher. List selections are
 * written into the current history entry by HandleSelection, which passes a single file, mail or
 * folder to the virtual TrackSelection. Header column widths are kept in step with a shared
 * DataVMColumns object, and several boolean flags stop the handlers from re-entering each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.IO;
using Microsoft.Win32;
using System.Windows.Media;
using Evratra.Secretary.TreeListView;
using Evratra.Secretary.TreeListView.Tree;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.UTMod;
using Evratra.Secretary.Organise;
using Evratra.Secretary.Common;
using System.Windows.Threading;

namespace Evratra.Secretary.App
{
    public partial class ShellOrganiserPane : Pane
    {
        // Model
        private HistoryVM<OrgHistory> history;

        // UI models

        DataVM emptyColVM = new EmptyVM();
        /// <summary>
        /// Always holds two slots once loaded: index 0 is the breadcrumb path group and index 1 the
        /// current group's items. It is the source given to OrgResultsVM, and SetGroup replaces
        /// slot 0 and removes and re-adds slot 1.
        /// </summary>
        ObservableCollection<Object> finalRes = new ObservableCollection<object> { new VisualGroupVM(), new VisualGroupVM() };
        /// <summary>
        /// Source of the left tree; its Root is what an empty-space click in the tree navigates to.
        /// </summary>
        private protected OrgTreeVM orgTreeVM;
        /// <summary>
        /// Breadcrumb model for the current group; it is disposed and rebuilt on every navigation
        /// that is not started from a breadcrumb click.
        /// </summary>
        OrgPathVM orgPathVM;

        // Tracked state
        private bool pathInternalLoad = false;
        /// <summary>
        /// Group last passed to SetGroup; passing the same group again returns early, so no
        /// duplicate history entry is made.
        /// </summary>
        private protected OrgGroupVM currentGroup;
        /// <summary>
        /// True while SetGroup updates the tree and the model, so HandleSelection does not
        /// overwrite the history entry's selected IDs with selection changes caused by navigation.
        /// </summary>
        private bool ignoreSelChange = false;
        /// <summary>
        /// True while resultsList_SelectionChanged strips path items from a multi-selection, so the
        /// SelectionChanged events raised by that removal return at once.
        /// </summary>
        private bool internalignoreSelChange = false;
        /// <summary>
        /// True while ReSelect restores a history entry's selection; HandleSelection then still
        /// records the IDs but stops before tracking a document.
        /// </summary>
        private bool reselecting = false;


        /// <summary>
        /// Public entry point; passes popup = true, so the fixed focused frame is set up.
        /// </summary>
        public ShellOrganiserPane()
            : this(true)
        {
        }

        /// <summary>
        /// The shell's popup keeps a fixed, always active frame; the main pane (OrganiserPane) takes
        /// part in the pane focus instead.
        /// </summary>
        private protected ShellOrganiserPane(bool popup)
        {
            // Any exception during setup is logged and swallowed, so the pane can be left only
            // partly initialised.
            try
            {
                InitializeComponent();

                InitModel();

                // History must exist before anything calls SetGroup, which adds entries to it;
                // InitResultsList sets the OrgResultsVM model that SetGroup and the mouse handlers
                // cast resultsList.Model to.
                InitHistory();
                InitGroupsTree();
                InitColumns();
                InitResultsList();
                if (popup)
                    InitFixedFocusedPane();
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }


        private void InitModel()
        {
        }


        /// <summary>
        /// Navigates to grpvm and records it as a new history entry.
        /// </summary>
        internal void SetGroup(OrgGroupVM grpvm)
        {
            SetGroup(grpvm, true);
        }

        /// <summary>
        /// Shared navigation step; toHistory is false only when replaying an existing history
        /// entry, so replaying does not push a new one.
        /// </summary>
        private void SetGroup(OrgGroupVM grpvm, bool toHistory)
        {
            try
            {
                if (currentGroup == grpvm)
                    return;

                // Selecting the tree node and changing the model can raise selection events; this
                // flag keeps those from being recorded as user selections.
                ignoreSelChange = true;

                if (toHistory)
                    history.Add(new OrgHistory(grpvm));

                SelectTreeViewItem(grpvm.ID);

                // Copied into a local so the delegate sees the value at call time, because
                // resultsList_SelectionChanged resets pathInternalLoad right after SetGroup
                // returns.
                bool pathLoad = pathInternalLoad;

                // The results model's Group is also read by resultsList_MouseDown and
                // WhereInResults to learn what is shown.
                currentGroup = grpvm;
                ((OrgResultsVM)resultsList.Model).Group = currentGroup;

                ADelegate ad = delegate()
                {
                    try
                    {
                        // On a breadcrumb click the existing path is kept, so the bold and gray
                        // styling set in resultsList_SelectionChanged survives; otherwise a new
                        // OrgPathVM is built for grpvm.
                        if (!pathLoad)
                        {
                            VisualGroupVM pathGroup = new VisualGroupVM();

                            if (orgPathVM != null)
                                orgPathVM.Dispose();

                            orgPathVM = new OrgPathVM(grpvm);
                            pathGroup.Items = orgPathVM.Col;
                            finalRes[0] = pathGroup;
                        }

                        VisualGroupVM itemsGroup = new VisualGroupVM();
                        itemsGroup.Items = grpvm.AllItems;
                        // Slot 1 is removed and re-added rather than assigned; the Count check
                        // only guards against slot 1 being absent.
                        if (finalRes.Count > 1)
                            finalRes.RemoveAt(1);
                        finalRes.Add(itemsGroup);

                        if (!pathLoad)
                        {
                            // A fresh navigation starts the list at the top; a breadcrumb load
                            // keeps the current scroll position.
                            resultsList.ScrollToOrigin();
                        }

                        // After a breadcrumb load, the selected row is refocused once layout has
                        // run (Loaded priority), so keyboard focus stays on the clicked crumb.
                        if (pathLoad)
                        {
                            ADelegate refocus = delegate()
                            {
                                try
                                {
                                    resultsList.RefocusSelected();
                                }
                                catch (Exception ex)
                                {
                                    LLog.ErrorException(ex.Message, ex);
                                }
                            };
                            base.RunImmd(refocus, DispatcherPriority.Loaded);
                        }
                    }
                    catch (Exception e)
                    {
                        LLog.ErrorException(e.Message, e);
                    }
                };

                // Breadcrumb loads are queued at Send, the highest dispatcher priority; other
                // loads use Background, below input and rendering.
                if (pathLoad)
                    base.Run(ad, DispatcherPriority.Send);
                else
                    base.Run(ad, DispatcherPriority.Background);

                ignoreSelChange = false;
            }
            catch
            {
                ignoreSelChange = true;
            }
        }

        /// <summary>
        /// Appends a link from parent to child, then recurses depth-first into child's items when
        /// child is a group. Example: parent P, group G holding item a and subgroup S holding b
        /// gives (P,G), (G,a), (G,S), (S,b).
        /// </summary>
        private void GetOrgLinks(List<OrgLink> links, OrgItem parent, OrgItem child)
        {
            links.Add(new OrgLink(parent, child, true));
            if (child.Type == OrgType.Group)
            {
                foreach (OrgItem subChild in child.Items)
                {
                    GetOrgLinks(links, child, subChild);
                }
            }
        }



        #region History

        /// <summary>
        /// Back and forward buttons take the history model as their DataContext, so their bindings
        /// follow its state.
        /// </summary>
        private void InitHistory()
        {
            this.history = new HistoryVM<OrgHistory>();

            btnBack.DataContext = history;
            btnForward.DataContext = history;
        }
        /// <summary>
        /// Records a usage statistic, then steps back.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.orgBack);
            HistoryBack();
        }
        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.orgForward);
            HistoryForward();
        }
        /// <summary>
        /// Steps back, and if that entry's group can no longer be shown, steps forward again so the
        /// position is unchanged.
        /// </summary>
        private void HistoryBack()
        {
            history.Back();
            if (!SetToCurrentHistory())
                history.Forward();
        }
        /// <summary>
        /// Mirror of HistoryBack: an entry that cannot be shown is undone by stepping back.
        /// </summary>
        private void HistoryForward()
        {
            history.Forward();
            if (!SetToCurrentHistory())
                history.Back();
        }
        /// <summary>
        /// Shows the current entry's group and returns true only if the group is set and is either
        /// ID 0 or still exists and HasHoldingParents. Example: an entry for a group that has since
        /// been removed fails Exists, returns false, and the caller reverses its step.
        /// </summary>
        private bool SetToCurrentHistory()
        {
            if (history.GetCurrent().Group != null)
            {
                int gid = history.GetCurrent().Group.ID;
                if (gid == 0 || (OrgItem.Exists(gid) && OrgItem.Get(gid).HasHoldingParents()))
                {
                    // SetGroup is passed false so replaying does not add a new entry; ReSelect
                    // then restores the selection saved in that entry.
                    SetGroup(history.GetCurrent().Group, false);

                    ReSelect(history.GetCurrent().Selected);

                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        #endregion

        #region Groups Tree

        private void InitGroupsTree()
        {
            orgTreeVM = new OrgTreeVM();
            this.groupsView.DataContext = orgTreeVM;
            this.groupsView.ItemsSource = orgTreeVM.Groups;
        }

        private void groupsView_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Finds the tree item under the mouse by hit-testing and walking up Parent, or
        /// TemplatedParent where Parent is null, until a TreeViewItem, the TreeView itself, or a
        /// non-FrameworkElement is reached.
        /// </summary>
        private void groupsView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem selected = null;

            TreeView treeView = (TreeView)sender;

            // If right button was pressed and the mouse was over of a tree item, do not pop-up menu for treeView (if any) else, process as normal...
            //
            // Get the mouse position. 
            Point p = e.GetPosition(treeView);

            // Testing for original source.
            IInputElement input = treeView.InputHitTest(p);
            // Stops at the TreeView, at a null parent, at a TreeViewItem, or at an element that is
            // not a FrameworkElement.
            while (!(input is TreeView) && (input != null))
            {
                if (input is TreeViewItem)
                    break;
                else if (input is FrameworkElement)
                {
                    FrameworkElement fe = (FrameworkElement)input;
                    input = (IInputElement)(fe.Parent ?? fe.TemplatedParent);
                }
                else
                    break;
            }

            if (input is TreeViewItem)
                selected = input as TreeViewItem;

            // Disable context menu if right button clicked on a tree item.
            if ((e.ChangedButton == MouseButton.Right) && (selected != null))
                e.Handled = true;

            // Clicking an item that is already selected raises no SelectedItemChanged, so the
            // group is opened here directly, for example to go back to it after browsing elsewhere
            // in the list.
            if (selected != null && selected.IsSelected && selected.DataContext is OrgGroupVM)
            {
                OrgGroupVM gvm = (OrgGroupVM)groupsView.SelectedItem;
                SetGroup(gvm);

                resultsList.ScrollToOrigin();
            }

            if (selected != null)
                selected.Focus();
        }

        /// <summary>
        /// A click on empty tree space (a Grid or ScrollViewer as source) clears the tree
        /// selection, moves focus there and navigates to the root group with a history entry.
        /// </summary>
        private void groupsView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Grid || e.OriginalSource is ScrollViewer)
            {
                EvratraTreeViewItem selected = groupsView.ContainerFromItem(groupsView.SelectedItem) as EvratraTreeViewItem;
                if (selected != null)
                {
                    selected.IsSelected = false;
                    groupsView.Focus();
                }

                if (e.OriginalSource is Grid)
                {
                    ((Grid)e.OriginalSource).Focus();
                }

                if (e.OriginalSource is ScrollViewer)
                {
                    ((ScrollViewer)e.OriginalSource).Focus();
                }

                SetGroup(orgTreeVM.Root, true);
            }
        }

        /// <summary>
        /// Acts only when the tree, or the selected item's container, has focus; selection changes
        /// made without focus, such as those from SelectTreeViewItem during SetGroup, are ignored
        /// so SetGroup is not re-entered.
        /// </summary>
        private void groupsView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem tvi = groupsView.ContainerFromItem(groupsView.SelectedItem);
            if (!groupsView.IsFocused && (groupsView.SelectedItem == null || tvi == null || !tvi.IsFocused))
                return;

            if (e.OldValue != e.NewValue && groupsView.SelectedItem is OrgGroupVM)
            {
                OrgGroupVM gvm = (OrgGroupVM)groupsView.SelectedItem;

                // The three special groups each have their own usage statistic; every other group
                // shares one.
                if (gvm.OrgItem == Domain.Model.LOrganise.InSight)
                {
                    UsageTracker.AddStat(LSStats.orgItemsLeftViewInSight);
                }
                else if (gvm.OrgItem == Domain.Model.LOrganise.Interesting)
                {
                    UsageTracker.AddStat(LSStats.orgItemsLeftViewInteresting);
                }
                else if (gvm.OrgItem == Domain.Model.LOrganise.Important)
                {
                    UsageTracker.AddStat(LSStats.orgItemsLeftViewImportant);
                }
                else
                {
                    UsageTracker.AddStat(LSStats.orgItemsLeftViewGroup);
                }

                SetGroup(gvm);

                resultsList.ScrollToOrigin();
            }

        }

        /// <summary>
        /// Tree selection is driven through the view model by group ID, not by container.
        /// </summary>
        private void SelectTreeViewItem(int id)
        {
            orgTreeVM.SelectGroup(id);
        }

        /// <summary>
        /// Deselects the current tree item and focuses the tree; returns quietly if nothing is
        /// selected or no container exists yet.
        /// </summary>
        private void ClearGroupsViewSelection()
        {
            try
            {
                if (groupsView.SelectedItem == null)
                    return;

                EvratraTreeViewItem selected = groupsView.ContainerFromItem(groupsView.SelectedItem) as EvratraTreeViewItem;

                if (selected == null)
                    return;

                selected.IsSelected = false;

                groupsView.Focus();
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        #endregion

        #region Columns

        bool syncingColsFromVis = false;
        bool syncingVisFromCols = false;


        /// <summary>
        /// Header grid columns 2, 4 and 6 hold the three column widths. They are seeded from
        /// emptyColVM, whose Columns object is shared column state, and later changes arrive
        /// through ColumnsSet.
        /// </summary>
        private void InitColumns()
        {
            Headers.DataContext = emptyColVM;

            // Set Visual + Col B
            Headers.ColumnDefinitions[2].Width = new GridLength(emptyColVM.Columns.ColumnAAddIconWidth);
            Headers.ColumnDefinitions[4].Width = new GridLength(emptyColVM.Columns.ColumnBWidth);
            Headers.ColumnDefinitions[6].Width = new GridLength(emptyColVM.Columns.ColumnCWidth);

            emptyColVM.Columns.ColumnsSet += Columns_ColumnsSet;
        }


        private void Columns_ColumnsSet()
        {
            SyncVisualFromColumns();
        }

        /// <summary>
        /// Any header resize writes the new widths back into the shared column model.
        /// </summary>
        private void Columns_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SyncColumnsFromVisual();
        }


        /// <summary>
        /// Only horizontal scrolling matters; the header is scrolled to the same offset so it stays
        /// aligned with the list.
        /// </summary>
        private void resultsList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.HorizontalChange != 0)
                SyncColumnsWithHorizontalScroll(e.HorizontalOffset);
        }


        /// <summary>
        /// Applies widths only when all three are positive, and writes only a width that differs
        /// from the current ActualWidth, so an unchanged model causes no relayout and no
        /// SizeChanged loop back into SyncColumnsFromVisual.
        /// </summary>
        private void SyncVisualFromColumns()
        {
            DataVMColumns cs = emptyColVM.Columns;

            if (cs.ColumnAAddIconWidth > 0 && cs.ColumnBWidth > 0 && cs.ColumnCWidth > 0)
            {
                if (Headers.ColumnDefinitions[2].ActualWidth != cs.ColumnAAddIconWidth)
                    Headers.ColumnDefinitions[2].Width = new GridLength(cs.ColumnAAddIconWidth);
                if (Headers.ColumnDefinitions[4].ActualWidth != cs.ColumnBWidth)
                    Headers.ColumnDefinitions[4].Width = new GridLength(cs.ColumnBWidth);
                if (Headers.ColumnDefinitions[6].ActualWidth != cs.ColumnCWidth)
                    Headers.ColumnDefinitions[6].Width = new GridLength(cs.ColumnCWidth);
            }
        }

        /// <summary>
        /// The ColumnA model width excludes its icon, and widths are truncated to int. Example: cA
        /// at 220.6 with a 20-pixel icon stores 200.
        /// </summary>
        private void SyncColumnsFromVisual()
        {
            emptyColVM.Columns.ColumnAWidth = (int)cA.ActualWidth - emptyColVM.Columns.ColumnAIconWidth;
            emptyColVM.Columns.ColumnBWidth = (int)cB.ActualWidth;
            emptyColVM.Columns.ColumnCWidth = (int)cC.ActualWidth;
        }

        private void SyncColumnsWithHorizontalScroll(double hOffset)
        {
            ColScroll.ScrollToHorizontalOffset(hOffset);
        }

        #endregion

        #region List View

        private void InitResultsList()
        {
            resultsList.Model = new OrgResultsVM(finalRes);
        }

        /// <summary>
        /// Keeps path crumbs and ordinary items from sharing a multi-selection, restyles the
        /// breadcrumb when a crumb is chosen, navigates to it, and then records the selection
        /// through HandleSelection.
        /// </summary>
        private void resultsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (internalignoreSelChange)
                return;

            // If internal (or empty), takeoff selected and adjust items' bold and gray
            if (e.AddedItems.Count > 0)
            {
                // The last added item is the one acted on; with several rows selected,
                // SelectedItem, the first of the selection, is used instead.
                TreeNode added = (TreeNode)e.AddedItems[e.AddedItems.Count - 1];
                if (resultsList.SelectedItems.Count > 1)
                {
                    added = (TreeNode)resultsList.SelectedItem;
                    if (!(added.Tag is OrgGroupPathVM))
                    {
                        UsageTracker.AddStat(LSStats.orgItemsRightSelect);
                    }

                    // Remove all internal selected (if the first selected or added item is internal)
                    bool pathFirst = false;
                    // Both loops look only at the first element: pathFirst becomes true if the
                    // first selected or the first added node is a path crumb.
                    foreach (TreeNode node in resultsList.SelectedItems)
                    {
                        if (!(node.Tag is OrgGroupPathVM))
                            break;
                        pathFirst = true;
                        break;
                    }
                    foreach (TreeNode node in e.AddedItems)
                    {
                        if (!(node.Tag is OrgGroupPathVM))
                            break;
                        pathFirst = true;
                        break;
                    }
                    if (pathFirst)
                    {
                        internalignoreSelChange = true;
                        // Walks backwards so RemoveAt does not shift indices not yet visited.
                        for (int i = resultsList.SelectedItems.Count - 1; i >= 0; i--)
                        {
                            TreeNode node = (TreeNode)resultsList.SelectedItems[i];
                            if (node.Tag is OrgGroupPathVM)
                                resultsList.SelectedItems.RemoveAt(i);
                        }
                        internalignoreSelChange = false;
                    }
                    resultsList.RefocusSelected();
                }
                else
                {
                    if (!(added.Tag is OrgGroupPathVM))
                    {
                        UsageTracker.AddStat(LSStats.orgItemsRightSelect);
                    }
                }

                if (added.Tag is OrgGroupPathVM) // If path item, show bold and gray
                {
                    UsageTracker.AddStat(LSStats.orgItemsPathRightSelect);

                    pathInternalLoad = true;

                    OrgGroupPathVM ogpvm = (OrgGroupPathVM)added.Tag;

                    ObservableCollection<object> col = ((VisualGroupVM)finalRes[0]).Items;
                    // Position of the clicked crumb in the breadcrumb. Example: path [Root, A, B,
                    // C] with A clicked gives index 1: Root regular, A bold, B gray with indent 0,
                    // C gray with indent 1.
                    int index = col.IndexOf(ogpvm);

                    // Set all items on the left to not bold
                    for (int i = 0; i < index; i++)
                    {
                        OrgGroupPathVM prev = (OrgGroupPathVM)col[i];
                        prev.Gray = false;
                        prev.FontWeight = FontWeights.Regular;
                        prev.SpaceIndent = 0;
                    }
                    ogpvm.Gray = false;
                    ogpvm.FontWeight = FontWeights.Bold;
                    ogpvm.SpaceIndent = 0;
                    // Set all items on the right to gray and not bold
                    for (int i = index + 1; i < col.Count; i++)
                    {
                        OrgGroupPathVM after = (OrgGroupPathVM)col[i];
                        after.Gray = true;
                        after.FontWeight = FontWeights.Regular;
                        after.SpaceIndent = i - index - 1;
                    }

                    // When a crumb follows the clicked one, the child group matching the next
                    // crumb's ID is marked gray among the clicked crumb's Groups, and any other
                    // gray child is cleared.
                    if (index < col.Count - 1)
                    {
                        foreach (OrgGroupVM ogvm in ogpvm.Groups)
                        {
                            if (ogvm.ID == ((OrgGroupPathVM)col[index + 1]).ID)
                            {
                                ogvm.IsGray = true;
                            }
                            else if (ogvm.IsGray)
                                ogvm.IsGray = false;
                        }
                    }

                    // pathInternalLoad is true here, so SetGroup keeps this breadcrumb instead of
                    // rebuilding it; the flag is reset right after SetGroup returns.
                    SetGroup(ogpvm);

                    pathInternalLoad = false;
                }
            }

            // Runs for every change that gets this far, including deselection, so the history
            // entry always mirrors the current list selection.
            HandleSelection();
        }

        /// <summary>
        /// A click on empty list space clears the selection, moves keyboard focus off the list and
        /// publishes the shown group to the float context, using a new group for the system root
        /// when no group has been loaded yet.
        /// </summary>
        private void resultsList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Grid)
            {
                resultsList.SelectedItems.Clear();
                Keyboard.Focus(PaneFocus.DeFocusElement);

                // Be certain than initialization is done
                OrgGroupVM grp = null;
                if (((OrgResultsVM)resultsList.Model).Group != null)
                {
                    grp = ((OrgResultsVM)resultsList.Model).Group;
                }
                else
                {
                    grp = new OrgGroupVM(Domain.Model.LOrganise.SystemRoot.ID);
                }

                Domain.Model.FloatContext.SetOrganiserItems(new List<Object> { grp });
            }
        }

        /// <summary>
        /// A double click acts by the Name of the element clicked: ColumnA opens a group or item,
        /// ColumnB explores, ColumnC shows properties, and elsewhere a node or data context holding
        /// a group navigates to it.
        /// </summary>
        private void resultsList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Double clicking, open item... something...
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2 && e.OriginalSource is FrameworkElement)
            {
                UsageTracker.AddStat(LSStats.orgItemsRightOpen);
                string colname = ((FrameworkElement)e.OriginalSource).Name;
                object data = ((FrameworkElement)e.OriginalSource).DataContext;
                if (colname == "ColumnA")
                {
                    if (data is OrgGroupVM && !(data is OrgGroupPathVM))
                    {
                        // Before leaving, the current history entry records the group about to be
                        // opened as its selection, so stepping back reselects it.
                        history.GetCurrent().Selected.Clear();
                        history.GetCurrent().Selected.Add(((OrgGroupVM)data).OrgItem.ID);

                        SetGroup((OrgGroupVM)data);
                    }
                    else
                    {
                        OpenResultItem(data);
                    }
                }
                else if (colname == "ColumnB")
                {
                    ExploreResultItem(data);
                }
                else if (colname == "ColumnC")
                {
                    OpenPropertiesResultItem(data);
                }
                else if (data is TreeNode && ((TreeNode)data).Tag is OrgGroupVM)
                {
                    // Path crumbs are not written into history as a selection; only real groups
                    // are.
                    if (!(((TreeNode)data).Tag is OrgGroupPathVM))
                    {
                        history.GetCurrent().Selected.Clear();
                        history.GetCurrent().Selected.Add(((OrgGroupVM)((TreeNode)data).Tag).OrgItem.ID);
                    }
                    OrgGroupVM tempOrgGroupVM = (OrgGroupVM)((TreeNode)data).Tag;
                    if (tempOrgGroupVM.OrgItem == Domain.Model.LOrganise.InSight)
                    {
                        UsageTracker.AddStat(LSStats.orgItemsLeftViewInSight);
                    }
                    else if (tempOrgGroupVM.OrgItem == Domain.Model.LOrganise.Interesting)
                    {
                        UsageTracker.AddStat(LSStats.orgItemsLeftViewInteresting);
                    }
                    else if (tempOrgGroupVM.OrgItem == Domain.Model.LOrganise.Important)
                    {
                        UsageTracker.AddStat(LSStats.orgItemsLeftViewImportant);
                    }
                    else
                    {
                        UsageTracker.AddStat(LSStats.orgItemsLeftViewGroup);
                    }
                    SetGroup((OrgGroupVM)((TreeNode)data).Tag);
                }
                else if (data is OrgGroupVM && !(data is OrgGroupPathVM))
                {
                    history.GetCurrent().Selected.Clear();
                    history.GetCurrent().Selected.Add(((OrgGroupVM)data).OrgItem.ID);
                    OrgGroupVM tempOrgGroupVM = (OrgGroupVM)data;
                    if (tempOrgGroupVM.OrgItem == Domain.Model.LOrganise.InSight)
                    {
                        UsageTracker.AddStat(LSStats.orgItemsLeftViewInSight);
                    }
                    else if (tempOrgGroupVM.OrgItem == Domain.Model.LOrganise.Interesting)
                    {
                        UsageTracker.AddStat(LSStats.orgItemsLeftViewInteresting);
                    }
                    else if (tempOrgGroupVM.OrgItem == Domain.Model.LOrganise.Important)
                    {
                        UsageTracker.AddStat(LSStats.orgItemsLeftViewImportant);
                    }
                    else
                    {
                        UsageTracker.AddStat(LSStats.orgItemsLeftViewGroup);
                    }
                    SetGroup((OrgGroupVM)data);
                }
            }

            // A single click on an element named with the ColumnIcon prefix opens its group; a
            // click on the row already selected re-runs HandleSelection, since SelectionChanged
            // does not fire for it.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1 && e.OriginalSource is FrameworkElement)
            {
                string colname = ((FrameworkElement)e.OriginalSource).Name;
                object data = ((FrameworkElement)e.OriginalSource).DataContext;

                if (colname.StartsWith("ColumnIcon") && data is OrgGroupVM)
                {
                    history.GetCurrent().Selected.Clear();
                    history.GetCurrent().Selected.Add(((OrgGroupVM)data).ID);

                    SetGroup((OrgGroupVM)data);
                }
                else
                {
                    if (resultsList.SelectedItem != null && ((TreeNode)resultsList.SelectedItem == data || ((TreeNode)resultsList.SelectedItem).Tag == data))
                    {
                        HandleSelection();
                    }
                }
            }
        }

        /// <summary>
        /// Return opens the selected row when it holds a group; other rows are left alone.
        /// </summary>
        private void resultsList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && resultsList.SelectedItem != null)
            {
                if (((TreeNode)resultsList.SelectedItem).Tag is OrgGroupVM)
                    SetGroup((OrgGroupVM)((TreeNode)resultsList.SelectedItem).Tag);
            }
        }


        /// <summary>
        /// Records the selected IDs into the current history entry, then for a single selection
        /// refreshes the item, clears its newly-added mark for the current group and queues
        /// TrackSelection for a file, mail or folder; several selected rows send TrackSelection two
        /// nulls.
        /// </summary>
        private void HandleSelection()
        {
            try
            {
                // Internal
                if (!ignoreSelChange)
                {
                    history.GetCurrent().Selected.Clear();
                    foreach (TreeNode node in resultsList.SelectedItems)
                    {
                        if (node.Tag is DataVM)
                            history.GetCurrent().Selected.Add(((DataVM)node.Tag).OrgItem.ID);
                        else if (node.Tag is OrgGroupVM)
                            history.GetCurrent().Selected.Add(((OrgGroupVM)node.Tag).ID);
                    }

                    if (reselecting)
                        return;

                    if (resultsList.SelectedItems.Count == 1)
                    {
                        ADelegate ad = null;

                        TreeNode node = (TreeNode)resultsList.SelectedItems[0];
                        // A DataVM tag's own OrgItem takes precedence over what DataHelper finds
                        // for the tag.
                        OrgItem oi = DataHelper.GetOrgItem(node.Tag);

                        if (node.Tag is DataVM)
                            oi = ((DataVM)node.Tag).OrgItem;

                        DataHelper.UpdateOrgItem(oi);

                        object dob = DataHelper.GetDomainObjectFromTag(node);

                        if (oi != null)
                        {
                            OrgAdded.UnsetNewlyAdded(currentGroup.ID, oi.ID);
                        }

                        // If shortcut to Folder, show folder (not shortcut)
                        if (dob is LFile && DataShellUtils.IsFolderShortcut((LFile)dob))
                        {
                            dob = new LFolder(DataShellUtils.GetShortcut(((LFile)dob).Path));
                        }
                        if (dob is LFile || dob is LMail || dob is LFolder)
                        {
                            if (ad == null)
                            {
                                ad = delegate()
                                {
                                    try
                                    {
                                        // Existence is checked when the queued delegate runs:
                                        // files and folders must still be on disk, while mail
                                        // always passes.
                                        if ((dob is LFile && File.Exists(((LFile)dob).Path)) || (dob is LFolder && Directory.Exists(((LFolder)dob).Path)) || dob is LMail)
                                        {
                                            OrgItem parent = ((DataVM)node.Tag).OrgParent;
                                            if (parent != null && oi != null)
                                            {
                                                TrackSelection(new OrganiserDisplayContext(parent.ID, oi.ID), dob);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        LLog.ErrorException(e.Message, e);
                                    }
                                };
                            }
                            base.RunImmd(ad,  DispatcherPriority.Background);
                        }
                    }
                    // With several rows selected, TrackSelection gets null context and document.
                    if (resultsList.SelectedItems.Count > 1)
                    {
                        LDocumentSet lds = new LDocumentSet();
                        lds.AddRange(DataHelper.GetSelectedDomainObjects(this.resultsList));
                        TrackSelection(null, null);
                    }
                }
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        /// <summary>
        /// A single document selected in a group (its context and itself), or null for several. The
        /// popup leaves the tracked document alone.
        /// </summary>
        private protected virtual void TrackSelection(OrganiserDisplayContext context, object document)
        {
        }

        /// <summary>
        /// Each of these three resolves the row's domain object through DataHelper and hands it to
        /// the matching DataShellUtils action.
        /// </summary>
        private void OpenResultItem(object o)
        {
            DataShellUtils.Open(DataHelper.GetDomainObject(o));
        }
        private void ExploreResultItem(object o)
        {
            DataShellUtils.Explore(DataHelper.GetDomainObject(o));
        }
        private void OpenPropertiesResultItem(object o)
        {
            DataShellUtils.OpenProperties(DataHelper.GetDomainObject(o));
        }

        private void SetContextMenu()
        {
        }

        #endregion

        private void Highlight(int itemID)
        {
            Highlight(itemID, true);
        }

        /// <summary>
        /// Queued at ContextIdle, which is lower than Background and Send, so it runs after
        /// SetGroup's queued delegate has refilled the list; every row whose item or group ID is in
        /// ids is added to the selection.
        /// </summary>
        private void ReSelect(List<int> ids)
        {
            ADelegate ad = delegate()
            {
                try
                {
                    // Set reselecting to true
                    reselecting = true;

                    foreach (TreeNode node in resultsList.Items)
                    {
                        if (node.Tag is DataVM && ids.Contains(((DataVM)node.Tag).OrgItem.ID))
                        {
                            resultsList.SelectedItems.Add(node);
                        }
                        else if (node.Tag is OrgGroupVM && ids.Contains(((OrgGroupVM)node.Tag).ID))
                        {
                            resultsList.SelectedItems.Add(node);
                        }
                    }

                    // Finished reselecting
                    reselecting = false;
                }
                catch (Exception e)
                {
                    LLog.ErrorException(e.Message, e);
                }
            };
            base.RunImmd(ad, DispatcherPriority.ContextIdle);
        }
        /// <summary>
        /// Negative IDs do nothing. Otherwise, at Background priority, the first row whose item or
        /// group ID matches is scrolled into view, and when focus is true it is also selected and
        /// the list focused.
        /// </summary>
        private void Highlight(int itemID, bool focus)
        {
            ADelegate ad = null;
            if (itemID >= 0)
            {
                if (ad == null)
                {
                    ad = delegate()
                    {
                        try
                        {
                            foreach (TreeNode node in resultsList.Items)
                            {
                                if (node.Tag is DataVM && ((DataVM)node.Tag).OrgItem.ID == itemID)
                                {
                                    if (focus)
                                        resultsList.SelectedItem = node;

                                    resultsList.ScrollIntoView(node);

                                    if (focus)
                                        resultsList.Focus();

                                    break;
                                }
                                else if (node.Tag is OrgGroupVM && ((OrgGroupVM)node.Tag).ID == itemID)
                                {
                                    if (focus)
                                        resultsList.SelectedItem = node;

                                    resultsList.ScrollIntoView(node);

                                    if (focus)
                                        resultsList.Focus();

                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LLog.ErrorException(e.Message, e);
                        }
                    };
                }
                base.RunImmd(ad, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Shows an OrganiserDisplayContext in the list: opens its parent group if a different
        /// group is shown, then highlights the item. The group is built with the parent's first
        /// parent; any exception, such as a parent with no parents, ends the call silently.
        /// </summary>
        internal void WhereInResults(Object docContext)
        {
            if (docContext is OrganiserDisplayContext)
            {
                try
                {
                    OrganiserDisplayContext odc = (OrganiserDisplayContext)docContext;
				    OrgItem parent = OrgItem.Get(odc.ParentID);
				    List<OrgItem> grandParents = parent.GetParents();
				    OrgGroupVM group = new OrgGroupVM(odc.ParentID, grandParents[0].ID);
                    // Compared by ID, not by instance, because group is newly built and would
                    // never be the same object as the shown group.
                    if (((OrgResultsVM)resultsList.Model).Group == null || ((OrgResultsVM)resultsList.Model).Group.OrgItem.ID != odc.ParentID)
                    {
				        SetGroup(group);
                    }

                    if (odc.ItemID >= 0)
                    {
                        OrgItem oi = OrgItem.Get(odc.ItemID);
                    }

                    // Highlight skips a negative ItemID, so a context naming only a group just
                    // navigates.
                    this.Highlight(odc.ItemID);
                }
                catch
                { }
            }
        }
    }
}
