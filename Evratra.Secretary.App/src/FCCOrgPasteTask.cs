/*
 * Pastes clipboard items into an organiser group as a queued task, either copying links into the
 * group or moving cut organiser items into it. RunQueuedActions first checks the organiser with
 * CheckOrg, then wraps all changes in a range modification on Domain.Model.LOrganise. Inside that
 * range it walks clip_domain, honouring cancellation and reporting progress, and records one
 * OrgLink per change. The links become a single undo action, and the redo stack is cleared. After
 * a cut-paste the clipboard is cleared through RunImmd. Cancelling or clearing the progress queue
 * resets FinalOrgStates.
 */
using System;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace Evratra.Secretary.App
{
    class FCCOrgPasteTask : Task
    {
        /// <summary>
        /// Only the first element is read; it must be an OrgGroupVM, and its OrgItem becomes the
        /// paste target.
        /// </summary>
        List<object> cItems;
        /// <summary>
        /// When false, the copy branch runs; when true, items are moved only if clip_isOrgIntra is
        /// also true, otherwise nothing changes between the range calls.
        /// </summary>
        Boolean clip_isCut;
        Boolean clip_isOrgIntra;
        /// <summary>
        /// The pasted objects: DataVM entries are linked or moved, and OrgGroupVM entries are
        /// reparented in the move branch only.
        /// </summary>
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

        public override void RunQueuedActions()
        {
            if (CheckOrg.IsOrgOK())
            {
                Domain.Model.LOrganise.BeginRangeModification();
                try
                {
                    Organise.OrgItem sourceGroup = null;
                    // An empty cItems or a first item that is not an OrgGroupVM throws here; the
                    // outer catch logs it, and the range is still ended.
                    Organise.OrgItem targetGroup = ((OrgGroupVM)cItems[0]).OrgItem;
                    List<OrgLink> links = new List<OrgLink>();

                    if (!clip_isCut)
                    {
                        List<Object> items = clip_domain;

                        int done = 0;
                        int count = items.Count;

                        if (count > 0)
                        {
                            foreach (var item in items)
                            {
                                if (base.CancelPending)
                                {
                                    break;
                                }
                                // Progress is reported before the checks below, so skipped items
                                // still advance it; with 4 items it reports 25, 50, 75 and 100.
                                ReportProgress(100 * (++done) / count);
                                // A target with ID 0 never receives data items; other object types
                                // are ignored in the copy branch.
                                if(targetGroup.ID != 0 && item is DataVM)
                                {
                                    // An existing org item is reused; one is created only when
                                    // none is found, and a failed creation leaves null and the
                                    // item is skipped.
                                    var orgItem = DataHelper.GetOrgItem(item);
                                    if (orgItem is null)
                                    {
                                        orgItem = DataHelper.CreateOrgItem(item);
                                    }

                                    if (orgItem != null && !(targetGroup.Items.Contains(orgItem)))
                                    {
                                        targetGroup.AddItem(orgItem);
                                        // A newly added member inherits every tag that is set to
                                        // true on the target group.
                                        foreach (int tagId in targetGroup.Tags.Keys)
                                        {
                                            if (targetGroup.Tags[tagId])
                                            {
                                                Domain.Model.LOrganise.SetTag(orgItem, tagId);
                                            }
                                        }
                                        // wasMember is false because the item was newly linked, so
                                        // undo unlinks it from the target.
                                        links.Add(new OrgLink(targetGroup, orgItem, false));
                                    }
                                }
                            }

                            // The undo action is pushed even after a cancel, and then covers only
                            // the links made before the break.
                            OrgLinkAction action = new OrgLinkAction(links);
                            GlobalOrgAction.Instance.PushUndo(action);
                            GlobalOrgAction.Instance.ClearRedo();
                        }
                    }
                    else if (clip_isCut && clip_isOrgIntra)
                    {
                        List<Object> items = clip_domain;

                        int done = 0;
                        int count = items.Count;

                        if (count > 0)
                        {
                            foreach (var item in items)
                            {
                                if (base.CancelPending)
                                {
                                    break;
                                }

                                if (targetGroup.ID != 0 && item is DataVM)
                                {
                                    var dataVM = (DataVM)item;
                                    // Data items already under the target, or with no organiser
                                    // parent, are left alone.
                                    if (dataVM.OrgParent != targetGroup && dataVM.OrgParent != null)
                                    {
                                        // wasMember stays true when the item was already a member. Undo
                                        // then knows not to unlink it from the target.
                                        bool wasMember = true;
                                        OrgItem orgItem = DataHelper.GetOrgItem(item);

                                        if (orgItem is null)
                                        {
                                            orgItem = DataHelper.CreateOrgItem(item);
                                        }

                                        if (orgItem != null)
                                        {
                                            if (!(targetGroup.Items.Contains(orgItem)))
                                            {
                                                wasMember = false;
                                                targetGroup.AddItem(orgItem);
                                                foreach (int tagId in targetGroup.Tags.Keys)
                                                {
                                                    if (targetGroup.Tags[tagId])
                                                    {
                                                        Domain.Model.LOrganise.SetTag(orgItem, tagId);
                                                    }
                                                }
                                            }
                                            // The item is removed from its old parent even when it
                                            // already belonged to the target, so after the move it
                                            // remains only in the target.
                                            dataVM.OrgParent.RemoveItem(orgItem);
                                            
                                            // Only the first source group is kept, and
                                            // OrgLinkUnLinkAction receives that single group for
                                            // all the links.
                                            if(sourceGroup == null)
                                            {
                                                sourceGroup = dataVM.OrgParent;
                                            }
                                            links.Add(new OrgLink(targetGroup, orgItem, wasMember));
                                        }
                                    }
                                }

                                if (item is OrgGroupVM)
                                {
                                    OrgItem groupItem = DataHelper.GetOrgItem(item);
                                    // Skips groups already in the target, the target itself and
                                    // any ascendant of the target; for example, moving A into its
                                    // own child B is refused because A is among B's ascendants.
                                    if (groupItem != null && !(targetGroup.Items.Contains(groupItem)) && groupItem != targetGroup && !(targetGroup.GetAscendants().Contains(groupItem)))
                                    {
                                        // The group's first parent is treated as the one it is
                                        // moved out of.
                                        OrgItem oldParent = groupItem.GetParents()[0];
                                        oldParent.MoveItem(groupItem, targetGroup);
                                        if(sourceGroup == null)
                                        {
                                            sourceGroup = oldParent;
                                        }
                                        links.Add(new OrgLink(targetGroup, groupItem, false));
                                    }
                                }

                                // In this branch, progress is reported after the item is handled,
                                // not before.
                                ReportProgress(100 * (++done) / count);
                            }
                            OrgLinkUnLinkAction action = new OrgLinkUnLinkAction(sourceGroup, links);
                            GlobalOrgAction.Instance.PushUndo(action);
                            GlobalOrgAction.Instance.ClearRedo();

                            // DispatcherPriority.Send runs the clipboard reset at the dispatcher's
                            // highest priority; clearing LClipboard and disabling the paste menu
                            // entry means a cut can be pasted only once.
                            RunImmd(delegate
                            {
                                try
                                {
                                    LClipboard.Clear();
                                    Domain.Model.FloatContext.MenuPasteOrgItem.IsEnabled = false;
                                    Domain.Model.DoClipboardChanged();
                                }
                                catch (Exception ex)
                                {
                                    LLog.ErrorException(ex.Message, ex);
                                }
                            }, DispatcherPriority.Send);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged instead of rethrown, so EndRangeModification below still
                    // runs.
                    LLog.ErrorException(ex.Message, ex);
                }
                Domain.Model.LOrganise.EndRangeModification();
            }
        }

        public override void RunCancelActions()
        {
            // Both cancel and queue-cleared reset the same FinalOrgStates.
            FinalOrgStates.ClearFinalStates();
        }
        public override void RunProgressQueueClearedActions()
        {
            FinalOrgStates.ClearFinalStates();
        }
    }
}
