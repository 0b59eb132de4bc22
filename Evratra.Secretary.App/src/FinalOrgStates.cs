/*
 * Keeps an in-memory table of organiser states per item, keyed by the item's DataMapUtils string
 * form. Each entry records whether the item is in the organiser and whether it has each of the
 * three system tags. Every getter and setter first creates a missing entry, so items can be read
 * or set in any order, and ClearFinalStates empties the table.
 */
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using System.Collections.Generic;

namespace Evratra.Secretary.App
{
    class FinalOrgStates
    {
        /// <summary>
        /// Shared by all callers, and emptied only by ClearFinalStates.
        /// </summary>
        static Dictionary<string, FinalOrgState> states = new Dictionary<string, FinalOrgState>();

        public static bool GetFinalInOrgState(object item)
        {
            string orgString = AddOrgState(item);
            FinalOrgState state = states[orgString];
            return state.IsORG;
        }

        public static bool GetFinalTagState(object item, int tag)
        {
            string orgString = AddOrgState(item);
            FinalOrgState state = states[orgString];
            // Any tag other than the three system ones gives false.
            if (tag == OrgItem.SYS_TAG_IN_SIGHT)
            {
                return states[orgString].IsKIS;
            }
            if (tag == OrgItem.SYS_TAG_IMPORTANT)
            {
                return states[orgString].IsIMP;
            }
            if (tag == OrgItem.SYS_TAG_INTERESTING)
            {
                return states[orgString].IsINT;
            }
            return false;
        }

        public static void SetFinalInOrgState(object item, bool exists)
        {
            string orgString = AddOrgState(item);
            FinalOrgState state = states[orgString];
            state.IsORG = exists;
        }

        public static void SetFinalTagState(object item, int tag, bool set)
        {
            string orgString = AddOrgState(item);
            FinalOrgState state = states[orgString];
            if (tag == OrgItem.SYS_TAG_IN_SIGHT)
            {
                state.IsKIS = set;
            }
            if (tag == OrgItem.SYS_TAG_IMPORTANT)
            {
                state.IsIMP = set;
            }
            if (tag == OrgItem.SYS_TAG_INTERESTING)
            {
                state.IsINT = set;
            }
            // Setting any tag puts the item in the organiser. Clearing one keeps the item there if
            // another system tag remains, or if any parent group's ID lies outside the
            // SYS_TAG_IN_SIGHT to SYS_TAG_INTERESTING range, that is, a group other than those
            // tags.
            if (set)
            {
                state.IsORG = true;
            }
            else
            {
                bool ugroup = false;
                OrgItemCollection list = OrgItem.GetUnique(orgString).GetParents();
                foreach (OrgItem o in list)
                {
                    if (o.ID < OrgItem.SYS_TAG_IN_SIGHT || o.ID > OrgItem.SYS_TAG_INTERESTING)
                    {
                        ugroup = true;
                        break;
                    }
                }
                state.IsORG = state.IsKIS || state.IsIMP || state.IsINT ? true : ugroup;
            }
        }

        /// <summary>
        /// Returns true only if there were entries to remove.
        /// </summary>
        public static bool ClearFinalStates()
        {
            if (states.Count > 0)
            {
                states.Clear();
                return true;
            }
            return false;
        }

        private static string AddOrgState(object item)
        {
            string orgString = (DataMapUtils.ToData(item));
            if (!states.ContainsKey(orgString))
            {
                states.Add(orgString, new FinalOrgState(orgString));
            }
            return orgString;
        }
    }
}
