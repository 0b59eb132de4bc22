using System;
using System.Collections.Generic;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using Evratra.Secretary.Search;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Adds the current search results to a group as one undoable step, reporting progress and
    /// stopping early on cancel.
    /// </summary>
    class SearchOrgAddToGroupTask : Task
    {
        private OrgItem targetGroup = null;
        private ResultsVM resultsVM = null;

        /// <summary>
        /// 0 while waiting in the queue, 1 once the queued part has started, 2 once cancelled
        /// before that: the range begun with the group (SearchPane.AddToGroup) is ended by
        /// whichever comes first.
        /// </summary>
        private int state;

        public SearchOrgAddToGroupTask(OrgItem group, ResultsVM resultsVM)
        {
            Name = "Save search results to SavedSearch Group";
            this.targetGroup = group;
            this.resultsVM = resultsVM;
        }

        public override void RunImmediateActions()
        {
        }

        public override void RunQueuedActions()
        {
            if (System.Threading.Interlocked.CompareExchange(ref state, 1, 0) != 0)
                return;

            if (CheckOrg.IsOrgOK())
            {
                try
                {
                    List<OrgLink> addedItems = new List<OrgLink>();

                    // Indexing throws if the search type has no group; the catch below logs this
                    // and no undo step is pushed.
                    SearchResultTreeNode treeNode = Domain.Model.LSearch.SearchQuery.SearchResults.Root.Groups[Domain.Model.LSearch.SearchQuery.SearchType];
                    List<object> toImport = new List<object>();
                    // With an active results filter only the filtered results are saved; otherwise
                    // every subgroup except "Filtered" is saved.
                    if (Domain.Model.LSearch.SearchQuery.ResultsFilter.Count > 0)
                    {
                        foreach (object o in resultsVM.GetFilteredResults())
                        {
                            toImport.Add(DataHelper.GetDomainObject(o));
                        }
                    }
                    else
                    {
                        List<object> treeProcessed = new List<object>();
                        foreach (string key in treeNode.Groups.Keys)
                        {
                            if (key.Equals("Filtered")) continue;
                            SearchGroupVM group = resultsVM.GetSubGroup(key);
                            // Several keys can map to the same subgroup; it is taken once so items
                            // are not added twice.
                            if (treeProcessed.Contains(group)) continue;
                            treeProcessed.Add(group);
                            foreach (object o in group.Items)
                            {
                                toImport.Add(DataHelper.GetDomainObject(o));
                            }
                        }
                    }

                    for (int i = 0; i < toImport.Count; i++)
                    {
                        // On cancel, the items added so far are still kept and recorded in the
                        // undo step.
                        if (this.CancelPending) break;
                        object o = toImport[i];
                        if ((o is LFolder) || (o is LMail) || (o is LFile))
                        {
                            string text = "Saving ";
                            if (o is LFile)
                            {
                                text += ((LFile)o).Name;
                            }
                            else if (o is LFolder)
                            {
                                text += ((LFolder)o).Name;
                            }
                            else if (o is LMail)
                            {
                                text += ((LMail)o).Subject;
                            }
                            // Percentage before this item: item 3 of 4 gives 100*2/4=50.
                            this.ReportProgress(100 * i / toImport.Count);
                            this.ReportProgressStatus(text);

                            // Reuses an existing organiser item for the object, and only creates
                            // and starts monitoring one when none exists.
                            OrgItem newChild = DataHelper.GetOrgItemFromDomainObjects(o);
                            if (newChild == null)
                            {
                                newChild = DataHelper.CreateOrgItemFromDomainObjects(o);
                                DataHelper.Monitor(newChild);
                            }
                            targetGroup.AddItem(newChild);
                            addedItems.Add(new OrgLink(targetGroup, newChild, false));    
                        }
                    }

                    OrgLinkAction oLinkAction = new OrgLinkAction(addedItems, targetGroup);
                    GlobalOrgAction.Instance.PushUndo(oLinkAction);
                    // A new action makes the redo history stale.
                    GlobalOrgAction.Instance.ClearRedo();
                    Domain.Model.LOrganise.InformOrgModified();
                }
                catch (Exception e)
                {
                    LLog.ErrorException(e.Message, e);
                }
            }
            // Runs even when the organiser check fails or an exception occurs, so the range
            // modification is always ended.
            Domain.Model.LOrganise.EndRangeModification();
        }

        public override void RunCancelActions()
        {
            if (System.Threading.Interlocked.CompareExchange(ref state, 2, 0) == 0)
                Domain.Model.LOrganise.EndRangeModification();
            FinalOrgStates.ClearFinalStates();
        }

        public override void RunProgressQueueClearedActions()
        {
            FinalOrgStates.ClearFinalStates();
        }
    }
}
