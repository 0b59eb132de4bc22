using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;

namespace ShellExtServers
{
    class ShellOrgUtils
    {
        /// <summary>
        /// The ID of the first organiser group that holds the file or folder, or -1 when the
        /// organiser holds it in no group.
        /// </summary>
        public static int GetFirstOrgGroup(object domainObject)
        {
            OrgItem item = domainObject == null ? null : OrgItem.GetUnique(DataMapUtils.ToData(domainObject));
            if (item == null || !item.HasHoldingParents())
                return -1;
            return item.GetParents()[0].ID;
        }
    }
}
