namespace Evratra.Secretary.Common
{
    using System;
    using System.Globalization;

    /// <summary>
    /// The organiser's data string of a file: "FILE:" and its path.
    /// </summary>
    public class DataMapFile
    {
        public const string Prefix = "FILE:";

        public DataMapFile(string path)
        {
            Data = Prefix + path;
        }

        public string Data { get; private set; }
    }

    /// <summary>
    /// The organiser's data string of a folder: "FOLDER:" and its path (the panes tell folders by "FOLDER").
    /// </summary>
    public class DataMapFolder
    {
        public const string Prefix = "FOLDER:";

        public DataMapFolder(string path)
        {
            Data = Prefix + path;
        }

        public string Data { get; private set; }
    }

    /// <summary>
    /// The organiser's data string of a group: "GROUP:", its id, ":" and its name. The id makes it
    /// unique, so two groups may share a name. Setting Data parses it; setting Name rebuilds it.
    /// </summary>
    public class DataMapGroup
    {
        public const string Prefix = "GROUP:";

        private string name = "";
        private int id = -1;

        public DataMapGroup()
        {
        }

        public DataMapGroup(string name, int id)
        {
            this.name = name ?? "";
            this.id = id;
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Data
        {
            get { return Prefix + id.ToString(CultureInfo.InvariantCulture) + ":" + name; }
            set
            {
                string data = value ?? "";
                int colon = data.IndexOf(':', Prefix.Length < data.Length ? Prefix.Length : data.Length);
                int parsed;
                if (IsGroupData(data) && colon > 0
                    && int.TryParse(data.Substring(Prefix.Length, colon - Prefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                {
                    id = parsed;
                    name = data.Substring(colon + 1);
                }
                else
                {
                    id = -1;
                    name = data;
                }
            }
        }

        public static bool IsGroupData(string data)
        {
            return data != null && data.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
