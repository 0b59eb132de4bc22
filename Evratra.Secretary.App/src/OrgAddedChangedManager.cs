using System.Windows;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="OrgAddedChanged"/> event pattern.
	/// </summary>
	
	class OrgAddedChangedManager : WeakEventManagerBase<OrgAddedChangedManager, DomainModel>
	{
		/// <summary>
		/// Subscribes once per domain model, so views are notified of newly added groups while the
		/// model holds only the manager.
		/// </summary>
		protected override void StartListening(DomainModel source)
		{
			source.OrgAddedChanged += new OrgAddedChanged(this.DeliverEvent);
		}

		/// <summary>
		/// Unsubscribes the matching delegate when no listeners for this model remain.
		/// </summary>
		protected override void StopListening(DomainModel source)
		{
			source.OrgAddedChanged -= new OrgAddedChanged(this.DeliverEvent);
		}
	}
	
}
