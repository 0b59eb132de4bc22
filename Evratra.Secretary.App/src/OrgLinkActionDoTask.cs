/*
 * A queued task that applies a batch of organiser links. Each link's item is added to its parent
 * if it is not there yet, and it takes every tag that is set true on that parent. An optional
 * newly created group is attached to its parent the same way. The new-group step sits inside the
 * per-link loop, so it runs only when there is at least one link. All work happens only when
 * CheckOrg.IsOrgOK passes, inside one range modification. Cancelling or clearing the queue clears
 * the stored final org states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evratra.Secretary.Organise;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    class OrgLinkActionDoTask : Task
    {
        List<OrgLink> links;
        OrgItem newGroupCreated;
        OrgItem newGroupParent;
        
        public OrgLinkActionDoTask(List<OrgLink> links, OrgItem newGroupCreated, OrgItem newGroupParent)
        {
            Name = "Add organiser items";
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
                // The range modification defers OrgAdded's change notifications to a single one at
                // EndRangeModification.
                Domain.Model.LOrganise.BeginRangeModification();
                try
                {
                    int progressCount = 0;
                    int total = links.Count;
                    if (total > 0)
                    {
                        foreach (OrgLink link in links)
                        {
                            // Cancellation is checked between links, so a link already begun is
                            // finished.
                            if (CancelPending)
                                break;

                            // Progress is an integer percent counted after each increment; for
                            // example, 3 links report 33, 66 and then 100.
                            ReportProgress(100 * ++progressCount / total);

                            // Items already under the parent are skipped, so a repeated run adds
                            // no duplicates and copies no tags again.
                            if (!link.Parent.Items.Contains(link.Item))
                            {
                                link.Parent.AddItem(link.Item);

                                foreach (int id in link.Parent.Tags.Keys)
                                {
                                    if (link.Parent.Tags[id])
                                    {
                                        // Link items are tagged through LOrganise.SetTag, while
                                        // the new group below uses its own SetTag.
                                        Domain.Model.LOrganise.SetTag(link.Item, id);
                                    }
                                }
                            }

                            if (newGroupCreated != null && newGroupParent != null)
                            {
                                // This is tested on every pass, but the Contains check means the
                                // group is attached and tagged at most once.
                                if (!newGroupParent.Items.Contains(newGroupCreated))
                                {
                                    newGroupParent.AddItem(newGroupCreated);
                                    foreach (int id in newGroupParent.Tags.Keys)
                                    {
                                        if (newGroupParent.Tags[id])
                                        {
                                            newGroupCreated.SetTag(id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the remaining links and is logged without being rethrown,
                    // so EndRangeModification below still runs.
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
