using System.Windows;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="SelectOrgGroup"/> event pattern.
	/// </summary>
	
	class SelectOrgGroupManager : WeakEventManagerBase<SelectOrgGroupManager, StaticSource>
	{
		/// <summary>
		/// The event is static on OrgGroupVM, so the source argument is unused and only keys the
		/// listener list.
		/// </summary>
		protected override void StartListening(StaticSource source)
		{
			OrgGroupVM.SelectOrgGroup += new SelectOrgGroup(this.DeliverEvent);
		}

		/// <summary>
		/// Removes the static subscription; it outlives every instance, so leaving it would keep
		/// the manager subscribed for good.
		/// </summary>
		protected override void StopListening(StaticSource source)
		{
			OrgGroupVM.SelectOrgGroup -= new SelectOrgGroup(this.DeliverEvent);
		}
	}
	
}
