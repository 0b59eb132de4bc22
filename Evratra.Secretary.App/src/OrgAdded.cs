/*
 * Marks child groups as newly added under their parent when the organiser reports an addition, and
 * unmarks them on removal. The marks are kept in a static map from parent ID to child IDs. Outside
 * a range modification, each change calls Domain.Model.DoOrgAddedChanged at once. Inside one, the
 * changes wait for the single call made when the range ends. Init must run before any event is
 * tracked. The query methods can walk the group tree recursively below a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evratra.Secretary.Organise;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common.Collections;

namespace Evratra.Secretary.App
{
    static class OrgAdded
    {
        public static void Init()
        {
            Domain.Model.LOrganise.orgItemAdded += new OrgItemAdded(LOrganise_orgItemAdded);
            Domain.Model.LOrganise.orgItemRemoved += new OrgItemRemoved(LOrganise_orgItemRemoved);
            Domain.Model.LOrganise.orgEndRangeModification += new OrgEndRangeModification(LOrganise_orgEndRangeModification);
        }



        static void LOrganise_orgEndRangeModification(Object sender, EventArgs args)
        {
            Domain.Model.DoOrgAddedChanged();
        }

        static void LOrganise_orgItemAdded(Object sender, OrgParentItemEventArgs args)
        {
            OrgItem item = args.Item;
            OrgItem parent = args.Parent;
            try
            {
                // Only group items are tracked; additions of other item types are ignored.
                if (item.Type == OrgType.Group)
                {
                    SetNewlyAdded(parent.ID, item.ID);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the organiser's event raising carries
                // on.
                LLog.ErrorException(ex.Message, ex);
            }
        }

        static void LOrganise_orgItemRemoved(Object sender, OrgParentItemEventArgs args)
        {
            OrgItem item = args.Item;
            OrgItem parent = args.Parent;

            try
            {
                if (item.Type == OrgType.Group)
                {
                    UnsetNewlyAdded(parent.ID, item.ID);
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        public static void SetNewlyAdded(int pid, int id)
        {
            if (!rel.ContainsKey(pid))
            {
                rel.Add(pid, new UniqueList<int>());
            }

            rel[pid].Add(id);

            // Within a range modification, the orgEndRangeModification handler raises this
            // notification once instead.
            if (!Domain.Model.LOrganise.InRangeModification)
                Domain.Model.DoOrgAddedChanged();
        }

        public static void UnsetNewlyAdded(int pid, int id)
        {
            // For an unknown parent there is nothing to remove, and no notification is raised.
            if (!rel.ContainsKey(pid))
            {
                return;
            }

            // The parent's entry stays in the map even when its list becomes empty, which is why
            // HasNewlyAdded also checks Count.
            rel[pid].Remove(id);

            if (!Domain.Model.LOrganise.InRangeModification)
                Domain.Model.DoOrgAddedChanged();
        }

        public static bool IsNewlyAdded(int pid, int id)
        {
            if (!rel.ContainsKey(pid))
            {
                return false;
            }

            return rel[pid].Contains(id);
        }

        /// <summary>
        /// Also true when any child group, at any depth, has newly added groups. OrgItem.Get(pid)
        /// must find the item, or reading its Items fails.
        /// </summary>
        public static bool HasNewlyAdded(int pid)
        {
            // A non-empty direct list answers at once, without walking the child groups.
            if (rel.ContainsKey(pid) && rel[pid].Count > 0)
                return true;

            OrgItem item = OrgItem.Get(pid);
            foreach (OrgItem oi in item.Items)
            {
                if (oi.Type == OrgType.Group && HasNewlyAdded(oi.ID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sums direct entries and those of child groups recursively, e.g. 2 under the parent
        /// plus 1 under a child group gives 3.
        /// </summary>
        public static int TotalNewlyAdded(int pid)
        {
            int total = 0;
            if (rel.ContainsKey(pid))
            {
                total += rel[pid].Count;
            }

            // Child groups are walked even when the parent itself has no entry in the map.
            OrgItem item = OrgItem.Get(pid);
            foreach (OrgItem oi in item.Items)
            {
                if (oi.Type == OrgType.Group)
                {
                    total += TotalNewlyAdded(oi.ID);
                }
            }

            return total;
        }

        /// <summary>
        /// Keyed by parent group ID and static, so the marks last as long as the process; nothing
        /// in this class clears the map.
        /// </summary>
        static Dictionary<int, UniqueList<int>> rel = new Dictionary<int, UniqueList<int>>();
    }
}
