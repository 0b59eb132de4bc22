using System.Windows;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Passes organiser events to weak listeners, so subscribers are not held alive by the
    /// organiser.
    /// </summary>
    class OrgItemAddedManager: WeakEventManagerBase<OrgItemAddedManager, EvratraOrganiser>
    {
        protected override void StartListening(EvratraOrganiser source)
        {
            source.orgItemAdded += new OrgItemAdded(DeliverEvent);
        }

        protected override void StopListening(EvratraOrganiser source)
        {
            // Removal works because delegates to the same method on the same instance compare
            // equal.
            source.orgItemAdded -= new OrgItemAdded(DeliverEvent);
        }
    }

    class OrgItemRemovedManager : WeakEventManagerBase<OrgItemRemovedManager, EvratraOrganiser>
    {
        protected override void StartListening(EvratraOrganiser source)
        {
            source.orgItemRemoved += new OrgItemRemoved(DeliverEvent);
        }

        protected override void StopListening(EvratraOrganiser source)
        {
            source.orgItemRemoved -= new OrgItemRemoved(DeliverEvent);
        }
    }

    class OrgItemDeletedManager : WeakEventManagerBase<OrgItemDeletedManager, EvratraOrganiser>
    {
        protected override void StartListening(EvratraOrganiser source)
        {
            source.orgItemDeleted += new OrgItemDeleted(DeliverEvent);
        }

        protected override void StopListening(EvratraOrganiser source)
        {
            source.orgItemDeleted -= new OrgItemDeleted(DeliverEvent);
        }
    }
}
