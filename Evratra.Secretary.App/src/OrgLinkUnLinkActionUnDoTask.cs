using System;
using System.Collections.Generic;
using System.Linq;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Undoes a move of organiser items, returning each linked item to its source group.
    /// </summary>
    class OrgLinkUnLinkActionUnDoTask : Task
    {
        private OrgItem srcGroup;
        private List<OrgLink> links;
        
        public OrgLinkUnLinkActionUnDoTask(OrgItem srcGroup, List<OrgLink> links)
            : base()
        {
            this.Name = "Undo move organiser items";            
            this.srcGroup = srcGroup;
            this.links = links;
        }

        public override void RunImmediateActions()
        {
        }

        public override void RunQueuedActions()
        {
            if (CheckOrg.IsOrgOK())
            {
                // Changes are grouped between Begin and EndRangeModification; EndRangeModification
                // also runs after an exception, since the catch is not rethrown.
                Domain.Model.LOrganise.BeginRangeModification();
                try
                {
                    int counter = 0;
                    int size = links.Count;
                    if (size > 0)
                    {
                        foreach (OrgLink link in links)
                        {
                            if (CancelPending)
                            {
                                break;
                            }
                            // Progress is counted before the item is handled, so the last one
                            // reads 100: with 3 links, 33, 66, 100.
                            ReportProgress((100 * (++counter)) / size);

                            // A group still in its parent is moved as a whole; other items
                            // are copied back into the source group.
                            if (link.Item.Type == OrgType.Group && link.Parent.Items.Contains(link.Item))
                            {
                                link.Parent.MoveItem(link.Item, srcGroup);
                            }
                            else
                            {
                                if (!srcGroup.Items.Contains(link.Item))
                                {
                                    srcGroup.AddItem(link.Item);
                                    // The item takes every tag that is set on the source group.
                                    foreach(int key in srcGroup.Tags.Keys)
                                    {
                                        if(srcGroup.Tags[key])
                                        {
                                            Domain.Model.LOrganise.SetTag(link.Item, key);
                                        }
                                    }
                                }
                                
                                // The item is taken out of the new parent only if it was not there
                                // before the move.
                                if (!link.PreviouslyExists && link.Parent.Items.Contains(link.Item))
                                {
                                    link.Parent.RemoveItem(link.Item);
                                }                                
                            }                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    BlackBox.LLog.ErrorException(ex.Message, ex);
                }
                Domain.Model.LOrganise.EndRangeModification();
            }
        }

        public override void RunCancelActions()
        {
            // Final organiser states are cleared on cancel as well as when the queue empties.
            FinalOrgStates.ClearFinalStates();
        }

        public override void RunProgressQueueClearedActions()
        {
            FinalOrgStates.ClearFinalStates();
        }

    }
}
