namespace Evratra.Secretary.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// A file as the program's panes hold it. Two LFiles are the same document when their paths
    /// match, ignoring case as Windows does. Serialisable, so kept tabs survive a restart.
    /// </summary>
    [Serializable]
    public class LFile
    {
        private readonly string path;
        private readonly DateTime lastModified;

        public LFile(string path)
        {
            this.path = path;
            try
            {
                lastModified = File.GetLastWriteTime(path);
            }
            catch
            {
                lastModified = DateTime.MinValue;
            }
        }

        public string Path
        {
            get { return path; }
        }

        public string Name
        {
            get { return DomainPath.NameOf(path); }
        }

        public string ParentPath
        {
            get { return DomainPath.ParentOf(path); }
        }

        public DateTime LastModified
        {
            get { return lastModified; }
        }

        /// <summary>
        /// Read afresh on each call, so Exists and Length are current; null for a path that is not valid.
        /// </summary>
        public FileInfo FileInfo
        {
            get
            {
                try
                {
                    return new FileInfo(path);
                }
                catch
                {
                    return null;
                }
            }
        }

        public bool IsShortcut
        {
            get { return path != null && path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase); }
        }

        public override bool Equals(object obj)
        {
            LFile other = obj as LFile;
            return other != null && string.Equals(path, other.path, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return path == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(path);
        }

        public override string ToString()
        {
            return path;
        }
    }

    /// <summary>
    /// Name and parent of a Windows path, split on either separator so that it reads the same
    /// on any system. A drive root ("C:\") is its own name and has no parent.
    /// </summary>
    internal static class DomainPath
    {
        private static readonly char[] Separators = new char[] { '\\', '/' };

        private static bool IsRoot(string path)
        {
            return path.Length <= 3 && path.Length >= 2 && path[1] == ':' && path.TrimEnd(Separators).Length == 2;
        }

        public static string NameOf(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            if (IsRoot(path)) return path.Length == 2 ? path + "\\" : path;
            string p = path.TrimEnd(Separators);
            return p.Substring(p.LastIndexOfAny(Separators) + 1);
        }

        public static string ParentOf(string path)
        {
            if (string.IsNullOrEmpty(path) || IsRoot(path)) return "";
            string p = path.TrimEnd(Separators);
            int i = p.LastIndexOfAny(Separators);
            if (i < 0) return "";
            string parent = p.Substring(0, i);
            return (parent.Length == 2 && parent[1] == ':') ? parent + "\\" : parent;
        }
    }
}
