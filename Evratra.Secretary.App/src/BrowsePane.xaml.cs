/*
 * Runs a WPF browse pane over the file system: a folder tree (foldersView) on one side and a
 * results list fed by finalRes on the other, where slot 0 holds the clickable path trail and slot
 * 1 the current folder's contents. Navigation goes through the shared Domain.Model: user actions
 * call LoadFolderToDomain, which assigns TrackedCollection, and the handler for the model's
 * TrackedCollectionChanged event calls NavigateToFolder to rebuild the trail, sync the tree, queue
 * the list fill and record history. The flags internalLoad, pathInternalLoad and internalFolderVM
 * are set around those model assignments so the handlers can tell a pane-made load from an outside
 * one. The pane also handles undo/redo, back/forward history, column widths, drag and drop and
 * saved state, and Dispose removes the model subscriptions made at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using Evratra.Secretary.TreeListView.Tree;
using System.Windows.Threading;
using Evratra.Secretary.UTMod;
using Evratra.Secretary.DragDrop;

namespace Evratra.Secretary.App
{
	public partial class BrowsePane : Pane, IDisposable, IDropTarget, IDragSource
	{
		#region Fields
		/// <summary>
		/// Run counter bumped by NewRun for each navigation; queued fills capture it and test it
		/// with HasNewRun so a fill abandons its work once a newer navigation has started.
		/// </summary>
		private int unique = 0;

		/// <summary>
		/// Holds the column widths shared by the Headers grid and the results rows.
		/// </summary>
		private EmptyVM colVM = new EmptyVM();

		/// <summary>
		/// Bound to btnWhere; DisplayStr mirrors currentContext.Display and is set to "" whenever
		/// the context is dropped.
		/// </summary>
		private WhereVM whereVM;

		/// <summary>
		/// Back/forward entries, each keeping the path, the deepest path of the trail, the display
		/// context and the ColumnA values of the selected rows.
		/// </summary>
		private HistoryVM<BrowseHistory> history;
		
		private IconBrowseTip iconBrowseTip;

		/// <summary>
		/// Root items of the folders tree; SelectTreeViewItem starts its search here and Dispose
		/// releases it.
		/// </summary>
		private BrowseDrivesVM drivesVM;
		/// <summary>
		/// True while resultsList_SelectionChanged removes trail units from the selection itself,
		/// so the selection events raised by that removal return at once.
		/// </summary>
		private bool internalignoreSelChange = false;

		/// <summary>
		/// When non-null, the queued fill hands it to FloatContext.SetBrowseItems and then sets it
		/// back to null.
		/// </summary>
		private object selbrowsevm = null;

		/// <summary>
		/// True while the pane itself pushes a folder into Domain.Model, so the model handlers keep
		/// dependentPath unchanged and NavigateToFolder keeps deepestPath.
		/// </summary>
		private bool internalLoad = false;
		private bool isDoingNavigate = false;
		/// <summary>
		/// FolderVM prepared by LoadFolderToDomain and taken once by NavigateToFolder when
		/// internalLoad is set; it is nulled after use.
		/// </summary>
		private FolderVM internalFolderVM = null;

		// Dependent
		private string deepestPath = "";
		/// <summary>
		/// Path of the last folder announced by the model while internalLoad was false;
		/// CheckDependentToFocus compares the next pane-made load against it, and "" means nothing
		/// is pending.
		/// </summary>
		private string dependentPath = "";
		/// <summary>
		/// Shown folder without a trailing backslash; "" until the first successful navigation, and
		/// drops and ShowContextMenu fall back to it.
		/// </summary>
		private string currentPath = "";

		/// <summary>
		/// FolderVM of the folder on screen; a click on empty list space puts it into FloatContext.
		/// </summary>
		private FolderVM currentFolderVM = null;
		/// <summary>
		/// Context that brought the current folder up; Where and the same-folder test in
		/// NavigateToFolder use it.
		/// </summary>
		private IDataDisplayContext currentContext = null;

		/// <summary>
		/// Always two slots for the results list: index 0 is the trail group and index 1 the
		/// contents group. HandleFolderTip reads both by index.
		/// </summary>
		private ObservableCollection<object> finalRes = new ObservableCollection<object>() { new VisualGroupVM(), new VisualGroupVM() };
		/// <summary>
		/// True while a trail click loads its folder; NavigateToFolder then keeps the restyled
		/// trail and deepestPath and fills the list at Send priority.
		/// </summary>
		private bool pathInternalLoad = false;
		/// <summary>
		/// True while ReSelect restores a saved selection, so HandleSelection ignores those
		/// selection events and history keeps its record.
		/// </summary>
		private bool reselecting = false;
		#endregion

		#region Init
		/// <summary>
		/// The Init calls depend on their order: InitPane creates PaneFocus before InitWhere and
		/// InitFoldersTree use it, and RestoreState comes last because NavigateToFolder needs
		/// whereVM, history, drivesVM and the finalRes hook already in place.
		/// </summary>
		public BrowsePane()
		{
			this.InitializeComponent();
			InitModel();
			InitPane();
			InitWhere();
			InitUndoRedo();
			InitHistory();
			InitFoldersTree();
			InitColumns();
			InitResultsList();			
			InitDragDrop();
			InitFunctionPane();
			InitContextMenus();
			RestoreState();
		}

		/// <summary>
		/// Subscribes to the model's tracking events; Dispose removes each of these four
		/// subscriptions.
		/// </summary>
		private void InitModel()
		{	
			Domain.Model.TrackedDocumentChanged += Model_DocumentChanged;
			Domain.Model.TrackedCollectionChanged += Model_DocumentColChanged;		
			Domain.Model.WhereEvent += Model_DoWhereEvent;
			Domain.Model.LOrganise.orgItemRemoved += LOrganise_orgItemRemoved;
		}

		private void Model_DocumentChanged(object sender, TrackedDocumentEventArgs args)
		{
			// Only loads from outside the pane record a dependent path; pane-made loads run with
			// internalLoad set and leave it alone.
			if (!internalLoad && args.Document is LFolder)
			{
				// Dependent
				dependentPath = ((LFolder)args.Document).Path;						
			}
		}

		private void Model_DoWhereEvent(object docContext)
		{
			WhereInResults(docContext);
		}

		/// <summary>
		/// Entry point of every folder navigation. The static sInternal can force the load to count
		/// as internal for this call, and wasInternal puts internalLoad back afterwards, so the
		/// flag never stays set longer than the navigation.
		/// </summary>
		private void Model_DocumentColChanged(object sender, TrackedDocumentColEventArgs args)
		{
			if (args.DocumentCol is LFolder)
			{
				isDoingNavigate = true;
				bool wasInternal = internalLoad;
				if (sInternal) internalLoad = sInternal;
				if(!internalLoad) 
				{
					// Dependent
					dependentPath = ((LFolder)args.DocumentCol).Path;					
				}
				// Passes the model's current context on, so NavigateToFolder can skip a repeat of
				// the same folder with the same display.
				NavigateToFolder(((LFolder)(args.DocumentCol)).Path, (IDataDisplayContext)Domain.Model.TrackedContext);
				internalLoad = wasInternal;
				isDoingNavigate = false;
			}
		}

		#endregion

		#region General
		/// <summary>
		/// When the organiser item behind the current context is removed (same parent ID and item
		/// ID), the context is dropped and the Where button text cleared; with any other context or
		/// none, nothing changes.
		/// </summary>
		private void LOrganise_orgItemRemoved(object sender, Organise.OrgParentItemEventArgs args)
		{
			Organise.OrgItem item = args.Item;
			Organise.OrgItem parent = args.Parent;

			if (currentContext is OrganiserDisplayContext)
			{
				OrganiserDisplayContext orgContext = (OrganiserDisplayContext)currentContext;
				if (orgContext.ParentID == parent.ID && orgContext.ItemID == item.ID) {
					currentContext = null;
					whereVM.DisplayStr = "";
				}
			}
		}

		private void NewRun()
		{
			// Counts 0 to 10001 and then wraps: the increment from 10001 gives 10002, which is
			// reset to 0.
			unique++;			
			if (unique > 10001) unique = 0;
		}

		/// <summary>
		/// True once a run newer than check has started. Example: check 5 and unique 5 gives false;
		/// unique 6 gives true. After a wrap, check 10001 and unique 0 gives 10001 - 0 &gt; 1000,
		/// so it is true as well.
		/// </summary>
		private bool HasNewRun(int check)
		{
			return unique > check || (check - unique) > 1000;
		}
		/// <summary>
		/// A pane-made load to a folder other than the one the model last announced from outside
		/// takes focus back to Browse and drops the dependent link and the context. Paths are
		/// compared ignoring case, and an empty dependentPath skips all of this.
		/// </summary>
		private void CheckDependentToFocus(LFolder o)
		{
			// Dependent
			if ((dependentPath != "") && (!dependentPath.ToLower().Equals(o.Path.ToLower())))
			{
				PaneFocus.SetRelation(null, "Browse");
				PaneFocus.Activate("Browse");
				PaneFocus.Focus("Browse");
				dependentPath = "";

				currentContext = null;
				whereVM.DisplayStr = "";
			}
		}

		/// <summary>
		/// Does nothing when the model already tracks this folder. Otherwise internalLoad marks the
		/// load as the pane's own, the FolderVM is kept for NavigateToFolder to reuse, and
		/// TrackedContext is cleared before the collection is set so the navigation runs with a
		/// null context.
		/// </summary>
		private void LoadFolderToDomain(FolderVM o)
		{
			if (Domain.Model.TrackedCollection != o.Folder)
			{
				internalLoad = true;
				CheckDependentToFocus(o.Folder);
				internalFolderVM = o;
				Domain.Model.TrackedContext = null;
				Domain.Model.TrackedCollection = o.Folder;			
				internalLoad = false;	
			}
		}

		/// <summary>
		/// Same as the FolderVM overload, but wraps the folder in a new FolderVM.
		/// </summary>
		private void LoadFolderToDomain(LFolder o)
		{
			if (Domain.Model.TrackedCollection != o)
			{
				internalLoad = true;
				CheckDependentToFocus(o);
				internalFolderVM = new FolderVM(o);
				Domain.Model.TrackedContext = null;
				Domain.Model.TrackedCollection = o;						
				internalLoad = false;
			}
		}

		/// <summary>
		/// Records a history entry; Back and Forward use the three-argument form with false.
		/// </summary>
		private void NavigateToFolder(string npath, IDataDisplayContext context)
		{
			NavigateToFolder(npath, context, true);
		}

		private void NavigateToFolder(string npath, IDataDisplayContext context, bool hist)
		{								
			// A missing folder is ignored and no pane state changes.
			if (!Directory.Exists(npath)) return;
			// Skips only when both the path and a non-null context with an equal Display match; a
			// null context always navigates again.
			if ((currentPath == npath) && (currentContext != null) && (context != null) && (currentContext.Display.Equals(context.Display))) return;

			isDoingNavigate = true;

			// A navigation from outside starts a new branch, so the deeper part of the old trail
			// is forgotten.
			if (!internalLoad && !pathInternalLoad) deepestPath = "";
			// Trailing backslashes are removed, so C:\a\ and C:\a store the same currentPath; a
			// drive root C:\ becomes C:.
			npath = npath.TrimEnd('\\');

			currentPath = npath;
			currentContext = context;

			if (currentContext != null)
			{
				whereVM.DisplayStr = currentContext.Display;
			}
			else
			{
				whereVM.DisplayStr = "";
			}

			// Expands and selects the matching item in the folders tree.
			SelectTreeViewItem(npath);

			try
			{
				string s = "";
				string c = npath;
				// deepestPath keeps the deepest folder reached along the current branch, so the
				// trail can still show the folders below the current one. The match is
				// case-insensitive and at a folder boundary, as the gray test below. Example:
				// deepestPath C:\a\b\c and npath C:\a gives c = C:\a\b\c, but
				// deepestPath C:\a 2019 and npath C:\a keeps c = C:\a.
				if (deepestPath.ToLower().Contains(c.ToLower() + "\\") || deepestPath.ToLower().Equals(c.ToLower())) c = deepestPath;
				else deepestPath = c;

				ObservableCollection<object> pathUnits = new ObservableCollection<object>();
                // A trail click keeps the trail units the selection handler already restyled, so
                // no new units are built.
                if (!pathInternalLoad)
				{
					int indent = 0;
					// Example with c = C:\a\b\c and npath = C:\a: the units are C:, C:\a, C:\a\b
					// and C:\a\b\c; C:\a is bold, C:\a\b is gray with indent 0 and C:\a\b\c gray
					// with indent 1. A path starting with a backslash hits an empty part first, so
					// its trail stays empty.
					foreach (string u in c.Split('\\'))
					{
						if (u.Length == 0) break;

						s += u + "\\";

                        // Gray means the unit is not found within the current path; it is a
                        // substring test ignoring case.
                        bool gray = !npath.ToLower().Contains(s.ToLower().TrimEnd('\\'));
						BrowseGroupVM b = new BrowseGroupVM(s.TrimEnd('\\'), gray);
        
						if (gray) {
							b.SpaceIndent = indent;
							indent++;
						}

						// Only the unit equal to the current folder is shown bold.
						string at = npath.ToLower().TrimEnd('\\');
						if (at.Equals(s.ToLower().TrimEnd('\\')))
						{
							b.FontWeight = FontWeights.Bold;
						}

						pathUnits.Add(b);
					}
				}
								
				// Takes a new run id before queuing, so any fill still pending from an earlier
				// navigation stops at its next HasNewRun check.
				NewRun();
				int check = unique;

				FolderVM folder = null;
				// Reuses the FolderVM from LoadFolderToDomain once; history moves and outside
				// loads build a fresh one from the path.
				if (internalLoad && internalFolderVM != null)
				{
					// reuse the folderVM loaded internally
					folder = internalFolderVM;
					internalFolderVM = null;
				}
				else
				{
					folder = new FolderVM(npath);
				}

				currentFolderVM = folder;

				// Copied into a local because the trail handler resets pathInternalLoad as soon as
				// LoadFolderToDomain returns, before the queued fill runs.
				bool pathInternal = pathInternalLoad;
                
                // Fills the results asynchronously. Each step calls HasNewRun, so a later
                // navigation abandons this one before it writes into finalRes. Path-trail clicks
                // (pathInternal) run at Send priority so the list refreshes at once. Ordinary navigation
                // runs at Background.
                Run(() =>
				{
					try
					{
						if (HasNewRun(check)) return;

						// Only a new trail replaces slot 0; a trail click leaves the restyled
						// group where it is.
						if (!pathInternal)
						{
							BrowsePathVM pathVM = new BrowsePathVM(pathUnits);
							VisualGroupVM pathG = new VisualGroupVM();
							pathG.Items = pathVM.Col;

							finalRes[0] = pathG;
						}

						// Marks the subfolders lying on the deepest branch as gray, with the same
						// boundary test as the trail. Each item checks HasNewRun, so a long
						// listing stops early when the user moves on.
						foreach (object o in folder.Items)
						{
							if (HasNewRun(check)) return;
							if (o is FolderVM)
							{								
								((FolderVM)o).IsGray = deepestPath.ToLower().Contains(((FolderVM)o).Folder.Path.ToLower() + "\\") || deepestPath.ToLower().Equals(((FolderVM)o).Folder.Path.ToLower());
							}
						}						

						VisualGroupVM g = new VisualGroupVM();
						g.Items = folder.Items;

						// Removing and then adding slot 1 keeps the count at two; each change
						// raises CollectionChanged and so re-runs HandleFolderTip.
						if (finalRes.Count > 1) finalRes.RemoveAt(1);
						finalRes.Add(g);

						if (selbrowsevm != null)
						{
							Domain.Model.FloatContext.SetBrowseItems(new List<object>() { selbrowsevm });
							selbrowsevm = null;
						}						

                        // A new folder scrolls to the top. A trail click keeps the scroll position
                        // and refocuses the selection at Loaded priority, once layout has run.
                        if (!pathInternal) resultsList.ScrollToOrigin();
						
                        if (pathInternal)
                        {
							ADelegate a = delegate() {
                                try
                                {
                                    resultsList.RefocusSelected();
                                }
                                catch (Exception x) { LLog.ErrorException(x.Message, x); }
                            };

                            RunImmd(a, DispatcherPriority.Loaded);
                        
                        }
					}
					catch (Exception e) { LLog.ErrorException(e.Message, e); }
				}
				, (!pathInternal ? DispatcherPriority.Background : DispatcherPriority.Send));

				// The history entry is added right away, before the queued fill runs, and stores
				// deepestPath so Back and Forward can rebuild the same trail.
				if (hist) history.Add(new BrowseHistory(npath, deepestPath, currentContext));
			}
			catch (Exception e)
			{
				LLog.ErrorException(e.Message, e);
			}

			// Reached after a caught exception too, so the flag is always cleared.
			isDoingNavigate = false;
		}		
		#endregion

		
		#region PaneState
		/// <summary>
		/// Registers the pane with the focus system as "Browse"; each time it gains focus, its
		/// current selection is pushed to FloatContext.
		/// </summary>
		private void InitPane()
		{
			CreatePaneFocus("Browse");			
			PaneFocus.State.PropertyChanged += FocusState_PropertyChanged;
		}

		void FocusState_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if ((e.PropertyName == "IsFocused") && (PaneFocus.State.IsFocused))
			{		
				SetBrowseFCC();
			}
		}
		
		/// <summary>
		/// Calls SetRelation with Browse and null, the opposite of the ("Browse", "InView") call
		/// that links a shown file.
		/// </summary>
		private void ClearRelations()
		{
			PaneFocus.SetRelation("Browse", null);
		}
		#endregion

		#region WhereVM
		private void InitWhere()
		{
			whereVM = new WhereVM(PaneFocus.State);			
			btnWhere.DataContext = whereVM;
		}

		private void btnWhere_Click(object sender, RoutedEventArgs e)
		{
			UsageTracker.AddStat(LSStats.browseWhere);
			Where();			
		}

		/// <summary>
		/// Asks the model to reveal where the current context came from; without a context nothing
		/// happens.
		/// </summary>
		private void Where()
		{
			if (currentContext != null)
			{
				Domain.Model.DoWhere(currentContext);
			}
		}
		#endregion

		#region Undo Redo
		/// <summary>
		/// Both buttons bind to the undo and redo stacks of the GlobalBrowseAction singleton,
		/// shared across the application.
		/// </summary>
		private void InitUndoRedo()
		{
			btnUndo.DataContext = GlobalBrowseAction.Instance.us;
			btnRedo.DataContext = GlobalBrowseAction.Instance.rs;
		}

		private void Undo_Click(object sender, RoutedEventArgs e)
		{
			UsageTracker.AddStat(LSStats.browseUndo);
			Undo();
		}

		private void Redo_Click(object sender, RoutedEventArgs e)
		{
			UsageTracker.AddStat(LSStats.browseRedo);
			Redo();
		}

		/// <summary>
		/// Takes the top undo action. If it can be undone it is undone, moved to the redo stack,
		/// and the list selection refocused at Background priority; otherwise it is pushed back, so
		/// the stack is unchanged. An empty stack does nothing.
		/// </summary>
		public void Undo()
		{
			IAction act = null;
            ADelegate d = null;
            if (GlobalBrowseAction.Instance.us.Count > 0)
            {
                act = GlobalBrowseAction.Instance.PopUndo();
                if (act.CanUndo())
                {
                    act.Undo();
                    GlobalBrowseAction.Instance.PushRedo(act);

                    if (d == null)
                    {
                        d = delegate()
                        {
                            try
                            {
                                resultsList.RefocusSelected();
                            }
                            catch (Exception x) { LLog.ErrorException(x.Message, x); }
                        };
                    }

                    RunImmd(d, DispatcherPriority.Background);
                }
                else
                {
                    GlobalBrowseAction.Instance.PushUndo(act);
                }
            }
		}

		/// <summary>
		/// Mirrors Undo with the redo stack: a redoable action is done again and moved to the undo
		/// stack, and any other is pushed back onto the redo stack.
		/// </summary>
		public void Redo()
		{
			IAction act = null;
            ADelegate d = null;
            if (GlobalBrowseAction.Instance.rs.Count > 0)
            {
                act = GlobalBrowseAction.Instance.PopRedo();
                if (act.CanDo())
                {
                    act.Do();
                    GlobalBrowseAction.Instance.PushUndo(act);

                    if (d == null)
                    {
                        d = delegate()
                        {
                            try
                            {
                                resultsList.RefocusSelected();
                            }
                            catch (Exception x) { LLog.ErrorException(x.Message, x); }
                        };
                    }

                    RunImmd(d, DispatcherPriority.Background);
                }
                else
                {
                    GlobalBrowseAction.Instance.PushRedo(act);
                }
            }
		}
		#endregion

		#region History
		/// <summary>
		/// One HistoryVM serves as DataContext for both buttons.
		/// </summary>
		private void InitHistory()
		{
			history = new HistoryVM<BrowseHistory>();
			btnBack.DataContext = history;
			btnForward.DataContext = history;
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			UsageTracker.AddStat(LSStats.browseBack);
			HistoryBack();
			SetFocus();
		}

		private void btnForward_Click(object sender, RoutedEventArgs e)
		{
			UsageTracker.AddStat(LSStats.browseForward);
			HistoryForward();
			SetFocus();
		}

		/// <summary>
		/// internalLoad keeps the deepestPath that SetToCurrentHistory restores, and nulling
		/// internalFolderVM makes NavigateToFolder build a fresh FolderVM rather than reuse a stale
		/// one. If the entry's folders are gone, Forward undoes the step so the position stays put.
		/// </summary>
		private void HistoryBack()
		{
			internalLoad = true;			
			internalFolderVM = null;

			history.Back();
			if (!SetToCurrentHistory()) history.Forward();

			internalLoad = false;
		}

		/// <summary>
		/// Mirrors HistoryBack: a step forward onto missing folders is undone with Back.
		/// </summary>
		private void HistoryForward()
		{
			internalLoad = true;			
			internalFolderVM = null;

			history.Forward();
			if (!SetToCurrentHistory()) history.Back();

			internalLoad = false;
		}

        /// <summary>
        /// Both the deep path and the path must still exist. Restores deepestPath first so the
        /// trail comes back whole, navigates without adding an entry, then reselects the saved
        /// rows.
        /// </summary>
        private bool SetToCurrentHistory()
        {
            if ((Directory.Exists(history.GetCurrent().DeepPath)) && (Directory.Exists(history.GetCurrent().Path)))
            {
                deepestPath = history.GetCurrent().DeepPath;
                NavigateToFolder(history.GetCurrent().Path, history.GetCurrent().Context, false);
                ReSelect(history.GetCurrent().Selected);
                return true;
            }
            else
            {
                return false;
            }
        }

		/// <summary>
		/// Runs at Background priority after the click's own work: sets the Browse relation as
		/// CheckDependentToFocus does, drops the InView child link if one is present, then focuses
		/// the pane.
		/// </summary>
		private void SetFocus()
		{
			RunImmd(delegate()
			{
				try
				{
					PaneFocus.SetRelation(null, "Browse");
					if ((PaneFocus.State.Child != null) && (PaneFocus.State.Child.Name == "InView"))
					{
						PaneFocus.SetRelation("Browse", null);
					}
					PaneFocus.Focus("Browse");
				}
				catch (Exception e) { LLog.ErrorException(e.Message, e); }
			}, DispatcherPriority.Background);			
		}
		#endregion

		
		#region FoldersView
		/// <summary>
		/// The tip draws on SingleClickTipsCanvas over the results list, and the tree's top level
		/// is the drive list.
		/// </summary>
		private void InitFoldersTree()
		{						
			iconBrowseTip = new IconBrowseTip(SingleClickTipsCanvas, resultsList, PaneFocus);

			drivesVM = new BrowseDrivesVM();
			foldersView.ItemsSource = drivesVM.Drives;
		}

		/// <summary>
		/// Focusing the tree while a file is shown in the InView child unlinks that child from the
		/// pane.
		/// </summary>
		private void foldersView_GotFocus(object sender, RoutedEventArgs e)
		{
			if ((PaneFocus.State.Child != null) && (PaneFocus.State.Child.Name == "InView"))
			{
				// Dependent				
				PaneFocus.SetRelation(null, "InView");
				ClearRelations();
			}
		}
		
		/// <summary>
		/// Clicks on empty tree space (a Grid or ScrollViewer) go to ClearFoldersViewSelection and
		/// stop. For other clicks the loop climbs from the hit element through Parent, or
		/// TemplatedParent when Parent is null, until it reaches a TreeViewItem, the TreeView, a
		/// non-FrameworkElement or null.
		/// </summary>
		private void foldersView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if ((e.OriginalSource is Grid) || (e.OriginalSource is ScrollViewer))
			{
				ClearFoldersViewSelection(e.OriginalSource);
				return;
			}

			TreeViewItem treeViewItem = null;
			TreeView view = (TreeView)(sender);
			IInputElement element = view.InputHitTest(e.GetPosition(view));

			while (!(element is TreeView) && element != null)
			{
				if ((element is TreeViewItem) || !(element is FrameworkElement))
				{
					break;
				}

				FrameworkElement feElement = (FrameworkElement)element;
				element = (IInputElement)(feElement.Parent ?? feElement.TemplatedParent);
			}

			if (element is TreeViewItem)
			{
				treeViewItem = (TreeViewItem)element;
			}

			// Right clicks over any element are marked handled here;
			// TreeViewItem_MouseRightButtonDown does the focusing.
			if ((e.ChangedButton == MouseButton.Right) && (element != null))
			{
				e.Handled = true;
			}

			// A click on an already selected folder raises no SelectedItemChanged, so this path
			// loads it again.
			if ((treeViewItem != null) && (treeViewItem.IsSelected) && (treeViewItem.DataContext is FolderVM))
			{
				ClearFCC();
				LoadFolderToDomain((FolderVM)treeViewItem.DataContext);
				resultsList.ScrollToOrigin();
			}

			if (treeViewItem != null)
			{
				treeViewItem.Focus();
			}
		}

		/// <summary>
		/// Changes are ignored unless the tree or the selected item's container has focus, so
		/// selections made by SelectTreeViewItem during navigation do not load a folder again.
		/// </summary>
		private void foldersView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TreeViewItem tvi = foldersView.ContainerFromItem(foldersView.SelectedItem);
			if (!foldersView.IsFocused)
			{
				if ((foldersView.SelectedItem == null) ||
					(tvi == null) || (!tvi.IsFocused))
				{
					return;
				}
			}

			if ((e.OldValue != e.NewValue) && (e.NewValue != null))
			{
				UsageTracker.AddStat(LSStats.browseItemsLeftSelect);
				ClearFCC();
				LoadFolderToDomain((FolderVM)e.NewValue);
				resultsList.ScrollToOrigin();
			}
		}

		/// <summary>
		/// The tree's context menu gets the selected item, or an empty list when nothing is
		/// selected.
		/// </summary>
		private void foldersView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			UsageTracker.AddStat(LSStats.browseItemsLeftContext);
			if (foldersView.SelectedItem != null)
			{
				tcm.SetBrowseItems(new List<object>() { foldersView.SelectedItem });
			}
			else
			{
				tcm.SetBrowseItems(new List<object>());
			}
		}

		/// <summary>
		/// Focuses the item under the right click and marks the event handled.
		/// </summary>
		private void TreeViewItem_MouseRightButtonDown(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (sender is EvratraTreeViewItem)
			{
				EvratraTreeViewItem tvi = sender as EvratraTreeViewItem;
				if (tvi != null)
				{
					tvi.Focus();
					e.Handled = true;
				}
			}
		}

		private void foldersView_MouseDown(object sender, MouseButtonEventArgs e)
		{
			ClearFoldersViewSelection(e.OriginalSource);
		}

		/// <summary>
		/// Pushes the ancestor paths from the parent upward, so popping yields them root first; the
		/// Desktop and Documents folders act as roots, because the climb stops after pushing either
		/// one. Example: C:\a\b pushes CleanPath of C:\a and then of C:\, and the pops expand C:\
		/// and then C:\a. The last loop selects the match among the children of the last expanded
		/// folder, ignoring case.
		/// </summary>
		private void SelectTreeViewItem(string path)
		{
			string fileFolderPath = FolderVM.CleanPath(path.ToLower());
			Stack<string> folders = new Stack<string>();

			string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			string personalPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			DirectoryInfo parent = new DirectoryInfo(FolderVM.CleanPath(path));
			// When the path itself is Desktop or Documents, no ancestors are pushed and only the
			// top-level items are searched.
			if ((parent != null) && (!parent.FullName.Equals(desktopPath)) && (!parent.FullName.Equals(personalPath)))
			{
				for (; parent.Parent != null; parent = parent.Parent)
				{
					string p = parent.Parent.FullName;
					folders.Push(FolderVM.CleanPath(p));
					if ((p.Equals(desktopPath)) || (p.Equals(personalPath))) break;
				}
			}

			ObservableCollection<object> currentItemSource = drivesVM.Drives;
			while (folders.Count > 0)
			{
				string s = folders.Pop();
				foreach (FolderVM fvm in currentItemSource)
				{
					if (FolderVM.CleanPath(fvm.Folder.Path).Equals(s))
					{
						// A top-level item that is not expanded ends the search with an empty
						// collection, so nothing is selected and that drive stays collapsed.
						if ((currentItemSource == drivesVM.Drives) && (!fvm.IsTreeExpanded))
						{
							currentItemSource = new ObservableCollection<object>();
							break;
						}
						fvm.IsTreeExpanded = true;
						currentItemSource = fvm.Directories;
						break;
					}
				}
			}

			foreach (FolderVM fvm in currentItemSource)
			{
				if (String.Compare(FolderVM.CleanPath(fvm.Folder.Path), fileFolderPath, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					fvm.IsTreeSelected = true;
					break;
				}
			}
		}

		private void ClearFoldersViewSelection(object src)
		{
		}
		#endregion

		#region Columns
		/// <summary>
		/// Header columns 2 and 4 take their starting widths from colVM, and later changes arrive
		/// through ColumnsSet.
		/// </summary>
		private void InitColumns()
		{
			Headers.DataContext = colVM;

			Headers.ColumnDefinitions[2].Width = new GridLength(colVM.Columns.ColumnAAddIconWidth);
			Headers.ColumnDefinitions[4].Width = new GridLength(colVM.Columns.ColumnCWidth);

			colVM.Columns.ColumnsSet += Columns_ColumnsSet;
		}

		private void Columns_ColumnsSet()
		{
			SyncVisualFromColumns();
		}

		private void Columns_SizeChanged(object sender, SizeChangedEventArgs e)
		{			
			SyncColumnsFromVisual();
		}

		/// <summary>
		/// A horizontal scroll is mirrored on the header's ColScroll. The folder tip is hidden once
		/// the list leaves its origin on either axis.
		/// </summary>
		private void resultsList_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (e.HorizontalChange != 0)
			{
				SyncColumnsWithHorizontalScroll(e.HorizontalOffset);
			}

			HandleFolderTip((e.HorizontalOffset != 0) || !(e.VerticalOffset == 0));
		}

		/// <summary>
		/// Applies widths only when all three are positive, and sets a column only when its actual
		/// width differs.
		/// </summary>
		private void SyncVisualFromColumns()
		{
			DataVMColumns c = colVM.Columns;
			
			if ((c.ColumnAAddIconWidth > 0) && (c.ColumnBWidth > 0) && (c.ColumnCWidth > 0))
			{
				if (Headers.ColumnDefinitions[2].ActualWidth != c.ColumnAAddIconWidth)
				{
					Headers.ColumnDefinitions[2].Width = new GridLength(c.ColumnAAddIconWidth);
				}

				if (Headers.ColumnDefinitions[4].ActualWidth != c.ColumnCWidth)
				{
					Headers.ColumnDefinitions[4].Width = new GridLength(c.ColumnCWidth);
				}
			}
		}

		/// <summary>
		/// Column A's stored width excludes the icon: cA at 220 with a 20-wide icon stores 200.
		/// Column C takes cB's actual width.
		/// </summary>
		private void SyncColumnsFromVisual()
		{
			colVM.Columns.ColumnAWidth = (int)cA.ActualWidth - colVM.Columns.ColumnAIconWidth;
			colVM.Columns.ColumnCWidth = (int)cB.ActualWidth;
		}

		private void SyncColumnsWithHorizontalScroll(double hOffset)
		{
			ColScroll.ScrollToHorizontalOffset(hOffset);
		}
		#endregion

		#region ResultsList
		/// <summary>
		/// Static, so it is shared by every BrowsePane; while true, Model_DocumentColChanged treats
		/// incoming folders as internal loads.
		/// </summary>
		public static bool sInternal
		{ get; set; }

		/// <summary>
		/// The list model wraps finalRes itself, so changes to its two slots reach the list
		/// directly.
		/// </summary>
		private void InitResultsList()
		{
			resultsList.Model = new BrowseResultsVM(finalRes);

			finalRes.CollectionChanged += new NotifyCollectionChangedEventHandler(finalRes_CollectionChanged);
		}

		/// <summary>
		/// t starts as the last added row; with several rows selected it becomes SelectedItem.
		/// Trail units cannot be part of a multi-selection: they are removed from the end
		/// backwards, so RemoveAt does not shift the rows still to check, with
		/// internalignoreSelChange blocking re-entry. t was taken before the removal, so a trail
		/// unit can still reach the trail branch below.
		/// </summary>
		private void resultsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (internalignoreSelChange) return;

			if (e.AddedItems.Count > 0)
			{
				TreeNode t = (TreeNode)e.AddedItems[e.AddedItems.Count - 1];

				if (resultsList.SelectedItems.Count > 1)
				{
					t = (TreeNode)resultsList.SelectedItem;
					if (!(t.Tag is BrowseGroupVM)) UsageTracker.AddStat(LSStats.browseItemsRightSelect);
					
					bool hasTrailUnit = false;
					foreach (object tr in resultsList.SelectedItems)
					{
						if (((TreeNode)tr).Tag is BrowseGroupVM) { hasTrailUnit = true; break; }
					}

					foreach (object tr in e.AddedItems)
					{
						if (((TreeNode)tr).Tag is BrowseGroupVM) { hasTrailUnit = true; break; }
					}
					
					if (hasTrailUnit)
					{
						internalignoreSelChange = true;
						for (int i = resultsList.SelectedItems.Count - 1; i >= 0; i--)
						{
							TreeNode tr = (TreeNode)resultsList.SelectedItems[i];
							if (tr.Tag is BrowseGroupVM) resultsList.SelectedItems.RemoveAt(i);
						}
						internalignoreSelChange = false;
					}

					resultsList.RefocusSelected();
				} else if (!(t.Tag is BrowseGroupVM)) UsageTracker.AddStat(LSStats.browseItemsRightSelect); 

				// Example with units C:, C:\a, C:\a\b, C:\a\b\c and a click on C:\a (index 1): C:
				// turns regular, C:\a bold, C:\a\b gray with indent 0 and C:\a\b\c gray with
				// indent 1. pathInternalLoad is held only during LoadFolderToDomain so that
				// NavigateToFolder keeps this trail.
				if (t.Tag is BrowseGroupVM)
				{
					UsageTracker.AddStat(LSStats.browseItemsPathRightSelect);
					pathInternalLoad = true;
					//Path up to selected directory should be displayed without gray area
					//Selected directory displayed without wiggling
					//Directories further down the path should be grayed out
					BrowseGroupVM node = (BrowseGroupVM)t.Tag;
					ObservableCollection<object> nodes = ((VisualGroupVM)finalRes[0]).Items;
					int indx = nodes.IndexOf(node);

					for (int i = 0; i < indx; i++)
					{
						BrowseGroupVM n = (BrowseGroupVM)nodes[i];
						n.Gray = false;
						n.FontWeight = FontWeights.Regular;
						n.SpaceIndent = 0;						
					}

					node.Gray = false;
					node.FontWeight = FontWeights.Bold;
					node.SpaceIndent = 0;
										
					for (int i = indx + 1; i < nodes.Count; i++)
					{
						BrowseGroupVM n = (BrowseGroupVM)nodes[i];
						n.Gray = true;						
						n.FontWeight = FontWeights.Regular;
						n.SpaceIndent = (i - indx - 1);						
					}
					
					LoadFolderToDomain(node.Folder);
                    pathInternalLoad = false;
				}
			}

			HandleSelection();
		}

		/// <summary>
		/// Return opens the selected row only when it is a folder.
		/// </summary>
		private void resultsList_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if(resultsList.SelectedItem != null)
				{
					if(((TreeNode)resultsList.SelectedItem).Tag is FolderVM)
					{
						LoadFolderToDomain((FolderVM)((TreeNode)resultsList.SelectedItem).Tag);
					}
				}
			}
		}

		/// <summary>
		/// Clicking empty list space clears the selection, parks keyboard focus on DeFocusElement,
		/// unlinks InView and offers the current folder to FloatContext.
		/// </summary>
		private void resultsList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if ((e.OriginalSource is ScrollViewer) || (e.OriginalSource is Grid))
			{
				resultsList.SelectedItems.Clear();
				Keyboard.Focus(PaneFocus.DeFocusElement);
				if ((PaneFocus.State.Child != null) && (PaneFocus.State.Child.Name == "InView"))
				{
					// Dependent
					PaneFocus.SetRelation("Browse", null);
				}
				if (currentFolderVM != null)
				{
					Domain.Model.FloatContext.SetBrowseItems(new List<object>() { currentFolderVM });
				}
				return;
			}

			// Double clicks act on the named element: ColumnA opens a folder, follows a folder
			// shortcut or opens the item; ColumnB shows properties; anywhere else works on the
			// selected row's tag, where a trail unit opens its folder.
			if ((e.ChangedButton == MouseButton.Left) && (e.ClickCount == 2) && (e.OriginalSource is FrameworkElement))
			{
				UsageTracker.AddStat(LSStats.browseItemsRightOpen);
				string name = ((FrameworkElement)e.OriginalSource).Name;
				object clicked = ((FrameworkElement)e.OriginalSource).DataContext;
				if (name.StartsWith("ColumnA"))
				{
					object o = DataHelper.GetDomainObject(clicked);
					if (o is LFolder) LoadFolderToDomain((FolderVM)clicked);
					else if ((o is LFile) && (DataShellUtils.IsFolderShortcut((LFile)o)))
					{
						string u = DataShellUtils.GetShortcut(((LFile)o).Path);
						FolderVM folder = new FolderVM(u);
						LoadFolderToDomain(folder);
					}
					else OpenResultItem(o);
				}
				else if (name == "ColumnB")
				{
					OpenPropertiesResultItem(DataHelper.GetDomainObject(clicked));
				}
				else
				{
					object obj = null;
					if (resultsList.SelectedItem is TreeNode)
					{
						obj = ((TreeNode)resultsList.SelectedItem).Tag;
					}
					object o = DataHelper.GetDomainObject(obj);
					if (obj is BrowseGroupVM)
					{
						OpenResultItem(((BrowseGroupVM)obj).FolderVM);
					}
					else if (obj is FolderVM)
					{
						LoadFolderToDomain((FolderVM)obj);
					}
					else if ((o is LFile) && (DataShellUtils.IsFolderShortcut((LFile)o)))
					{
						string u = DataShellUtils.GetShortcut(((LFile)o).Path);
						FolderVM folder = new FolderVM(u);
						LoadFolderToDomain(folder);
					}
					else
					{
						OpenResultItem(obj);
					}
				}
			}

			// A single click on a folder's icon opens it at once. The clicked row is first written
			// into the current history entry, so Back selects it again; folder shortcuts are
			// followed the same way.
			if ((e.ChangedButton == MouseButton.Left) && (e.ClickCount == 1) && (e.OriginalSource is FrameworkElement))
			{				
				string name = ((FrameworkElement)e.OriginalSource).Name;
				object clicked = ((FrameworkElement)e.OriginalSource).DataContext;
				if ((name.StartsWith("ColumnIcon")) && (clicked is FolderVM) && !(clicked is BrowseGroupVM))
				{
					iconBrowseTip.IsTried = true;
					UsageTracker.AddStat(LSStats.browseItemsRightOpenIcon);
					history.GetCurrent().Selected.Clear();
					history.GetCurrent().Selected.Add(((DataVM)(clicked)).ColumnA);
					LoadFolderToDomain((FolderVM)clicked);
				}
				else if ((name.StartsWith("ColumnIcon")) && (clicked is FileVM) && (DataShellUtils.IsFolderShortcut((LFile)DataHelper.GetDomainObject(clicked))))
				{
					UsageTracker.AddStat(LSStats.browseItemsRightOpenIcon);
					history.GetCurrent().Selected.Clear();
					history.GetCurrent().Selected.Add(((DataVM)(clicked)).ColumnA);
					string path = DataShellUtils.GetShortcut(((LFile)DataHelper.GetDomainObject(clicked)).Path);
					FolderVM f = new FolderVM(path);
					LoadFolderToDomain(f);
				}

				else if (resultsList.SelectedItem != null)
				{
					// Clicking the row that is already selected raises no selection event, so
					// HandleSelection is called here.
					if ((TreeNode)resultsList.SelectedItem == clicked || ((TreeNode)resultsList.SelectedItem).Tag == clicked)
					{
						HandleSelection();
					}
				}
			}
		}

		private void resultsList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			UsageTracker.AddStat(LSStats.browseItemsRightContext);
			ShowContextMenu();
		}

		/// <summary>
		/// Each change to finalRes re-checks the folder tip.
		/// </summary>
		private void finalRes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			HandleFolderTip(false);
		}

		/// <summary>
		/// Clears the tip flags and loads the system drive root: the first three characters of
		/// SystemDirectory, for example C:\ from C:\Windows\system32. internalLoad is false, so the
		/// load counts as coming from outside.
		/// </summary>
		public void ShowFolderTip()
		{
			iconBrowseTip.ClearFlags();

			Domain.Model.TrackedContext = null;
			Domain.Model.TrackedContextData = null;
			internalLoad = false;
			Domain.Model.TrackedCollection = new LFolder(Environment.SystemDirectory.Substring(0, 3));
			resultsList.ScrollToOrigin();
			internalLoad = false;			
		}

		/// <summary>
		/// Close hides the tip. The tip is triggered only while it was never tried or closed and
		/// the first content item is a folder. HighlightStart is the number of trail rows, and
		/// HighlightEnd adds the count of folders before the first non-folder. Example: 3 trail
		/// units and contents folder, folder, file, folder give 3 to 5.
		/// </summary>
		private void HandleFolderTip(bool toDisappear)
		{
			if (toDisappear)
			{
				iconBrowseTip.Close();
				return;
			}

			if (!iconBrowseTip.IsTried || FunctionTipState.IsTipsForceOn())
			{
				if (!iconBrowseTip.IsTried && !iconBrowseTip.IsClosed && finalRes.Count > 1 && finalRes[1] is VisualGroupVM)
				{
					VisualGroupVM resVMG = (VisualGroupVM)finalRes[1];
					// Else do not show
					if (resVMG.Items.Count > 0 && resVMG.Items[0] is FolderVM)
					{
						int folderCount = 0;
						iconBrowseTip.HighlightStart = ((VisualGroupVM)finalRes[0]).Items.Count;

						foreach(object o in resVMG.Items) {
							if (!(o is FolderVM)) break;
							folderCount++;
						}

						iconBrowseTip.HighlightEnd = iconBrowseTip.HighlightStart + folderCount;
						iconBrowseTip.Trigger();
					}
					else
					{
						iconBrowseTip.Close();
					}
				}
			}
		}

		/// <summary>
		/// Skipped while reselecting or when the pane lacks focus. A non-empty selection overwrites
		/// the history entry's saved rows, leaving out trail units; an empty one keeps the previous
		/// record.
		/// </summary>
		private void HandleSelection()
		{
			TreeNode selnode;

            if (!reselecting)
            {
                if (!PaneFocus.IsFocus("Browse")) return;

                if (resultsList.SelectedItems.Count > 0)
                {
                    history.GetCurrent().Selected.Clear();
                    foreach (TreeNode t in resultsList.SelectedItems)
                    {
                        if ((t.Tag is DataVM) && (!(t.Tag is BrowseGroupVM)))
                            history.GetCurrent().Selected.Add(((DataVM)t.Tag).ColumnA);
                    }
                }

                // Dependent
                if ((resultsList.SelectedItems.Count == 0) && (PaneFocus.State.Child != null) && (PaneFocus.State.Child.Name == "InView"))
                {
                    ClearRelations();
                }

                // The domain object is taken before queuing, so the Background work uses this row
                // even if the selection changes. A plain file becomes the tracked document in a
                // BrowseDisplayContext and is linked to InView; anything else unlinks an InView
                // child.
                if (resultsList.SelectedItems.Count == 1)
                {
                    selnode = (TreeNode)resultsList.SelectedItems[0];
                    object dobj = DataHelper.GetDomainObjectFromTag(selnode);

                    Run(delegate()
                    {                                                    
                        try
                        {
                            if ((dobj is LFile) && (!DataShellUtils.IsFolderShortcut((LFile)dobj)))
                            {
                                Domain.Model.TrackedContext = new BrowseDisplayContext(((LFile)dobj).Path, currentPath);
                                Domain.Model.TrackedDocument = dobj;
                                // Dependent
                                PaneFocus.SetRelation("Browse", "InView");

                            }
                            else if ((PaneFocus.State.Child != null) && (PaneFocus.State.Child.Name == "InView"))
                            {
                                PaneFocus.SetRelation(null, "InView");
                                PaneFocus.SetRelation("Browse", null);
                            }
                        }
                        catch (Exception e) { LLog.ErrorException(e.Message, e); }
                    }, DispatcherPriority.Background);
                }

                // With several rows selected, the InView link is dropped at Background priority.
                if (resultsList.SelectedItems.Count > 1)
                {
                    ADelegate d = delegate()
                    {
                        try
                        {
                            LDocumentSet dset = new LDocumentSet();
                            dset.AddRange(DataHelper.GetSelectedDomainObjects(resultsList));

                            // Dependent
                            ClearRelations();
                        }
                        catch (Exception e) { LLog.ErrorException(e.Message, e); }
                    };

                    RunImmd(d, DispatcherPriority.Background);
                }

                SetBrowseFCC();
            }
		}

		/// <summary>
		/// Each of the three helpers converts a view model to its domain object before calling
		/// DataShellUtils.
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

		/// <summary>
		/// With nothing selected, the current folder becomes the menu's target.
		/// </summary>
		private void ShowContextMenu()
		{
			List<object> selitems = DataHelper.GetSelectedVMObjects(resultsList);
			if (selitems.Count == 0 && currentPath != "") selitems.Add(new FolderVM(currentPath));
			cm.SetBrowseItems(selitems);		
		}
		#endregion

		#region Reselect
		/// <summary>
		/// Runs at ContextIdle, which is below Background, so it comes after a fill queued earlier
		/// at Background. reselecting keeps HandleSelection from overwriting the saved rows while
		/// they are added back.
		/// </summary>
		private void ReSelect(List<string> ids)
		{
			RunImmd(delegate()
			{
				try
				{
                    reselecting = true;
                    if (resultsList.IsFocused) PaneFocus.DeFocusElement.Focus();

					foreach (TreeNode n in resultsList.Items)
					{
						if (n.Tag is DataVM)
						{							
							if (ids.Contains(((DataVM)n.Tag).ColumnA)) resultsList.SelectedItems.Add(n);
						}
					}

					reselecting = false;
				}
				catch (Exception e) { LLog.ErrorException(e.Message, e); }
			}, System.Windows.Threading.DispatcherPriority.ContextIdle);
		}
		#endregion
		
		#region Highlight
		/// <summary>
		/// At ContextIdle, selects, scrolls to and focuses the first file or folder row whose path
		/// matches, ignoring case.
		/// </summary>
		private void Highlight(string path)
		{
			RunImmd(delegate()
			{
				try
				{
					foreach(TreeNode n in resultsList.Items)
					{
						if (n.Tag is DataVM)
						{
							if ((n.Tag is FileVM) && ((FileVM)n.Tag).File.Path.ToLower().Equals(path.ToLower())) {
								resultsList.SelectedItem = n;
								resultsList.ScrollIntoView(n);
								resultsList.Focus();
								break;
							}
							if ((n.Tag is FolderVM) && ((FolderVM)n.Tag).Folder.Path.ToLower().Equals(path.ToLower()))
							{
								resultsList.SelectedItem = n;
								resultsList.ScrollIntoView(n);
								resultsList.Focus();
								break;
							}
						}
					}
				}
				catch (Exception e) { LLog.ErrorException(e.Message, e); }
			}, System.Windows.Threading.DispatcherPriority.ContextIdle);
		}

		/// <summary>
		/// Handles only BrowseDisplayContext. It loads the context's folder when the model tracks a
		/// different one (compared ignoring case), links InView when the file still exists, brings
		/// the pane forward and then highlights the item.
		/// </summary>
		private void WhereInResults(object docContext) 
		{
			if (docContext is BrowseDisplayContext)
			{
				try
				{
					BrowseDisplayContext browseContext = (BrowseDisplayContext)docContext;					
					if ((!(Domain.Model.TrackedCollection is LFolder)) || (!((LFolder)Domain.Model.TrackedCollection).Path.ToLower().Equals(browseContext.FolderPath.ToLower())))
					{
						Domain.Model.TrackedContext = null;
						Domain.Model.TrackedCollection = new LFolder(browseContext.FolderPath);
					}

					if (System.IO.File.Exists(((BrowseDisplayContext)docContext).Path))
					{
						// Dependent 
						PaneFocus.SetRelation("Browse", "InView");
					}
					PaneFocus.Activate("Browse");
					PaneFocus.Focus("Browse");
					
					Highlight(browseContext.Path);
				}
				catch (Exception e) { LLog.ErrorException(e.Message, e); }
			}
		}
		#endregion
		#region DragDrop
		/// <summary>
		/// The results list and the folder tree both use this pane as drag handler and drop
		/// handler.
		/// </summary>
		private void InitDragDrop()
		{
			DragDrop.DragDrop.SetIsDragSource(resultsList, true);
			DragDrop.DragDrop.SetIsDropTarget(resultsList, true);
			DragDrop.DragDrop.SetDragHandler(resultsList, this);
			DragDrop.DragDrop.SetDropHandler(resultsList, this);

			DragDrop.DragDrop.SetIsDragSource(foldersView, true);
			DragDrop.DragDrop.SetIsDropTarget(foldersView, true);
			DragDrop.DragDrop.SetDragHandler(foldersView, this);
			DragDrop.DragDrop.SetDropHandler(foldersView, this);
		}
		#region IDragSource
		/// <summary>
		/// Offers only Copy. Rows from the results list are turned from tree nodes into domain
		/// objects, while tree items are passed as they are; SetBrowse marks the data as browse
		/// data, so DragOver refuses to drop it back into this pane.
		/// </summary>
		void IDragSource.StartDrag(DragInfo dragInfo)
		{			
			dragInfo.Data = new System.Windows.DataObject();
			dragInfo.Effects = DragDropEffects.Copy;

			List<object> items = null;			
			if (dragInfo.VisualSource is TreeList)
			{
				items = DataHelper.GetDomainObjectsFromTreeNodes(dragInfo.SourceItems);
			}
			else
			{
				items = new List<object>(dragInfo.SourceItems.Cast<object>());
			}

			LDragDropManager.SetBrowse((IDataObject)dragInfo.Data, items);
		}
		#endregion

		#region IDropTarget
		/// <summary>
		/// Accepts only items that are not browse data. On the tree the target must be a FolderVM;
		/// on the list a folder must be shown and the target must be empty space or a folder row.
		/// Organiser data is accepted only when it holds no groups. Any other target gets no
		/// adorner and no effect.
		/// </summary>
		void IDropTarget.DragOver(DropInfo dropInfo)
		{
			if (dropInfo.VisualTarget is TreeView)
			{
				if ((!LDragDropManager.IsBrowse((IDataObject)dropInfo.Data)) &&
						(LDragDropManager.HasItems((IDataObject)dropInfo.Data)) &&
						(dropInfo.TargetItem is FolderVM))
				{
					if (!LDragDropManager.IsOrg((IDataObject)dropInfo.Data))
					{
						dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
						dropInfo.Effects = DragDropEffects.Copy;
					}
					else if (!LDragDropManager.ContainsOrgGroups((IDataObject)dropInfo.Data))
					{
						dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
						dropInfo.Effects = DragDropEffects.Copy;
					}
				}				
			}
			else if (dropInfo.VisualTarget is TreeList)
			{
				if ((currentPath != "") && (!LDragDropManager.IsBrowse((IDataObject)dropInfo.Data)) &&
						(LDragDropManager.HasItems((IDataObject)dropInfo.Data)) &&
				((dropInfo.TargetItem == null) || ((dropInfo.TargetItem is TreeNode) && (((TreeNode)dropInfo.TargetItem).Tag is FolderVM))))
				{
					if (!LDragDropManager.IsOrg((IDataObject)dropInfo.Data))
					{
						dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
						dropInfo.Effects = DragDropEffects.Copy;
					}
					else if (!LDragDropManager.ContainsOrgGroups((IDataObject)dropInfo.Data))
					{
						dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
						dropInfo.Effects = DragDropEffects.Copy;
					}
				}
			}
			else
			{
				dropInfo.DropTargetAdorner = null;
				dropInfo.Effects = DragDropEffects.None;
			}


		}

		/// <summary>
		/// The delegate captures the variable path rather than its value, so the reassignments
		/// below decide where the copy goes: the tree's target folder, the list row's folder, or
		/// the current folder for empty list space. The copy runs at Loaded priority, and an empty
		/// file list copies nothing.
		/// </summary>
		void IDropTarget.Drop(DropInfo dropInfo)
		{
			string path = currentPath;

			ADelegate d = delegate()
			{
				try
				{
					List<string> items = LDragDropManager.GetSystem((IDataObject)dropInfo.Data);
					
                    if (items.Count > 0)
					{
						try
						{
							CopyToFolder(items, path);
						}
						catch (Exception e) { LLog.ErrorException(e.Message, e); }
					}
				}
				catch (Exception e) { LLog.ErrorException(e.Message, e); }
			};

			if (dropInfo.VisualTarget is TreeView)
			{
				path = ((FolderVM)dropInfo.TargetItem).Folder.Path;
			}
			else if ((dropInfo.VisualTarget is TreeList) && (dropInfo.TargetItem != null))
			{
				path = ((FolderVM)((TreeNode)dropInfo.TargetItem).Tag).Folder.Path;
			}

			if (path != "") {
				RunImmd(d, DispatcherPriority.Loaded);
			}
		}

		private void CopyToFolder(List<string> items, string destfolder)
		{
			DataShellUtils.Paste(items, destfolder, false, "", this);
		}
		#endregion
		#endregion
		
		#region ContextMenus
		private void InitContextMenus()
		{
		}
		#endregion
		
		#region FCC
		/// <summary>
		/// An empty list means no browse items are offered to FloatContext.
		/// </summary>
		private void ClearFCC()
		{
			Domain.Model.FloatContext.SetBrowseItems(new List<object>());
		}

		private void SetBrowseFCC()
		{
			Domain.Model.FloatContext.SetBrowseItems(DataHelper.GetSelectedVMObjects(resultsList));
		}					
		#endregion

		#region State
		/// <summary>
		/// Restores the splitter width and the last folder; a folder that no longer exists leaves
		/// the pane empty. Highlight queues its own ContextIdle pass, so the selection is made
		/// after the fill.
		/// </summary>
		private void RestoreState()
		{		
			try
			{
				ContentsGrid.ColumnDefinitions[0].Width = AppState.State.Browsepane_col0_width;
				NavigateToFolder(AppState.State.DisplayedBrowsePath, null);
				// The saved selection is picked again once the folder has been listed.
				object sel = AppState.State.BrowseSelectedObject;
				if (sel is LFile || sel is LFolder)
				{
					Run(() => Highlight(DataMapUtils.ToPath(sel)), DispatcherPriority.ContextIdle);
				}
			}
			catch(Exception e) { LLog.ErrorException(e.Message, e); }
		}

		/// <summary>
		/// Keeps the selected object only when this pane is primary and a DataVM row is selected; a
		/// primary pane without a selection keeps the old value, and a non-primary pane clears it.
		/// </summary>
		internal void SaveState()
		{					
			try
			{
				AppState.State.Browsepane_col0_width = ContentsGrid.ColumnDefinitions[0].Width;
				AppState.State.DisplayedBrowsePath = currentPath != null ? currentPath : "";
				AppState.State.BrowseDisplayContext = null;						

				if (PaneFocus.IsPrimary)
				{
					if ((resultsList.SelectedItem != null) && (resultsList.SelectedItem is TreeNode) &&
						 (((TreeNode)resultsList.SelectedItem).Tag is DataVM))
					{
						DataVM d = (DataVM)((TreeNode)resultsList.SelectedItem).Tag;
						AppState.State.BrowseSelectedObject = d.DomainItem;
					}
				} else AppState.State.BrowseSelectedObject = null;
			}
			catch (Exception e)
			{
				LLog.ErrorException(e.Message, e);
			}
		}
		#endregion
		#region Dispose
		/// <summary>
		/// Removes the four model subscriptions made in InitModel, so the model's events no longer
		/// reference this pane.
		/// </summary>
		public void Dispose()
		{
			Domain.Model.TrackedDocumentChanged -= Model_DocumentChanged;
			Domain.Model.TrackedCollectionChanged -= Model_DocumentColChanged;
			Domain.Model.WhereEvent -= Model_DoWhereEvent;
			Domain.Model.LOrganise.orgItemRemoved -= LOrganise_orgItemRemoved;
			drivesVM.Dispose();
		}
		#endregion		
   }
}
