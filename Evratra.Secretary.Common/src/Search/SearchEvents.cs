namespace Evratra.Secretary.Search
{
    using System;

    public delegate void PhraseAdded(object sender, SearchPhraseCriteriaEventArgs args);
    public delegate void PhraseRemoved(object sender, SearchPhraseCriteriaEventArgs args);
    public delegate void PhraseInserted(object sender, SearchPhraseInsertedEventArgs args);
    public delegate void PhraseRenamed(object sender, SearchPhraseRenamedEventArgs args);
    public delegate void PhrasesCleared(object sender, SearchPhraseCriteriasEventArgs args);
    public delegate void PhraseSet(object sender, SearchPhraseSetEventArgs args);
    public delegate void PhrasesChanged();
    public delegate void ActiveCriteriaChanged(object sender, SearchAbstractCriteriaEventArgs args);
    public delegate void SearchTypeChanged(object sender, SearchTypeEventArgs args);
    public delegate void MatchesActivationChanged(MatchesCriteria matchesCriteria, bool isActive);
    public delegate void SearchRunChanged(object sender, SearchRunEventArgs args);

    public class SearchPhraseCriteriaEventArgs : EventArgs
    {
        public SearchPhraseCriteriaEventArgs(PhraseCriteria criteria)
        {
            Criteria = criteria;
        }

        public PhraseCriteria Criteria { get; private set; }
    }

    public class SearchPhraseCriteriasEventArgs : EventArgs
    {
    }

    public class SearchPhraseInsertedEventArgs : EventArgs
    {
        public SearchPhraseInsertedEventArgs(int index, PhraseCriteria criteria)
        {
            Index = index;
            Criteria = criteria;
        }

        public int Index { get; private set; }
        public PhraseCriteria Criteria { get; private set; }
    }

    public class SearchPhraseSetEventArgs : EventArgs
    {
        public SearchPhraseSetEventArgs(int index, PhraseCriteria criteria)
        {
            Index = index;
            Criteria = criteria;
        }

        public int Index { get; private set; }
        public PhraseCriteria Criteria { get; private set; }
    }

    public class SearchPhraseRenamedEventArgs : EventArgs
    {
        public SearchPhraseRenamedEventArgs(PhraseCriteria criteria, string oldName, string newName)
        {
            Criteria = criteria;
            OldName = oldName;
            NewName = newName;
        }

        public PhraseCriteria Criteria { get; private set; }
        public string OldName { get; private set; }
        public string NewName { get; private set; }
    }

    public class SearchAbstractCriteriaEventArgs : EventArgs
    {
        public SearchAbstractCriteriaEventArgs(AbstractCriteria criteria)
        {
            Criteria = criteria;
        }

        public AbstractCriteria Criteria { get; private set; }
    }

    public class SearchTypeEventArgs : EventArgs
    {
        public SearchTypeEventArgs(string searchType)
        {
            SearchType = searchType;
        }

        public string SearchType { get; private set; }
    }

    /// <summary>
    /// One step of a search run: its start (Results null), its results arriving, its end (IsCompleted).
    /// Run numbers grow; a listener keeps only steps of the query's CurrentRun.
    /// </summary>
    public class SearchRunEventArgs : EventArgs
    {
        public SearchRunEventArgs(int run, SearchResults results, bool isCompleted)
        {
            Run = run;
            Results = results;
            IsCompleted = isCompleted;
        }

        public int Run { get; private set; }
        public SearchResults Results { get; private set; }
        public bool IsCompleted { get; private set; }
    }
}
