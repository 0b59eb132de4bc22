namespace Evratra.Secretary.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// A folder (or a drive root, whose name stays "C:\") as the program's panes hold it.
    /// </summary>
    [Serializable]
    public class LFolder
    {
        private readonly string path;
        private readonly DateTime lastModified;

        public LFolder(string path)
        {
            this.path = path;
            try
            {
                lastModified = Directory.GetLastWriteTime(path);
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
        /// Read afresh on each call; null for a path that is not valid.
        /// </summary>
        public DirectoryInfo DirInfo
        {
            get
            {
                try
                {
                    return new DirectoryInfo(path);
                }
                catch
                {
                    return null;
                }
            }
        }

        public override string ToString()
        {
            return path;
        }
    }
}
