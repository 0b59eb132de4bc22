/*
 * Hooks and unhooks SearchOutChanged of a UniViewer and passes each raise to DeliverEvent.
 * ViewManager registers its viewer through this manager to refresh SearchIndex and SearchCount.
 */
using System.Windows;
using Evratra.Secretary.UniView;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="SearchOutChanged"/> event pattern.
	/// </summary>
	
	class ViewSearchOutChangedManager : WeakEventManagerBase<ViewSearchOutChangedManager, UniViewer>
	{
		protected override void StartListening(UniViewer source)
		{
			source.SearchOutChanged +=  new SearchOutChanged(this.DeliverEvent);
		}

		protected override void StopListening(UniViewer source)
		{
			source.SearchOutChanged -=  new SearchOutChanged(this.DeliverEvent);
		}
	}
}
