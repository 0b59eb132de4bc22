/*
 * Hooks and unhooks the orgBeginRangeModification event of an EvratraOrganiser, passing each raise
 * to the manager base's DeliverEvent.
 */
using System.Windows;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="OrgBeginRangeModification"/> event pattern.
	/// </summary>
	
	class OrgBeginRangeModificationManager : WeakEventManagerBase<OrgBeginRangeModificationManager, EvratraOrganiser>
	{
		protected override void StartListening(EvratraOrganiser source)
		{
			source.orgBeginRangeModification += new OrgBeginRangeModification(this.DeliverEvent);
		}

		/// <summary>
		/// A new delegate on the same target and method compares equal, so -= removes the added
		/// handler.
		/// </summary>
		protected override void StopListening(EvratraOrganiser source)
		{
			source.orgBeginRangeModification -= new OrgBeginRangeModification(this.DeliverEvent);
		}
	}
	
}
