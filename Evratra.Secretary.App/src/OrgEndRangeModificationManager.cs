/*
 * Hooks and unhooks the orgEndRangeModification event of an EvratraOrganiser, passing each raise
 * to the manager base's DeliverEvent.
 */
using System.Windows;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="OrgEndRangeModification"/> event pattern.
	/// </summary>
	
	class OrgEndRangeModificationManager : WeakEventManagerBase<OrgEndRangeModificationManager, EvratraOrganiser>
	{
		protected override void StartListening(EvratraOrganiser source)
		{
			source.orgEndRangeModification += new OrgEndRangeModification(this.DeliverEvent);
		}

		/// <summary>
		/// A new delegate on the same target and method compares equal, so -= removes the added
		/// handler.
		/// </summary>
		protected override void StopListening(EvratraOrganiser source)
		{
			source.orgEndRangeModification -= new OrgEndRangeModification(this.DeliverEvent);
		}
	}
	
}
