/*
 * Applies items dropped onto an organiser group as a queued task. For a drop from outside the
 * organiser, data items are linked into the group, with their org items created when needed. For a
 * drop from within the organiser, data items are moved out of a source group and groups are
 * reparented. Both paths run inside a range modification on Domain.Model.LOrganise, report
 * progress per item, stop on cancel, and collect OrgLinks into one undo action that clears redo.
 * The org model is then informed of the change. Cancelling or clearing the progress queue resets
 * FinalOrgStates.
 */
using System;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using System.Collections.Generic;
using System.Windows;

namespace Evratra.Secretary.App
{
    class OrgDropItemsTask: Task
    {
        /// <summary>
        /// Carries the dragged objects; LDragDropManager decides from it whether they came from the
        /// organiser and which domain objects they are.
        /// </summary>
        IDataObject dobj;
        /// <summary>
        /// May be null; RunQueuedActions then replaces it with the group that has ID 0.
        /// </summary>
        OrgItem group;
        public OrgDropItemsTask(IDataObject dobj, OrgItem group)
        {
            Name = "Add items to groups";
            this.dobj = dobj;
            this.group = group;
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
                    List<OrgLink> links = new List<OrgLink>();
                    OrgItem moveFrom = null;

                    if (group is null)
                    {
                        // The ID 0 group never receives data items in either branch, but the move
                        // branch can still reparent groups into it.
                        group = OrgItem.Get(0);
                    }

                    if (group != null)
                    {
                        if (!LDragDropManager.IsOrg(dobj))
                        {
                            List<Object> items = LDragDropManager.GetDomain(dobj);

                            int done = 0;
                            int count = items.Count;

                            if (count > 0)
                            {
                                foreach (var o in items)
                                {
                                    if (CancelPending)
                                    {
                                        break;
                                    }

                                    if (o is DataVM)
                                    {
                                        OrgItem oi = DataHelper.GetOrgItem(o);
                                        if (oi is null)
                                        {
                                            oi = DataHelper.CreateOrgItem(o);
                                            // Only newly created org items are passed to
                                            // DataHelper.Monitor; existing ones are used as they
                                            // are.
                                            DataHelper.Monitor(oi);
                                        }

                                        if (oi != null)
                                        {
                                            // Progress and status text are reported only for data
                                            // items that have an org item, so failed creations do
                                            // not advance the percentage.
                                            ReportProgress(100 * (++done) / count);
                                            ReportProgressStatus(DataMapUtils.ToText(((DataVM)o).DomainItem));
                                            if (!(group.Items.Contains(oi)) && group.ID != 0)
                                            {
                                                group.AddItem(oi);
                                                // A newly linked item inherits each tag that is set
                                                // to true on the target group.
                                                foreach (int tag in group.Tags.Keys)
                                                {
                                                    if (group.Tags[tag])
                                                    {
                                                        Domain.Model.LOrganise.SetTag(oi, tag);
                                                    }
                                                }
                                                // wasMember is false because the item was newly
                                                // linked, so undo unlinks it again.
                                                links.Add(new OrgLink(group, oi, false));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ReportProgress(100 * (++done) / count);
                                    }
                                }
                                OrgLinkAction action = new OrgLinkAction(links);
                                GlobalOrgAction.Instance.PushUndo(action);
                                GlobalOrgAction.Instance.ClearRedo();
                            }
                        }
                        else
                        {
                            List<Object> items = LDragDropManager.GetDomain(dobj);

                            int done = 0;
                            int count = items.Count;
                            if (count > 0)
                            {
                                foreach (var o in items)
                                {
                                    if (CancelPending)
                                    {
                                        break;
                                    }

                                    // Organiser drops never create org items; a data item without
                                    // one is skipped without progress.
                                    if (o is DataVM && group.ID != 0)
                                    {
                                        OrgItem oi = DataHelper.GetOrgItem(o);

                                        if (oi != null)
                                        {
                                            ReportProgress(100 * (++done) / count);
                                            ReportProgressStatus(DataMapUtils.ToText(((DataVM)o).DomainItem));
                                            bool wasInGroup = group.Items.Contains(oi);
                                            // moveFrom is taken from the first data item's parent,
                                            // and every later data item is removed from that same
                                            // group.
                                            if (moveFrom == null)
                                            {
                                                moveFrom = ((DataVM)o).OrgParent;
                                            }
                                            if (moveFrom.ID == group.ID)
                                            {
                                                // Dropping onto the source group returns straight
                                                // away. No undo is pushed and InformOrgModified is
                                                // skipped; the range is closed here.
                                                Domain.Model.LOrganise.EndRangeModification();
                                                return;
                                            }
                                            // If the item was already a member, it is not added
                                            // again, but it is still removed from the source
                                            // below.
                                            if (!(wasInGroup))
                                            {
                                                group.AddItem(oi);
                                                foreach (int tag in group.Tags.Keys)
                                                {
                                                    if (group.Tags[tag])
                                                    {
                                                        Domain.Model.LOrganise.SetTag(oi, tag);
                                                    }
                                                }
                                            }
                                            moveFrom.RemoveItem(oi);
                                            // wasInGroup tells undo whether to leave the item
                                            // linked to the target when restoring it to the
                                            // source.
                                            links.Add(new OrgLink(group, oi, wasInGroup));
                                        }
                                    }
                                    else if (o is OrgGroupVM)
                                    {
                                        ReportProgress(100 * (++done) / count);
                                        ReportProgressStatus(((OrgGroupVM)o).Name);
                                        OrgItem movedGroup = DataHelper.GetOrgItem(o);
                                        // Refuses groups already in the target, the target itself
                                        // and any ascendant of the target, so the hierarchy cannot
                                        // become a cycle.
                                        if (movedGroup != null && !(group.Items.Contains(movedGroup)) && movedGroup != group && !(group.GetAscendants().Contains(movedGroup)))
                                        {
                                            // The group's first parent is treated as its source
                                            // and becomes moveFrom if none has been set yet.
                                            OrgItem oldParent = movedGroup.GetParents()[0];
                                            oldParent.MoveItem(movedGroup, group);
                                            if (moveFrom == null)
                                            {
                                                moveFrom = oldParent;
                                            }
                                            links.Add(new OrgLink(group, movedGroup, false));
                                        }
                                    }
                                    else
                                    {
                                        ReportProgress(100 * (++done) / count);
                                    }
                                }
                            }
                            // In this branch the undo action is pushed even when the drop held no
                            // items.
                            OrgLinkUnLinkAction action = new OrgLinkUnLinkAction(moveFrom, links);
                            GlobalOrgAction.Instance.PushUndo(action);
                            GlobalOrgAction.Instance.ClearRedo();
                        }
                        // Runs after either branch finishes, including after a cancel, so
                        // listeners see the partial result.
                        Domain.Model.LOrganise.InformOrgModified();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so EndRangeModification below still
                    // closes the range.
                    LLog.ErrorException(ex.Message, ex);
                }
                Domain.Model.LOrganise.EndRangeModification();
            }
        }

        public override void RunCancelActions()
        {
            // Cancel and queue-cleared share the same cleanup of FinalOrgStates.
            FinalOrgStates.ClearFinalStates();
        }

        public override void RunProgressQueueClearedActions()
        {
            FinalOrgStates.ClearFinalStates();
        }
    }
}
