/*
 * Hosts the main window's layout logic: three function panes (Search, Organiser, Browse) stacked
 * in rows 0, 2 and 4 of leftGrid, an InView pane in column 5 of mainGrid, and a float context
 * control (fcc) in column 3 with a toggle button (colex) beside it. Pane focus events, clicks,
 * double-clicks and drags feed ExpandFunctionPane and RestoreFunctionPane, which animate row
 * heights with storyboards. The shared canAnimatePanes flag blocks overlapping animations until
 * anim_RemoveOrCompleted clears it, and that handler then repositions the context control through
 * RefreshFCC. paneExpandMode decides whether a click maximises the clicked pane or reapplies the
 * proportions the user dragged, which are kept in paneProportion. Layout is read from AppState
 * once the window handle exists and written back by SaveState.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Input;
using Evratra.Secretary.AppStore;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.UTMod;
using System.Windows.Media.Animation;
using System.Threading;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Evratra.Secretary.DragDrop;
using System.Windows.Markup;
using Evratra.Secretary.TMod;

namespace Evratra.Secretary.App
{
    public partial class MainForm : Window
    {
        #region Mainform Init

        /// <summary>
        /// For the left panes, MaximiseFocused grows the clicked pane while the others animate down
        /// to their MinHeight, and UserSized reapplies the stored paneProportion values. For
        /// inviewExpandMode, UserSized is the state set after ExpandRestoreInView has given InView
        /// the whole width.
        /// </summary>
        private enum PaneExpandMode
        {
            MaximiseFocused,
            UserSized
        };

        /// <summary>
        /// The order matters: fcc must be published before the XAML loads, the named panes and
        /// grids only exist after InitializeComponent, and InitFCCPost attaches fcc to a grid that
        /// InitializeComponent builds.
        /// </summary>
        public MainForm()
        {
            // fcc comes from its field initializer, which runs before the constructor body, so it
            // can be handed to Domain.Model ahead of InitializeComponent.
            InitFCCPre();

            InitializeComponent();

            InitCulture();
            InitFormHandlers();
            InitMainForm();
            InitPanes();

            InitTrial();

            InitFCCPost();
        }

        /// <summary>
        /// Only the calling UI thread gets this culture; any other thread keeps its own culture.
        /// </summary>
        private void InitCulture()
        {
            // Use British culture for dates and string sorting.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");            
        }

        private void InitFormHandlers()
        {
            // The storyboards target leftGrid.RowDefinitions[n].Name and resolve it through
            // anim.Begin(this, ...), so each animated row's name must be registered in this
            // window's name scope, or Begin cannot find its target.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName(Left0.Name, Left0);
            this.RegisterName(Left2.Name, Left2);
            this.RegisterName(Left4.Name, Left4);

            // SourceInitialized fires once the window handle exists and before the first layout,
            // which is why RestoreState defers its height check to the dispatcher.
            SourceInitialized += new EventHandler(MainForm_SourceInitialized);
            StateChanged += new EventHandler(MainForm_StateChanged);
            Closing += new System.ComponentModel.CancelEventHandler(MainForm_Closing);
        }

        private void MainForm_SourceInitialized(object sender, EventArgs e)
        {
            // This default is used unless RestoreState finds a saved pane name that matches one of
            // the three function panes.
            lastFocusPane = Organiser;
            RestoreState();
        }

        private void MainForm_StateChanged(object sender, EventArgs e)
        {
            // Hides the InView host while the window is minimised and shows it again on any other
            // state; the splitter handlers also toggle this same property.
            InView.viewhost.Visibility = (WindowState == WindowState.Minimized ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible);
        }

        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Each pane is disposed in its own try block so that an exception from InView still
            // lets Browse be disposed. Exceptions are only logged, and the close is not cancelled.
            try
            {
                InView.Dispose();
            }
            catch (Exception caught) 
            {
                LLog.ErrorException(caught.Message, caught);
            }


            try
            {
                Browse.Dispose();
            }
            catch (Exception caught) 
            {
                LLog.ErrorException(caught.Message, caught);
            }
        }
        #endregion

        #region Header Actions
        private void InitTrial()
        {
            // Runs at construction and again after the purchase dialog, so the button collapses
            // once Trial.IsTrial() stops returning true.
            btnPurchaseTrial.Visibility = (Trial.IsTrial() ? Visibility.Visible : Visibility.Collapsed);
        }

        private void btnTrial_Click(object sender, RoutedEventArgs e)
        {
            UsageTracker.AddStat(LSStats.mainTrial);
            Trial.ShowPurchase();
            // Re-evaluates the trial state after ShowPurchase returns, in case a purchase changed
            // it.
            InitTrial();
        }

        private void btnTips_Click(object sender, RoutedEventArgs e)
        {
            // The offset is relative to the button's top-left corner and is converted to screen
            // coordinates, so the guide opens just below it and shifted 188 px to the left.
            AppGuide.ShowAppGuide(btnTips.PointToScreen(new Point(-188, 38)));
        }

        private void btnManual_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute = true lets the operating system open the address with its default
            // handler rather than attempting to start it as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.evratra.example/Guide/start.aspx") { UseShellExecute = true });
        }

        private void btnSupport_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The Tag is "1" only while ShowCommentBox runs and is cleared when it returns, so
            // code that reads the tag during that call can tell that the box is open.
            btnSupport.Tag = "1";
            AppComment.ShowCommentBox(btnSupport.PointToScreen(new Point(-357, 38)));
            btnSupport.Tag = null;
        }
        #endregion

        #region Float Context Control
        private void InitFCCPre()
        {
            Domain.Model.FloatContext = fcc;
        }

        /// <summary>
        /// fcc starts at a fixed 450 px height, centred in column 3 of row 0; RefreshFCC later
        /// switches it to top alignment and positions it with margins.
        /// </summary>
        private void InitFCCPost()
        {
            mainGrid.Children.Add(fcc);

            fcc.Height = 450;
            fcc.VerticalAlignment = VerticalAlignment.Center;
            fcc.Margin = new Thickness(0, 0, 13, 0);

            Grid.SetColumn(fcc, 3);
            Grid.SetRow(fcc, 0);

            colex.SetValue(Button.FontWeightProperty, FontWeights.Bold);
            colex.Foreground = Brushes.Blue;

            // Only the three function panes are hooked, so resizing InView does not move the
            // context control.
            this.Search.SizeChanged += FunctionPane_SizeChanged;
            Organiser.SizeChanged += FunctionPane_SizeChanged;
            Browse.SizeChanged += FunctionPane_SizeChanged;
        }

        private FloatCommonContext fcc = new FloatCommonContext();
        /// <summary>
        /// Tracks whether column 3 is 140 px or 0 px wide. The splitter and InView restore code
        /// read it when rebuilding the columns, and SaveState persists it.
        /// </summary>
        private bool fccshown;

        private void ShowFCC()
        {
            // Draws a blue triangle whose point is at x = 0, meaning it points left toward the
            // panes, as the control to hide the context.
            Polygon poly = new Polygon();
            poly.Points.Add(new Point(0, 29));
            poly.Points.Add(new Point(7, 0));
            poly.Points.Add(new Point(7, 59));
            poly.Fill = new SolidColorBrush(Color.FromRgb(49, 106, 197));
            poly.StrokeThickness = 0;

            colex.Content = poly;
            // The 140 px context width is repeated in centreRightSplit_DragDelta,
            // ExpandFunctionPane and ExpandRestoreInView, so any change must be made in all of
            // them together.
            mainGrid.ColumnDefinitions[3].SetValue(ColumnDefinition.WidthProperty, new GridLength(140));
            colex.ToolTip = "Hide Context";

            fccshown = true;
        }

        private void HideFCC()
        {
            // Draws an orange triangle whose point is at x = 7, meaning it points right, as the
            // control to show the context.
            Polygon poly = new Polygon();
            poly.Points.Add(new Point(0, 0));
            poly.Points.Add(new Point(0, 59));
            poly.Points.Add(new Point(7, 29));
            poly.Fill = new SolidColorBrush(Colors.Orange);
            poly.StrokeThickness = 0;

            colex.Content = poly;
            mainGrid.ColumnDefinitions[3].SetValue(ColumnDefinition.WidthProperty, new GridLength(0));
            colex.ToolTip = "Show Context";

            fccshown = false;
        }

        private void RefreshFCC()
        {
            RefreshFCC(true);
        }

        /// <summary>
        /// Positions fcc and the colex toggle beside whichever pane PaneFocus reports as focused.
        /// When fullRefresh is false, as from SizeChanged, only the margins are recomputed and the
        /// opacity and alignment are left as they are.
        /// </summary>
        private void RefreshFCC(bool fullRefresh)
        {
            switch (PaneFocus.GetFocused())
            {
                case "Organiser":
                    if (fullRefresh) { colex.Opacity = 1; fcc.Opacity = 1; fcc.Margin = new Thickness(0, 0, 0, 0); fcc.VerticalAlignment = VerticalAlignment.Top; colex.VerticalAlignment = VerticalAlignment.Top; }

                    // Centres colex on the Organiser pane, capped at 450 px; with Organiser 300 px
                    // high the top margin is 300/2 - 20 = 130.
                    colex.Margin = new Thickness(0, (Math.Min(Organiser.ActualHeight, 450) / 2 - 20), 0, 0);
                    break;
                case "Search":
                    if (fullRefresh) { colex.Opacity = 1; fcc.Opacity = 1; fcc.VerticalAlignment = VerticalAlignment.Top; colex.VerticalAlignment = VerticalAlignment.Top; }

                    // Search starts below Organiser plus a 7 px gap. If fcc would overflow the
                    // grid, its bottom is pinned to the grid's bottom using the 450 px height;
                    // with a grid of 800 and Organiser at 500, searchTop 507 leaves 293, so the
                    // top becomes 350.
                    double searchTop = Organiser.ActualHeight + 7;
                    if ((mainGrid.ActualHeight - searchTop) < fcc.ActualHeight) { searchTop = mainGrid.ActualHeight - 450; }

                    fcc.Margin = new Thickness(0, searchTop, 0, 0);
                    colex.Margin = new Thickness(0, Organiser.ActualHeight + (Math.Min(Search.ActualHeight, 450) / 2 - 20), 0, 0);
                    break;
                case "Browse":
                    if (fullRefresh) { colex.Opacity = 1; fcc.Opacity = 1; fcc.VerticalAlignment = VerticalAlignment.Top; colex.VerticalAlignment = VerticalAlignment.Top; }

                    // Browse sits below both other panes and their two 7 px gaps, and it uses the
                    // same rule for pinning to the bottom as Search.
                    double browseTop = (Search.ActualHeight + Organiser.ActualHeight + 14);
                    if ((mainGrid.ActualHeight - browseTop) < fcc.ActualHeight) { browseTop = mainGrid.ActualHeight - 450; }

                    fcc.Margin = new Thickness(0, browseTop, 0, 0);
                    colex.Margin = new Thickness(0, (Search.ActualHeight + Organiser.ActualHeight + (Math.Min(Browse.ActualHeight, 450) / 2 - 20)), 0, 0);
                    break;
                case "InView":
                    // When InView is primary the context controls are dimmed to 0.3; a function
                    // pane taking focus sets them back to 1.
                    if (InView.PaneFocus.IsPrimary)
                    {
                        // When InView is focused but not primary, nothing is changed and the
                        // controls keep their previous opacity and position.
                        if (fullRefresh) { colex.Opacity = 0.3; fcc.Opacity = 0.3; }
                    }
                    break;
            }
        }

        private void btnFCC_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the context column and records a usage statistic for the chosen direction.
            if (fccshown)
            {
                HideFCC();
                UsageTracker.AddStat(LSStats.mainFCCBlue);
            }
            else
            {
                ShowFCC();
                UsageTracker.AddStat(LSStats.mainFCCOrange);
            }
        }
        #endregion

        #region MainForm Behaviours
        /// <summary>
        /// When set to false, disabling the window leaves baseGrid at full opacity.
        /// </summary>
        public Boolean TieOpacityWithEnabledState { get; set; }
        private void InitMainForm()
        {
            TieOpacityWithEnabledState = true;
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(MainForm_IsEnabledChanged);
        }

        private void MainForm_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (TieOpacityWithEnabledState)
            {
                // Dims the whole base grid to half opacity while the window is disabled.
                if (this.IsEnabled) { baseGrid.Opacity = 1; }
                else { baseGrid.Opacity = 0.5; }
            }
        }
        #endregion

        #region Panes Management
        private void InitPanes()
        {
            // imgLogo serves as the keyboard-focus sink that InViewPane_PreviewMouseDown moves
            // focus to.
            PaneFocus.DeFocusElement = imgLogo;

            this.Search.PaneFocus.Activated += new Activated(FunctionPaneFocus_ActivatedOrGreened);
            this.Search.PaneFocus.Focused += new Focused(FunctionPaneFocus_Focused);
            
            Organiser.PaneFocus.Activated += new Activated(FunctionPaneFocus_ActivatedOrGreened);
            // Only Organiser subscribes to Greened, and InView subscribes only to Focused, so
            // InView focus never triggers a row resize here.
            Organiser.PaneFocus.Greened += new Greened(FunctionPaneFocus_ActivatedOrGreened);
            Organiser.PaneFocus.Focused += new Focused(FunctionPaneFocus_Focused);

            Browse.PaneFocus.Activated += new Activated(FunctionPaneFocus_ActivatedOrGreened);
            Browse.PaneFocus.Focused += new Focused(FunctionPaneFocus_Focused);

            InView.PaneFocus.Focused += new Focused(FunctionPaneFocus_Focused);
        }

        // Splitter Actions

        private void leftSplitter_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Set Star values whilst explicitly setting any Pixel values
            leftGrid.RowDefinitions[0].Height = new GridLength(leftGrid.RowDefinitions[0].ActualHeight / (leftGrid.ActualHeight - 6), GridUnitType.Star);            
            // Each row becomes a star weight equal to its share of the height minus 6, the two 3
            // px splitter rows. With leftGrid 606 high and rows of 200, 150 and 250, the weights
            // are 0.333, 0.25 and 0.417, and the drag handlers can then work in proportions.
            leftGrid.RowDefinitions[2].Height = new GridLength(leftGrid.RowDefinitions[2].ActualHeight / (leftGrid.ActualHeight - 6), GridUnitType.Star);
            leftGrid.RowDefinitions[4].Height = new GridLength(leftGrid.RowDefinitions[4].ActualHeight / (leftGrid.ActualHeight - 6), GridUnitType.Star);

            if (sender == leftSplit1) { UsageTracker.AddStat(LSStats.paneAdjustSplitterSearchOrg); }
            if (sender == leftSplit2) { UsageTracker.AddStat(LSStats.paneAdjustSplitterOrgBrowse); }
        }

        /// <summary>
        /// Moves the boundary between rows 0 and 2: row 0 gains VerticalChange and row 2 loses it.
        /// When dragging down while row 2 is already within 1 px of its MinHeight, row 4 gives up
        /// the space instead, so the middle row is pushed. For a 606 grid with rows of 200, 150 and
        /// 250, a +10 drag gives 0.35, 0.233 and 0.417.
        /// </summary>
        private void leftSplitter1_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Decimal proportions of displayed rows
            double r0 = 0, r2 = 0, r4 = 0;
            // A single minimum proportion, taken from row 0's MinHeight less 2 px, is applied to
            // all three rows. If any row would fall below it, the whole step is dropped rather
            // than clamped.
            double doubleMinPaneHeight = (leftGrid.RowDefinitions[0].MinHeight - 2) / (leftGrid.ActualHeight - 6);

            if (e.VerticalChange > 0 && Math.Abs(leftGrid.RowDefinitions[2].ActualHeight - leftGrid.RowDefinitions[2].MinHeight) < 1)
            {
                r0 = (leftGrid.RowDefinitions[0].ActualHeight + e.VerticalChange) / (leftGrid.ActualHeight - 6);
                r2 = leftGrid.RowDefinitions[2].ActualHeight / (leftGrid.ActualHeight - 6);
                r4 = (leftGrid.RowDefinitions[4].ActualHeight - e.VerticalChange) / (leftGrid.ActualHeight - 6);                
            }
            else
            {
                r0 = (leftGrid.RowDefinitions[0].ActualHeight + e.VerticalChange) / (leftGrid.ActualHeight - 6);
                r2 = (leftGrid.RowDefinitions[2].ActualHeight - e.VerticalChange) / (leftGrid.ActualHeight - 6);
                r4 = leftGrid.RowDefinitions[4].ActualHeight / (leftGrid.ActualHeight - 6);
            }

            if ((r0 >= doubleMinPaneHeight) && (r2 >= doubleMinPaneHeight) && (r4 >= doubleMinPaneHeight))
            {
                leftGrid.RowDefinitions[0].Height = new GridLength(r0, GridUnitType.Star);
                leftGrid.RowDefinitions[2].Height = new GridLength(r2, GridUnitType.Star);
                leftGrid.RowDefinitions[4].Height = new GridLength(r4, GridUnitType.Star);
            }

            // Marking the event handled stops the GridSplitter's own resizing, and switching to
            // UserSized makes later clicks reapply these proportions instead of maximising.
            e.Handled = true;
            paneExpandMode = PaneExpandMode.UserSized;
        }


        /// <summary>
        /// Mirrors the first splitter handler for the boundary between rows 2 and 4. When dragging
        /// up while row 2 sits at its MinHeight, row 0 shrinks and row 4 grows instead.
        /// </summary>
        private void leftSplitter2_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Decimal proportions of displayed rows
            double r0 = 0, r2 = 0, r4 = 0;
            double doubleMinPaneHeight = (leftGrid.RowDefinitions[0].MinHeight - 2) / (leftGrid.ActualHeight - 6);

            if (e.VerticalChange < 0 && Math.Abs(leftGrid.RowDefinitions[2].ActualHeight - leftGrid.RowDefinitions[2].MinHeight) < 1)
            {
                r0 = (leftGrid.RowDefinitions[0].ActualHeight + e.VerticalChange) / (leftGrid.ActualHeight - 6);
                r2 = leftGrid.RowDefinitions[2].ActualHeight / (leftGrid.ActualHeight - 6);
                r4 = (leftGrid.RowDefinitions[4].ActualHeight - e.VerticalChange) / (leftGrid.ActualHeight - 6);
            }
            else
            {
                r0 = leftGrid.RowDefinitions[0].ActualHeight / (leftGrid.ActualHeight - 6);
                r2 = (leftGrid.RowDefinitions[2].ActualHeight + e.VerticalChange) / (leftGrid.ActualHeight - 6);
                r4 = (leftGrid.RowDefinitions[4].ActualHeight - e.VerticalChange) / (leftGrid.ActualHeight - 6);
            }

            if ((r0 >= doubleMinPaneHeight) && (r2 >= doubleMinPaneHeight) && (r4 >= doubleMinPaneHeight))
            {
                leftGrid.RowDefinitions[0].Height = new GridLength(r0, GridUnitType.Star);
                leftGrid.RowDefinitions[2].Height = new GridLength(r2, GridUnitType.Star);
                leftGrid.RowDefinitions[4].Height = new GridLength(r4, GridUnitType.Star);
            }

            e.Handled = true;
            paneExpandMode = PaneExpandMode.UserSized;
        }

        private void leftSplitter_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Stores the final proportions, which RestoreFunctionPane later uses as its targets in
            // UserSized mode.
            paneProportion[0] = leftGrid.RowDefinitions[0].ActualHeight / (leftGrid.ActualHeight - 6);
            paneProportion[2] = leftGrid.RowDefinitions[2].ActualHeight / (leftGrid.ActualHeight - 6);
            paneProportion[4] = leftGrid.RowDefinitions[4].ActualHeight / (leftGrid.ActualHeight - 6);

            if (sender == leftSplit2 && Browse.PaneFocus.IsSecondary)
            {
                // Records the Browse row's pixel height as its secondary minimum, so a later
                // RestoreFunctionPane call with secondary set keeps Browse at least this tall.
                paneMinSecondaryHeight[4] = leftGrid.RowDefinitions[4].ActualHeight;
            }
            RefreshFCC();
        }

        // External Actions

        private PaneExpandMode paneExpandMode = PaneExpandMode.MaximiseFocused;
        /// <summary>
        /// InView's column mode is tracked apart from the left panes' mode, so expanding InView
        /// does not change how function-pane clicks behave.
        /// </summary>
        private PaneExpandMode inviewExpandMode = PaneExpandMode.MaximiseFocused;

        /// <summary>
        /// Set to false when a storyboard starts and back to true on Completed or RemoveRequested.
        /// While it is false, calls with allowSimultaneous false return immediately.
        /// </summary>
        private bool canAnimatePanes = true;
        /// <summary>
        /// Indexed by grid row, so only entries 0, 2 and 4 are used. The initial 1s give equal
        /// thirds.
        /// </summary>
        private double[] paneProportion = new double[] { 1, 1, 1, 1, 1 };
        /// <summary>
        /// Minimum heights used when a pane is restored as secondary. Entry 4 is overwritten by the
        /// Browse splitter on mouse-up.
        /// </summary>
        private double[] paneMinSecondaryHeight = new double[] { 200, 1, 200, 1, 200 };
        /// <summary>
        /// Fixed 200 px minimum for a pane restored as the focused one;
        /// FunctionPaneFocus_ActivatedOrGreened also compares against it to detect a telescoped
        /// pane.
        /// </summary>
        private double[] paneMinHeight = new double[] { 200, 1, 200, 1, 200 };

        #region Expand / Restore Function Panes

        /// <summary>
        /// Names must match exactly, and an unknown name does nothing. The function panes are
        /// expanded with ensureMinWidth, even during an animation. For "InView", a function column
        /// wider than 460 px forces UserSized, so ExpandRestoreInView takes its restore branch and
        /// resets that column to 455 px.
        /// </summary>
        public void ExpandPane(string pane)
        {
            if (pane == "Search") { ExpandFunctionPane(Search, true, true, true); }
            if (pane == "Organiser") { ExpandFunctionPane(Organiser, true, true, true); }
            if (pane == "Browse") { ExpandFunctionPane(Browse, true, true, true); }
            if (pane == "InView")
            {
                if (this.mainGrid.ColumnDefinitions[0].ActualWidth > 460)
                {
                    inviewExpandMode = PaneExpandMode.UserSized;
                    ExpandRestoreInView();
                }
            }
        }

        private void FunctionPane_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                // A double-click within the top 40 px of a pane expands it. Because largeonly is
                // false, a pane that is already near full height is restored to the user
                // proportions instead, so repeated double-clicks toggle.
                if (e.GetPosition(sender as IInputElement).Y < 40) { ExpandFunctionPane((UIElement)sender, false, false); }
            }
        }

        /// <summary>
        /// Holds the pane that last received a single click. RestoreFunctionPane reads it to decide
        /// which rows give up space, so it must still hold the previous pane when that method runs.
        /// </summary>
        private object lastFocusPane;

        private void FunctionPane_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Bring back inview if focus now other pane from browse
            if (lastFocusPane != sender && ((Pane)sender).PaneFocus.State.HasChild && ((Pane)sender).PaneFocus.State.Child.Name == "InView")
            {
                // Reactivates InView's file only when focus is not arriving from InView itself.
                if (lastFocusPane == null || lastFocusPane != InView)
                {
                    InView.ActivateFile();
                }
            }

            // Disconnect browse if now not basing on organiser or search
            if (lastFocusPane != sender && ((Pane)sender).PaneFocus.State.Name != "Browse")
            {
                // Clears Browse's relation when the clicked pane is neither Browse nor the parent
                // of Browse.
                if (((Pane)sender).PaneFocus.State.Child == null || ((Pane)sender).PaneFocus.State.Child.Name != "Browse")
                {
                    PaneFocus.SetRelation(null, "Browse");
                }
            }

            // Only single clicks change the layout; double-clicks are left to
            // FunctionPane_MouseDown.
            if (e.ClickCount == 1)
            {
                switch (paneExpandMode)
                {
                    // In this mode a click on Organiser never triggers an expand here.
                    case PaneExpandMode.MaximiseFocused:
                        // If this isn't organiser, maximise
                        if (sender != Organiser) { ExpandFunctionPane((UIElement)sender, true, false); }
                        break;
                    // Proportions are reapplied only when the click moves to a different pane.
                    // Because lastFocusPane is updated afterwards, RestoreFunctionPane sees the
                    // previously clicked pane.
                    case PaneExpandMode.UserSized:
                        // Set splitter positions by maximise-focused but do not change focused
                        if (lastFocusPane != sender) { RestoreFunctionPane((UIElement)sender, true, false, true); }
                        break;
                }

                lastFocusPane = sender;
            }
        }

		private void FunctionPane_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Passes false so that a resize only moves the margins and does not reset opacity or
			// alignment.
			RefreshFCC(false);
		}
		
        private void FunctionPane_DragEnter(object sender, DragEventArgs e)
        {
            // Dragging content over a pane expands it. This is skipped while an animation runs,
            // and a pane that is already near full height toggles back to the user proportions.
            ExpandFunctionPane((UIElement)sender, false, false);
        }

        private void FunctionPaneFocus_Focused(Pane pane)
        {
            RefreshFCC();
        }

        /// <summary>
        /// Restores a newly activated pane when it is shorter than paneMinHeight for its row. In
        /// MaximiseFocused mode it first builds user proportions from the current layout; otherwise
        /// it restores the pane as secondary.
        /// </summary>
        private void FunctionPaneFocus_ActivatedOrGreened(Pane pane)
        {
            // How high should things be if this get focus, decided by height of this pane
            int thisRow = 0;

            if (pane == Search) { thisRow = 0; }
            if (pane == Organiser) { thisRow = 2; }
            if (pane == Browse) { thisRow = 4; }

            // If the currently focused pane is telescoped, restore it with this pane
            if (pane.ActualHeight < paneMinHeight[thisRow] && paneExpandMode == PaneExpandMode.MaximiseFocused)
            {
                if (paneExpandMode == PaneExpandMode.MaximiseFocused)
                {
                    // Set to usersized, nominate pane with highest current mmbox
                    paneExpandMode = PaneExpandMode.UserSized;
                    int nominated = 0;
                    // Each pane is compared with the tallest found so far.
                    if (leftGrid.RowDefinitions[2].ActualHeight > leftGrid.RowDefinitions[nominated].ActualHeight) { nominated = 2; }
                    if (leftGrid.RowDefinitions[4].ActualHeight > leftGrid.RowDefinitions[nominated].ActualHeight) { nominated = 4; }

                    // Set proportions
                    paneProportion[0] = paneProportion[2] = paneProportion[4] = 40 / (leftGrid.ActualHeight - 6);
                    paneProportion[nominated] = (leftGrid.ActualHeight - 6 - 40 - 40) / (leftGrid.ActualHeight - 6);

                    RestoreFunctionPane(pane, true, false, true);
                }
            }
            else 
            {
                if (pane.ActualHeight < paneMinHeight[thisRow])
                {
                    // Passing secondary as true makes the restore use paneMinSecondaryHeight,
                    // including any Browse height recorded by the splitter.
                    RestoreFunctionPane(pane, true, true, true);
                }
            }

            RefreshFCC();
        }

        #endregion

        #region FunctionPane Actions
        private void ExpandFunctionPane(UIElement pane, bool largeonly, bool allowSimultaneous)
        {
            ExpandFunctionPane(pane, largeonly, allowSimultaneous, false);
        }

        /// <summary>
        /// Grows the pane's row to take everything the other two give up as they animate down to
        /// their MinHeight. When the pane is already large and largeonly is false, it switches to
        /// UserSized and restores instead. Organiser maps to row 0, Search to row 2 and Browse to
        /// row 4; any other element leaves all three indices at 0.
        /// </summary>
        private void ExpandFunctionPane(UIElement pane, bool largeonly, bool allowSimultaneous, bool ensureMinWidth)
        {
            if (!allowSimultaneous && !canAnimatePanes) { return; };

            // Find who's getting bigger, and who's shrinking
            int big, small1, small2;
            big = small1 = small2 = 0;
            if (pane == Organiser) { big = 0; small1 = 2; small2 = 4; }
            if (pane == Search) { big = 2; small1 = 0; small2 = 4; }
            if (pane == Browse) { big = 4; small1 = 0; small2 = 2; }

            // ensureMinWidth is set only by ExpandPane. If the function column is under 400 px it
            // is widened to 455 px, and if InView had been maximised, every column is rebuilt as
            // ExpandRestoreInView would rebuild it.
            if (ensureMinWidth && mainGrid.ColumnDefinitions[0].ActualWidth < 400)
            {
                if (inviewExpandMode == PaneExpandMode.UserSized)
                {
                    mainGrid.ColumnDefinitions[0].Width = new GridLength(455, GridUnitType.Pixel);
                    mainGrid.ColumnDefinitions[5].Width = new GridLength(1, GridUnitType.Star);
                    mainGrid.ColumnDefinitions[1].Width = new GridLength(4, GridUnitType.Pixel);
                    mainGrid.ColumnDefinitions[2].Width = new GridLength(13);
                    if (fccshown) { mainGrid.ColumnDefinitions[3].Width = new GridLength(140); }
                    else { mainGrid.ColumnDefinitions[3].Width = new GridLength(0); }
                    inviewExpandMode = PaneExpandMode.MaximiseFocused;
                }
                else
                {
                    mainGrid.ColumnDefinitions[0].Width = new GridLength(455, GridUnitType.Pixel);
                }
            }

            // If it is not already close to the max height
            //                             1st pane        3rd pane        2 Splitters
            if (leftGrid.RowDefinitions[big].ActualHeight < leftGrid.ActualHeight - 40 - 40 - 3 - 3)
            {
                if (pane == Organiser) { UsageTracker.AddStat(LSStats.paneExpandOrg); }
                if (pane == Search) { UsageTracker.AddStat(LSStats.paneExpandSearch); }
                if (pane == Browse) { UsageTracker.AddStat(LSStats.paneExpandBrowse); }

                // Animate transition
                canAnimatePanes = false;
                paneExpandMode = PaneExpandMode.MaximiseFocused;
                // The shrinking rows are frozen at their current pixel heights and the big row
                // becomes 1*, so it absorbs the pixels the shrink animations release each frame.
                leftGrid.RowDefinitions[small1].Height = new GridLength(leftGrid.RowDefinitions[small1].ActualHeight, GridUnitType.Pixel);
                leftGrid.RowDefinitions[small2].Height = new GridLength(leftGrid.RowDefinitions[small2].ActualHeight, GridUnitType.Pixel);
                leftGrid.RowDefinitions[big].Height = new GridLength(1, GridUnitType.Star);
                
                Storyboard anim = new Storyboard();
                // Index 0 is also the value used when nothing has been assigned, so a shrink is
                // animated only for a row other than the one growing.
                if (small1 != big)
                {
                    GridLengthAnimation shrink1 = new GridLengthAnimation();
                    shrink1.From = new GridLength(leftGrid.RowDefinitions[small1].ActualHeight, GridUnitType.Pixel);
                    shrink1.To = new GridLength(leftGrid.RowDefinitions[small1].MinHeight, GridUnitType.Pixel);
                    // Each shrink lasts 200 ms and runs at 30 frames per second.
                    shrink1.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 200));
                    System.Windows.Media.Animation.Timeline.SetDesiredFrameRate(shrink1, 30);
                    System.Windows.Media.Animation.Storyboard.SetTargetName(shrink1, leftGrid.RowDefinitions[small1].Name);
                    System.Windows.Media.Animation.Storyboard.SetTargetProperty(shrink1, new PropertyPath(RowDefinition.HeightProperty));
                    anim.Children.Add(shrink1);
                }

                if (small2 != big)
                {
                    GridLengthAnimation shrink2 = new GridLengthAnimation();
                    shrink2.From = new GridLength(leftGrid.RowDefinitions[small2].ActualHeight, GridUnitType.Pixel);
                    shrink2.To = new GridLength(leftGrid.RowDefinitions[small2].MinHeight, GridUnitType.Pixel);
                    shrink2.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 200));
                    System.Windows.Media.Animation.Timeline.SetDesiredFrameRate(shrink2, 30);
                    System.Windows.Media.Animation.Storyboard.SetTargetName(shrink2, leftGrid.RowDefinitions[small2].Name);
                    System.Windows.Media.Animation.Storyboard.SetTargetProperty(shrink2, new PropertyPath(RowDefinition.HeightProperty));
                    anim.Children.Add(shrink2);
                }

                // Both Completed and RemoveRequested re-enable animation, so a storyboard replaced
                // by a later SnapshotAndReplace call still clears the flag.
                anim.Completed += new EventHandler(anim_RemoveOrCompleted);
                anim.RemoveRequested += new EventHandler(anim_RemoveOrCompleted);

                // Begin resolves the target names in this window's scope, and SnapshotAndReplace
                // takes over any animation running on those rows from its current value.
                anim.Begin(this, HandoffBehavior.SnapshotAndReplace);
            }
            else
            {
                // The pane is already near full height, so a non-largeonly call toggles it back to
                // user sizing.
                if (!largeonly)
                {
                    paneExpandMode = PaneExpandMode.UserSized;
                    RestoreFunctionPane(pane, true, false, allowSimultaneous);
                }
            }
        }

        /// <summary>
        /// Animates the three rows toward paneProportion, first lifting the expanded row to its
        /// minimum (the secondary table when secondary is set) by taking height from the other two.
        /// force is not read.
        /// </summary>
        private void RestoreFunctionPane(UIElement pane, bool force, bool secondary, bool allowSimultaneous)
        {
            if (!allowSimultaneous && !canAnimatePanes) { return; };

            if (pane == Organiser) { UsageTracker.AddStat(LSStats.paneContractOrg); }
            if (pane == Search) { UsageTracker.AddStat(LSStats.paneContractSearch); }
            if (pane == Browse) { UsageTracker.AddStat(LSStats.paneContractBrowse); }

            double[] minHeight = paneMinHeight;
            if (secondary) { minHeight = paneMinSecondaryHeight; }

            // The indices come from the pane and lastFocusPane: expanded is the pane's own row,
            // unfocused2 gives up space first, and unfocused1 covers the rest. With any other
            // combination, such as lastFocusPane being InView, all three indices stay 0.
            int expanded, unfocused1, unfocused2;
            expanded = unfocused1 = unfocused2 = 0;

            if (pane == Search && lastFocusPane == Search) { expanded = 2; unfocused1 = 0; unfocused2 = 4; }
            if (pane == Organiser && lastFocusPane == Search) { expanded = 0; unfocused1 = 4; unfocused2 = 2; }
            if (pane == Browse && lastFocusPane == Search) { expanded = 4; unfocused1 = 0; unfocused2 = 2; }
            if (pane == Search && lastFocusPane == Organiser) { expanded = 2; unfocused1 = 0; unfocused2 = 4; }
            if (pane == Organiser && lastFocusPane == Organiser) { expanded = 0; unfocused1 = 2; unfocused2 = 4; }
            if (pane == Browse && lastFocusPane == Organiser) { expanded = 4; unfocused1 = 2; unfocused2 = 0; }
            if (pane == Search && lastFocusPane == Browse) { expanded = 2; unfocused1 = 4; unfocused2 = 0; }
            if (pane == Organiser && lastFocusPane == Browse) { expanded = 0; unfocused1 = 4; unfocused2 = 2; }
            if (pane == Browse && lastFocusPane == Browse) { expanded = 4; unfocused1 = 0; unfocused2 = 2; }


            // Converts the current heights into star weights, so the animation runs from star to
            // star. Dividing by the full height makes them sum slightly below 1; with 606 and rows
            // of 200, 150 and 250 the weights are 0.330, 0.248 and 0.413.
            leftGrid.RowDefinitions[0].Height = new GridLength(leftGrid.RowDefinitions[0].ActualHeight / leftGrid.ActualHeight, GridUnitType.Star);
            leftGrid.RowDefinitions[2].Height = new GridLength(leftGrid.RowDefinitions[2].ActualHeight / leftGrid.ActualHeight, GridUnitType.Star);
            leftGrid.RowDefinitions[4].Height = new GridLength(leftGrid.RowDefinitions[4].ActualHeight / leftGrid.ActualHeight, GridUnitType.Star);

            if (paneProportion[expanded] * leftGrid.ActualHeight < minHeight[expanded])
            {
                double expandedHeight = paneProportion[expanded] * (leftGrid.ActualHeight - 6);
                double expandedMinHeight = minHeight[expanded];
                double shortfall = expandedMinHeight - expandedHeight;

                double unfocused1Height = paneProportion[unfocused1] * (leftGrid.ActualHeight - 6);
                double unfocused1Final = 0;

                double unfocused2Height = paneProportion[unfocused2] * (leftGrid.ActualHeight - 6);
                double unfocused2MinHeight = minHeight[unfocused2];
                double unfocused2Final = 0;

                paneProportion[expanded] = minHeight[expanded] / (leftGrid.ActualHeight - 6);
                // If unfocused2 has more spare height above its minimum than the shortfall, it
                // alone gives the shortfall up.
                if ((unfocused2Height - unfocused2MinHeight) > shortfall)
                {
                    unfocused1Final = unfocused1Height;
                    unfocused2Final = unfocused2Height - shortfall;
                }

                // Otherwise unfocused2 drops to its minimum and unfocused1 covers the rest. With
                // base 600, min 200 and proportions 0.1, 0.5 and 0.4 (60, 300 and 240 px), the
                // shortfall is 140, unfocused2 gives 40, and unfocused1 goes 300 → 200, so every
                // row ends at 0.333.
                if (unfocused2Height >= unfocused2MinHeight && (unfocused2Height - unfocused2MinHeight) <= shortfall)
                {
                    unfocused1Final = unfocused1Height - (shortfall - (unfocused2Height - unfocused2MinHeight));
                    unfocused2Final = unfocused2MinHeight;
                }

                // If unfocused2 is already below its minimum, unfocused1 gives up the whole
                // shortfall.
                if (unfocused2Height < unfocused2MinHeight && (unfocused2Height - unfocused2MinHeight) <= shortfall)
                {
                    unfocused1Final = unfocused1Height - shortfall;
                    unfocused2Final = unfocused2Height;
                }

                // The three proportions are normalised by their total so they sum to 1.
                paneProportion[expanded] = expandedMinHeight / (expandedMinHeight + unfocused1Final + unfocused2Final);
                paneProportion[unfocused1] = unfocused1Final / (expandedMinHeight + unfocused1Final + unfocused2Final);
                paneProportion[unfocused2] = unfocused2Final / (expandedMinHeight + unfocused1Final + unfocused2Final);
            }

            // No animation runs unless all three proportions are positive.
            if (paneProportion[0] > 0 && paneProportion[2] > 0 && paneProportion[4] > 0)
            {
                bool closeEnough = true;
                GridLength current = leftGrid.RowDefinitions[0].Height;
                // Each current weight is compared with its normalised target. If all three are
                // within 0.05, for example 0.33 against 0.35, no animation is started.
                if (Math.Abs(current.Value - paneProportion[0] / (paneProportion[0] + paneProportion[2] + paneProportion[4])) > 0.05) { closeEnough = false; }
                current = leftGrid.RowDefinitions[2].Height;
                if (Math.Abs(current.Value - paneProportion[2] / (paneProportion[0] + paneProportion[2] + paneProportion[4])) > 0.05) { closeEnough = false; }
                if (Math.Abs(leftGrid.RowDefinitions[4].Height.Value - paneProportion[4] / (paneProportion[0] + paneProportion[2] + paneProportion[4])) > 0.05) { closeEnough = false; }
                if (closeEnough == false)
                {
                    canAnimatePanes = false;
                    Storyboard anim = new Storyboard();
                    GridLengthAnimation anim1 = new GridLengthAnimation();
                    anim1.From = leftGrid.RowDefinitions[0].Height;
                    // The raw proportions are used as the targets, which works because star
                    // lengths only matter relative to each other.
                    anim1.To = new GridLength(paneProportion[0], GridUnitType.Star);
                    anim1.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 200));
                    System.Windows.Media.Animation.Timeline.SetDesiredFrameRate(anim1, 30);
                    System.Windows.Media.Animation.Storyboard.SetTargetName(anim1, leftGrid.RowDefinitions[0].Name);
                    System.Windows.Media.Animation.Storyboard.SetTargetProperty(anim1, new PropertyPath(RowDefinition.HeightProperty));
                    anim.Children.Add(anim1);

                    GridLengthAnimation anim2 = new GridLengthAnimation();
                    anim2.From = leftGrid.RowDefinitions[2].Height;
                    anim2.To = new GridLength(paneProportion[2], GridUnitType.Star);
                    anim2.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 200));
                    System.Windows.Media.Animation.Timeline.SetDesiredFrameRate(anim2, 30);
                    System.Windows.Media.Animation.Storyboard.SetTargetName(anim2, leftGrid.RowDefinitions[2].Name);
                    System.Windows.Media.Animation.Storyboard.SetTargetProperty(anim2, new PropertyPath(RowDefinition.HeightProperty));
                    anim.Children.Add(anim2);

                    GridLengthAnimation anim3 = new GridLengthAnimation();
                    anim3.From = leftGrid.RowDefinitions[4].Height;
                    anim3.To = new GridLength(paneProportion[4], GridUnitType.Star);
                    anim3.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 200));
                    System.Windows.Media.Animation.Timeline.SetDesiredFrameRate(anim3, 30);
                    System.Windows.Media.Animation.Storyboard.SetTargetName(anim3, leftGrid.RowDefinitions[4].Name);
                    System.Windows.Media.Animation.Storyboard.SetTargetProperty(anim3, new PropertyPath(RowDefinition.HeightProperty));
                    anim.Children.Add(anim3);

                    anim.Completed += new EventHandler(anim_RemoveOrCompleted);
                    anim.RemoveRequested += new EventHandler(anim_RemoveOrCompleted);

                    anim.Begin(this, HandoffBehavior.SnapshotAndReplace);
                }
            }
        }
        #endregion

        #region Animation Ending
        private void anim_RemoveOrCompleted(object sender, EventArgs e)
        {
            // Re-enables pane animation and repositions the context control for the final heights.
            canAnimatePanes = true;
            RefreshFCC();
        }
        #endregion

        #endregion

        #region InView Pane
        // Splitter Actions
        private void centreSplitter_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hide the InView content, we get enough of a preview of its size in the grid
            InView.viewhost.Visibility = System.Windows.Visibility.Hidden;

            // Both centre splitters record the same usage statistic.
            if (sender == centreLeftSplit || sender == centreRightSplit) { UsageTracker.AddStat(LSStats.paneAdjustSplitterFunctionsInview); }
        }

        /// <summary>
        /// Column 0 takes whatever is left after the 4 px splitter, the 13 px toggle column, the
        /// context width, the second 4 px splitter and InView's new width. With mainGrid 1200,
        /// InView 700 and a -50 drag, InView becomes 750 and column 0 becomes 1200-4-13-140-4-750 =
        /// 289.
        /// </summary>
        private void centreRightSplit_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double fccWidth = (fccshown ? 140 : 0);

            try
            {
                double colw0 = mainGrid.ActualWidth - 4 - 13 - fccWidth - 4 - (mainGrid.ColumnDefinitions[5].ActualWidth - e.HorizontalChange);

                // When there is no room left for column 0, columns 0 to 2 collapse and the context
                // column gets whatever remains beside InView, never less than zero.
                if (colw0 < 0)
                {
                    double fccw = mainGrid.ActualWidth - 4 - (mainGrid.ColumnDefinitions[5].ActualWidth - e.HorizontalChange);
                    if (fccw < 0) { fccw = 0; }

                    mainGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
                    mainGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                    mainGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                    mainGrid.ColumnDefinitions[3].Width = new GridLength(fccw, GridUnitType.Pixel);
                }
                else
                {
                    mainGrid.ColumnDefinitions[0].Width = new GridLength(colw0, GridUnitType.Pixel);
                    mainGrid.ColumnDefinitions[1].Width = new GridLength(4, GridUnitType.Pixel);
                    mainGrid.ColumnDefinitions[2].Width = new GridLength(13, GridUnitType.Pixel);
                    mainGrid.ColumnDefinitions[3].Width = new GridLength(fccWidth, GridUnitType.Pixel);
                }

                mainGrid.ColumnDefinitions[4].Width = new GridLength(4, GridUnitType.Pixel);
                // InView stays at 1* so it takes all the space left over by the fixed-pixel
                // columns.
                mainGrid.ColumnDefinitions[5].Width = new GridLength(1, GridUnitType.Star);
            }
            catch (Exception caught)
            {
                LLog.ErrorException(caught.Message, caught);
            }

            // Marking the event handled keeps the GridSplitter from applying its own resize as
            // well.
            e.Handled = true;
        }

        private void centreSplitter_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Show the InView content (in regular position)
            InView.viewhost.Visibility = System.Windows.Visibility.Visible;

            // A manual resize counts as not maximised, so the next ExpandRestoreInView call
            // maximises InView.
            inviewExpandMode = PaneExpandMode.MaximiseFocused;

            // Clamps the function column to the window width less 20 px, so that InView always
            // keeps some width.
            if (mainGrid.ColumnDefinitions[0].ActualWidth > this.ActualWidth - 10 - 10)
            {
                mainGrid.ColumnDefinitions[0].Width = new GridLength(this.ActualWidth - 10 - 10, GridUnitType.Pixel);
            }
        }

        // External Actions
        #region Expand / Restore Function Pane
        private void InViewPane_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                // A double-click within InView's top 40 px toggles between maximised and restored.
                if (e.GetPosition(sender as IInputElement).Y < 40) { ExpandRestoreInView(); }
            }
        }

        private void InViewPane_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // When InView is secondary, has a parent state, and focus arrives from another pane
            // that does not hold that parent state, the file is reactivated.
            if (sender == InView && InView.PaneFocus.IsSecondary && InView.PaneFocus.State.Parent != null &&
                lastFocusPane != InView)
            {
                // Bring back the tasks if you have focus on it from browse
                if (lastFocusPane == null || ((Pane)lastFocusPane).PaneFocus.State != InView.PaneFocus.State.Parent)
                {
                    InView.ActivateFile();
                }
            }

            // Any click on InView clears Browse's relation.
            PaneFocus.SetRelation(null, "Browse");

            if (sender == InView && InView.PaneFocus.IsPrimary && lastFocusPane != InView)
            {
                // When InView is primary and newly clicked, keyboard focus moves to the logo
                // element set in InitPanes.
                System.Windows.Input.Keyboard.Focus(PaneFocus.DeFocusElement);
            }

            lastFocusPane = InView;
        }

        private void ExpandRestoreInView()
        {
            if (inviewExpandMode == PaneExpandMode.UserSized)
            {
				// Restore branch: column 0 goes back to 455 px, the 4 px splitter and 13 px toggle
				// columns return, and the context column is 140 or 0 depending on fccshown.
				mainGrid.ColumnDefinitions[0].Width = new GridLength(455, GridUnitType.Pixel);				
				mainGrid.ColumnDefinitions[5].Width = new GridLength(1, GridUnitType.Star);

				mainGrid.ColumnDefinitions[1].Width = new GridLength(4, GridUnitType.Pixel);
				mainGrid.ColumnDefinitions[2].Width = new GridLength(13);
				
				if (fccshown) { mainGrid.ColumnDefinitions[3].Width = new GridLength(140); }
				else { mainGrid.ColumnDefinitions[3].Width = new GridLength(0); }

				inviewExpandMode = PaneExpandMode.MaximiseFocused;
                UsageTracker.AddStat(LSStats.paneContractInView);
            }
            else
            {
                // Maximise branch: a 0* width gives columns 0 to 3 no share of the space, so
                // InView's 1* column fills the grid apart from the splitter column 4, which is
                // left as it is.
                mainGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                mainGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                mainGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
                mainGrid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Star);
                mainGrid.ColumnDefinitions[5].Width = new GridLength(1, GridUnitType.Star);

                inviewExpandMode = PaneExpandMode.UserSized;
                UsageTracker.AddStat(LSStats.paneExpandInView);
            }
        }
        #endregion
        #endregion        

        #region Save / Restore State
        /// <summary>
        /// Applies the saved column width, row heights, expand mode and proportions, then the
        /// context visibility and the focused pane. An exception at any step is logged and skips
        /// every step after it.
        /// </summary>
        private void RestoreState()
        {
            try
            {
                mainGrid.ColumnDefinitions[0].Width = AppState.State.Mainform_col0_width;
                leftGrid.RowDefinitions[0].Height = AppState.State.Mainform_col0_row0_height;
                leftGrid.RowDefinitions[2].Height = AppState.State.Mainform_col0_row1_height;
                leftGrid.RowDefinitions[4].Height = AppState.State.Mainform_col0_row2_height;
                // The mode is read back from the integer that SaveState writes.
                paneExpandMode = (PaneExpandMode)AppState.State.Mainform_Sysmode;
                paneProportion[0] = AppState.State.Mainform_col0_row0_height_user;
                paneProportion[2] = AppState.State.Mainform_col0_row1_height_user;
                paneProportion[4] = AppState.State.Mainform_col0_row2_height_user;

                // Ensure the top pane is not restored too small, once the window is laid out (at
                // SourceInitialized every height is still 0).
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(delegate
                {
                // Runs at Loaded priority, after layout. A top row under 200 px is set to 200 px
                // and the proportions are recomputed over the height less 86 px (two 40 px rows
                // and two 3 px splitters); with leftGrid 686, row 0 becomes 200/600 = 0.333.
                if (leftGrid.RowDefinitions[0].ActualHeight < 200)
                {
                    try
                    {
                        leftGrid.RowDefinitions[0].Height = new GridLength(200);
                        paneProportion[0] = 200 / (leftGrid.ActualHeight - 40 - 40 - 3 - 3);
                        paneProportion[2] = leftGrid.RowDefinitions[2].ActualHeight / (leftGrid.ActualHeight - 40 - 40 - 3 - 3);
                        paneProportion[4] = leftGrid.RowDefinitions[4].ActualHeight / (leftGrid.ActualHeight - 40 - 40 - 3 - 3);
                    }
                    catch { }
                }
                }));

                // ShowFCC and HideFCC also set the context column's width, so this restores the
                // column as well as the toggle icon.
                if (AppState.State.Mainform_fcc_shown) { ShowFCC(); }
                else { HideFCC(); }

                // Restore focus to the last focused pane and reset its context items
                if (AppState.State.FocusPane != null && AppState.State.FocusPane != "")
                {
                    // The named pane is focused and its context list is reset to empty.
                    // lastFocusPane is set only for the three function panes, so any other saved
                    // name leaves it at Organiser.
                    PaneStateManager.FocusPane(AppState.State.FocusPane);

                    if (AppState.State.FocusPane == "Search") 
                    { 
                        fcc.SetSearchItems(new List<object>());
                        lastFocusPane = Search;
                    }

                    if (AppState.State.FocusPane == "Organiser") 
                    { 
                        fcc.SetOrganiserItems(new List<object>());
                        lastFocusPane = Organiser;
                    }

                    if (AppState.State.FocusPane == "Browse") 
                    { 
                        fcc.SetBrowseItems(new List<object>());
                        lastFocusPane = Browse;
                    }

                }
                else
                {
                    // With no saved pane, Organiser is focused.
                    PaneStateManager.FocusPane("Organiser");
                    fcc.SetOrganiserItems(new List<object>());
                    lastFocusPane = Organiser;
                }

                // Runs with the layout as it stands at SourceInitialized; the SizeChanged handlers
                // move the control again once the panes have real heights.
                RefreshFCC();
            }
            catch (Exception excinfo)
            {
                LLog.ErrorException(excinfo.Message, excinfo);
            }
        }

        /// <summary>
        /// Writes the same fields that RestoreState reads, including the focused pane's name from
        /// PaneFocus.GetFocused, then asks each pane to save its own state. One try block covers
        /// everything, so an exception from one pane's SaveState skips the panes after it.
        /// </summary>
        internal void SaveState()
        {
            try
            {
                AppState.State.Mainform_col0_width = mainGrid.ColumnDefinitions[0].Width;
                AppState.State.Mainform_col0_row0_height = leftGrid.RowDefinitions[0].Height;
                AppState.State.Mainform_col0_row1_height = leftGrid.RowDefinitions[2].Height;
                AppState.State.Mainform_col0_row2_height = leftGrid.RowDefinitions[4].Height;
                AppState.State.Mainform_col0_row0_height_user = paneProportion[0];
                AppState.State.Mainform_col0_row1_height_user = paneProportion[2];
                AppState.State.Mainform_col0_row2_height_user = paneProportion[4];
                AppState.State.Mainform_Sysmode = (int)paneExpandMode;
                AppState.State.Mainform_fcc_shown = fccshown;
                AppState.State.FocusPane = PaneFocus.GetFocused();

                Search.SaveState();
                Organiser.SaveState();
                Browse.SaveState();
                InView.SaveState();
            }
            catch (Exception excinfo)
            {
                LLog.ErrorException(excinfo.Message, excinfo);
            }
        }
        #endregion
    }
}
