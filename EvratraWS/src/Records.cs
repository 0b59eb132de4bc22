using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Evratra.Secretary.EvratraMonitor.Service
{
    /// <summary>
    /// One place a followed file or folder was seen at, and when.
    /// </summary>
    class Track
    {
        public string Path;
        public DateTime Time;
    }

    /// <summary>
    /// A followed file or folder: its id, as the organiser stores it, its status and its tracks, oldest first.
    /// </summary>
    class Entry
    {
        public const int Ok = 0;
        public const int Lost = 1;

        public int ID;
        public int Status;
        public List<Track> Tracks = new List<Track>();
    }

    /// <summary>
    /// The service's entries, written to their file at every change (the service never saves on stop). Ids are never
    /// reused, across restarts and clearing too, since the organiser keeps them. Safe from any thread.
    /// </summary>
    class Records
    {
        private readonly object sync = new object();
        private readonly string file;
        private readonly Dictionary<int, Entry> entries = new Dictionary<int, Entry>();
        private int nextID = 1;

        public Records(string file)
        {
            this.file = file;
            if (File.Exists(file))
            {
                Load();
            }
        }

        /// <summary>
        /// Follows the file or folder at the path from now on; throws on an empty or invalid path.
        /// </summary>
        public int CreateEntry(string path)
        {
            path = Normalize(path);
            lock (sync)
            {
                Entry entry = new Entry { ID = nextID++ };
                entry.Status = File.Exists(path) || Directory.Exists(path) ? Entry.Ok : Entry.Lost;
                entry.Tracks.Add(new Track { Path = path, Time = DateTime.Now });
                entries[entry.ID] = entry;
                Save();
                return entry.ID;
            }
        }

        public void Remove(int id)
        {
            lock (sync)
            {
                if (entries.Remove(id))
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// Throws on an unknown id.
        /// </summary>
        public Entry GetEntry(int id)
        {
            lock (sync)
            {
                return entries[id];
            }
        }

        /// <summary>
        /// The entry's current place; null for an unknown id.
        /// </summary>
        public Track GetLastTrack(int id)
        {
            lock (sync)
            {
                Entry entry;
                return entries.TryGetValue(id, out entry) ? Last(entry) : null;
            }
        }

        public List<Track> GetTracks(int id)
        {
            lock (sync)
            {
                return new List<Track>(entries[id].Tracks);
            }
        }

        /// <summary>
        /// Drops the history but keeps the current place, so the entry is still followed.
        /// </summary>
        public void ClearTracks(int id)
        {
            lock (sync)
            {
                List<Track> tracks = entries[id].Tracks;
                if (tracks.Count > 1)
                {
                    tracks.RemoveRange(0, tracks.Count - 1);
                    Save();
                }
            }
        }

        public IEnumerable<Entry> GetAllEntries()
        {
            lock (sync)
            {
                List<Entry> copy = new List<Entry>();
                foreach (Entry entry in entries.Values)
                {
                    copy.Add(new Entry { ID = entry.ID, Status = entry.Status, Tracks = new List<Track>(entry.Tracks) });
                }
                return copy;
            }
        }

        public void ClearAllEntries()
        {
            lock (sync)
            {
                entries.Clear();
                Save();
            }
        }

        /// <summary>
        /// A file or folder moved from oldPath to newPath: every entry at oldPath, or below it, gets a new track.
        /// </summary>
        public void Moved(string oldPath, string newPath)
        {
            lock (sync)
            {
                bool changed = false;
                foreach (Entry entry in entries.Values)
                {
                    string path = Last(entry).Path;
                    if (IsAtOrBelow(path, oldPath))
                    {
                        entry.Tracks.Add(new Track { Path = newPath + path.Substring(oldPath.Length), Time = DateTime.Now });
                        entry.Status = Entry.Ok;
                        changed = true;
                    }
                }
                if (changed)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// Sets the status of the entries at the path (and below it, when below is true); whether there were any.
        /// </summary>
        public bool SetStatus(string path, bool below, int status)
        {
            lock (sync)
            {
                bool found = false;
                bool changed = false;
                foreach (Entry entry in entries.Values)
                {
                    string current = Last(entry).Path;
                    if (below ? IsAtOrBelow(current, path) : string.Equals(current, path, StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        changed |= entry.Status != status;
                        entry.Status = status;
                    }
                }
                if (changed)
                {
                    Save();
                }
                return found;
            }
        }

        public static string Normalize(string path)
        {
            path = System.IO.Path.GetFullPath(path);
            string root = System.IO.Path.GetPathRoot(path);
            return path.Length > root.Length ? path.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) : path;
        }

        private static bool IsAtOrBelow(string path, string folder)
        {
            return path.StartsWith(folder, StringComparison.OrdinalIgnoreCase) &&
                (path.Length == folder.Length || path[folder.Length] == System.IO.Path.DirectorySeparatorChar);
        }

        private static Track Last(Entry entry)
        {
            return entry.Tracks.Count > 0 ? entry.Tracks[entry.Tracks.Count - 1] : null;
        }

        private void Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            nextID = int.Parse(doc.DocumentElement.GetAttribute("NextID"));
            foreach (XmlElement e in doc.DocumentElement.ChildNodes)
            {
                Entry entry = new Entry { ID = int.Parse(e.GetAttribute("ID")), Status = int.Parse(e.GetAttribute("Status")) };
                foreach (XmlElement t in e.ChildNodes)
                {
                    entry.Tracks.Add(new Track { Path = t.GetAttribute("Path"), Time = XmlConvert.ToDateTime(t.GetAttribute("Time"), XmlDateTimeSerializationMode.RoundtripKind) });
                }
                entries[entry.ID] = entry;
            }
        }

        /// <summary>
        /// Writes a new file beside the old one, then replaces it, so a crash leaves one whole file.
        /// </summary>
        private void Save()
        {
            string temp = file + ".new";
            using (XmlWriter w = XmlWriter.Create(temp, new XmlWriterSettings { Indent = true }))
            {
                w.WriteStartElement("Records");
                w.WriteAttributeString("NextID", nextID.ToString());
                foreach (Entry entry in entries.Values)
                {
                    w.WriteStartElement("Entry");
                    w.WriteAttributeString("ID", entry.ID.ToString());
                    w.WriteAttributeString("Status", entry.Status.ToString());
                    foreach (Track track in entry.Tracks)
                    {
                        w.WriteStartElement("Track");
                        w.WriteAttributeString("Path", track.Path);
                        w.WriteAttributeString("Time", XmlConvert.ToString(track.Time, XmlDateTimeSerializationMode.RoundtripKind));
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            if (File.Exists(file))
            {
                File.Replace(temp, file, null);
            }
            else
            {
                File.Move(temp, file);
            }
        }
    }
}
