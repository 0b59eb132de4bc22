namespace Evratra.Secretary.Common
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Hands out one shared watcher per drive: the watcher of a path's root, with its
    /// subfolders, so that the creation, deletion or renaming of the path itself, of anything in
    /// it, or of any folder above it reaches whoever watches it. Callers filter the events by
    /// their own path and attach their handlers once per watcher. Null when the drive cannot be watched.
    /// </summary>
    public static class FSWatcherFactory
    {
        private static readonly Dictionary<string, FileSystemWatcher> watchers = new Dictionary<string, FileSystemWatcher>(System.StringComparer.OrdinalIgnoreCase);

        public static FileSystemWatcher GetWatcher(string path)
        {
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(path));
                lock (watchers)
                {
                    FileSystemWatcher watcher;
                    if (!watchers.TryGetValue(root, out watcher))
                    {
                        watcher = new FileSystemWatcher(root);
                        watcher.IncludeSubdirectories = true;
                        watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
                        watcher.InternalBufferSize = 64 * 1024;
                        watchers.Add(root, watcher);
                    }
                    return watcher;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
