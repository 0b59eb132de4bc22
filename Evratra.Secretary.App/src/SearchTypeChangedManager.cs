using System.Windows;
using Evratra.Secretary.Search;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="SearchTypeChanged"/> event pattern.
	/// </summary>
	
	class SearchTypeChangedManager : WeakEventManagerBase<SearchTypeChangedManager, EvratraSearch>
	{
		/// <summary>
		/// Hooks the event on SearchQuery rather than on the search, so listeners register against
		/// the EvratraSearch that owns the query.
		/// </summary>
		protected override void StartListening(EvratraSearch source)
		{
			source.SearchQuery.SearchTypeChanged +=  new SearchTypeChanged(this.DeliverEvent);
		}

		/// <summary>
		/// Reads source.SearchQuery again, so this only matches if the query is the same object it
		/// was when listening started.
		/// </summary>
		protected override void StopListening(EvratraSearch source)
		{
			source.SearchQuery.SearchTypeChanged -=  new SearchTypeChanged(this.DeliverEvent);
		}
	}
}
