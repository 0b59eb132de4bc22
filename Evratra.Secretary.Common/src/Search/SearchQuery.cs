namespace Evratra.Secretary.Search
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Evratra.Secretary.BlackBox;

    /// <summary>
    /// The search being shown: one active criterion, the type of result shown and the detailed filters.
    /// Every change of criterion, ticks or filters starts a new run off the calling thread. RunChanged tells
    /// of each run's start (at once, on the calling thread), its results arriving and its end (on a worker
    /// thread); a run overtaken by a newer one publishes nothing more.
    /// </summary>
    public class SearchQuery
    {
        private static readonly IList<SearchHit> noHits = new SearchHit[0];

        private readonly EvratraSearch search;
        private readonly object sync = new object();
        private AbstractCriteria activeCriteria;
        private string searchType = "All";
        private FilteringCriteriaSet resultsFilter = new FilteringCriteriaSet();
        private SearchResults searchResults = new SearchResults(noHits, noHits, new FilteringCriteriaSet());
        private bool similarWanted;
        private bool isSimilarCompleted;
        private int currentRun;

        internal SearchQuery(EvratraSearch search)
        {
            this.search = search;
        }

        public event ActiveCriteriaChanged ActiveCriteriaChanged;
        public event SearchTypeChanged SearchTypeChanged;
        public event SearchRunChanged RunChanged;

        /// <summary>
        /// The criterion searched, or null. Every assignment, even of the same criterion, runs the search again.
        /// </summary>
        public AbstractCriteria ActiveCriteria
        {
            get { return activeCriteria; }
            set
            {
                activeCriteria = value;
                similarWanted = false;
                ActiveCriteriaChanged?.Invoke(this, new SearchAbstractCriteriaEventArgs(value));
                StartRun();
            }
        }

        /// <summary>
        /// Which node of the results is shown (one of SearchResults.Types); each run fills them all.
        /// </summary>
        public string SearchType
        {
            get { return searchType; }
            set
            {
                if (value == searchType)
                    return;
                searchType = value;
                SearchTypeChanged?.Invoke(this, new SearchTypeEventArgs(value));
            }
        }

        /// <summary>
        /// Each assignment applies the filters again to the hits found, filling "Filtered".
        /// </summary>
        public FilteringCriteriaSet ResultsFilter
        {
            get { return resultsFilter; }
            set
            {
                resultsFilter = value;
                StartRun();
            }
        }

        /// <summary>
        /// The results of the latest run that has published any.
        /// </summary>
        public SearchResults SearchResults
        {
            get { lock (sync) return searchResults; }
        }

        public bool IsSimilarCompleted
        {
            get { lock (sync) return isSimilarCompleted; }
        }

        public int CurrentRun
        {
            get { lock (sync) return currentRun; }
        }

        /// <summary>
        /// Fills "Similar" for the active criterion, from now on until the criterion changes.
        /// </summary>
        public void FetchSimilar()
        {
            similarWanted = true;
            StartRun();
        }

        public void FetchExact()
        {
            StartRun();
        }

        internal void StartRun()
        {
            List<string> phrases = activeCriteria == null ? new List<string>() : activeCriteria.SearchPhrases;
            FilteringCriteriaSet filter = resultsFilter.Copy();
            bool similar = similarWanted;
            int run;
            lock (sync)
            {
                run = ++currentRun;
                isSimilarCompleted = false;
            }
            RunChanged?.Invoke(this, new SearchRunEventArgs(run, null, false));
            ThreadPool.QueueUserWorkItem(delegate { Run(run, phrases, similar, filter); });
        }

        private void Run(int run, List<string> phrases, bool similar, FilteringCriteriaSet filter)
        {
            try
            {
                IList<SearchHit> exact = Find(phrases, false);
                if (similar && !Publish(run, new SearchResults(exact, noHits, filter), false, false))
                    return;
                Publish(run, new SearchResults(exact, similar ? Find(phrases, true) : noHits, filter), true, similar);
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The hits, or none when the index fails (the run still completes).
        /// </summary>
        private IList<SearchHit> Find(List<string> phrases, bool similar)
        {
            try
            {
                return search.Find(phrases, similar);
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
                return noHits;
            }
        }

        /// <summary>
        /// Publishes a run's results unless a newer run has started; false when dropped.
        /// </summary>
        private bool Publish(int run, SearchResults results, bool completed, bool similarDone)
        {
            lock (sync)
            {
                if (run != currentRun)
                    return false;
                searchResults = results;
                isSimilarCompleted = similarDone;
            }
            RunChanged?.Invoke(this, new SearchRunEventArgs(run, results, completed));
            return true;
        }
    }
}
