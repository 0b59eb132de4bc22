/*
 * Wraps one search criterion, either a single phrase or the combined matches entry, as a bindable
 * item whose text, tooltip and tick state are read live from the shared Domain.Model.LSearch
 * phrase and matches collections. The constructor hooks this instance to the model's phrase and
 * matches events. Each handler only raises PropertyChanged for the properties whose getters may
 * now return something different, so bound controls re-read them. Setting DisplayName or IsTicked
 * writes back into the model, not into this object, which keeps no state besides the wrapped
 * criterion.
 */
using System;
using System.ComponentModel;
using Evratra.Secretary.Search;
using Evratra.Secretary.UTMod;

namespace Evratra.Secretary.App
{
    class CriteriaVM : INotifyPropertyChanged
    {
        /// <summary>
        /// The wrapped criterion, set once in the constructor; every getter below branches on its
        /// runtime type.
        /// </summary>
        private AbstractCriteria criteria;

        public CriteriaVM(AbstractCriteria criteria)
        {
            this.criteria = criteria;
            // Adding and removing a phrase share one handler because both affect the same
            // tick-related properties; the two delegate types both fit its signature.
            Domain.Model.LSearch.Phrases.PhraseAdded              += new PhraseAdded(Phrases_PhraseChanged);
            Domain.Model.LSearch.Phrases.PhraseRemoved            += new PhraseRemoved(Phrases_PhraseChanged);
            // Matches events are hooked separately: add and remove refresh the tick flags and
            // tooltip, while clear refreshes only the tooltip.
            Domain.Model.LSearch.Matches.PhraseAdded              += new PhraseAdded(Matches_PhraseAdded);
            Domain.Model.LSearch.Matches.PhraseRemoved            += new PhraseRemoved(Matches_PhraseRemoved);
            Domain.Model.LSearch.Matches.PhrasesCleared           += new PhrasesCleared(Matches_PhrasesCleared);
            Domain.Model.LSearch.Phrases.PhraseRenamed            += new PhraseRenamed(Phrases_PhraseRenamed);
        }

        /// <summary>
        /// DisplayName is raised only when this item already shows the new name, while ToolTip is
        /// raised whenever anyone listens, since a matches tooltip lists phrase names.
        /// </summary>
        private void Phrases_PhraseRenamed(object sender, SearchPhraseRenamedEventArgs args)
        {
            if (PropertyChanged != null)
                if (Criteria == this.criteria)
                {
                    if (PropertyChanged != null && DisplayName.Equals(args.NewName))
                        PropertyChanged(this, new PropertyChangedEventArgs("DisplayName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ToolTip"));
                }       
        }

