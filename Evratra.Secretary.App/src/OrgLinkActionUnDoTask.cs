/*
 * Undoes a batch of organiser links. Each link's item is removed from its parent unless the link
 * is flagged PreviouslyExists, and the newly created group, if one is given, is detached from its
 * parent. The work runs only when CheckOrg.IsOrgOK passes, inside one range modification, with
 * per-link progress and cancellation checks. Tags set on items are not removed. Cancelling or
 * clearing the queue clears the stored final org states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evratra.Secretary.Organise;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    class OrgLinkActionUnDoTask : Task
    {
        List<OrgLink> links;
        OrgItem newGroupCreated;
        OrgItem newGroupParent;

        public OrgLinkActionUnDoTask(List<OrgLink> links, OrgItem newGroupCreated, OrgItem newGroupParent)
        {
            Name = "Undo add organiser items";
            this.links = links;
            this.newGroupCreated = newGroupCreated;
            this.newGroupParent = newGroupParent;
        }

        public override void RunImmediateActions()
        {
        }
        
        public override void RunQueuedActions()
        {
            if (CheckOrg.IsOrgOK())
            {
                Domain.Model.LOrganise.BeginRangeModification();
                try
                {
                    int progressCount = 0;
                    int total = links.Count;
                    if (total > 0)
                    {
                        foreach (OrgLink link in links)
                        {
                            if (CancelPending)
                                break;

                            // Integer percent after each increment, for example 50 and then 100
                            // for two links.
                            ReportProgress(100 * ++progressCount / total);

                            // Links flagged PreviouslyExists are left in place, and an item no
                            // longer under its parent is skipped.
                            if (!link.PreviouslyExists && link.Parent.Items.Contains(link.Item))
                            {
                                link.Parent.RemoveItem(link.Item);
                            }
                        }
                    }

                    // This sits after the loop, so the group is detached even with no links or
                    // after a cancel breaks the loop.
                    if (newGroupCreated != null && newGroupParent != null)
                    {
                        if (newGroupParent.Items.Contains(newGroupCreated))
                        {
                            newGroupParent.RemoveItem(newGroupCreated);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged without being rethrown, so EndRangeModification still runs after an
                    // exception.
                    LLog.ErrorException(ex.Message, ex);
                }
                Domain.Model.LOrganise.EndRangeModification();
            }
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
