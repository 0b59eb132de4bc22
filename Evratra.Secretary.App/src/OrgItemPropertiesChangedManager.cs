/*
 * Hooks and unhooks the orgItemPropertiesChanged event of an EvratraOrganiser, passing each raise
 * to the manager base's DeliverEvent.
 */
using System.Windows;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="OrgItemPropertiesChanged"/> event pattern.
	/// </summary>
	
	class OrgItemPropertiesChangedManager : WeakEventManagerBase<OrgItemPropertiesChangedManager, EvratraOrganiser>
	{
		protected override void StartListening(EvratraOrganiser source)
		{
			source.orgItemPropertiesChanged += new OrgItemPropertiesChanged(this.DeliverEvent);
		}

		/// <summary>
		/// A new delegate on the same target and method compares equal, so -= removes the added
		/// handler.
		/// </summary>
		protected override void StopListening(EvratraOrganiser source)
		{
			source.orgItemPropertiesChanged -= new OrgItemPropertiesChanged(this.DeliverEvent);
		}
	}
}
