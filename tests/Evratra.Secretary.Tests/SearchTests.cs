namespace Evratra.Secretary.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Evratra.Secretary.App;
    using Evratra.Secretary.Common;
    using Evratra.Secretary.IndexingService;
    using Evratra.Secretary.Organise;
    using Evratra.Secretary.Search;
    using Xunit;

    /// <summary>
    /// The search model over the indexing-service stand-in, on files written to a temp folder.
    /// </summary>
    public class SearchTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "search-" + Guid.NewGuid().ToString("N"));
        private readonly EvratraSearch search;
        private readonly ConcurrentDictionary<int, SearchResults> completed = new ConcurrentDictionary<int, SearchResults>();

        public SearchTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable(IndexServer.FoldersSetting, dir);
            search = new EvratraSearch(dir);
            search.SearchQuery.RunChanged += (s, a) => { if (a.IsCompleted) completed[a.Run] = a.Results; };
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private void Write(string name, string text, DateTime? modified = null)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            if (modified != null)
                File.SetLastWriteTime(path, modified.Value);
        }

        /// <summary>
        /// Does what changes the search, then waits for the latest run to complete.
        /// </summary>
        private SearchResults Await(Action change)
        {
            change();
            int run = search.SearchQuery.CurrentRun;
            Assert.True(SpinWait.SpinUntil(() => completed.ContainsKey(run), 30000));
            return completed[run];
        }

        private static List<string> Names(SearchResults r, string group = SearchResults.Exact, string type = "All")
        {
            return r.Root.Groups[type].Groups[group].Items
                .Select(h => h.Item is LFile ? ((LFile)h.Item).Name : ((LFolder)h.Item).Name)
                .OrderBy(n => n).ToList();
        }

        private PhraseCriteria Add(string phrase)
        {
            PhraseCriteria p = new PhraseCriteria(phrase);
            search.Phrases.Add(p);
            return p;
        }

        /// <summary>
        /// Makes this search the program's model for the main program's search classes. DomainModel's
        /// constructor hooks the Windows clipboard, so the model is made without it and given the
        /// search and an organiser with no store.
        /// </summary>
        private EvratraOrganiser UseAsModel()
        {
            DomainModel model = (DomainModel)RuntimeHelpers.GetUninitializedObject(typeof(DomainModel));
            EvratraOrganiser org = new EvratraOrganiser();
            typeof(DomainModel).GetField("search", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, search);
            typeof(DomainModel).GetField("organiser", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, org);
            Domain.Model = model;
            return org;
        }

        [Fact]
        public void PhraseFindsFilesByContentAndName_F5SeesNewFiles()
        {
            Write("notes.txt", "The red car is fast.");
            Write("Red_car report.txt", "nothing here");
            Write("other.txt", "the car is red");
            PhraseCriteria p = null;
            SearchResults r = Await(() => p = Add("Red car"));

            Assert.Same(p, search.SearchQuery.ActiveCriteria);
            Assert.True(search.Matches.IsTick(p));
            Assert.Equal(new[] { "notes.txt", "Red_car report.txt" }, Names(r));
            Assert.Contains(r.Root.Groups["All"].Groups[SearchResults.Exact].Items, h => h.Relevance == 0);

            Write("later.txt", "red car again");
            Assert.Equal(2, Names(Await(() => search.SearchQuery.ActiveCriteria = p)).Count);
            search.ClearCache();
            Assert.Equal(3, Names(Await(() => { search.SearchQuery.ActiveCriteria = null; search.SearchQuery.ActiveCriteria = p; })).Count);
        }

        [Fact]
        public void MatchesFindsAllTickedPhrases_UntickWidens()
        {
            Write("both.txt", "alpha and beta");
            Write("alpha.txt", "only one");
            Write("beta.txt", "only two");
            List<bool> activations = new List<bool>();
            search.Matches.MatchesActivationChanged += (m, active) => activations.Add(active);
            Add("alpha");
            PhraseCriteria beta = null;
            SearchResults r = Await(() => beta = Add("beta"));

            Assert.Same(search.Matches, search.SearchQuery.ActiveCriteria);
            Assert.Equal(new[] { true }, activations);
            Assert.Equal(new[] { "both.txt" }, Names(r));
            Assert.Equal(new[] { "alpha.txt", "both.txt" }, Names(Await(() => search.Matches.UnTick(beta))));
        }

        [Fact]
        public void EachHitIsClassifiedUnderItsType()
        {
            foreach (string ext in new[] { "docx", "jpg", "mp3", "mp4", "xyz" })
                Write("plan." + ext, "");
            Directory.CreateDirectory(Path.Combine(dir, "plan"));
            SearchResults r = Await(() => Add("plan"));

            Assert.Equal(6, Names(r).Count);
            Assert.Equal(new[] { "plan.docx" }, Names(r, type: "Documents"));
            Assert.Equal(new[] { "plan.jpg" }, Names(r, type: "Pictures"));
            Assert.Equal(new[] { "plan.mp3" }, Names(r, type: "Music"));
            Assert.Equal(new[] { "plan.mp4" }, Names(r, type: "Videos"));
            Assert.Equal(new[] { "plan.xyz" }, Names(r, type: "Unclassified"));
            Assert.Equal(new[] { "plan" }, Names(r, type: "Folders"));
            Assert.Empty(Names(r, type: "Email"));
        }

        [Fact]
        public void DetailedFiltersFillFiltered()
        {
            Write("big.txt", "budget " + new string('x', 2000));
            Write("small.txt", "budget");
            Write("old.txt", "budget", new DateTime(2010, 1, 5, 18, 0, 0));
            Await(() => Add("budget"));
            FilteringCriteriaSet filter = search.SearchQuery.ResultsFilter;
            filter.Add(DetailedFilterCriteriaFactory.CreateFileSizeFrom(1024));
            SearchResults r = Await(() => search.SearchQuery.ResultsFilter = filter);

            Assert.Equal(3, Names(r).Count);
            Assert.Equal(new[] { "big.txt" }, Names(r, SearchResults.Filtered, "Documents"));
            filter.Clear();
            filter.Add(DetailedFilterCriteriaFactory.CreateFileDateFrom("01-01-2010"));
            filter.Add(DetailedFilterCriteriaFactory.CreateFileDateTo("05-01-2010"));
            Assert.Equal(new[] { "old.txt" }, Names(Await(() => search.SearchQuery.ResultsFilter = filter), SearchResults.Filtered));
        }

        [Fact]
        public void RenameKeepsAndRemoveMovesTheActiveCriterion()
        {
            Write("three.txt", "three");
            PhraseCriteria one = Add("one");
            PhraseCriteria two = Add("two");
            search.Phrases.Rename(two, "three");
            Assert.Same(search.Matches, search.SearchQuery.ActiveCriteria);
            Assert.True(search.Matches.IsTick(two));
            Assert.Equal(new[] { "three.txt" }, Names(Await(() => search.SearchQuery.ActiveCriteria = two)));

            search.SearchQuery.ActiveCriteria = search.Matches;
            search.Phrases.Remove(one);
            Assert.False(search.Matches.IsActive);
            Assert.Same(two, search.SearchQuery.ActiveCriteria);
            Assert.Equal(new[] { two }, search.Matches.TickedPhrases);

            PhraseCriteria four = Add("four");
            search.SearchQuery.ActiveCriteria = four;
            search.Phrases.Remove(two);
            Assert.Same(four, search.SearchQuery.ActiveCriteria);
            search.Phrases.Remove(four);
            Assert.Null(search.SearchQuery.ActiveCriteria);
        }

        [Fact]
        public void LateResultsOfAnOlderRunAreDropped()
        {
            Write("alpha.txt", "alpha");
            Write("alphas.txt", "alphx");
            Write("beta.txt", "beta");
            Add("alpha");
            SearchResults r = Await(() => search.SearchQuery.FetchSimilar());
            Assert.Equal(new[] { "alphas.txt" }, Names(r, SearchResults.Similar));
            Assert.True(search.SearchQuery.IsSimilarCompleted);

            int older = 0;
            search.SearchQuery.RunChanged += (s, a) =>
            {
                // the exact hits of the similar run arrive: a newer run starts and ends before it goes on
                if (a.Run == older && a.Results != null && !a.IsCompleted)
                    Await(() => search.SearchQuery.ActiveCriteria = Add("beta"));
            };
            older = search.SearchQuery.CurrentRun + 1;
            search.SearchQuery.FetchSimilar();
            Assert.True(SpinWait.SpinUntil(() => search.SearchQuery.CurrentRun > older && completed.ContainsKey(search.SearchQuery.CurrentRun), 30000));
            Thread.Sleep(1000);

            Assert.False(completed.ContainsKey(older));
            Assert.False(search.SearchQuery.IsSimilarCompleted);
            Assert.Equal(new[] { "beta.txt" }, Names(search.SearchQuery.SearchResults));
        }

        [Fact]
        public void SearchContextRestoresItsTicksAndType()
        {
            UseAsModel();
            PhraseCriteria a = Add("a");
            Add("b");
            search.Matches.UnTick(Add("c"));
            SearchDisplayContext context = new SearchDisplayContext(null);
            search.Phrases.Rename(a, "x");
            context.Restore();
            Assert.Equal(new[] { "a", "b" }, search.Matches.TickedPhrases.Select(p => p.Phrase));

            // a phrase renamed to another's text
            search.Phrases.Rename(search.Phrases["b"], "a");
            context = new SearchDisplayContext(null);
            search.SearchQuery.SearchType = "Documents";
            context.Restore();
            Assert.Equal("All", search.SearchQuery.SearchType);
        }

        [Fact]
        public void SaveSearchCancelledAtTheNameBoxEndsNoOtherRange()
        {
            EvratraOrganiser org = UseAsModel();
            org.BeginRangeModification();
            // the name box was cancelled, so the immediate part made no group
            new FCCSaveSearchTask(new List<object>()).RunQueuedActions();
            Assert.True(org.InRangeModification);
        }
    }
}
