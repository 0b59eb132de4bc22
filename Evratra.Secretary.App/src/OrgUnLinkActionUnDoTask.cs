/*
 * Queued task that undoes the removal of organiser items by putting each link's item back under
 * its parent and giving it every tag set on that parent. All work runs in the queued phase inside
 * one range modification, with progress reported per link. Cancelling or clearing the queue
 * discards FinalOrgStates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evratra.Secretary.Organise;
using Evratra.Secretary.BlackBox;


namespace Evratra.Secretary.App
{
    class OrgUnLinkActionUnDoTask : Task
    {
        List<OrgLink> links;

        public OrgUnLinkActionUnDoTask(List<OrgLink> links)
        {
            this.Name = "Undo remove organiser items";
            this.links = links;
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
                    // The total > 0 guard keeps the percentage from dividing by zero.
                    int done = 0;
                    int total = links.Count;

                    if (total > 0)
                    {
                        foreach (OrgLink link in links)
                        {
                            // Cancellation stops between links, and links already restored stay
                            // restored.
                            if (this.CancelPending) break;

                            // Each link is counted before it is handled, so 4 links report 25, 50,
                            // 75 and 100; integer division rounds down, e.g. 1 of 3 reports 33.
                            this.ReportProgress((100 * (++done)) / total);

                            // Items already under the parent are skipped, so repeating the undo
                            // adds no duplicate and copies no tags.
                            if (!link.Parent.Items.Contains(link.Item))
                            {
                                link.Parent.AddItem(link.Item);
                                foreach (int tagID in link.Parent.Tags.Keys)
                                {
                                    // Only tags whose value is true on the parent are applied.
                                    if (link.Parent.Tags[tagID])
                                    {
                                        Domain.Model.LOrganise.SetTag(link.Item, tagID);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Errors are logged and not rethrown, so control still reaches
                    // EndRangeModification.
                    LLog.ErrorException(exc.Message, exc);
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
