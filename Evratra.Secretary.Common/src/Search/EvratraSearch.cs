namespace Evratra.Secretary.Search
{
    using System;
    using System.Collections.Generic;
    using Evratra.Secretary.Common;
    using Evratra.Secretary.IndexingService;

    /// <summary>
    /// The program's search: the phrase list, Matches and the query, kept in step. A new phrase is ticked
    /// and becomes the active criterion, or Matches does once there are two phrases; a removed phrase is
    /// unticked, and when it was active, Matches, the first phrase or nothing takes its place. Hits come
    /// from the indexing service and are kept per search until ClearCache.
    /// </summary>
    public class EvratraSearch
    {
        private readonly Dictionary<string, IList<SearchHit>> cache = new Dictionary<string, IList<SearchHit>>();
        private PhraseCriteria added;

        public EvratraSearch(string dataPath)
        {
            DataPath = dataPath;
            Phrases = new PhraseCriterias();
            Matches = new MatchesCriteria();
            SearchQuery = new SearchQuery(this);

            Phrases.PhraseAdded += (s, a) => { Matches.Tick(a.Criteria); added = a.Criteria; };
            Phrases.PhraseRemoved += (s, a) => Matches.UnTick(a.Criteria);
            Phrases.PhrasesCleared += (s, a) => Matches.TickedPhrases.Clear();
            Phrases.PhrasesChanged += Phrases_PhrasesChanged;
            Matches.PhraseAdded += (s, a) => TicksChanged();
            Matches.PhraseRemoved += (s, a) => TicksChanged();
            Matches.PhrasesCleared += (s, a) => TicksChanged();
        }

        public string DataPath { get; private set; }
        public PhraseCriterias Phrases { get; private set; }
        public MatchesCriteria Matches { get; private set; }
        public SearchQuery SearchQuery { get; private set; }

        public void ClearCache()
        {
            lock (cache)
                cache.Clear();
        }

        /// <summary>
        /// Runs after the listeners of the change itself, so a list that mirrors the phrases has the new row
        /// before the active criterion moves to it.
        /// </summary>
        private void Phrases_PhrasesChanged()
        {
            Matches.SetActive(Phrases.Count >= 2);
            AbstractCriteria active = SearchQuery.ActiveCriteria;
            AbstractCriteria next = active;
            if (added != null)
                next = Matches.IsActive ? Matches : (AbstractCriteria)added;
            else if ((active is PhraseCriteria && !Phrases.Contains((PhraseCriteria)active)) || (active == Matches && !Matches.IsActive))
                next = Matches.IsActive ? Matches : Phrases.Count > 0 ? Phrases[0] : null;
            added = null;
            if (next != active)
                SearchQuery.ActiveCriteria = next;
        }

        private void TicksChanged()
        {
            if (SearchQuery.ActiveCriteria == Matches)
                SearchQuery.StartRun();
        }

        /// <summary>
        /// The hits holding all the phrases (or, with similar, like them), from the cache or the index.
        /// </summary>
        internal IList<SearchHit> Find(List<string> phrases, bool similar)
        {
            List<string> sorted = new List<string>(phrases);
            sorted.Sort(StringComparer.Ordinal);
            string key = (similar ? "~" : "=") + string.Join("\n", sorted);
            IList<SearchHit> hits;
            lock (cache)
                if (cache.TryGetValue(key, out hits))
                    return hits;

            IList<IndexHit> found = IndexServer.Search(phrases, similar);
            hits = new List<SearchHit>();
            foreach (IndexHit h in found)
            {
                object item = h.IsFolder ? (object)new LFolder(h.Path) : new LFile(h.Path);
                hits.Add(new SearchHit(item, 100 - (int)Math.Round(100 * h.Relevance / found[0].Relevance)));
            }
            lock (cache)
                cache[key] = hits;
            return hits;
        }
    }
}
