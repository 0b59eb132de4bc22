/*
 * Small popup for a shell item. It finds the organiser item for the first passed object, shows
 * that item's text and lists each group it belongs to. Choosing a group asks Organiser to show
 * where the item sits inside it, and a mouse press passes all the items to
 * ShellMenuHelpers.ShowInEvratraSecretary. Losing activation starts a fade-out, and the window
 * closes when that fade-out completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Forms = System.Windows.Forms;


namespace ShellExtServers
{
    /// <summary>
    /// Interaction logic for WorkOrgWindow.xaml
    /// </summary>
    public partial class WorkOrgWindow : Window
    {
        Evratra.Secretary.Organise.OrgItem shellItem;
        /// <summary>
        /// Only items[0] is looked up, so the array must hold at least one element; the full array
        /// goes to ShellMenuHelpers.
        /// </summary>
        object[] items;

        public WorkOrgWindow(object[] items)
        {
            InitializeComponent();

            this.items = items;
            PopulateGroups();
            // Selecting index 0 after populating raises SelectionChanged, so the first group's
            // location is shown without a click.
            this.itemgroups.SelectedIndex = 0;
        }

        private void PopulateGroups()
        {
            shellItem = Evratra.Secretary.App.DataHelper.GetOrgItemFromDomainObjects(items[0]);
            itemtext.Text = Evratra.Secretary.Common.DataMapUtils.ToText(items[0]);
            Evratra.Secretary.Organise.OrgItemCollection parents = shellItem.GetParents();
            foreach (Evratra.Secretary.Organise.OrgItem parent in parents)
            {
                this.itemgroups.Items.Add(new Evratra.Secretary.App.OrgGroupVM(parent.ID));
            }
        }
        private void itemgroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removals also fire this event; only a newly added selection triggers a lookup.
            if (e.AddedItems.Count > 0)
            {
                Organiser.WhereInResults(new Evratra.Secretary.App.OrganiserDisplayContext(((Evratra.Secretary.App.OrgGroupVM)e.AddedItems[0]).ID, shellItem.ID));
            }
        }

        private void itemopensec_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShellMenuHelpers.ShowInEvratraSecretary(items);
        }

        private void FormFadeIn_Completed(object sender, EventArgs e)
        {
            // The window activates only when the fade-in ends, after which a later deactivation
            // starts the fade-out.
            this.Activate();
        }
        private void WorkOrgWindow_Deactivated(object sender, EventArgs e)
        {
            // A missing FormFadeOut resource would make FindResource throw, and the empty catch
            // then leaves the window open.
            try
            {
                ((System.Windows.Media.Animation.Storyboard)FindResource("FormFadeOut")).Begin(this);
            }
            catch
            {
            }
        }

        private void FormFadeOut_Completed(object sender, EventArgs e)
        {
            // The window closes only here, when the fade-out storyboard finishes.
            this.Close();
        }

        private void Organiser_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down, so presses with other buttons
                // are swallowed and do nothing.
                this.DragMove();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same field order as the native WINDOWPOS; without a layout attribute it relies on the
        /// default sequential layout of C# structs.
        /// </summary>
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public Int32 x;
            public Int32 y;
            public Int32 cx;
            public Int32 cy;
            public UInt32 flags;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Returns zero without setting handled, leaving every message to normal WPF
            // processing.
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Interop.HwndSource src = System.Windows.Interop.HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            src.AddHook(new HwndSourceHook(WndProc));
        }
    }
}
