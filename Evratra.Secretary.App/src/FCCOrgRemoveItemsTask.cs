using System;
using System.Collections.Generic;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Takes the selected items and groups out of the group they are shown in; one undo step
    /// (OrgUnLinkAction) puts them back.
    /// </summary>
    class FCCOrgRemoveItemsTask : Task
    {
        private object[] items;

        public FCCOrgRemoveItemsTask(object[] items)
        {
            Name = "Remove organiser items";
            this.items = items;
        }

        public override void RunImmediateActions()
        {
        }

        public override void RunQueuedActions()
        {
            if (!CheckOrg.IsOrgOK())
                return;

            Domain.Model.LOrganise.BeginRangeModification();
            try
            {
                List<OrgLink> links = new List<OrgLink>();
                int done = 0;
                foreach (object o in items)
                {
                    if (CancelPending)
                        break;
                    ReportProgress(100 * ++done / items.Length);

                    OrgItem parent = null, item = null;
                    if (o is DataVM)
                    {
                        parent = ((DataVM)o).OrgParent;
                        item = ((DataVM)o).OrgItem;
                    }
                    else if (o is OrgGroupVM)
                    {
                        parent = ((OrgGroupVM)o).OrgParent;
                        item = ((OrgGroupVM)o).OrgItem;
                    }

                    if (parent != null && item != null && parent.Items.Contains(item))
                    {
                        parent.RemoveItem(item);
                        links.Add(new OrgLink(parent, item, true));
                    }
                }

                GlobalOrgAction.Instance.PushUndo(new OrgUnLinkAction(links));
                GlobalOrgAction.Instance.ClearRedo();
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
            Domain.Model.LOrganise.EndRangeModification();
        }

        public override void RunCancelActions()
        {
            FinalOrgStates.ClearFinalStates();
        }

        public override void RunProgressQueueClearedActions()
        {
            FinalOrgStates.ClearFinalStates();
        }
    }
}
