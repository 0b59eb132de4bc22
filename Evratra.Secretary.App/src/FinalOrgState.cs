/*
 * Takes a snapshot of four organiser flags for the item that OrgItem.GetUnique finds for a data
 * string: three system tags and whether the item has holding parents. When no item is found, all
 * four are false. Values are read once in the constructor and do not track later changes.
 */
using Evratra.Secretary.Organise;

namespace Evratra.Secretary.App
{
    class FinalOrgState
    {
        public FinalOrgState(string data)
        {
            OrgItem oi = Evratra.Secretary.Organise.OrgItem.GetUnique(data);
            if (oi != null)
            {
                IsKIS = oi.IsTagged(OrgItem.SYS_TAG_IN_SIGHT);
                IsIMP = oi.IsTagged(OrgItem.SYS_TAG_IMPORTANT);
                IsINT = oi.IsTagged(OrgItem.SYS_TAG_INTERESTING);
                IsORG = oi.HasHoldingParents();
            }
            else
            {
                IsKIS = false;
                IsIMP = false;
                IsINT = false;
                IsORG = false;
            }

        }

        public bool IsKIS { get; set; }
        public bool IsIMP { get; set; }
        public bool IsINT { get; set; }
        public bool IsORG { get; set; }
    }
}
