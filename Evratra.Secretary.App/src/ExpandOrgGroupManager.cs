using System.Windows;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="ExpandOrgGroup"/> event pattern.
	/// </summary>
	
	class ExpandOrgGroupManager : WeakEventManagerBase<ExpandOrgGroupManager, StaticSource>
	{
		/// <summary>
		/// The event is static on OrgGroupVM, so the source argument is unused and only keys the
		/// listener list.
		/// </summary>
		protected override void StartListening(StaticSource source)
		{
			OrgGroupVM.ExpandOrgGroup += new ExpandOrgGroup(this.DeliverEvent);
		}

		/// <summary>
		/// Removes the static subscription; it outlives every instance, so leaving it would keep
		/// the manager subscribed for good.
		/// </summary>
		protected override void StopListening(StaticSource source)
		{
			OrgGroupVM.ExpandOrgGroup -= new ExpandOrgGroup(this.DeliverEvent);
		}
	}
	
}
