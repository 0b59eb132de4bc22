/*
 * Saves the search state of the shared model so that an item found through search can be labelled
 * and its search brought back later. The saved state is the phrases, the ticked phrases, the
 * active criterion and the search type, stored as strings that can be serialized. The constructor
 * takes this snapshot and subscribes to the model's change events. Each event only raises a reload
 * flag, and Restore writes back just the flagged parts before clearing the flags. The item is kept
 * as LObj so it survives serialization, and the view model is rebuilt from it on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Display context for items found through search
    /// </summary>
    [Serializable]
    internal class SearchDisplayContext : IDataDisplayContext
    {
        /// <summary>
        /// Phrase texts in the model's order at construction; Restore rebuilds the model's phrase
        /// list from these.
        /// </summary>
        public List<string> Criterias;
        /// <summary>
        /// Texts of the phrases that were ticked; Restore unticks every phrase not named here.
        /// </summary>
        public List<string> TickedCriterias;
        /// <summary>
        /// Holds either the literal "Matches", when the matches criterion was active, or the text
        /// of the active phrase.
        /// </summary>
        public string ActiveCriteria;
        public string DocumentType;

        /// <summary>
        /// This domain item is what gets serialized, while _Data is not.
        /// </summary>
        public object LObj;

        /// <summary>
        /// These flags are serialized along with the strings; each one makes Restore rewrite one
        /// part of the model.
        /// </summary>
        bool reloadSearchType, reloadActive, reloadPhrases, reloadTicks;

        /// <summary>
        /// After deserialization this is false, because non-serialized fields keep their default;
        /// Restore uses it to detect that case.
        /// </summary>
        [NonSerialized]
        bool isInMem;

        [NonSerialized]
        private DataVM _Data;

        public DataVM Data
        {
            get
            {
                // After deserialization the view model is rebuilt from LObj; it stays null when
                // LObj is null.
                if (_Data == null && LObj != null)
                {
                    _Data = DataHelper.GetDataVM(LObj);
                }
                return _Data;
            }
            set
            {
                _Data = value;
                // Setting null also clears LObj, so the two never point at different items.
                if (_Data == null)
                {
                    LObj = null;
                    return;
                }
                LObj = _Data.DomainItem;
            }
        }

        public SearchDisplayContext(DataVM data)
        {
            isInMem = true;

            Criterias = new List<string>();
            foreach (Search.PhraseCriteria pc in Domain.Model.LSearch.Phrases)
            {
                Criterias.Add(pc.Phrase);
            }

            TickedCriterias = new List<string>();
            foreach (Search.PhraseCriteria pc in Domain.Model.LSearch.Matches.TickedPhrases)
            {
                TickedCriterias.Add(pc.Phrase);
            }

            // Any active criterion other than the matches one is cast to a phrase criterion, and
            // only its text is kept.
            if (Domain.Model.LSearch.SearchQuery.ActiveCriteria is Search.MatchesCriteria)
                ActiveCriteria = "Matches";
            else
                ActiveCriteria = ((Search.PhraseCriteria)Domain.Model.LSearch.SearchQuery.ActiveCriteria).Phrase;

            DocumentType = Domain.Model.LSearch.SearchQuery.SearchType;

            this.Data = data;

            // Handlers set flags but never update the saved lists, so Restore always brings back
            // the state from construction time.
            RegisterEvents();
        }

        public void Restore()
        {
            try
            {
                // A deserialized instance has no event subscriptions and cannot know what changed,
                // so the first restore reloads everything and subscribes again, once.
                if (!isInMem)
                {
                    reloadSearchType = true;
                    reloadActive = true;
                    reloadPhrases = true;
                    reloadTicks = true;
                    RegisterEvents();
                    isInMem = true;
                }

                // Load phrases
                Dictionary<string, Search.PhraseCriteria> d = new Dictionary<string, Search.PhraseCriteria>();
                Search.PhraseCriteria pc;
                // Ticks are cleared together with the phrases, so no tick is left on a phrase
                // object that is no longer in the list.
                if (reloadPhrases)
                {
                    Domain.Model.LSearch.Matches.TickedPhrases.Clear();
                    Domain.Model.LSearch.Phrases.Clear();

                    foreach (string s in Criterias)
                    {
                        pc = new Search.PhraseCriteria(s);
                        Domain.Model.LSearch.Phrases.Add(pc);
                        // A phrase renamed to another's text is listed twice; the later one is
                        // looked up, and the rest of the restore goes on.
                        d[s] = pc;
                    }
                }
                else
                {
                    // Without a phrase reload, the lookup is built from the phrases already in the
                    // model, so the active phrase can still be found by its text.
                    foreach (Search.PhraseCriteria c in Domain.Model.LSearch.Phrases)
                    {
                        d[c.Phrase] = c;
                    }
                }


                Search.PhraseCriterias l;
                int i;
                if (reloadTicks)
                { 
                    // Load ticks
                    foreach (Search.PhraseCriteria c in Domain.Model.LSearch.Phrases)
                    {
                        // Every phrase is ticked first and then trimmed to TickedCriterias. For
                        // example, with phrases a, b, c and saved ticks [b], only b stays ticked.
                        Domain.Model.LSearch.Matches.Tick(c);
                    }

                    l = Domain.Model.LSearch.Matches.TickedPhrases;
                    // Walks from the end so that an entry removed from l by UnTick does not shift
                    // the entries not yet visited.
                    for (i = l.Count - 1; i >= 0; i--)
                    {
                        pc = l[i];
                        if (!TickedCriterias.Contains(pc.Phrase))
                        {
                            Domain.Model.LSearch.Matches.UnTick(pc);
                        }
                    }
                }

                // Load active
                if (reloadActive)
                {
                    // If the saved phrase text is missing from d, the lookup throws. The catch
                    // logs it, and because the flags are reset only at the end, they stay set for
                    // the next attempt.
                    if (ActiveCriteria.Equals("Matches"))
                        Domain.Model.LSearch.SearchQuery.ActiveCriteria = Domain.Model.LSearch.Matches;
                    else
                        Domain.Model.LSearch.SearchQuery.ActiveCriteria = d[ActiveCriteria];
                }

                // Load documenttype
                if (reloadSearchType)
                    Domain.Model.LSearch.SearchQuery.SearchType = DocumentType;

                // Any flag that an event raised while this restore ran is also cleared here.
                reloadSearchType = reloadActive = reloadPhrases = reloadTicks = false;

            }
            catch (Exception ex)
            {
                BlackBox.LLog.ErrorException(ex.Message, ex);
            }
        }
        /// <summary>
        /// Called from the constructor and from the first Restore after deserialization; every
        /// handler below only raises a flag.
        /// </summary>
        void RegisterEvents()
        {
            // Manage Phrases updates that are different: reload those phrases, check Matches
            Domain.Model.LSearch.Phrases.PhraseAdded += new Search.PhraseAdded(Phrases_PhraseAdded);
            Domain.Model.LSearch.Phrases.PhraseRemoved += new Search.PhraseRemoved(Phrases_PhraseRemoved);
            Domain.Model.LSearch.Phrases.PhrasesCleared += new Search.PhrasesCleared(Phrases_PhrasesCleared);

            // Matches
            Domain.Model.LSearch.Matches.PhraseAdded += new Search.PhraseAdded(Matches_PhraseAdded);
            Domain.Model.LSearch.Matches.PhraseRemoved += new Search.PhraseRemoved(Matches_PhraseRemoved);
            Domain.Model.LSearch.Matches.PhrasesCleared += new Search.PhrasesCleared(Matches_PhrasesCleared);
            Domain.Model.LSearch.Matches.PhraseSet += new Search.PhraseSet(Matches_PhraseSet);
            Domain.Model.LSearch.Phrases.PhraseInserted += new Search.PhraseInserted(Phrases_PhraseInserted);
            Domain.Model.LSearch.Phrases.PhraseRenamed += new Search.PhraseRenamed(Phrases_PhraseRenamed);

            // Reload last selected phrase on load  
            Domain.Model.LSearch.SearchQuery.ActiveCriteriaChanged += new Search.ActiveCriteriaChanged(SearchQuery_ActiveCriteriaChanged);

            // Set same doc type on all tabs
            Domain.Model.LSearch.SearchQuery.SearchTypeChanged += new Search.SearchTypeChanged(SearchQuery_SearchTypeChanged);
        }

        void SearchQuery_SearchTypeChanged(object sender, Search.SearchTypeEventArgs args)
        {
            // A search type change marks only the search type for reload.
            reloadSearchType = true;
        }

        void SearchQuery_ActiveCriteriaChanged(object sender, Search.SearchAbstractCriteriaEventArgs args)
        {
            reloadActive = true;
        }

        void Matches_PhraseSet(object sender, Search.SearchPhraseSetEventArgs args)
        {
            // Each change to Matches marks only the ticks for reload.
            reloadTicks = true;
        }

        void Matches_PhrasesCleared(object sender, Search.SearchPhraseCriteriasEventArgs args)
        {
            reloadTicks = true;
        }
        void Matches_PhraseRemoved(object sender, Search.SearchPhraseCriteriaEventArgs args)
        {
            reloadTicks = true;
        }
        void Matches_PhraseAdded(object sender, Search.SearchPhraseCriteriaEventArgs args)
        {
            reloadTicks = true;
        }

        void Phrases_PhrasesCleared(object sender, Search.SearchPhraseCriteriasEventArgs args)
        {
            // Each change to the phrase list marks the phrases for reload, which also rebuilds the
            // ticks.
            reloadPhrases = true;
        }
        void Phrases_PhraseRenamed(object sender, Search.SearchPhraseRenamedEventArgs args)
        {
            reloadPhrases = true;
        }
        void Phrases_PhraseRemoved(object sender, Search.SearchPhraseCriteriaEventArgs args)
        {
            reloadPhrases = true;
        }
        void Phrases_PhraseInserted(object sender, Search.SearchPhraseInsertedEventArgs args)
        {
            reloadPhrases = true;
        }
        void Phrases_PhraseAdded(object sender, Search.SearchPhraseCriteriaEventArgs args)
        {
            reloadPhrases = true;
        }


        /// <summary>
        /// Builds a label such as "Item is from Search: a + b (Documents) " for ticked phrases a and b.
        /// </summary>
        public object Display
        {
            get
            {
                string s = "Item is from Search: ";
                // With an empty ticked list this gives "Item is from Search:  (Documents) ", with
                // nothing between the prefix and the type.
                if (ActiveCriteria == "Matches")
                {
                    s += String.Join(" + ", TickedCriterias);
                }
                else
                {
                    s += ActiveCriteria;
                }
                s += " (" + DocumentType + ") ";
                return s;
            }
        }
    }
}
