using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The shell menu's "Add to groups": the organiser's groups with tick boxes and a "New group..."
    /// row under each; Add files the shell's files and folders into the ticked groups as one undoable task.
    /// </summary>
    public partial class AddToGroupsWindow : Window
    {
        private object[] items;
        private List<OrgGroupVM> groups = new List<OrgGroupVM>();
        private NewGroupVM newGroup;

        public AddToGroupsWindow(object[] items)
        {
            InitializeComponent();
            this.items = items;
            groupsTree.ItemsSource = new AddOrgGroupVM(Domain.Model.LOrganise.SystemRoot.ID).Groups;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            OrgGroupVM group = (OrgGroupVM)((FrameworkElement)sender).DataContext;
            if (((CheckBox)sender).IsChecked == true)
                groups.Add(group);
            else
                groups.Remove(group);
        }

        private void NewGroup_Checked(object sender, RoutedEventArgs e)
        {
            newGroup = ((CheckBox)sender).IsChecked == true ? (NewGroupVM)((FrameworkElement)sender).DataContext : null;
        }

        /// <summary>
        /// IsCancel closes only a window shown as a dialog; this one is not.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// As the context menu's Add to groups: the new group is made first, named by the user and
        /// tagged as its container, then the task links the items (as view models) into every group.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Close();
            if ((groups.Count == 0 && newGroup == null) || !CheckOrg.IsOrgOK())
                return;

            OrgItem created = null;
            if (newGroup != null)
            {
                OrgItem parentGroup = newGroup.ParentGroup;
                string name = AppInput.ShowInputBox("Enter group name: ", DataHelper.GetNewGroupName("Group", parentGroup.ID));
                if (name != null)
                {
                    created = OrgItem.CreateNew();
                    created.SetData(DataMapUtils.ToData(new LGroup(name, created.ID)));
                    parentGroup.AddItem(created);
                    foreach (int tag in parentGroup.Tags.Keys)
                        if (parentGroup.Tags[tag])
                            created.SetTag(tag);
                    groups.Add(new OrgGroupVM(created.ID));
                    Domain.Model.LOrganise.InformOrgModified();
                }
            }
            if (groups.Count > 0)
                TaskManager.AddTask(new ShellMenuOrgAddToGroupTask(items.Select(i => (object)DataHelper.GetDataVM(i)).ToArray(), groups.ToArray(), created));
        }
    }
}
