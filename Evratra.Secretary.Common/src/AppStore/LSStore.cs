namespace Evratra.Secretary.AppStore
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    /// <summary>
    /// The program's settings store: values under HKCU\SOFTWARE\EVRATRA\SECRETARY on Windows; where there is no
    /// registry, the same keys in one plain file under the user's application-data folder.
    /// Read gives null while nothing has been stored yet, and "" for a missing value once the store exists.
    /// </summary>
    public static class LSStore
    {
        private const string RegPath = @"HKEY_CURRENT_USER\SOFTWARE\EVRATRA\SECRETARY";
        private static readonly object sync = new object();

        /// <summary>The file of the file store (not used where there is a registry).</summary>
        public static string StorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "Evratra Corporation", "Evratra Secretary", "store.txt");

        private static bool HasRegistry
        {
            get { return RuntimeInformation.IsOSPlatform(OSPlatform.Windows); }
        }

        public static string Read(string key)
        {
            if (HasRegistry)
            {
                return Registry.GetValue(RegPath, key, "") as string;
            }
            lock (sync)
            {
                Dictionary<string, string> values = Load();
                if (values == null)
                {
                    return null;
                }
                string value;
                return values.TryGetValue(key, out value) ? value : "";
            }
        }

        public static void Write(string key, string value)
        {
            if (HasRegistry)
            {
                Registry.SetValue(RegPath, key, value ?? "");
                return;
            }
            lock (sync)
            {
                Dictionary<string, string> values = Load() ?? new Dictionary<string, string>();
                values[key] = value ?? "";
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, string> pair in values)
                {
                    lines.Add(pair.Key + "=" + pair.Value.Replace("%", "%25").Replace("\r", "%0D").Replace("\n", "%0A"));
                }
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
                File.WriteAllLines(StorePath, lines);
            }
        }

        // one "key=value" line a key; "%", CR and LF in a value are written as %25, %0D and %0A
        private static Dictionary<string, string> Load()
        {
            if (!File.Exists(StorePath))
            {
                return null;
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(StorePath))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                {
                    values[line.Substring(0, i)] = Uri.UnescapeDataString(line.Substring(i + 1));
                }
            }
            return values;
        }
    }
}