        /// <summary>
        /// Listeners re-read all four tick flags and the tooltip, because each of those getters
        /// consults the model's tick state for this criterion.
        /// </summary>
        private void Phrases_PhraseChanged(object sender, SearchPhraseCriteriaEventArgs args)
        {
            if (PropertyChanged != null)
                if (Criteria == criteria)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsTickEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsTicked"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsNotTicked"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsTickable"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ToolTip"));
                }
        }

        /// <summary>
        /// After the matches are cleared only ToolTip is re-announced; the tick flags are left to
        /// the add and remove handlers.
        /// </summary>
        private void Matches_PhrasesCleared(object sender, SearchPhraseCriteriasEventArgs args)
        {
            if (PropertyChanged != null)
                if (Criteria == criteria)
                    PropertyChanged(this, new PropertyChangedEventArgs("ToolTip"));
        }

        /// <summary>
        /// Same notifications as Matches_PhraseAdded, so untick and tick refresh the bindings
        /// identically.
        /// </summary>
        private void Matches_PhraseRemoved(object sender, SearchPhraseCriteriaEventArgs args)
        {
            if (PropertyChanged != null)
                if (Criteria == criteria)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsTickEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsTicked"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsNotTicked"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsTickable"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ToolTip"));
                }
        }

        private void Matches_PhraseAdded(object sender, SearchPhraseCriteriaEventArgs args)
        {   
            if (PropertyChanged != null)
                if (Criteria == criteria)
                {   
                    PropertyChanged(this, new PropertyChangedEventArgs("IsTickEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsTicked"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsNotTicked"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsTickable"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ToolTip"));
                }
        }

        public AbstractCriteria Criteria
        {
            get { return criteria; }
        }

        /// <summary>
        /// Gives the phrase text for a phrase criterion, the fixed label "Matches" for the matches
        /// criterion, and "" for any other criterion type.
        /// </summary>
        public String DisplayName
        {
            get
            {
                if (criteria is PhraseCriteria)
                {
                    return ((PhraseCriteria)criteria).Phrase;
                }
                else if (criteria is MatchesCriteria)
                {
                    return "Matches";
                }
                return "";
            }

            // Renaming goes through the model's phrase collection and is followed by FetchExact,
            // so results follow the new phrase. For non-phrase criteria the value is ignored but
            // DisplayName is still announced, so bound controls re-read the unchanged name.
            set   
            {
                if (criteria is PhraseCriteria)
                {
                    Domain.Model.LSearch.Phrases.Rename((PhraseCriteria)criteria, value);
                    Domain.Model.LSearch.SearchQuery.FetchExact();

                }
                if (PropertyChanged!=null) PropertyChanged(this, new PropertyChangedEventArgs("DisplayName"));
            }
        }

        /// <summary>
        /// Built fresh on every read from the current model state.
        /// </summary>
        public String ToolTip
        {
            get
            {
                try
                {
                    if (criteria is PhraseCriteria)
                    {
                        return "Results of " + ((PhraseCriteria)criteria).Phrase;
                    }
                    else if (criteria is MatchesCriteria)
                    {
                        // Each ticked phrase is appended with a " + " separator and the last three
                        // characters are trimmed off: ticked "tax" and "rent" give "Results of tax
                        // + rent + ", cut to "Results of tax + rent".
                        String s = "Results of ";
                        MatchesCriteria mCriteria = (MatchesCriteria)criteria;
                        foreach (PhraseCriteria phraseCriteria in mCriteria.TickedPhrases)
                        {
                            s += phraseCriteria.Phrase + " + ";
                        }
                        return s.Substring(0, s.Length - 3);
                    }
                }
                catch { }
                return "";
            }
        }

        /// <summary>
        /// Only a phrase criterion can be edited; matches and any other criterion type are
        /// read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (criteria is PhraseCriteria)
                {
                    return false;
                }
                else if (criteria is MatchesCriteria)
                {
                    return true;
                }
                return true;
            }
        }

        public bool IsPhrase
        {
            get
            {
                return (criteria is PhraseCriteria);
            }
        }

        public bool IsMatches
        {
            get
            {
                return (criteria is MatchesCriteria);
            }
        }

        /// <summary>
        /// Reads tick state from the model on each access; non-phrase criteria report unticked.
        /// </summary>
        public bool IsTicked
        {
            get
            {
                if (criteria is PhraseCriteria)
                {
                    return Domain.Model.LSearch.Matches.IsTick((PhraseCriteria)criteria);
                }
                return false;
            }
            // Each change is recorded as an include or exclude usage statistic before the model is
            // updated, and non-phrase criteria ignore the value. The setter raises no
            // PropertyChanged itself; tick notifications come from the Matches add and remove
            // handlers above.
            set
            {
                if (criteria is PhraseCriteria)
                {
                    if (value) 
                    {
                        UsageTracker.AddStat(LSStats.searchCommandEntryInclude);
                        Domain.Model.LSearch.Matches.Tick((PhraseCriteria)criteria); 
                    }
                    else 
                    {
                        UsageTracker.AddStat(LSStats.searchCommandEntryExclude);
                        Domain.Model.LSearch.Matches.UnTick((PhraseCriteria)criteria); 
                    }
                }
            }
        }

        /// <summary>
        /// Exposed so a binding can use the negation directly; it is the opposite of IsTicked in
        /// every case, including true for non-phrase criteria.
        /// </summary>
        public bool IsNotTicked
        {
            get
            {
                if (criteria is PhraseCriteria)
                {
                    return (!Domain.Model.LSearch.Matches.IsTick((PhraseCriteria)criteria));
                }
                return true;
            }
        }


        /// <summary>
        /// False only for the matches criterion, so an unrecognised criterion type counts as
        /// tickable, whereas IsTickEnabled below is true only for phrases.
        /// </summary>
        public bool IsTickable
        {
            get
            {
                if (criteria is MatchesCriteria)
                {
                    return false;
                }
                return true;
            }
        }


        public bool IsTickEnabled
        {
            get
            {
                if (criteria is PhraseCriteria)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Text used wherever the item is shown through its string form.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
