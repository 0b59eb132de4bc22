using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Evratra.Secretary.Search;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The results list of the Search pane: one group of the hits found ("Exact", or "Filtered" while
    /// detailed filters apply) and the "Similar" group, for the shown type. It follows the query's
    /// runs: a run's start empties the list at once, its results and its end arrive from a worker
    /// thread and are shown on the UI thread, and any step of an older run is dropped.
    /// </summary>
    internal class ResultsVM : BaseVM, ITreeModel
    {
        private readonly ObservableCollection<object> results = new ObservableCollection<object>();
        private readonly Dictionary<SearchGroupVM, IList<SearchHit>> shownHits = new Dictionary<SearchGroupVM, IList<SearchHit>>();
        private SearchGroupVM found;
        private SearchGroupVM similar;
        private SearchResults shown;
        private int firstRun;
        private volatile bool isCompleted = true;
        private int totalItems = -1;
        private string criteriaName = "";
        private DataVMSorter.ComparisonType sortBy = DataVMSorter.ComparisonType.Relevance;
        private bool increasing = true;

        public ResultsVM()
        {
            Query.RunChanged += SearchQuery_RunChanged;
            Query.SearchTypeChanged += SearchQuery_SearchTypeChanged;
        }

        private static SearchQuery Query
        {
            get { return Domain.Model.LSearch.SearchQuery; }
        }

        public ObservableCollection<object> Results
        {
            get { return results; }
        }

        /// <summary>
        /// The number of results shown, or -1 while unknown.
        /// </summary>
        public int TotalItems
        {
            get { return totalItems; }
            set
            {
                totalItems = value;
                DoPropertyChanged("TotalItems", "TotalItemsString", "HasResults");
            }
        }

        public string TotalItemsString
        {
            get { return totalItems < 0 ? "" : "(" + totalItems + " Items)"; }
        }

        public bool HasResults
        {
            get { return totalItems > 0; }
        }

        /// <summary>
        /// What the shown results are of: the phrase, or the ticked phrases of Matches ("a + b").
        /// </summary>
        public string CriteriaName
        {
            get { return criteriaName; }
        }

        /// <summary>
        /// False from the start of a run until its results are all shown.
        /// </summary>
        public bool IsCompleted
        {
            get { return isCompleted; }
        }

        /// <summary>
        /// Choosing the present key again turns the order round; another key starts increasing.
        /// </summary>
        public DataVMSorter.ComparisonType SortBy
        {
            get { return sortBy; }
            set
            {
                increasing = (value == sortBy) ? !increasing : true;
                sortBy = value;
                foreach (SearchGroupVM g in shownHits.Keys)
                {
                    List<object> items = new List<object>(g.Items);
                    g.Items.Clear();
                    g.Items.Comparer = NewSorter();
                    foreach (object o in items)
                        g.Items.AddSorted(o);
                }
            }
        }

        public bool Increasing
        {
            get { return increasing; }
        }

        /// <summary>
        /// Drops whatever older runs still send, until the next run starts.
        /// </summary>
        public void BeginNewRun()
        {
            isCompleted = false;
            firstRun = Query.CurrentRun + 1;
        }

        /// <summary>
        /// The group that holds the results of a subgroup of the type shown: "Exact" and "Filtered"
        /// share the one group shown, "Similar" has its own.
        /// </summary>
        public SearchGroupVM GetSubGroup(string key)
        {
            if (key == SearchResults.Similar)
                return similar;
            if (key == SearchResults.Exact || key == SearchResults.Filtered)
                return found;
            return null;
        }

        /// <summary>
        /// The results that pass the detailed filters, a copy taken now.
        /// </summary>
        public IEnumerable GetFilteredResults()
        {
            return found == null ? new List<object>() : new List<object>(found.Items);
        }

        public IEnumerable GetChildren(object parent)
        {
            if (parent == null)
                return results;
            if (parent is SearchGroupVM)
                return ((SearchGroupVM)parent).Items;
            return null;
        }

        public bool HasChildren(object parent)
        {
            return parent == null || parent is SearchGroupVM;
        }

        private bool IsCurrent(int run)
        {
            return run >= firstRun && run == Query.CurrentRun;
        }

        private void SearchQuery_RunChanged(object sender, SearchRunEventArgs args)
        {
            if (!IsCurrent(args.Run))
                return;
            if (args.Results == null)
            {
                isCompleted = false;
                if (Application.Current.Dispatcher.CheckAccess())
                    StartRun();
                else
                    Run(() => { if (IsCurrent(args.Run)) StartRun(); });
                return;
            }
            Run(() =>
            {
                if (!IsCurrent(args.Run))
                    return;
                shown = args.Results;
                Show();
                if (args.IsCompleted)
                    isCompleted = true;
            });
        }

        private void SearchQuery_SearchTypeChanged(object sender, SearchTypeEventArgs args)
        {
            if (shown != null)
                Show();
        }

        private void StartRun()
        {
            shown = null;
            shownHits.Clear();
            found = similar = null;
            results.Clear();

            AbstractCriteria criteria = Query.ActiveCriteria;
            criteriaName = "";
            if (criteria is PhraseCriteria)
                criteriaName = ((PhraseCriteria)criteria).Phrase;
            if (criteria is MatchesCriteria)
                foreach (PhraseCriteria p in ((MatchesCriteria)criteria).TickedPhrases)
                    criteriaName += (criteriaName.Length > 0 ? " + " : "") + p.Phrase;
            DoPropertyChanged("CriteriaName");

            if (criteria != null)
            {
                found = NewGroup(Query.ResultsFilter.Count > 0 ? SearchResults.Filtered : SearchResults.Exact);
                similar = NewGroup(SearchResults.Similar);
            }
            TotalItems = -1;
        }

        private SearchGroupVM NewGroup(string name)
        {
            SearchGroupVM g = new SearchGroupVM(name);
            g.Items.Comparer = NewSorter();
            g.IsExpanded = true;
            shownHits[g] = new SearchHit[0];
            results.Add(g);
            return g;
        }

        private DataVMSorter NewSorter()
        {
            return new DataVMSorter(sortBy, increasing);
        }

        /// <summary>
        /// Fills the groups from the type shown of the latest results; a group whose hits are the
        /// same as before is left as it is, unless it has none: it is emptied again, so that its
        /// count ("Similar": its prompt until the search is done) is read anew.
        /// </summary>
        private void Show()
        {
            if (found == null)
            {
                TotalItems = 0;
                return;
            }
            SearchResultTreeNode type;
            shown.Root.Groups.TryGetValue(Query.SearchType, out type);
            Fill(found, type == null ? null : type.Groups[found.GroupName], Query.ActiveCriteria is MatchesCriteria);
            Fill(similar, type == null ? null : type.Groups[SearchResults.Similar], false);
            TotalItems = found.Items.Count + similar.Items.Count;
        }

        private void Fill(SearchGroupVM group, SearchResultTreeNode node, bool inMatches)
        {
            IList<SearchHit> hits = node == null ? new SearchHit[0] : node.Items;
            IList<SearchHit> before = shownHits[group];
            bool same = before.Count == hits.Count;
            for (int i = 0; same && i < hits.Count; i++)
                same = before[i] == hits[i];
            if (same && hits.Count > 0)
                return;

            shownHits[group] = hits;
            group.Items.Clear();
            foreach (SearchHit hit in hits)
            {
                DataVM vm = DataHelper.GetDataVM(hit.Item);
                vm.Relevance = hit.Relevance;
                if (inMatches && !vm.IsInMatches)
                    vm.IsInMatches = true;
                group.Items.AddSorted(vm);
            }
        }
    }
}
