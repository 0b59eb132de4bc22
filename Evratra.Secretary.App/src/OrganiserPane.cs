using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.DragDrop;
using Evratra.Secretary.Organise;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The main window's Work Organiser: the shell popup's organiser pane taking part in the pane
    /// focus ("Organiser"), with undo and redo of organiser changes, drag and drop, the context
    /// menu, "Where" from the other panes, the tracked document and the state kept between runs.
    /// </summary>
    public class OrganiserPane : ShellOrganiserPane, IDropTarget, IDragSource
    {
        private CommonContext cm = new CommonContext();

        public OrganiserPane()
            : base(false)
        {
            InitFunctionPane();
            CreatePaneFocus("Organiser");
            PaneFocus.State.PropertyChanged += FocusState_PropertyChanged;

            Domain.Model.WhereEvent += WhereInResults;

            AddActionButton("Undo", GlobalOrgAction.Instance.us, Undo_Click);
            AddActionButton("Redo", GlobalOrgAction.Instance.rs, Redo_Click);

            DragDrop.DragDrop.SetIsDragSource(resultsList, true);
            DragDrop.DragDrop.SetIsDropTarget(resultsList, true);
            DragDrop.DragDrop.SetDragHandler(resultsList, this);
            DragDrop.DragDrop.SetDropHandler(resultsList, this);
            DragDrop.DragDrop.SetIsDragSource(groupsView, true);
            DragDrop.DragDrop.SetIsDropTarget(groupsView, true);
            DragDrop.DragDrop.SetDragHandler(groupsView, this);
            DragDrop.DragDrop.SetDropHandler(groupsView, this);

            resultsList.ContextMenu = cm;
            resultsList.ContextMenuOpening += resultsList_ContextMenuOpening;
            resultsList.SelectionChanged += resultsList_FCCSelectionChanged;

            RestoreState();
        }

        #region Focus and context menus

        private void FocusState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFocused" && PaneFocus.State.IsFocused)
                Domain.Model.FloatContext.SetOrganiserItems(SelectedOrShown());
        }

        private void resultsList_FCCSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Domain.Model.FloatContext.SetOrganiserItems(SelectedOrShown());
        }

        private void resultsList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            cm.SetOrganiserItems(SelectedOrShown());
        }

        /// <summary>
        /// The rows selected, else the group shown (the root before any).
        /// </summary>
        private List<object> SelectedOrShown()
        {
            List<object> items = DataHelper.GetSelectedVMObjects(resultsList);
            if (items.Count == 0)
                items.Add(currentGroup ?? orgTreeVM.Root);
            return items;
        }

        /// <summary>
        /// A document chosen in a group becomes the tracked document, shown by InView (files, mails)
        /// or Browse (folders) as this pane's child.
        /// </summary>
        private protected override void TrackSelection(OrganiserDisplayContext context, object document)
        {
            if (context == null)
            {
                PaneFocus.SetRelation("Organiser", null);
                return;
            }

            string view = DataViewSync.DataToView(document);
            if (view == "Browse")
                PaneFocus.SetRelation(null, "InView");
            if (view == "InView")
                PaneFocus.SetRelation(null, "Browse");
            PaneFocus.SetRelation("Organiser", view);

            Domain.Model.TrackedContext = context;
            Domain.Model.TrackedDocument = document;
        }

        #endregion

        #region Undo Redo

        private void AddActionButton(string text, ActionStack stack, RoutedEventHandler click)
        {
            Button b = new Button();
            b.Content = text;
            b.DataContext = stack;
            b.SetBinding(UIElement.IsEnabledProperty, "CanDo");
            b.SetBinding(FrameworkElement.ToolTipProperty, "ActionText");
            b.Click += click;
            ButtonsPanel.Children.Add(b);
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            Undo();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            Redo();
        }

        /// <summary>
        /// Undoes the latest organiser change (its tasks are queued); an action that can't be undone
        /// goes back on the undo stack.
        /// </summary>
        public void Undo()
        {
            IAction act = GlobalOrgAction.Instance.PopUndo();
            if (act == null)
                return;
            if (act.CanUndo())
            {
                act.Undo();
                GlobalOrgAction.Instance.PushRedo(act);
                RefocusList();
            }
            else
                GlobalOrgAction.Instance.PushUndo(act);
        }

        public void Redo()
        {
            IAction act = GlobalOrgAction.Instance.PopRedo();
            if (act == null)
                return;
            if (act.CanDo())
            {
                act.Do();
                GlobalOrgAction.Instance.PushUndo(act);
                RefocusList();
            }
            else
                GlobalOrgAction.Instance.PushRedo(act);
        }

        private void RefocusList()
        {
            RunImmd(delegate()
            {
                try
                {
                    resultsList.RefocusSelected();
                }
                catch (Exception x) { LLog.ErrorException(x.Message, x); }
            }, DispatcherPriority.Background);
        }

        #endregion

        #region Drag and drop

        void IDragSource.StartDrag(DragInfo dragInfo)
        {
            dragInfo.Data = new DataObject();
            dragInfo.Effects = DragDropEffects.Copy;

            List<object> items;
            if (dragInfo.VisualSource is TreeList)
                items = DataHelper.GetDomainObjectsFromTreeNodes(dragInfo.SourceItems);
            else
                items = new List<object>(dragInfo.SourceItems.Cast<object>());

            LDragDropManager.SetOrg((IDataObject)dragInfo.Data, items);
        }

        void IDropTarget.DragOver(DropInfo dropInfo)
        {
            if (LDragDropManager.HasItems((IDataObject)dropInfo.Data) && DropGroup(dropInfo) != null)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Copy;
            }
            else
            {
                dropInfo.DropTargetAdorner = null;
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Items from outside are linked into the group, the organiser's own are moved there.
        /// </summary>
        void IDropTarget.Drop(DropInfo dropInfo)
        {
            OrgGroupVM group = DropGroup(dropInfo);
            if (group != null)
                TaskManager.AddTask(new OrgDropItemsTask((IDataObject)dropInfo.Data, group.OrgItem));
        }

        /// <summary>
        /// A group of the tree or a group row of the list; elsewhere in the list, the group shown.
        /// </summary>
        private OrgGroupVM DropGroup(DropInfo dropInfo)
        {
            object target = dropInfo.TargetItem;
            if (target is TreeNode)
                target = ((TreeNode)target).Tag;
            if (target is OrgGroupVM)
                return (OrgGroupVM)target;
            if (dropInfo.VisualTarget is TreeList)
                return currentGroup;
            return null;
        }

        #endregion

        #region State

        private void RestoreState()
        {
            try
            {
                ContentsGrid.ColumnDefinitions[0].Width = new GridLength(AppState.State.Organiserpane_col0_width);

                OrgItem g = OrgItem.Get(AppState.State.DisplayedOrgGroup);
                if (g != null && g.ID != 0 && g.HasHoldingParents())
                    SetGroup(new OrgGroupVM(g.ID, g.GetParents()[0].ID));
                else
                    SetGroup(orgTreeVM.Root);
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }

        internal void SaveState()
        {
            try
            {
                AppState.State.Organiserpane_col0_width = ContentsGrid.ColumnDefinitions[0].ActualWidth;
                AppState.State.DisplayedOrgGroup = (currentGroup != null) ? currentGroup.ID : 0;
            }
            catch (Exception e) { LLog.ErrorException(e.Message, e); }
        }

        #endregion
    }
}
