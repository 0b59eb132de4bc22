/*
 * Keeps an undo and redo history of the search phrase list in Domain.Model.LSearch.Phrases. Each
 * add, insert, remove, rename or clear of a phrase calls AddState, which records the list unless a
 * restore is in progress. Back and Forward move the history position, rebuild the live list from
 * the new current item, then refresh both enable flags and raise PropertyChanged for each.
 */
using Evratra.Secretary.Common;
using Evratra.Secretary.Search;

namespace Evratra.Secretary.App
{
	class CriteriaListHistoryVM : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Holds the recorded states of the phrase list; its HasPrevious and HasNext results become
		/// the two enable flags.
		/// </summary>
		History<PhraseCriterias> history = new History<PhraseCriterias>(true);

		/// <summary>
		/// True only while SetCurrentHistoryItem rewrites the list, so the clear and add events
		/// that the rewrite raises are not recorded as new states.
		/// </summary>
		bool internalOp =false;
		
		public CriteriaListHistoryVM()
		{
			Domain.Model.LSearch.Phrases.PhraseAdded += new Evratra.Secretary.Search.PhraseAdded(Phrases_PhraseAdded);
			Domain.Model.LSearch.Phrases.PhraseInserted += new Evratra.Secretary.Search.PhraseInserted(Phrases_PhraseInserted);
			Domain.Model.LSearch.Phrases.PhraseRemoved += new Evratra.Secretary.Search.PhraseRemoved(Phrases_PhraseRemoved);
			Domain.Model.LSearch.Phrases.PhraseRenamed += new Evratra.Secretary.Search.PhraseRenamed(Phrases_PhraseRenamed);
			Domain.Model.LSearch.Phrases.PhrasesCleared += new Evratra.Secretary.Search.PhrasesCleared(Phrases_PhrasesCleared);
			// Sets the flags once at construction, so bindings start from the history's initial
			// position.
			SetHistory();
		}
	

		void Phrases_PhraseAdded(object sender, SearchPhraseCriteriaEventArgs args)
		{
			AddState();
		}

		void Phrases_PhraseRemoved(object sender, SearchPhraseCriteriaEventArgs args)
		{
			AddState();
		}

		void Phrases_PhraseInserted(object sender, SearchPhraseInsertedEventArgs args)
		{
			AddState();
		}

		void Phrases_PhraseRenamed(object sender, SearchPhraseRenamedEventArgs args)
		{
			AddState();
		}

		void Phrases_PhrasesCleared(object sender, SearchPhraseCriteriasEventArgs args)
		{
			AddState();
		}



		public void Forward()
		{
			if (history.HasNext())
			{
				// Moves the position first, then rebuilds the list from the new current item, then
				// recomputes the flags for the new position.
				history.Next();
				SetCurrentHistoryItem();
				SetHistory();
			}
		}

		public void Back()
		{
			if (history.HasPrevious())
			{
				history.Previous();
				SetCurrentHistoryItem();
				SetHistory();
			}
		}

		private void SetHistory()
		{
			this.IsBackEnabled = history.HasPrevious();
			this.IsForwardEnabled = history.HasNext();

			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsBackEnabled"));
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsForwardEnabled"));
		}
		

		private void AddState()
		{
			if (internalOp)
				return;
			// Passes the live phrase collection, then refreshes the flags for the new position.
			history.AddState(Domain.Model.LSearch.Phrases);
			SetHistory();
		}

		/// <summary>
		/// Plain auto properties that raise nothing themselves; SetHistory assigns them and then
		/// raises PropertyChanged for each.
		/// </summary>
		public bool IsBackEnabled { get; set; }
		public bool IsForwardEnabled { get; set; }

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Rebuilds the live list from copies of the current snapshot with Clear then Add, so a
		/// later rename leaves the snapshot as it was; the internalOp flag stops AddState from
		/// recording each step.
		/// </summary>
		private void SetCurrentHistoryItem()
		{
			internalOp = true;
			Domain.Model.LSearch.Phrases.Clear();
			foreach (PhraseCriteria ps in history.CurrentItem)
			{
				Domain.Model.LSearch.Phrases.Add(new PhraseCriteria(ps.Phrase));
			}
			internalOp = false;
		}
	}
}
