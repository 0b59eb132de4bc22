/*
 * Hooks and unhooks the orgItemDataChanged event of an EvratraOrganiser, passing each raise to the
 * manager base's DeliverEvent.
 */
using System.Windows;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// This class implements the <see cref="OrgItemDataChanged"/> event pattern.
	/// </summary>
	
	class OrgItemDataChangedManager : WeakEventManagerBase<OrgItemDataChangedManager, EvratraOrganiser>
	{
		protected override void StartListening(EvratraOrganiser source)
		{
			source.orgItemDataChanged += new OrgItemDataChanged(this.DeliverEvent);
		}

		/// <summary>
		/// An equal delegate on the same target and method lets -= remove the added handler.
		/// </summary>
		protected override void StopListening(EvratraOrganiser source)
		{
			source.orgItemDataChanged -= new OrgItemDataChanged(this.DeliverEvent);
		}
	}
	
}
