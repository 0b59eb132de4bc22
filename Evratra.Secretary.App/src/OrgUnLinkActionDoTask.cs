using System;
using System.Collections.Generic;
using System.Linq;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Removes organiser items from their parent groups.
    /// </summary>
    class OrgUnLinkActionDoTask : Task
    {
        
        private List<OrgLink> links;
        
        public OrgUnLinkActionDoTask(List<OrgLink> links)
            : base()
        {
            this.Name = "Remove organiser items";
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
                    int counter = 0;
                    int size = links.Count;
                    if (size > 0)
                    {
                        // Links are walked from last to first.
                        for (int i = links.Count - 1; i >= 0; i--)
                        {
                            // Progress is counted before the cancel check, so a cancelled step
                            // still reports its share.
                            ReportProgress((100 * (++counter)) / size);

                            OrgLink link = links[i];

                            if (this.CancelPending)
                            {
                                break;
                            }

                            // An item already gone from its parent is skipped rather than removed
                            // twice.
                            if (link.Parent.Items.Contains(link.Item))
                            {
                                link.Parent.RemoveItem(link.Item);
                            }
                        }
                    }
                }
                catch
                {
                }

                // Reached even when removal throws, because the empty catch swallows every
                // exception.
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
