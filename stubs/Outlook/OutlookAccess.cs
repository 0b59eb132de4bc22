// Stand-in for Outlook and for Evratra.Secretary.Common.OutlookAccess, the program's access to Outlook's mail store
// through COM, neither of which can be had here. There is no mail store: it finds no mail, opens none, and an
// Outlook selection is always empty. What it does for real is turn a mail's cached file or text into HTML for the
// viewer and release COM objects.
namespace Evratra.Secretary.Common
{
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;

    public static class OutlookAccess
    {
        private static readonly Outlook.Application app = new Outlook.Application();

        public static Outlook.Application App
        {
            get { return app; }
        }

        /// <summary>The mail body from the file the program cached for it: HTML as it is, anything else as text.</summary>
        public static string GetHtmlBodyCached(string internalPath)
        {
            string s = File.ReadAllText(internalPath);
            return s.IndexOf("<html", System.StringComparison.OrdinalIgnoreCase) >= 0 ? s : GetHtmlBodyFromString(s);
        }

        /// <summary>A mail's plain text as an HTML page.</summary>
        public static string GetHtmlBodyFromString(string text)
        {
            return "<html><body><pre>" + WebUtility.HtmlEncode(text ?? "") + "</pre></body></html>";
        }

        /// <summary>No mail store: no mail is found, so its body is empty.</summary>
        public static string GetMailHtmlBody(string storeId, string entryId)
        {
            return "";
        }

        /// <summary>No Outlook to show the mail in.</summary>
        public static void DisplayMail(string entryID, string storeID)
        {
        }

        /// <summary>No Outlook to show the mail's folder in.</summary>
        public static void DisplayMailFolder(string entryID, string storeID)
        {
        }

        /// <summary>Releases a COM object taken from Outlook.</summary>
        public static void NAR(object o)
        {
            if (o != null && Marshal.IsComObject(o))
            {
                Marshal.ReleaseComObject(o);
            }
        }
    }
}

// The Outlook object model names the program reaches, with no mail behind them.
namespace Outlook
{
    using System.Collections.Generic;

    public class Application
    {
        public Explorer ActiveExplorer()
        {
            return new Explorer();
        }
    }

    public class Explorer
    {
        private readonly Selection selection = new Selection();

        public Selection Selection
        {
            get { return selection; }
        }
    }

    /// <summary>The items selected in Outlook, numbered from 1.</summary>
    public class Selection
    {
        private readonly List<object> items = new List<object>();

        public int Count
        {
            get { return items.Count; }
        }

        public object Item(int index)
        {
            return items[index - 1];
        }
    }

    public class MailItem
    {
        public string EntryID { get; set; }
        public object Parent { get; set; }
    }

    public class MAPIFolder
    {
        public string StoreID { get; set; }
    }
}
