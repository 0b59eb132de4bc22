namespace Evratra.Secretary.Common
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Maps the domain objects (LFile, LFolder, LMail, LGroup) to the organiser's unique data
    /// strings and back, and to the path and text the tasks show.
    /// </summary>
    public static class DataMapUtils
    {
        private const string MailPrefix = "MAIL:";

        /// <summary>
        /// The unique data string of a domain object; "" for anything else.
        /// </summary>
        public static string ToData(object o)
        {
            if (o is LFile) return new DataMapFile(((LFile)o).Path).Data;
            if (o is LFolder) return new DataMapFolder(((LFolder)o).Path).Data;
            if (o is LGroup) return new DataMapGroup(((LGroup)o).Name, ((LGroup)o).ID).Data;
            if (o is LMail)
            {
                LMail m = (LMail)o;
                return MailPrefix + string.Join("|", new string[] {
                    Escape(m.InternalPath), Escape(m.EntryID), Escape(m.StoreID), Escape(m.OutlookID),
                    Escape(m.Subject), Escape(m.FolderPath), Escape(m.SenderName), Escape(m.SenderEmail),
                    Escape(m.To), Escape(m.CC), Escape(m.Attachments),
                    m.SentOn.Ticks.ToString(CultureInfo.InvariantCulture), m.ReceivedOn.Ticks.ToString(CultureInfo.InvariantCulture) });
            }
            return "";
        }

        /// <summary>
        /// The domain object a data string stands for; null when it stands for none.
        /// </summary>
        public static object ToObject(string data)
        {
            if (data == null) return null;
            if (data.StartsWith(DataMapFile.Prefix, StringComparison.OrdinalIgnoreCase))
                return new LFile(data.Substring(DataMapFile.Prefix.Length));
            if (data.StartsWith(DataMapFolder.Prefix, StringComparison.OrdinalIgnoreCase))
                return new LFolder(data.Substring(DataMapFolder.Prefix.Length));
            if (DataMapGroup.IsGroupData(data))
            {
                DataMapGroup g = new DataMapGroup();
                g.Data = data;
                return new LGroup(g.Name, g.ID);
            }
            if (data.StartsWith(MailPrefix, StringComparison.OrdinalIgnoreCase))
            {
                string[] f = data.Substring(MailPrefix.Length).Split('|');
                if (f.Length < 13) return null;
                LMail m = new LMail();
                m.InternalPath = Unescape(f[0]);
                m.EntryID = Unescape(f[1]);
                m.StoreID = Unescape(f[2]);
                m.OutlookID = Unescape(f[3]);
                m.Subject = Unescape(f[4]);
                m.FolderPath = Unescape(f[5]);
                m.SenderName = Unescape(f[6]);
                m.SenderEmail = Unescape(f[7]);
                m.To = Unescape(f[8]);
                m.CC = Unescape(f[9]);
                m.Attachments = Unescape(f[10]);
                m.SentOn = new DateTime(long.Parse(f[11], CultureInfo.InvariantCulture));
                m.ReceivedOn = new DateTime(long.Parse(f[12], CultureInfo.InvariantCulture));
                return m;
            }
            return null;
        }

        /// <summary>
        /// The path of a file or folder; "" for anything else.
        /// </summary>
        public static string ToPath(object o)
        {
            if (o is LFile) return ((LFile)o).Path ?? "";
            if (o is LFolder) return ((LFolder)o).Path ?? "";
            return "";
        }

        /// <summary>
        /// The text a progress dialog shows for an object: a name, or a mail's subject.
        /// </summary>
        public static string ToText(object o)
        {
            if (o is LFile) return ((LFile)o).Name;
            if (o is LFolder) return ((LFolder)o).Name;
            if (o is LMail) return ((LMail)o).Subject;
            if (o is LGroup) return ((LGroup)o).Name;
            return o == null ? "" : o.ToString();
        }

        private static string Escape(string s)
        {
            return Uri.EscapeDataString(s ?? "");
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s);
        }
    }
}
