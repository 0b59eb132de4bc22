/*
 * Two tasks that link items into organiser groups and record the change for undo. Each overrides
 * the hooks of its Task base class. RunImmediateActions does the setup, and RunQueuedActions runs
 * the linking loop while reporting progress and checking CancelPending. RunCancelActions and
 * RunProgressQueueClearedActions tidy up afterwards. The first task adds given items to existing
 * groups; the second asks for a name, creates a group under SavedSearches and fills it with chosen
 * search results. Both bracket their changes with BeginRangeModification and EndRangeModification,
 * then push an OrgLinkAction onto the global undo stack and clear redo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evratra.Secretary.App
{
    class ShellMenuOrgAddToGroupTask : Task
    {
        private object[] items;
        private OrgGroupVM[] groups;
        /// <summary>
        /// Passed unchanged to the OrgLinkAction; it may be null.
        /// </summary>
        private Evratra.Secretary.Organise.OrgItem undoNewGroup;

        public ShellMenuOrgAddToGroupTask(object[] items, OrgGroupVM[] groups, Evratra.Secretary.Organise.OrgItem undoNewGroup)
        {
            this.Name = "Add items to groups";
            this.groups = groups;
            this.items = items;
            if (undoNewGroup != null)
                this.undoNewGroup = undoNewGroup;
        }

        public override void RunImmediateActions()
        {
            foreach (object item in items)
            {
                object oitem = DataHelper.GetDomainObject(item);
                FinalOrgStates.SetFinalInOrgState(oitem, true);

                // With fewer than 200 items, each item's shell entry is refreshed as it is marked,
                // when it maps to a non-empty path. With 200 or more, one full shell refresh runs
                // after the loop instead. So 150 items give up to 150 refreshes, and 200 items
                // give one.
                if (items.Length < 200)
                {
                    string path = Evratra.Secretary.Common.DataMapUtils.ToPath(oitem);
                    if (path != "")
                    {
                        ShellServer.RefreshShellItem(path);
                    }
                }
            }

            if (items.Length >= 200)
                ShellServer.RefreshShell();
        }

        public override void RunQueuedActions()
        {
            // When the check fails, the range is never begun, so no matching end is needed.
            if (!CheckOrg.IsOrgOK())
                return;

            Domain.Model.LOrganise.BeginRangeModification();

            try
            {
                List<OrgLink> links = new List<OrgLink>();

                int progress = 0;
                // total counts group-item pairs. With 3 groups and 4 items it is 12, and the
                // reports run 8, 16, 25 and so on up to 100. With no groups or no items, the loop
                // is skipped and an empty action is still pushed.
                int total = groups.Length * items.Length;
                if (total > 0)
                {
                    foreach (OrgGroupVM group in groups)
                    {
                        Evratra.Secretary.Organise.OrgItem ogroup = group.OrgItem;
                        foreach (object item in items)
                        {
                            // This break leaves only the inner loop, but each following group
                            // breaks on its first item, so all linking stops. Links made so far
                            // still go to undo.
                            if (CancelPending)
                                break;

                            // progress is increased before the division, so the last pair reports
                            // exactly 100. Items that are not DataVM count towards progress but
                            // are never linked.
                            ReportProgress(100 * ++progress / total);
                            if (item is DataVM)
                            {
                                DataVM dataVM = item as DataVM;
                                Evratra.Secretary.Organise.OrgItem orgItem = dataVM.OrgItem;
                                if (orgItem == null)
                                {
                                    //Make the OrgItem
                                    orgItem = Evratra.Secretary.Organise.OrgItem.CreateUnique(Evratra.Secretary.Common.DataMapUtils.ToData(dataVM.DomainItem));

                                    DataHelper.Monitor(orgItem);
                                }
                                
                                // Items already in the group are skipped and not recorded, so the
                                // undo action holds only the links this task added.
                                if (orgItem != null && !ogroup.Items.Contains(orgItem))
                                {
                                    ogroup.AddItem(orgItem);

                                    // The new member takes every tag that is set on the group.
                                    foreach (int t in ogroup.Tags.Keys)
                                    {
                                        if (ogroup.Tags[t])
                                        {
                                            Domain.Model.LOrganise.SetTag(orgItem, t);
                                        }
                                    }

                                    links.Add(new OrgLink(ogroup, orgItem, false));
                                }
                            }
                        }
                    }
                }

                OrgLinkAction action = new OrgLinkAction(links, undoNewGroup);
                GlobalOrgAction.Instance.PushUndo(action);
                
                //Since search results will be refreshd, the later actions are irrelevant
                GlobalOrgAction.Instance.ClearRedo();
            }
            catch (Exception ex)
            {
                Evratra.Secretary.BlackBox.LLog.ErrorException(ex.Message, ex);
            }

            // This sits outside the try, and every exception is caught and logged, so the range is
            // closed even when linking fails.
            Domain.Model.LOrganise.EndRangeModification();
        }

        public override void RunCancelActions()
        {
            // The shell is refreshed only when ClearFinalStates reports true.
            if (FinalOrgStates.ClearFinalStates())
                ShellServer.RefreshShell();
        }

        public override void RunProgressQueueClearedActions()
        {
            FinalOrgStates.ClearFinalStates();
        }
    }

    class FCCSaveSearchTask : Task
    {
        /// <summary>
        /// Created in RunImmediateActions and filled in RunQueuedActions.
        /// </summary>
        Evratra.Secretary.Organise.OrgItem group;

        private List<object> cItems;
        /// <summary>
        /// Holds the domain objects of the chosen items. It stays null when the name box is
        /// cancelled, which tells the later steps there is nothing to do.
        /// </summary>
        private List<object> res;

        /// <summary>
        /// 0 while waiting in the queue, 1 once the queued part has started, 2 once cancelled
        /// before that: the range begun with the group is ended by whichever comes first.
        /// </summary>
        private int state;

        public FCCSaveSearchTask(List<object> cItems)
        {
            this.Name = "Save selected search results to SavedSearch Group";
            this.cItems = cItems;
        }

        public override void RunImmediateActions()
        {
            String search = "";
            if (Domain.Model.LSearch.SearchQuery.ActiveCriteria is Evratra.Secretary.Search.MatchesCriteria)
            {
                // Phrases "a" and "b" give "a + b" before the search type is appended; with none
                // ticked the text is empty.
                foreach (Evratra.Secretary.Search.PhraseCriteria criteria in Domain.Model.LSearch.Matches.TickedPhrases)
                {
                    search = search + (search.Length > 0 ? " + " : "") + criteria.Phrase;
                }
            }
            else
            {
                // Outside the matches case, the active criteria must be a PhraseCriteria for this
                // cast to work.
                search = ((Evratra.Secretary.Search.PhraseCriteria)Domain.Model.LSearch.SearchQuery.ActiveCriteria).Phrase;
            }
            search = search + " (" + Domain.Model.LSearch.SearchQuery.SearchType;

            // With phrase "tax" and a filter active, the label reads "tax (<search type> -
            // Filtered) - Selected Items".
            if (Domain.Model.LSearch.SearchQuery.ResultsFilter.Count > 0)
                search += " - Filtered";
            search += ")";
            search += " - Selected Items";

            string s = AppInput.ShowInputBox("Enter group name: ", DataHelper.GetNewGroupName(search, Domain.Model.LOrganise.SavedSearches.ID));
            // A null name means the box was cancelled. res then stays null and no range is begun.
            if (s != null)
            {
                // The range begun here is ended by RunQueuedActions or by RunCancelActions,
                // whichever claims state first.
                Domain.Model.LOrganise.BeginRangeModification();
                // A name that does not contain the label, ignoring case, gets the label added in
                // parentheses: "Taxes" becomes "Taxes (tax (...) - Selected Items)". A name that
                // does contain it is used as typed.
                if (!s.ToLower().Contains(search.ToLower()))
                {
                    search = s + " (" + search + ")";
                }
                else
                {
                    search = s;
                }

                //Store search
                Evratra.Secretary.Organise.OrgItem parent = Domain.Model.LOrganise.SavedSearches;
                group = Evratra.Secretary.Organise.OrgItem.CreateNew();
                // The group's data is an LGroup that holds the final name and the group's own ID.
                group.SetData(Evratra.Secretary.Common.DataMapUtils.ToData(new Evratra.Secretary.Common.LGroup(search, group.ID)));

                //Add this group to the tree
                parent.AddItem(group);

                // The new group takes every tag set on SavedSearches, and the change is announced
                // before any item is added.
                foreach (int t in parent.Tags.Keys)
                {
                    if (parent.Tags[t])
                    {
                        group.SetTag(t);
                    }
                }

                Domain.Model.LOrganise.InformOrgModified();

                Evratra.Secretary.Search.SearchResultTreeNode node = Domain.Model.LSearch.SearchQuery.SearchResults.Root.Groups[Domain.Model.LSearch.SearchQuery.SearchType];

                // The view models are converted to domain objects now, in the immediate step, and
                // only these are used later.
                res = new List<object>();
                foreach (object item in cItems)
                {
                    res.Add(DataHelper.GetDomainObject(item));
                }
            }
        }

        public override void RunQueuedActions()
        {
            // Nothing was made when the name box was cancelled, and a task cancelled while
            // waiting has ended its range already.
            if (res == null || System.Threading.Interlocked.CompareExchange(ref state, 1, 0) != 0)
                return;

            // If the check fails, the group stays empty and no undo entry is pushed, but the range
            // is still ended below.
            if (CheckOrg.IsOrgOK())
            {
                try
                {
                    List<OrgLink> links = new List<OrgLink>();

                    for (int i = 0; i < res.Count; i++)
                    {
                        if (CancelPending)
                            break;

                        object item = res[i];
                        string s = "Saving ";
                        if (item is Evratra.Secretary.Common.LFile)
                            s += ((Evratra.Secretary.Common.LFile)item).Name;
                        else if (item is Evratra.Secretary.Common.LFolder)
                            s += ((Evratra.Secretary.Common.LFolder)item).Name;
                        else if (item is Evratra.Secretary.Common.LMail)
                            s += ((Evratra.Secretary.Common.LMail)item).Subject;

                        // Progress is reported before each item, starting from 0. Four items give
                        // 0, 25, 50 and 75. Items that are not a file, folder or mail get the
                        // status "Saving " on its own and are not linked.
                        ReportProgress(100 * i / res.Count);
                        ReportProgressStatus(s);

                        if (item is Evratra.Secretary.Common.LFolder || item is Evratra.Secretary.Common.LMail || item is Evratra.Secretary.Common.LFile)
                        {
                            Evratra.Secretary.Organise.OrgItem sr = DataHelper.GetOrgItemFromDomainObjects(item);
                            // An existing OrgItem for the object is reused; otherwise one is
                            // created and monitored.
                            if (sr == null)
                            {
                                sr = DataHelper.CreateOrgItemFromDomainObjects(item);
                                //Make the OrgItem
                                DataHelper.Monitor(sr);
                            }

                            group.AddItem(sr);

                            links.Add(new OrgLink(group, sr, false));
                        }
                    }
                    // The links are recorded together with the group made in RunImmediateActions.
                    OrgLinkAction action = new OrgLinkAction(links, group);
                    GlobalOrgAction.Instance.PushUndo(action);

                    //Since search results will be refreshd, the later actions are irrelevant
                    GlobalOrgAction.Instance.ClearRedo();

                    Domain.Model.LOrganise.InformOrgModified();
                }
                catch (Exception ex)
                {
                    Evratra.Secretary.BlackBox.LLog.ErrorException(ex.Message, ex);
                }
            }

            // Reached whenever this method claimed state, including after a cancel part-way
            // through the loop or a logged exception.
            Domain.Model.LOrganise.EndRangeModification();
        }

        public override void RunCancelActions()
        {
            // The range is ended here only when a group was made and the queued part never
            // started. Final states are cleared either way.
            if (res != null && System.Threading.Interlocked.CompareExchange(ref state, 2, 0) == 0)
                Domain.Model.LOrganise.EndRangeModification();
            FinalOrgStates.ClearFinalStates();
        }

        public override void RunProgressQueueClearedActions()
        {
            FinalOrgStates.ClearFinalStates();
        }
    }
}
