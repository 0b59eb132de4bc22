using System.Windows;
using Evratra.Secretary.Search;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="PhrasesCleared"/> event pattern.
	/// </summary>
	
	class PhrasesClearedManager : WeakEventManagerBase<PhrasesClearedManager, EvratraSearch>
	{
		/// <summary>
		/// Hooks the event on the Phrases collection, not on the search itself; the source passed
		/// in is the EvratraSearch.
		/// </summary>
		protected override void StartListening(EvratraSearch source)
		{
			source.Phrases.PhrasesCleared += new PhrasesCleared(this.DeliverEvent);
		}

		/// <summary>
		/// Reads source.Phrases again, so this only matches if Phrases is the same object it was
		/// when listening started.
		/// </summary>
		protected override void StopListening(EvratraSearch source)
		{
			source.Phrases.PhrasesCleared -= new PhrasesCleared(this.DeliverEvent);
		}
	}
}
