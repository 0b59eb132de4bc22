using System.Collections.Generic;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The context menus' "Add to groups": links the selected items into the ticked groups as the
    /// shell's ShellMenuOrgAddToGroupTask does, with no shell to refresh. The new group, when one
    /// was made, is undone with the links.
    /// </summary>
    class FCCOrgAddToGroupTask : ShellMenuOrgAddToGroupTask
    {
        public FCCOrgAddToGroupTask(OrgItem newGroup, List<OrgGroupVM> groups, List<object> items)
            : base(items.ToArray(), groups.ToArray(), newGroup)
        {
        }

        public override void RunImmediateActions()
        {
        }

        public override void RunCancelActions()
        {
            FinalOrgStates.ClearFinalStates();
        }
    }
}
