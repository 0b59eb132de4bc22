// Stand-in for Evratra.Secretary.UniView.UniViewer, the maker's document viewer engine (a Windows Forms control that
// converts and shows many document kinds), which can't be had here. This one shows plain text, rich text (.rtf) and
// HTML (as its text) in a read-only RichTextBox, and really finds and counts the words in what it shows; other files
// show empty. Its methods may be called from any thread: what the control shows is set on its own thread.
namespace Evratra.Secretary.UniView
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    public delegate void SearchOutChanged(object sender, EventArgs e);

    public class UniViewer : Control
    {
        private readonly RichTextBox box = new RichTextBox();
        private readonly object sync = new object();
        // what is shown: the plain text (line ends "\n", as the box counts them), or rich text whose text the box gives
        private string text = "";
        private string rtf;
        private string word = "";
        private List<int> found = new List<int>();

        public UniViewer()
        {
            box.ReadOnly = true;
            box.HideSelection = false;
            box.BorderStyle = BorderStyle.None;
            box.BackColor = SystemColors.Window;
            box.Dock = DockStyle.Fill;
            Controls.Add(box);
        }

        public event SearchOutChanged SearchOutChanged;

        /// <summary>The match shown, counted from 1; 0 when there is none.</summary>
        public int SearchIndex { get; private set; }

        /// <summary>The number of matches of the word searched; -1 while searching.</summary>
        public int SearchCount { get; private set; }

        /// <summary>The folder for converted documents. This viewer converts nothing, so it keeps nothing there.</summary>
        public void SetCache(string dir)
        {
        }

        /// <summary>What is shown is text already: no document needs converting before it can be searched.</summary>
        public bool IsConversionNeeded()
        {
            return false;
        }

        public void LoadEmpty()
        {
            Display("", null);
        }

        public void LoadHtml(string html)
        {
            Display(HtmlToText(html), null);
        }

        public void LoadFile(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".rtf")
            {
                Display(null, File.ReadAllText(path));
            }
            else if (ext == ".htm" || ext == ".html")
            {
                Display(HtmlToText(File.ReadAllText(path)), null);
            }
            else
            {
                Display(IsText(path) ? File.ReadAllText(path) : "", null);
            }
        }

        /// <summary>Shows the next match of the word; a new word starts at its first match, "" clears the search.</summary>
        public void FindNext(string w)
        {
            Find(w ?? "", 1);
        }

        /// <summary>Shows the match before; a new word starts at its last match.</summary>
        public void FindPrevious(string w)
        {
            Find(w ?? "", -1);
        }

        private void Find(string w, int step)
        {
            int start = 0, length = 0;
            lock (sync)
            {
                if (w != word)
                {
                    SearchCount = -1;
                    word = w;
                    found = new List<int>();
                    for (int i = w.Length == 0 ? -1 : text.IndexOf(w, StringComparison.OrdinalIgnoreCase); i >= 0;
                        i = text.IndexOf(w, i + w.Length, StringComparison.OrdinalIgnoreCase))
                    {
                        found.Add(i);
                    }
                    SearchIndex = found.Count == 0 ? 0 : step > 0 ? 1 : found.Count;
                }
                else if (found.Count > 0)
                {
                    SearchIndex = (SearchIndex - 1 + step + found.Count) % found.Count + 1;
                }
                SearchCount = found.Count;
                if (SearchIndex > 0)
                {
                    start = found[SearchIndex - 1];
                    length = w.Length;
                }
            }
            OnUi(() =>
            {
                box.Select(start, length);
                box.ScrollToCaret();
            });
            SearchOutChanged handler = SearchOutChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Display(string plain, string rich)
        {
            lock (sync)
            {
                text = plain == null ? "" : plain.Replace("\r\n", "\n").Replace('\r', '\n');
                rtf = rich;
                word = "";
                found = new List<int>();
                SearchIndex = 0;
                SearchCount = 0;
            }
            OnUi(Apply);
        }

        private void Apply()
        {
            lock (sync)
            {
                if (rtf != null)
                {
                    box.Rtf = rtf;
                    text = box.Text;
                }
                else
                {
                    box.Text = text;
                }
            }
        }

        /// <summary>Runs on the control's thread once it has a window; until then, OnHandleCreated shows the content.</summary>
        private void OnUi(MethodInvoker a)
        {
            try
            {
                if (IsHandleCreated)
                {
                    BeginInvoke(a);
                }
            }
            catch (InvalidOperationException)
            {
                // the window is going away
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Apply();
        }

        /// <summary>A file is read as text unless its start holds a null byte outside a UTF-16 byte-order mark.</summary>
        private static bool IsText(string path)
        {
            byte[] head = new byte[4096];
            int n;
            using (FileStream fs = File.OpenRead(path))
            {
                n = fs.Read(head, 0, head.Length);
            }
            if (n >= 2 && ((head[0] == 0xFF && head[1] == 0xFE) || (head[0] == 0xFE && head[1] == 0xFF)))
            {
                return true;
            }
            return Array.IndexOf(head, (byte)0, 0, n) < 0;
        }

        private static string HtmlToText(string html)
        {
            const RegexOptions o = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            string s = Regex.Replace(html ?? "", @"<(script|style|head)\b.*?</\1\s*>", "", o);
            s = Regex.Replace(s, @"<pre\b.*?</pre\s*>", m => m.Value.Replace("\n", "<br>"), o);
            s = Regex.Replace(s, @"\s+", " ");
            s = Regex.Replace(s, @"<(br|/p|/pre|/div|/tr|/li|/h[1-6])\b[^>]*>", "\n", o);
            s = Regex.Replace(s, @"<[^>]*>", "");
            return WebUtility.HtmlDecode(s);
        }
    }
}
