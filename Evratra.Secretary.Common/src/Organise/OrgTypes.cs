namespace Evratra.Secretary.Organise
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// What an organiser item stands for, read from its data: a group, a data item (file, folder
    /// or mail), or nothing yet (a new item before its data is set).
    /// </summary>
    public enum OrgType
    {
        empty,
        Group,
        Item
    }

    /// <summary>
    /// The tags of the organiser, numbered as the system groups that hold the tagged items.
    /// </summary>
    public class OrgRes
    {
        public enum OrgBits
        {
            KIS = OrgItem.SYS_TAG_IN_SIGHT,
            IMP = OrgItem.SYS_TAG_IMPORTANT,
            INT = OrgItem.SYS_TAG_INTERESTING
        }
    }

    /// <summary>
    /// An ordered list of organiser items: children, parents or one path of ascendants.
    /// </summary>
    public class OrgItemCollection : List<OrgItem>
    {
        public OrgItemCollection()
        {
        }

        public OrgItemCollection(IEnumerable<OrgItem> items)
            : base(items)
        {
        }
    }

    public class OrgItemEventArgs : EventArgs
    {
        public OrgItemEventArgs(OrgItem item)
        {
            Item = item;
        }

        public OrgItem Item { get; private set; }
    }

    public class OrgParentItemEventArgs : EventArgs
    {
        public OrgParentItemEventArgs(OrgItem item, OrgItem parent)
        {
            Item = item;
            Parent = parent;
        }

        public OrgItem Item { get; private set; }

        public OrgItem Parent { get; private set; }
    }

    public delegate void OrgItemAdded(object sender, OrgParentItemEventArgs args);
    public delegate void OrgItemRemoved(object sender, OrgParentItemEventArgs args);
    public delegate void OrgItemDeleted(object sender, OrgItemEventArgs args);
    public delegate void OrgItemInserted(OrgItem parent, OrgItem item, int pos);
    public delegate void OrgItemPropertiesChanged(object sender, OrgItemEventArgs args);
    public delegate void OrgItemDataChanged(object sender, OrgItemEventArgs args);
    public delegate void OrgBeginRangeModification(object sender, EventArgs args);
    public delegate void OrgEndRangeModification(object sender, EventArgs args);
}
