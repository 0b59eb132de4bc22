using System;
using System.Collections.Generic;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Puts the files, folders and mails into the system group of a tag (In sight 2, Important 3,
    /// Interesting 4), or takes them out of it. The menu offers "Remove from" when every item is
    /// already there and "Add to" otherwise, both through this task, so the choice is made when the
    /// task is made. One undo step covers the links changed.
    /// </summary>
    class FCCOrgSetTagTask : Task
    {
        protected List<object> items;
        protected int tag;
        protected bool set;

        public FCCOrgSetTagTask(List<object> items, int tag)
        {
            this.items = new List<object>(items);
            this.tag = tag;
            set = false;
            foreach (object o in this.items)
            {
                OrgItem oi = DataHelper.GetOrgItem(o);
                if (oi == null || !oi.IsTagged(tag))
                {
                    set = true;
                    break;
                }
            }
            Name = set ? "Add to tag group" : "Remove from tag group";
        }

        protected FCCOrgSetTagTask(object[] items, int tag, bool set)
        {
            this.items = new List<object>(items);
            this.tag = tag;
            this.set = set;
            Name = set ? "Add to tag group" : "Remove from tag group";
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
                OrgItem group = OrgItem.Get(tag);
                List<OrgLink> links = new List<OrgLink>();
                int done = 0;
                foreach (object o in items)
                {
                    if (CancelPending)
                        break;
                    ReportProgress(100 * ++done / items.Count);

                    object d = DataHelper.GetDomainObject(o);
                    if (!(d is LFile || d is LFolder || d is LMail))
                        continue;

                    OrgItem oi = DataHelper.GetOrgItem(d);
                    if (set)
                    {
                        if (oi == null)
                        {
                            oi = DataHelper.CreateOrgItem(d);
                            DataHelper.Monitor(oi);
                        }
                        if (!group.Items.Contains(oi))
                        {
                            Domain.Model.LOrganise.SetTag(oi, tag);
                            links.Add(new OrgLink(group, oi, false));
                        }
                    }
                    else if (oi != null && group.Items.Contains(oi))
                    {
                        group.RemoveItem(oi);
                        links.Add(new OrgLink(group, oi, true));
                    }
                }

                if (set)
                    GlobalOrgAction.Instance.PushUndo(new OrgLinkAction(links));
                else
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
