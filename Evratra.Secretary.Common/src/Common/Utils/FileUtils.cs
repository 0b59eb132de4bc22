namespace Evratra.Secretary.Common.Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    public static class FileUtils
    {
        /// <summary>
        /// The path of an existing file or folder with each part cased as it is on disk; any
        /// other path as given.
        /// </summary>
        public static string GetCorrectlyCasedFileInfo(string path)
        {
            try
            {
                if (!File.Exists(path) && !Directory.Exists(path))
                    return path;
                DirectoryInfo parent = Directory.GetParent(Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                if (parent == null)
                    return Path.GetPathRoot(Path.GetFullPath(path)).ToUpperInvariant();
                string name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                FileSystemInfo entry = parent.GetFileSystemInfos(name).FirstOrDefault();
                return Path.Combine(GetCorrectlyCasedFileInfo(parent.FullName), entry != null ? entry.Name : name);
            }
            catch
            {
                return path;
            }
        }

        /// <summary>
        /// The path itself, if it is a file or folder, then every folder and file below it.
        /// Folders that cannot be read, and links to folders, are not entered.
        /// </summary>
        public static string[] GetAllFiles(string path)
        {
            List<string> all = new List<string>();
            if (File.Exists(path))
            {
                all.Add(path);
            }
            else if (Directory.Exists(path))
            {
                all.Add(path);
                AddBelow(path, all);
            }
            return all.ToArray();
        }

        private static void AddBelow(string folder, List<string> all)
        {
            string[] entries;
            try
            {
                entries = Directory.GetFileSystemEntries(folder);
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            foreach (string entry in entries)
            {
                all.Add(entry);
                // a link to a folder is not followed: it would lead out of the tree, or round in a loop
                if (Directory.Exists(entry) && (File.GetAttributes(entry) & FileAttributes.ReparsePoint) == 0)
                    AddBelow(entry, all);
            }
        }

        /// <summary>
        /// The file extensions registered on this machine (".doc", ...), sorted: on Windows, the
        /// extension keys of HKEY_CLASSES_ROOT; elsewhere, where there is no registry, a plain list.
        /// </summary>
        public static List<string> GetAllRegisteredFileExtensions()
        {
            List<string> extensions = new List<string>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                foreach (string key in Registry.ClassesRoot.GetSubKeyNames())
                {
                    if (key.StartsWith(".", StringComparison.Ordinal))
                        extensions.Add(key.ToLowerInvariant());
                }
            }
            else
            {
                extensions.AddRange(new string[] {
                    ".avi", ".bmp", ".csv", ".doc", ".docx", ".gif", ".htm", ".html", ".jpeg", ".jpg", ".log",
                    ".mp3", ".mp4", ".msg", ".pdf", ".png", ".ppt", ".pptx", ".rtf", ".txt", ".wav", ".wma",
                    ".wmv", ".xls", ".xlsx", ".xml", ".zip" });
            }
            extensions = extensions.Distinct().ToList();
            extensions.Sort(StringComparer.Ordinal);
            return extensions;
        }
    }
}
