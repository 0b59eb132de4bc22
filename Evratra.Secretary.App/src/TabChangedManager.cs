using System.Windows;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="TabChanged"/> event pattern.
	/// </summary>
	
	class TabChangedManager : WeakEventManagerBase<TabChangedManager, DomainModel>
	{
		/// <summary>
		/// Subscribes once per domain model, so views hear tab changes without the model keeping
		/// them alive.
		/// </summary>
		protected override void StartListening(DomainModel source)
		{
			source.TabChanged += new TabChanged(this.DeliverEvent);
		}

		/// <summary>
		/// Unsubscribes the matching delegate when no listeners for this model remain.
		/// </summary>
		protected override void StopListening(DomainModel source)
		{
			source.TabChanged -= new TabChanged(this.DeliverEvent);
		}
	}
}
