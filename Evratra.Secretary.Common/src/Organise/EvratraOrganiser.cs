[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Evratra.Secretary.Tests")]

namespace Evratra.Secretary.Organise
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Evratra.Secretary.Common;

    /// <summary>
    /// The organiser: the process-wide store of groups and the items filed in them, with the
    /// system groups (root 0, Saved Searches 1, In Sight 2, Important 3, Interesting 4, InView 5)
    /// and the events its views listen to. One lock guards the store, so the task thread and the
    /// UI thread may both use it; events are raised after the lock is released.
    /// The store is one file of lines, each change appended and flushed as it is made:
    /// "I id data" (item made or its data set), "L parent child" / "U parent child" (link made /
    /// removed), "T id tag" / "t id tag" (tag set / cleared), "M id key value" (meta slot).
    /// Opening replays the lines and writes the file back compacted.
    /// </summary>
    public class EvratraOrganiser
    {
        private const int SavedSearchesID = 1;
        private const int InViewID = 5;

        internal static EvratraOrganiser Current;

        internal readonly object Sync = new object();

        /// <summary>
        /// Items and links the store takes before it counts as full.
        /// </summary>
        internal int Capacity = 1000000;

        private readonly Dictionary<int, OrgItem> byId = new Dictionary<int, OrgItem>();
        private readonly Dictionary<string, OrgItem> byData = new Dictionary<string, OrgItem>(StringComparer.OrdinalIgnoreCase);
        private int nextId = InViewID + 1;
        private int range;
        private StreamWriter journal;

        public event OrgItemAdded orgItemAdded;
        public event OrgItemRemoved orgItemRemoved;
        public event OrgItemDeleted orgItemDeleted;
        public event OrgItemInserted orgItemInserted;
        public event OrgItemPropertiesChanged orgItemPropertiesChanged;
        public event OrgItemDataChanged orgItemDataChanged;
        public event OrgBeginRangeModification orgBeginRangeModification;
        public event OrgEndRangeModification orgEndRangeModification;

        /// <summary>
        /// Opens the store at dbPath, making the file and the missing system groups, and makes it
        /// the one OrgItem looks in.
        /// </summary>
        public void Initialize(string dbPath)
        {
            EvratraOrganiser old = Current;
            if (old != null && old != this)
                old.Close();

            lock (Sync)
            {
                if (File.Exists(dbPath))
                    Load(dbPath);
                Compact(dbPath);
                journal = new StreamWriter(new FileStream(dbPath, FileMode.Append, FileAccess.Write, FileShare.Read), new UTF8Encoding(false));
            }
            Current = this;

            MakeSystemGroup(0, "Work Organiser", false);
            MakeSystemGroup(OrgItem.SYS_TAG_IN_SIGHT, "In sight", true);
            MakeSystemGroup(OrgItem.SYS_TAG_IMPORTANT, "Important", true);
            MakeSystemGroup(OrgItem.SYS_TAG_INTERESTING, "Interesting", true);
            MakeSystemGroup(SavedSearchesID, "Saved Searches", false);
            MakeSystemGroup(InViewID, "InView", false);
        }

        private void MakeSystemGroup(int id, string name, bool tagged)
        {
            OrgItem g;
            lock (Sync)
            {
                if (byId.ContainsKey(id))
                    return;
                g = Make(id, new DataMapGroup(name, id).Data);
            }
            if (id != 0)
                SystemRoot.AddItem(g);
            if (tagged)
                g.SetTag(id);
        }

        private void Close()
        {
            lock (Sync)
            {
                if (journal != null)
                    journal.Dispose();
            }
        }

        #region system groups

        public OrgItem SystemRoot
        {
            get { return Find(0); }
        }

        public OrgItem InSight
        {
            get { return Find(OrgItem.SYS_TAG_IN_SIGHT); }
        }

        public OrgItem Important
        {
            get { return Find(OrgItem.SYS_TAG_IMPORTANT); }
        }

        public OrgItem Interesting
        {
            get { return Find(OrgItem.SYS_TAG_INTERESTING); }
        }

        public OrgItem SavedSearches
        {
            get { return Find(SavedSearchesID); }
        }

        public OrgItem InView
        {
            get { return Find(InViewID); }
        }

        /// <summary>
        /// The system groups may not be renamed or removed.
        /// </summary>
        public bool IsSystem(int id)
        {
            return id >= 0 && id <= InViewID;
        }

        #endregion

        /// <summary>
        /// Files a data item into the system group of the tag (a group keeps its one parent and
        /// only takes the tag on), and sets the tag on the item.
        /// </summary>
        public void SetTag(OrgItem item, int tag)
        {
            OrgItem group = Find(tag);
            if (group != null && item.Type != OrgType.Group)
                group.AddItem(item);
            item.SetTag(tag);
        }

        #region range modification

        /// <summary>
        /// True while a batch of changes runs: views note changes and rebuild once at its end.
        /// </summary>
        public bool InRangeModification
        {
            get { lock (Sync) return range > 0; }
        }

        /// <summary>
        /// Ranges nest: only the outermost begin and end are raised, and an end with no begin is
        /// ignored.
        /// </summary>
        public void BeginRangeModification()
        {
            bool first;
            lock (Sync)
                first = ++range == 1;
            if (first)
                orgBeginRangeModification?.Invoke(this, EventArgs.Empty);
        }

        public void EndRangeModification()
        {
            lock (Sync)
            {
                if (range == 0)
                    return;
                if (--range > 0)
                    return;
                Commit();
            }
            orgEndRangeModification?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Pushes what was written through to the disk.
        /// </summary>
        public void InformOrgModified()
        {
            lock (Sync)
                Commit();
        }

        public bool DBMax()
        {
            return Records() >= Capacity;
        }

        /// <summary>
        /// Nine tenths full.
        /// </summary>
        public bool DBMaxing()
        {
            return Records() >= Capacity / 10 * 9;
        }

        private int Records()
        {
            lock (Sync)
            {
                int n = byId.Count;
                foreach (OrgItem i in byId.Values)
                    n += i.items.Count;
                return n;
            }
        }

        #region items (called by OrgItem)

        internal OrgItem Find(int id)
        {
            OrgItem item;
            lock (Sync)
                return byId.TryGetValue(id, out item) ? item : null;
        }

        internal OrgItem Find(string data)
        {
            OrgItem item;
            lock (Sync)
                return !string.IsNullOrEmpty(data) && byData.TryGetValue(data, out item) ? item : null;
        }

        /// <summary>
        /// The item holding data, or a new one with it; data null makes an item with no data.
        /// </summary>
        internal OrgItem Create(string data)
        {
            lock (Sync)
                return Find(data) ?? Make(nextId, data ?? "");
        }

        private OrgItem Make(int id, string data)
        {
            OrgItem item = new OrgItem(this, id);
            byId[id] = item;
            nextId = Math.Max(nextId, id + 1);
            Index(item, data);
            Write("I", id, data);
            return item;
        }

        /// <summary>
        /// Gives item its data. Data is kept unique: another item holding the same data for a
        /// moment (as when a path is handed on) loses its index entry, not its data.
        /// </summary>
        internal void Index(OrgItem item, string data)
        {
            OrgItem cur;
            if (item.data.Length > 0 && byData.TryGetValue(item.data, out cur) && cur == item)
                byData.Remove(item.data);
            item.data = data;
            if (data.Length > 0)
                byData[data] = item;
        }

        #endregion

        #region store file

        internal void Write(string op, params object[] fields)
        {
            if (journal == null)
                return;
            journal.WriteLine(Line(op, fields));
            journal.Flush();
        }

        private static string Line(string op, params object[] fields)
        {
            StringBuilder line = new StringBuilder(op);
            foreach (object f in fields)
            {
                line.Append('\t');
                if (f is int)
                    line.Append(((int)f).ToString(CultureInfo.InvariantCulture));
                else
                    Escape(line, (string)f);
            }
            return line.ToString();
        }

        private void Commit()
        {
            if (journal == null)
                return;
            journal.Flush();
            ((FileStream)journal.BaseStream).Flush(true);
        }

        private void Load(string path)
        {
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] f = line.Split('\t');
                int a, b;
                if (f.Length < 3 || !int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out a))
                    continue;
                if (f[0] == "I")
                {
                    OrgItem item = Find(a);
                    if (item == null)
                        Make(a, Unescape(f[2]));
                    else
                        Index(item, Unescape(f[2]));
                    continue;
                }
                if (!int.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out b))
                    continue;
                OrgItem x = Find(a), y = Find(b);
                if (x == null)
                    continue;
                if (f[0] == "L" && y != null && !x.items.Contains(y))
                    x.Link(y);
                else if (f[0] == "U" && y != null && x.items.Contains(y))
                    x.Unlink(y);
                else if (f[0] == "T" && !x.tags.Contains(b))
                    x.tags.Add(b);
                else if (f[0] == "t")
                    x.tags.Remove(b);
                else if (f[0] == "M" && f.Length > 3)
                    x.meta[b] = Unescape(f[3]);
            }
        }

        /// <summary>
        /// Writes the store's state afresh beside the file, then puts it in the file's place.
        /// </summary>
        private void Compact(string path)
        {
            string tmp = path + ".new";
            List<int> ids = new List<int>(byId.Keys);
            ids.Sort();
            using (StreamWriter w = new StreamWriter(tmp, false, new UTF8Encoding(false)))
            {
                foreach (int id in ids)
                {
                    OrgItem i = byId[id];
                    w.WriteLine(Line("I", id, i.data));
                    foreach (int t in i.tags)
                        w.WriteLine(Line("T", id, t));
                    foreach (KeyValuePair<int, string> m in i.meta)
                        w.WriteLine(Line("M", id, m.Key, m.Value));
                }
                foreach (int id in ids)
                {
                    foreach (OrgItem c in byId[id].items)
                        w.WriteLine(Line("L", id, c.ID));
                }
            }
            if (File.Exists(path))
                File.Replace(tmp, path, null);
            else
                File.Move(tmp, path);
        }

        private static void Escape(StringBuilder sb, string s)
        {
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default: sb.Append(c); break;
                }
            }
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    c = s[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        #endregion

        #region events (raised by OrgItem once the lock is released)

        internal void RaiseAdded(OrgItem child, OrgItem parent)
        {
            orgItemAdded?.Invoke(this, new OrgParentItemEventArgs(child, parent));
        }

        internal void RaiseInserted(OrgItem parent, OrgItem child, int pos)
        {
            orgItemInserted?.Invoke(parent, child, pos);
        }

        internal void RaiseRemoved(OrgItem child, OrgItem parent)
        {
            orgItemRemoved?.Invoke(this, new OrgParentItemEventArgs(child, parent));
        }

        internal void RaiseDeleted(OrgItem item)
        {
            orgItemDeleted?.Invoke(this, new OrgItemEventArgs(item));
        }

        internal void RaisePropertiesChanged(OrgItem item)
        {
            orgItemPropertiesChanged?.Invoke(this, new OrgItemEventArgs(item));
        }

        internal void RaiseDataChanged(OrgItem item)
        {
            orgItemDataChanged?.Invoke(this, new OrgItemEventArgs(item));
        }

        #endregion
    }
}
