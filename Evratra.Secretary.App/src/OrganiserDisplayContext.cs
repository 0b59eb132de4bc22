/*
 * Records an organiser position as a parent ID and an item ID, and shows it as "Work Organiser - "
 * followed by the parent group's name.
 */
using System;
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    [Serializable]
    internal class OrganiserDisplayContext : IDataDisplayContext
    {
        #region IDataDisplayContext Members

        public OrganiserDisplayContext(int parentID, int itemID)
        {
            ParentID = parentID;
            ItemID = itemID;
        }

        public int ParentID
        {
            get;
            set;
        }

        public int ItemID
        {
            get;
            set;
        }

        public object Display
        {
            get
            {
                // ParentID is looked up on each read through OrgItem.Get and
                // DataMapUtils.ToObject, and the cast requires the parent's data to map to an
                // LGroup.
                return string.Format("Work Organiser - {0}"
                    , ((Common.LGroup)Common.DataMapUtils.ToObject(OrgItem.Get(this.ParentID).Data)).Name);
            }
        }

        #endregion
    }
}
