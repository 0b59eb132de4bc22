using System;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Background job that pastes clipboard items into the group held by the first entry of cItems.
    /// A copy only adds links. A cut within the organiser also removes each item from its old
    /// parent. Any other clipboard state changes nothing.
    /// </summary>
    class FCCOrgPasteTask : Task
    {
        List<object> cItems;
        Boolean clip_isCut;
        Boolean clip_isOrgIntra;
        List<Object> clip_domain;
        public FCCOrgPasteTask(List<object> cItems, Boolean clip_isCut, Boolean clip_isOrgIntra, List<Object> clip_domain)
        {
            Name = "Paste organiser items";
            this.cItems = cItems;
            this.clip_isCut = clip_isCut;
            this.clip_isOrgIntra = clip_isOrgIntra;
            this.clip_domain = clip_domain;
        }

        public override void RunImmediateActions()
        {
        }

        private static ADelegate hd;

        /// <summary>
        /// All changes happen between BeginRangeModification and EndRangeModification. Any
        /// exception is logged and swallowed, so the range is always closed.
        /// </summary>
        public override void RunQueuedActions()
        {
            if (CheckOrg.IsOrgOK() is true)
            {
                Domain.Model.LOrganise.BeginRangeModification();
                try
                {
                    Organise.OrgItem moveGfrom = null;
                    // cItems[0] is cast to OrgGroupVM and must be one. An empty list or another
                    // type throws, and the catch below logs it.
                    Organise.OrgItem Gto = ((OrgGroupVM)cItems[0]).OrgItem;
                    List<OrgLink> v1 = new List<OrgLink>();

                    if (!clip_isCut)
                    {
                        List<Object> d = clip_domain;

                        int cmm = 0;
                        int cm = d.Count;

                        // An empty clipboard records no undo step. A cancelled paste still pushes
                        // one holding only the links made before the break.
                        if (cm > 0)
                        {
                            foreach (var od in d)
                            {
                                if (base.CancelPending is true)
                                {
                                    break;
                                }
                                // Progress is reported before the item is handled, so 4 items give
                                // 25, 50, 75 and 100.
                                ReportProgress(100 * (++cmm) / cm);
                                // Group ID 0 never takes data items, and only DataVM entries are
                                // linked on a copy.
                                if(Gto.ID != 0 && od is DataVM)
                                {
                                    var oic = DataHelper.GetOrgItem(od);
                                    if (oic is null)
                                    {
                                        oic = DataHelper.CreateOrgItem(od);
                                    }

                                    if (oic != null && !(Gto.Items.Contains(oic)))
                                    {
                                        Gto.AddItem(oic);
                                        // The new member takes every tag set to true on the target
                                        // group. Tags set to false are not cleared on it.
                                        foreach (int did in Gto.Tags.Keys)
                                        {
                                            if (Gto.Tags[did])
                                            {
                                                Domain.Model.LOrganise.SetTag(oic, did);
                                            }
                                        }
                                        // The false flag records that the item was not already in
                                        // the group. The cut branch uses the same flag when it is
                                        // computed.
                                        v1.Add(new OrgLink(Gto, oic, false));
                                    }
                                }
                            }

                            OrgLinkAction v2 = new OrgLinkAction(v1);
                            GlobalOrgAction.Instance.PushUndo(v2);
                            GlobalOrgAction.Instance.ClearRedo();
                        }
                    }
                    else if (clip_isCut && clip_isOrgIntra)
                    {
                        List<Object> d = clip_domain;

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

                                if (Gto.ID != 0 && od is DataVM)
                                {
                                    var odt = (DataVM)od;
                                    // Items already in the target, or with no parent, are skipped,
                                    // so a cut onto the same group does nothing.
                                    if (odt.OrgParent != Gto && odt.OrgParent != null)
                                    {
                                        // cf stays true when the item was already a member. Undo
                                        // then knows not to unlink it from the target.
                                        bool cf = true;
                                        OrgItem oic = DataHelper.GetOrgItem(od);

                                        if (oic is null)
                                        {
                                            oic = DataHelper.CreateOrgItem(od);
                                        }

                                        if (oic != null)
                                        {
                                            if (!(Gto.Items.Contains(oic)))
                                            {
                                                cf = false;
                                                Gto.AddItem(oic);
                                                foreach (int did in Gto.Tags.Keys)
                                                {
                                                    if (Gto.Tags[did])
                                                    {
                                                        Domain.Model.LOrganise.SetTag(oic, did);
                                                    }
                                                }
                                            }
                                            // The item is unlinked from its old parent even if it
                                            // was already in the target, so the cut still takes
                                            // effect.
                                            odt.OrgParent.RemoveItem(oic);
                                            
                                            // Only the first source parent is kept. The undo step
                                            // restores every link against that one group, even
                                            // when items came from several.
                                            if(moveGfrom == null)
                                            {
                                                moveGfrom = odt.OrgParent;
                                            }
                                            v1.Add(new OrgLink(Gto, oic, cf));
                                        }
                                    }
                                }

                                if (od is OrgGroupVM)
                                {
                                    OrgItem odm = DataHelper.GetOrgItem(od);
                                    // A group cannot be moved into itself or into one of its own
                                    // descendants, which would make a cycle. Groups are moved even
                                    // when the target ID is 0.
                                    if (odm != null && !(Gto.Items.Contains(odm)) && odm != Gto && !(Gto.GetAscendants().Contains(odm)))
                                    {
                                        // Only the first parent is used as the move source.
                                        OrgItem odp = odm.GetParents()[0];
                                        odp.MoveItem(odm, Gto);
                                        if(moveGfrom == null)
                                        {
                                            moveGfrom = odp;
                                        }
                                        v1.Add(new OrgLink(Gto, odm, false));
                                    }
                                }

                                ReportProgress(100 * (++cmm) / cm);
                            }
                            OrgLinkUnLinkAction v2 = new OrgLinkUnLinkAction(moveGfrom, v1);
                            GlobalOrgAction.Instance.PushUndo(v2);
                            GlobalOrgAction.Instance.ClearRedo();

                            // The clipboard is cleared on the UI thread at Send priority, so the
                            // cut items cannot be pasted a second time. Errors there are only
                            // logged.
                            RunImmd(delegate
                            {
                                try
                                {
                                    LClipboard.Clear();
                                    Domain.Model.FloatContext.MenuPasteOrgItem.IsEnabled = false;
                                    Domain.Model.DoClipboardChanged();
                                }
                                catch (Exception ex3)
                                {
                                    LLog.ErrorException(ex3.Message, ex3);
                                }
                            }, DispatcherPriority.Send);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    LLog.ErrorException(ex2.Message, ex2);
                }
                Domain.Model.LOrganise.EndRangeModification();
            }
        }

        /// <summary>
        /// Cancelling or clearing the queue drops pending final organiser states.
        /// </summary>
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
