using System.Collections.Generic;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// One entry of the organiser's history: the group shown and the IDs of the rows selected in it.
    /// </summary>
    class OrgHistory
    {
        public List<int> Selected = new List<int>();

        public OrgHistory(OrgGroupVM group)
        {
            Group = group;
        }

        public OrgGroupVM Group { get; set; }
    }
}
