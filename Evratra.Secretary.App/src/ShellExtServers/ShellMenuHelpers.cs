using System;





using Evratra.Secretary.App;

using Org = Evratra.Secretary.Organise;


using Evratra.Secretary.BlackBox;

namespace ShellExtServers
{
    internal class ShellMenuHelpers
    {
        /// <summary>
        /// Queues the change as a task instead of applying it here, so the shell menu call returns
        /// before the tags are written.
        /// </summary>
        public static void SetTag(object[] items, int tag, bool set)
        {
            TaskManager.AddTask(new ShellMenuOrgSetTagTask(items, tag, set));
        }

        /// <summary>
        /// Show the Org UI for adding the items to groups.
        /// </summary>
        public static void ShowAddToGroups(Object[] items)
        {
            AppWindowHelper.ShowAddToGroups(items);
        }

        /// <summary>
        /// Show Work or Org
        /// </summary>
        public static void OpenInWorkOrg(Object[] items)
        {
            // While the main store is still processing, no item is opened; only the main window is
            // brought up.
            if (ShellPredicates.IsLsInProcessingState())
            {
                AppWindowHelper.ShowMainWindow();
                return;
            }
            AppWindowHelper.ShowOrg(items);
        }

        /// <summary>
        /// Show the first item in Org if it belongs to an Org group, otherwise in Browse.
        /// </summary>
        public static void ShowInEvratraSecretary(Object[] items)
        {
            if (ShellPredicates.IsLsInProcessingState())
            {
                AppWindowHelper.ShowMainWindow();
                return;
            }

            // Only the first item is shown; an empty array does nothing.
            if (items.Length > 0)
            {
                // Check if the item is from Org
                int groupID = ShellOrgUtils.GetFirstOrgGroup(items[0]);

                // A negative ID means the item is in no Org group, so it falls back to Browse.
                if (groupID >= 0)
                {
                    AppWindowHelper.OpenInOrg(Org.OrgItem.GetUnique(Evratra.Secretary.Common.DataMapUtils.ToData(items[0])).ID, groupID);
                    return;
                }

                AppWindowHelper.OpenInBrowse(items[0]);
            }
        }
    }
}
