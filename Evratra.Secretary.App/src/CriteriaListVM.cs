/*
 * Mirrors the search model's phrase list and its matches criterion as an observable list of
 * CriteriaVM rows for the view to bind to. The constructor subscribes to the shared LSearch
 * model's phrase, active-criterion and matches-activation events, and each handler adds, inserts,
 * replaces, removes or clears rows to match. While matches is active its row sits at index 0, so
 * phrase indices from the model are shifted down by one. SelectedIndex reads the active
 * criterion's row and writes a chosen row back to SearchQuery.ActiveCriteria through the
 * dispatcher. Rows are found by comparing their Criteria with Equals.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Evratra.Secretary.Search;

namespace Evratra.Secretary.App
{
    class CriteriaListVM : System.Collections.ObjectModel.ObservableCollection<CriteriaVM>, INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// The list starts empty and is filled only by the handlers below, as the shared LSearch
        /// model raises its events.
        /// </summary>
        public CriteriaListVM()
            : base()
        {
            Domain.Model.LSearch.Phrases.PhraseAdded += new PhraseAdded(Phrases_PhraseAdded);
            Domain.Model.LSearch.Phrases.PhraseInserted += new PhraseInserted(Phrases_PhraseInserted);
            Domain.Model.LSearch.Phrases.PhraseRemoved += new PhraseRemoved(Phrases_PhraseRemoved);
            Domain.Model.LSearch.Phrases.PhrasesCleared += new PhrasesCleared(Phrases_PhrasesCleared);
            Domain.Model.LSearch.Phrases.PhraseSet += new PhraseSet(Phrases_PhraseSet);
            Domain.Model.LSearch.SearchQuery.ActiveCriteriaChanged += new ActiveCriteriaChanged(SearchQuery_ActiveCriteriaChanged);
            Domain.Model.LSearch.Matches.MatchesActivationChanged += new MatchesActivationChanged(Matches_MatchesActivationChanged);
        }

        #endregion

        #region Ohjelma EventHandlerit

        /// <summary>
        /// Appends at the end, so no matches offset is needed: the end is always below a matches
        /// row at index 0.
        /// </summary>
        private void Phrases_PhraseAdded(object sender, SearchPhraseCriteriaEventArgs args)
        {
            this.Add(new CriteriaVM(args.Criteria));

            InformPropertiesChanged();
        }

        /// <summary>
        /// The index counts phrases only; an active matches row at index 0 moves it down one.
        /// </summary>
        private void Phrases_PhraseInserted(object sender, SearchPhraseInsertedEventArgs args)
        {
            // Example: with the matches row listed, a phrase inserted at model index 2 lands at
            // row 3; without it, at row 2.
            this.Insert(args.Index + (ContainsCriteria(Domain.Model.LSearch.Matches) ? 1 : 0), new CriteriaVM(args.Criteria));

            InformPropertiesChanged();
        }

        private void Phrases_PhraseRemoved(object sender, SearchPhraseCriteriaEventArgs args)
        {
            // A removal for a criterion with no row is ignored and raises nothing.
            if (ContainsCriteria(args.Criteria))
            {
                this.RemoveAt(CriteriaPos(args.Criteria));

                InformPropertiesChanged();
            }
        }

        private void Phrases_PhrasesCleared(object sender, SearchPhraseCriteriasEventArgs args)
        {
            // Clear also drops a matches row if one is listed.
            this.Clear();

            InformPropertiesChanged();
        }

        /// <summary>
        /// Replaces the item in place, below an active matches row as in Phrases_PhraseInserted.
        /// Count does not change, so HasCriterias is not re-announced.
        /// </summary>
        private void Phrases_PhraseSet(object sender, SearchPhraseSetEventArgs args)
        {
            // Example: with matches active, setting model index 0 replaces row 1 and leaves the
            // matches row alone.
            Int32 index = args.Index + (ContainsCriteria(Domain.Model.LSearch.Matches) ? 1 : 0);
            this.RemoveAt(index);
            this.Insert(index, new CriteriaVM(args.Criteria));
        }

        private void SearchQuery_ActiveCriteriaChanged(object sender, SearchAbstractCriteriaEventArgs args)
        {
            // Only the notice is raised here; bindings then re-read the getter, which recomputes
            // the row from the model's ActiveCriteria.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedIndex"));
        }

        private void Matches_MatchesActivationChanged(MatchesCriteria matchesCriteria, Boolean isActive)
        {
            // These checks keep at most one matches row and skip removing a row that is not there.
            if (isActive && !ContainsCriteria(matchesCriteria))
                this.Insert(0, new CriteriaVM(matchesCriteria));
            if (!isActive && ContainsCriteria(matchesCriteria))
                this.RemoveAt(CriteriaPos(matchesCriteria));
        }

        #endregion

        #region muut

        /// <summary>
        /// Announces only HasCriterias; bindings re-read it, and it recomputes from Count.
        /// </summary>
        private void InformPropertiesChanged()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("HasCriterias"));
        }

        /// <summary>
        /// A position of -1 from CriteriaPos means no row holds the criterion.
        /// </summary>
        private Boolean ContainsCriteria(AbstractCriteria criteria)
        {
            if (CriteriaPos(criteria) != -1) return true;
            else return false;
        }

        /// <summary>
        /// Linear scan returning the index of the first row whose Criteria equals the argument.
        /// Example: rows [M, A, B] and criterion B give 2; an empty list or no match gives -1.
        /// </summary>
        private Int32 CriteriaPos(AbstractCriteria criteria)
        {
            Boolean found = false;
            Int32 pos = 0;
            foreach (CriteriaVM s in this.Items)
            {

                if (s.Criteria.Equals(criteria))
                {
                    found = true;
                    break;
                }

                pos++;
            }

            if (found) return pos;
            else return -1;
        }

        #endregion

        #region Ipropertyt

        /// <summary>
        /// The getter compares by reference (==), unlike CriteriaPos. If no row holds the active
        /// criterion, pos ends equal to Count; with 3 rows that is 3, which the final check turns
        /// into -1.
        /// </summary>
        public Int32 SelectedIndex
        {
            get
            {
                Int32 pos = 0;
                foreach (CriteriaVM s in this.Items)
                {
                    if (s.Criteria == Evratra.Secretary.App.Domain.Model.LSearch.SearchQuery.ActiveCriteria)
                        break;

                    pos++;
                }
                // A listed matches criterion with TickCount 0 still reports no selection.
                if (Evratra.Secretary.App.Domain.Model.LSearch.SearchQuery.ActiveCriteria is MatchesCriteria)
                {
                    MatchesCriteria criteria = (MatchesCriteria)Evratra.Secretary.App.Domain.Model.LSearch.SearchQuery.ActiveCriteria;
                    if (criteria.TickCount == 0) // Jos päivämäärä on nolla niin palaute takaisin
                        return -1; // Valinta ei kelpaa
                }

                // An active criterion that is not listed (or none) selects no row either.
                return pos < this.Count ? pos : -1;
            }

            set
            {
                // The row is taken when the setter is called and chosen when the queued delegate
                // runs at Send priority, if it is still listed then; no row (-1, as when the list
                // is emptied) chooses nothing.
                // The row of the active criterion only moved (Matches went in or a phrase went out
                // above it): nothing is chosen, or the old row would be chosen over Matches.
                if (value == SelectedIndex || value < 0 || value >= this.Count)
                    return;
                CriteriaVM chosen = this.Items[value];
                // BeginInvoke lets the setter return before ActiveCriteria changes; the new
                // SelectedIndex is announced later by SearchQuery_ActiveCriteriaChanged.
                Run(delegate()
                {
                    if (this.Contains(chosen))
                        Evratra.Secretary.App.Domain.Model.LSearch.SearchQuery.ActiveCriteria = chosen.Criteria;
                }, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// True as soon as any row exists, even when it is only the matches row.
        /// </summary>
        public Boolean HasCriterias
        {
            get
            {
                if (this.Count > 0) return true;
                else return false;
            }
        }

        #endregion

        #region  INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion 

        #region Dispatcher

        delegate void ADelegate();
        /// <summary>
        /// Queues d on the application's dispatcher at the given priority and returns at once,
        /// whichever thread calls it; Application.Current must exist.
        /// </summary>
        void Run(ADelegate d, DispatcherPriority priority)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                dispatcher.BeginInvoke(priority, d);
            else
                dispatcher.BeginInvoke(priority, d);
        }

        /// <summary>
        /// Invoke blocks the caller until d has run on the dispatcher thread.
        /// </summary>
        void RunImmd(ADelegate d, DispatcherPriority priority)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                dispatcher.Invoke(priority, d);
            else
                dispatcher.Invoke(priority, d);
        }

        #endregion
    }
}
