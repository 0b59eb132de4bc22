// Stand-in for the maker's indexing service (Evratra.Secretary.IndexingService), a separate Windows service that
// indexes the user's files, folders and Outlook mail and answers the program's searches. It can't be had here, so
// this keeps a small Lucene.Net index in memory of the files and folders under the folders named in the setting
// EVRATRA_INDEXED_FOLDERS (an environment variable, separated like PATH; the user's Documents folder when unset).
// Each search first brings the index up to date with the disk, then matches phrases against names and text
// contents; every hit carries Lucene's score as its relevance. It holds no mail: there is no Outlook store here.
namespace Evratra.Secretary.IndexingService
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;
    using Lucene.Net.Analysis;
    using Lucene.Net.Analysis.Standard;
    using Lucene.Net.Analysis.TokenAttributes;
    using Lucene.Net.Analysis.Util;
    using Lucene.Net.Documents;
    using Lucene.Net.Index;
    using Lucene.Net.Search;
    using Lucene.Net.Store;
    using Lucene.Net.Util;

    /// <summary>
    /// One hit of a search: a file or folder, and how well it matched.
    /// </summary>
    public class IndexHit
    {
        public IndexHit(string path, bool isFolder, float relevance)
        {
            Path = path;
            IsFolder = isFolder;
            Relevance = relevance;
        }

        public string Path { get; private set; }
        public bool IsFolder { get; private set; }
        public float Relevance { get; private set; }
    }

    public static class IndexServer
    {
        public const string FoldersSetting = "EVRATRA_INDEXED_FOLDERS";

        private const long MaxTextBytes = 4 * 1024 * 1024;
        private static readonly object sync = new object();
        private static readonly Analyzer analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48, CharArraySet.Empty);
        private static readonly IndexWriter writer =
            new IndexWriter(new RAMDirectory(), new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer));
        // path -> stamp (write time and length) of what the index holds for it
        private static readonly Dictionary<string, long> stamps = new Dictionary<string, long>();
        private static volatile int totalItems, totalIndexed;

        public static bool IsRunning()
        {
            foreach (string folder in Folders())
                if (System.IO.Directory.Exists(folder))
                    return true;
            return false;
        }

        public static int GetTotalIndexed()
        {
            return totalIndexed;
        }

        public static int GetTotalItems()
        {
            return totalItems;
        }

        /// <summary>
        /// Files and folders holding every phrase, each in its name or its text (a phrase is its words in a row,
        /// case and punctuation aside). With similar, those holding a word like one of the phrases' words
        /// instead, less the exact hits. Best first.
        /// </summary>
        public static IList<IndexHit> Search(IList<string> phrases, bool similar)
        {
            BooleanQuery exact = new BooleanQuery();
            BooleanQuery loose = new BooleanQuery();
            foreach (string phrase in phrases)
            {
                BooleanQuery either = new BooleanQuery();
                foreach (string field in new[] { "name", "content" })
                {
                    PhraseQuery pq = new PhraseQuery();
                    foreach (string word in Words(phrase))
                    {
                        pq.Add(new Term(field, word));
                        loose.Add(new FuzzyQuery(new Term(field, word)), Occur.SHOULD);
                    }
                    if (field == "name")
                        pq.Boost = 2f;
                    either.Add(pq, Occur.SHOULD);
                }
                exact.Add(either, Occur.MUST);
            }
            loose.Add(exact, Occur.MUST_NOT);

            List<IndexHit> hits = new List<IndexHit>();
            if (phrases.Count == 0)
                return hits;
            lock (sync)
            {
                Update();
                using (DirectoryReader reader = DirectoryReader.Open(writer, true))
                {
                    IndexSearcher searcher = new IndexSearcher(reader);
                    TopDocs top = searcher.Search(similar ? loose : exact, Math.Max(1, reader.MaxDoc));
                    foreach (ScoreDoc sd in top.ScoreDocs)
                    {
                        Document doc = searcher.Doc(sd.Doc);
                        hits.Add(new IndexHit(doc.Get("path"), doc.Get("kind") == "folder", sd.Score));
                    }
                }
            }
            return hits;
        }

        private static IEnumerable<string> Folders()
        {
            string setting = Environment.GetEnvironmentVariable(FoldersSetting);
            if (string.IsNullOrEmpty(setting))
                return new[] { Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) };
            return setting.Split(new[] { System.IO.Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static List<string> Words(string text)
        {
            List<string> words = new List<string>();
            using (TokenStream ts = analyzer.GetTokenStream("content", new StringReader(text)))
            {
                ICharTermAttribute term = ts.AddAttribute<ICharTermAttribute>();
                ts.Reset();
                while (ts.IncrementToken())
                    words.Add(term.ToString());
                ts.End();
            }
            return words;
        }

        /// <summary>
        /// Walks the folders, (re)indexes what is new or changed and drops what is gone.
        /// </summary>
        private static void Update()
        {
            List<FileSystemInfo> entries = new List<FileSystemInfo>();
            Stack<DirectoryInfo> todo = new Stack<DirectoryInfo>();
            foreach (string folder in Folders())
                if (System.IO.Directory.Exists(folder))
                    todo.Push(new DirectoryInfo(folder));
            while (todo.Count > 0)
            {
                try
                {
                    foreach (FileSystemInfo fsi in todo.Pop().EnumerateFileSystemInfos())
                    {
                        entries.Add(fsi);
                        if (fsi is DirectoryInfo)
                            todo.Push((DirectoryInfo)fsi);
                    }
                }
                catch (Exception) { } // unreadable folder
            }

            HashSet<string> seen = new HashSet<string>();
            List<FileSystemInfo> changed = new List<FileSystemInfo>();
            foreach (FileSystemInfo fsi in entries)
            {
                long stamp;
                seen.Add(fsi.FullName);
                if (!stamps.TryGetValue(fsi.FullName, out stamp) || stamp != Stamp(fsi))
                    changed.Add(fsi);
            }
            totalItems = entries.Count;
            totalIndexed = entries.Count - changed.Count;

            foreach (FileSystemInfo fsi in changed)
            {
                Document doc = new Document();
                doc.Add(new StringField("path", fsi.FullName, Field.Store.YES));
                doc.Add(new StringField("kind", fsi is DirectoryInfo ? "folder" : "file", Field.Store.YES));
                doc.Add(new TextField("name", Regex.Replace(fsi.Name, @"[^\p{L}\p{N}]+", " "), Field.Store.NO));
                if (fsi is FileInfo)
                    doc.Add(new TextField("content", ReadText((FileInfo)fsi), Field.Store.NO));
                writer.UpdateDocument(new Term("path", fsi.FullName), doc);
                stamps[fsi.FullName] = Stamp(fsi);
                totalIndexed++;
            }

            foreach (string gone in new List<string>(stamps.Keys))
            {
                if (seen.Contains(gone))
                    continue;
                writer.DeleteDocuments(new Term("path", gone));
                stamps.Remove(gone);
            }
        }

        private static long Stamp(FileSystemInfo fsi)
        {
            fsi.Refresh();
            return fsi.LastWriteTimeUtc.Ticks ^ (fsi is FileInfo && fsi.Exists ? ((FileInfo)fsi).Length << 40 : 0);
        }

        /// <summary>
        /// The text of a plain-text file; nothing for a binary one (a NUL byte near the start) or a large one.
        /// </summary>
        private static string ReadText(FileInfo file)
        {
            try
            {
                if (file.Length > MaxTextBytes)
                    return "";
                byte[] head = new byte[4096];
                using (FileStream fs = file.OpenRead())
                {
                    int n = fs.Read(head, 0, head.Length);
                    if (Array.IndexOf(head, (byte)0, 0, n) >= 0)
                        return "";
                    fs.Position = 0;
                    using (StreamReader sr = new StreamReader(fs, true))
                        return sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
