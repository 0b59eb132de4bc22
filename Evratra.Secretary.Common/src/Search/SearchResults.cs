namespace Evratra.Secretary.Search
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Evratra.Secretary.Common;

    /// <summary>
    /// A found item (LFile, LFolder or LMail) and its relevance, as DataVM takes it: 0 for the best of its
    /// search, up to 100 for the least relevant.
    /// </summary>
    public class SearchHit
    {
        public SearchHit(object item, int relevance)
        {
            Item = item;
            Relevance = relevance;
        }

        public object Item { get; private set; }
        public int Relevance { get; private set; }
    }

    public class SearchResultTreeNode
    {
        public SearchResultTreeNode(string name)
        {
            Name = name;
            Groups = new Dictionary<string, SearchResultTreeNode>();
            Items = new List<SearchHit>();
        }

        public string Name { get; private set; }
        public IDictionary<string, SearchResultTreeNode> Groups { get; private set; }
        public IList<SearchHit> Items { get; private set; }
    }

    /// <summary>
    /// The results of one run, classified under every type: Root.Groups[type] for each name in Types, and
    /// under each type the subgroups "Exact" (the hits), "Filtered" (the hits that pass the detailed filters)
    /// and "Similar" (filled by FetchSimilar).
    /// </summary>
    public class SearchResults
    {
        public const string Exact = "Exact";
        public const string Filtered = "Filtered";
        public const string Similar = "Similar";
        public static readonly string[] Types =
            { "All", "Documents", "Email", "Pictures", "Music", "Videos", "Folders", "Unclassified" };

        private static readonly Dictionary<string, string> kinds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static SearchResults()
        {
            Kind("Documents", "doc docx docm dot dotx rtf txt pdf odt ods odp xls xlsx xlsm csv ppt pptx pps ppsx htm html xml xps wpd wps md log");
            Kind("Pictures", "jpg jpeg png gif bmp tif tiff ico svg webp heic raw psd");
            Kind("Music", "mp3 wav wma flac ogg m4a aac mid midi aif aiff");
            Kind("Videos", "mp4 avi mkv wmv mov mpg mpeg flv webm m4v 3gp");
        }

        private static void Kind(string type, string extensions)
        {
            foreach (string ext in extensions.Split(' '))
                kinds["." + ext] = type;
        }

        internal SearchResults(IList<SearchHit> exact, IList<SearchHit> similar, FilteringCriteriaSet filter)
        {
            Root = new SearchResultTreeNode("Results");
            foreach (string type in Types)
            {
                SearchResultTreeNode node = new SearchResultTreeNode(type);
                foreach (string group in new[] { Exact, Filtered, Similar })
                    node.Groups[group] = new SearchResultTreeNode(group);
                Root.Groups[type] = node;
            }
            foreach (SearchHit hit in exact)
            {
                Put(hit, Exact);
                if (filter.IsMetBy(hit.Item))
                    Put(hit, Filtered);
            }
            foreach (SearchHit hit in similar)
                Put(hit, Similar);
        }

        public SearchResultTreeNode Root { get; private set; }

        /// <summary>
        /// The type an item is shown under beside "All".
        /// </summary>
        internal static string TypeOf(object item)
        {
            string type;
            if (item is LFolder)
                return "Folders";
            if (item is LMail)
                return "Email";
            if (item is LFile && kinds.TryGetValue(Path.GetExtension(((LFile)item).Name), out type))
                return type;
            return "Unclassified";
        }

        private void Put(SearchHit hit, string group)
        {
            Root.Groups["All"].Groups[group].Items.Add(hit);
            Root.Groups[TypeOf(hit.Item)].Groups[group].Items.Add(hit);
        }
    }
}
