using System;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using System.Collections.Generic;
using System.Windows;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Background job that drops dragged data items or groups onto a group. A null group falls back
    /// to the group with ID 0.
    /// </summary>
    class OrgDropItemsTask: Task
    {
        IDataObject dobj;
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
            if (CheckOrg.IsOrgOK() is true)
            {
                Domain.Model.LOrganise.BeginRangeModification();
                try
                {
                    List<OrgLink> v1 = new List<OrgLink>();
                    OrgItem moveGfrom = null;

                    if (group is null)
                    {
                        group = OrgItem.Get(0);
                    }

                    if (group != null)
                    {
                        // A drag from outside the organiser only adds links. A drag from within
                        // the organiser moves items and groups.
                        if (!LDragDropManager.IsOrg(dobj))
                        {
                            List<Object> d = LDragDropManager.GetDomain(dobj);

                            int cmm = 0;
                            int cm = d.Count;

                            if (cm > 0)
                            {
                                foreach (var od in d)
                                {
                                    if (base.CancelPending is true)
                                    {
                                        break;
                                    }

                                    if (od is DataVM)
                                    {
                                        OrgItem oic = DataHelper.GetOrgItem(od);
                                        if (oic is null)
                                        {
                                            oic = DataHelper.CreateOrgItem(od);
                                            // Only data items created here are passed to Monitor.
                                            // Items that already had an organiser entry are not.
                                            DataHelper.Monitor(oic);
                                        }

                                        if (oic != null)
                                        {
                                            // Progress counts only entries with an organiser item.
                                            // A data item whose creation fails leaves the bar
                                            // short of 100.
                                            ReportProgress(100 * (++cmm) / cm);
                                            ReportProgressStatus(DataMapUtils.ToText(((DataVM)od).DomainItem));
                                            // The ID 0 group is checked here, after progress, so
                                            // dropping on it counts items but links none.
                                            if (!(group.Items.Contains(oic)) && group.ID != 0)
                                            {
                                                group.AddItem(oic);
                                                foreach (int did in group.Tags.Keys)
                                                {
                                                    if (group.Tags[did])
                                                    {
                                                        Domain.Model.LOrganise.SetTag(oic, did);
                                                    }
                                                }
                                                v1.Add(new OrgLink(group, oic, false));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ReportProgress(100 * (++cmm) / cm);
                                    }
                                }
                                OrgLinkAction v2 = new OrgLinkAction(v1);
                                GlobalOrgAction.Instance.PushUndo(v2);
                                GlobalOrgAction.Instance.ClearRedo();
                            }
                        }
                        else
                        {
                            List<Object> d = LDragDropManager.GetDomain(dobj);

                            int cmm = 0;
                            int cm = d.Count;
                            if (cm > 0)
                            {
                                foreach (var od in d)
                                {
                                    if (base.CancelPending is true)
                                    {
                                        break;
                                    }

                                    // Data items dropped on the ID 0 group fall into the else
                                    // branches. Without a group move they only advance progress.
                                    if (od is DataVM && group.ID != 0)
                                    {
                                        OrgItem oic = DataHelper.GetOrgItem(od);

                                        // Unlike the external path, no organiser item is created
                                        // here, because an in-organiser drag implies one already
                                        // exists.
                                        if (oic != null)
                                        {
                                            ReportProgress(100 * (++cmm) / cm);
                                            ReportProgressStatus(DataMapUtils.ToText(((DataVM)od).DomainItem));
                                            bool cf = group.Items.Contains(oic);
                                            if (moveGfrom == null)
                                            {
                                                // The source is taken from the first data item only,
                                                // and later items are removed from that same group.
                                                // The unguarded ID check that follows assumes
                                                // OrgParent is not null.
                                                moveGfrom = ((DataVM)od).OrgParent;
                                            }
                                            if (moveGfrom.ID == group.ID)
                                            {
                                                // Dropping onto the source group returns straight
                                                // away. No undo is pushed and InformOrgModified is
                                                // skipped; the range is closed here.
                                                Domain.Model.LOrganise.EndRangeModification();
                                                return;
                                            }
                                            if (!(cf))
                                            {
                                                group.AddItem(oic);
                                                foreach (int did in group.Tags.Keys)
                                                {
                                                    if (group.Tags[did])
                                                    {
                                                        Domain.Model.LOrganise.SetTag(oic, did);
                                                    }
                                                }
                                            }
                                            // Removal happens even when the item was already a
                                            // member, so the item ends up only in the target.
                                            moveGfrom.RemoveItem(oic);
                                            v1.Add(new OrgLink(group, oic, cf));
                                        }
                                    }
                                    else if (od is OrgGroupVM)
                                    {
                                        ReportProgress(100 * (++cmm) / cm);
                                        ReportProgressStatus(((OrgGroupVM)od).Name);
                                        OrgItem odm = DataHelper.GetOrgItem(od);
                                        // A group cannot be dropped into itself or under its own
                                        // descendants.
                                        if (odm != null && !(group.Items.Contains(odm)) && odm != group && !(group.GetAscendants().Contains(odm)))
                                        {
                                            OrgItem odp = odm.GetParents()[0];
                                            odp.MoveItem(odm, group);
                                            if (moveGfrom == null)
                                            {
                                                moveGfrom = odp;
                                            }
                                            v1.Add(new OrgLink(group, odm, false));
                                        }
                                    }
                                    else
                                    {
                                        ReportProgress(100 * (++cmm) / cm);
                                    }
                                }
                            }
                            // This runs even when the domain list is empty, so it can push an undo
                            // step with a null source and no links.
                            OrgLinkUnLinkAction v2 = new OrgLinkUnLinkAction(moveGfrom, v1);
                            GlobalOrgAction.Instance.PushUndo(v2);
                            GlobalOrgAction.Instance.ClearRedo();
                        }
                        // The organiser is notified once for the whole drop rather than for each
                        // item.
                        Domain.Model.LOrganise.InformOrgModified();
                    }
                }
                catch (Exception ex2)
                {
                    LLog.ErrorException(ex2.Message, ex2);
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
