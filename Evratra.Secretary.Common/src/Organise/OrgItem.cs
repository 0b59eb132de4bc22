namespace Evratra.Secretary.Organise
{
    using System.Collections.Generic;
    using Evratra.Secretary.Common;

    /// <summary>
    /// One node of the organiser: a group or a data item (file, folder, mail), known by its ID and
    /// its data string, which is unique in the store. The store hands out one instance per ID, so
    /// items compare by reference. A data item may sit in many groups; tag k of an item is its link
    /// into system group k. Every change is written to the store at once and raises the
    /// organiser's events after the store's lock is released.
    /// </summary>
    public class OrgItem
    {
        public const int SYS_TAG_IN_SIGHT = 2;
        public const int SYS_TAG_IMPORTANT = 3;
        public const int SYS_TAG_INTERESTING = 4;

        private readonly EvratraOrganiser org;
        private readonly int id;
        internal string data = "";
        internal readonly List<OrgItem> items = new List<OrgItem>();
        internal readonly List<OrgItem> parents = new List<OrgItem>();
        internal readonly List<int> tags = new List<int>();
        internal readonly Dictionary<int, string> meta = new Dictionary<int, string>();

        internal OrgItem(EvratraOrganiser org, int id)
        {
            this.org = org;
            this.id = id;
        }

        #region look-ups in the open store

        public static OrgItem Get(int id)
        {
            return EvratraOrganiser.Current.Find(id);
        }

        public static bool Exists(int id)
        {
            return Get(id) != null;
        }

        public static bool Exists(string data)
        {
            return GetUnique(data) != null;
        }

        public static OrgItem GetUnique(string data)
        {
            return EvratraOrganiser.Current.Find(data);
        }

        /// <summary>
        /// The item holding this data, made (unlinked) when there is none.
        /// </summary>
        public static OrgItem CreateUnique(string data)
        {
            return EvratraOrganiser.Current.Create(data);
        }

        /// <summary>
        /// A new item with a new ID and no data, linked nowhere.
        /// </summary>
        public static OrgItem CreateNew()
        {
            return EvratraOrganiser.Current.Create(null);
        }

        #endregion

        public int ID
        {
            get { return id; }
        }

        public string Data
        {
            get { lock (org.Sync) return data; }
        }

        public OrgType Type
        {
            get
            {
                string d = Data;
                if (string.IsNullOrEmpty(d))
                    return OrgType.empty;
                return DataMapGroup.IsGroupData(d) ? OrgType.Group : OrgType.Item;
            }
        }

        public void SetData(string value)
        {
            lock (org.Sync)
            {
                org.Index(this, value ?? "");
                org.Write("I", id, data);
            }
            org.RaiseDataChanged(this);
        }

        /// <summary>
        /// The children, in the order they were linked (a copy: safe to enumerate while changing).
        /// </summary>
        public OrgItemCollection Items
        {
            get { lock (org.Sync) return new OrgItemCollection(items); }
        }

        /// <summary>
        /// The collection tags: a group passes each of its true tags on to what is linked into it.
        /// </summary>
        public IDictionary<int, bool> Tags
        {
            get
            {
                Dictionary<int, bool> ret = new Dictionary<int, bool>();
                lock (org.Sync)
                {
                    foreach (int t in tags)
                        ret[t] = true;
                }
                return ret;
            }
        }

        /// <summary>
        /// True when this item sits in the group of that tag.
        /// </summary>
        public bool IsTagged(int tag)
        {
            lock (org.Sync)
                return parents.Exists(p => p.id == tag);
        }

        public void SetTag(int tag)
        {
            lock (org.Sync)
            {
                if (tags.Contains(tag))
                    return;
                tags.Add(tag);
                org.Write("T", id, tag);
            }
            org.RaisePropertiesChanged(this);
        }

        /// <summary>
        /// In Sight, Important or Interesting.
        /// </summary>
        public bool IsKII
        {
            get { return id >= SYS_TAG_IN_SIGHT && id <= SYS_TAG_INTERESTING; }
        }

        public bool IsSystem()
        {
            return org.IsSystem(id);
        }

        public bool HasHoldingParents()
        {
            lock (org.Sync)
                return parents.Count > 0;
        }

        public OrgItemCollection GetParents()
        {
            lock (org.Sync)
                return new OrgItemCollection(parents);
        }

        /// <summary>
        /// Every group above this item, each once.
        /// </summary>
        public OrgItemCollection GetAscendants()
        {
            OrgItemCollection ret = new OrgItemCollection();
            lock (org.Sync)
            {
                Queue<OrgItem> next = new Queue<OrgItem>(parents);
                while (next.Count > 0)
                {
                    OrgItem p = next.Dequeue();
                    if (p == this || ret.Contains(p))
                        continue;
                    ret.Add(p);
                    foreach (OrgItem pp in p.parents)
                        next.Enqueue(pp);
                }
            }
            return ret;
        }

        /// <summary>
        /// One path per way up from this item, each from the top (the root) down to the item's
        /// parent. An item with no parent, such as the root, has one empty path.
        /// </summary>
        public List<OrgItemCollection> GetAscendantsTree()
        {
            List<OrgItemCollection> ret = new List<OrgItemCollection>();
            lock (org.Sync)
                AddPaths(this, new OrgItemCollection(), ret);
            return ret;
        }

        private static void AddPaths(OrgItem item, OrgItemCollection below, List<OrgItemCollection> ret)
        {
            if (item.parents.Count == 0)
            {
                ret.Add(below);
                return;
            }
            foreach (OrgItem p in item.parents)
            {
                if (below.Contains(p))
                    continue;
                OrgItemCollection path = new OrgItemCollection(below);
                path.Insert(0, p);
                AddPaths(p, path, ret);
            }
        }

        /// <summary>
        /// Links child at the end of this item's children.
        /// </summary>
        public void AddItem(OrgItem child)
        {
            int pos;
            lock (org.Sync)
            {
                if (items.Contains(child))
                    return;
                pos = Link(child);
            }
            org.RaiseAdded(child, this);
            org.RaiseInserted(this, child, pos);
        }

        /// <summary>
        /// Unlinks child; leaving system group k takes tag k away. A child left in no group has
        /// left the organiser (deleted event); its record stays for its meta slots and for undo.
        /// </summary>
        public void RemoveItem(OrgItem child)
        {
            bool untagged, gone;
            lock (org.Sync)
            {
                if (!items.Contains(child))
                    return;
                untagged = Unlink(child);
                gone = child.parents.Count == 0;
            }
            org.RaiseRemoved(child, this);
            if (untagged)
                org.RaisePropertiesChanged(child);
            if (gone)
                org.RaiseDeleted(child);
        }

        /// <summary>
        /// Moves child from this item into newParent, keeping its ID; no tags are passed on.
        /// </summary>
        public void MoveItem(OrgItem child, OrgItem newParent)
        {
            bool untagged, added = false;
            int pos = -1;
            lock (org.Sync)
            {
                if (!items.Contains(child))
                    return;
                untagged = Unlink(child);
                if (!newParent.items.Contains(child))
                {
                    pos = newParent.Link(child);
                    added = true;
                }
            }
            org.RaiseRemoved(child, this);
            if (untagged)
                org.RaisePropertiesChanged(child);
            if (added)
            {
                org.RaiseAdded(child, newParent);
                org.RaiseInserted(newParent, child, pos);
            }
        }

        internal int Link(OrgItem child)
        {
            items.Add(child);
            child.parents.Add(this);
            org.Write("L", id, child.id);
            return items.Count - 1;
        }

        internal bool Unlink(OrgItem child)
        {
            items.Remove(child);
            child.parents.Remove(this);
            org.Write("U", id, child.id);
            if (!IsKII || !child.tags.Remove(id))
                return false;
            org.Write("t", child.id, id);
            return true;
        }

        #region meta slots

        public bool IsMeta(int key)
        {
            lock (org.Sync)
                return meta.ContainsKey(key);
        }

        public string GetMeta(int key)
        {
            string value;
            lock (org.Sync)
                return meta.TryGetValue(key, out value) ? value : null;
        }

        public void SetMeta(int key, string value)
        {
            lock (org.Sync)
            {
                meta[key] = value ?? "";
                org.Write("M", id, key, value ?? "");
            }
            org.RaisePropertiesChanged(this);
        }

        #endregion
    }
}
