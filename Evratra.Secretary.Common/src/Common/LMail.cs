namespace Evratra.Secretary.Common
{
    using System;

    /// <summary>
    /// A mail as the program's panes hold it. InternalPath is either the cached .msg file or an
    /// Outlook link "ddoutlook://entryId!!!storeId"; setting a link also sets EntryID and StoreID,
    /// so that a mail dragged in from Outlook can be opened again.
    /// </summary>
    [Serializable]
    public class LMail
    {
        public const string OutlookLink = "ddoutlook://";
        private const string LinkSeparator = "!!!";

        private string internalPath = "";

        public LMail()
        {
            Subject = FolderPath = SenderName = SenderEmail = To = CC = Attachments = "";
            StoreID = EntryID = OutlookID = "";
        }

        public string InternalPath
        {
            get { return internalPath; }
            set
            {
                internalPath = value ?? "";
                if (internalPath.StartsWith(OutlookLink, StringComparison.OrdinalIgnoreCase))
                {
                    string link = internalPath.Substring(OutlookLink.Length);
                    int i = link.IndexOf(LinkSeparator, StringComparison.Ordinal);
                    EntryID = i < 0 ? link : link.Substring(0, i);
                    StoreID = i < 0 ? "" : link.Substring(i + LinkSeparator.Length);
                }
            }
        }

        public string Subject { get; set; }
        public string FolderPath { get; set; }
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string Attachments { get; set; }
        public string StoreID { get; set; }
        public string EntryID { get; set; }
        public string OutlookID { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime ReceivedOn { get; set; }

        /// <summary>
        /// The mail as an Outlook link, from which the Outlook access reads its body when no
        /// cached file is at hand.
        /// </summary>
        public string GetString()
        {
            return OutlookLink + EntryID + LinkSeparator + StoreID;
        }

        public override string ToString()
        {
            return Subject;
        }
    }
}
