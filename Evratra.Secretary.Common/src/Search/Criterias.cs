namespace Evratra.Secretary.Search
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// What one search looks for. Criteria are told apart by reference.
    /// </summary>
    public abstract class AbstractCriteria
    {
        /// <summary>
        /// The phrases that a hit must all hold.
        /// </summary>
        internal abstract List<string> SearchPhrases { get; }
    }

    /// <summary>
    /// One phrase from the search box: its words, rejoined with single spaces.
    /// </summary>
    public class PhraseCriteria : AbstractCriteria
    {
        public PhraseCriteria(string phrase)
        {
            Phrase = phrase;
        }

        /// <summary>
        /// Changed only through PhraseCriterias.Rename.
        /// </summary>
        public string Phrase { get; internal set; }

        internal override List<string> SearchPhrases
        {
            get { return new List<string> { Phrase }; }
        }
    }

    /// <summary>
    /// An ordered list of phrases that tells of every change. A clone holds copies of the phrases, so that a
    /// recorded state keeps its names.
    /// </summary>
    public class PhraseCriterias : IEnumerable<PhraseCriteria>, ICloneable
    {
        private readonly List<PhraseCriteria> list = new List<PhraseCriteria>();

        public event PhraseAdded PhraseAdded;
        public event PhraseInserted PhraseInserted;
        public event PhraseRemoved PhraseRemoved;
        public event PhrasesCleared PhrasesCleared;
        public event PhraseRenamed PhraseRenamed;
        public event PhraseSet PhraseSet;
        /// <summary>
        /// Raised after any change, behind the event that tells which.
        /// </summary>
        public event PhrasesChanged PhrasesChanged;

        public int Count
        {
            get { return list.Count; }
        }

        public PhraseCriteria this[int index]
        {
            get { return list[index]; }
        }

        /// <summary>
        /// The phrase with exactly this text, or null.
        /// </summary>
        public PhraseCriteria this[string phrase]
        {
            get { return list.Find(p => p.Phrase == phrase); }
        }

        public bool Contains(PhraseCriteria criteria)
        {
            return list.Contains(criteria);
        }

        public void Add(PhraseCriteria criteria)
        {
            list.Add(criteria);
            PhraseAdded?.Invoke(this, new SearchPhraseCriteriaEventArgs(criteria));
            PhrasesChanged?.Invoke();
        }

        public void Remove(PhraseCriteria criteria)
        {
            if (!list.Remove(criteria))
                return;
            PhraseRemoved?.Invoke(this, new SearchPhraseCriteriaEventArgs(criteria));
            PhrasesChanged?.Invoke();
        }

        public void Clear()
        {
            list.Clear();
            PhrasesCleared?.Invoke(this, new SearchPhraseCriteriasEventArgs());
            PhrasesChanged?.Invoke();
        }

        public void Rename(PhraseCriteria criteria, string newName)
        {
            string oldName = criteria.Phrase;
            criteria.Phrase = newName;
            PhraseRenamed?.Invoke(this, new SearchPhraseRenamedEventArgs(criteria, oldName, newName));
            PhrasesChanged?.Invoke();
        }

        public object Clone()
        {
            PhraseCriterias copy = new PhraseCriterias();
            foreach (PhraseCriteria p in list)
                copy.list.Add(new PhraseCriteria(p.Phrase));
            return copy;
        }

        public IEnumerator<PhraseCriteria> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    /// <summary>
    /// "Matches": the hits holding every ticked phrase. Unticked phrases are left out. It is offered (active)
    /// while there are two phrases or more.
    /// </summary>
    public class MatchesCriteria : AbstractCriteria
    {
        private readonly PhraseCriterias ticked = new PhraseCriterias();

        public MatchesCriteria()
        {
            ticked.PhraseAdded += (s, a) => PhraseAdded?.Invoke(this, a);
            ticked.PhraseRemoved += (s, a) => PhraseRemoved?.Invoke(this, a);
            ticked.PhrasesCleared += (s, a) => PhrasesCleared?.Invoke(this, a);
        }

        /// <summary>A phrase was ticked.</summary>
        public event PhraseAdded PhraseAdded;
        /// <summary>A phrase was unticked.</summary>
        public event PhraseRemoved PhraseRemoved;
        public event PhrasesCleared PhrasesCleared;
        public event PhraseSet PhraseSet;
        public event MatchesActivationChanged MatchesActivationChanged;

        /// <summary>
        /// The ticked phrases, live: clearing it unticks all.
        /// </summary>
        public PhraseCriterias TickedPhrases
        {
            get { return ticked; }
        }

        public int TickCount
        {
            get { return ticked.Count; }
        }

        public bool IsActive { get; private set; }

        public void Tick(PhraseCriteria criteria)
        {
            if (!ticked.Contains(criteria))
                ticked.Add(criteria);
        }

        public void UnTick(PhraseCriteria criteria)
        {
            ticked.Remove(criteria);
        }

        public bool IsTick(PhraseCriteria criteria)
        {
            return ticked.Contains(criteria);
        }

        internal void SetActive(bool isActive)
        {
            if (IsActive == isActive)
                return;
            IsActive = isActive;
            MatchesActivationChanged?.Invoke(this, isActive);
        }

        internal override List<string> SearchPhrases
        {
            get
            {
                List<string> phrases = new List<string>();
                foreach (PhraseCriteria p in ticked)
                    phrases.Add(p.Phrase);
                return phrases;
            }
        }
    }
}
