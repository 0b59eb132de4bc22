namespace Evratra.Secretary.Search
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Evratra.Secretary.Common;

    /// <summary>
    /// One detailed filter on a found item (an LFile, LFolder or LMail).
    /// </summary>
    public class DetailedFilterCriteria
    {
        private readonly Func<object, bool> test;

        internal DetailedFilterCriteria(Func<object, bool> test)
        {
            this.test = test;
        }

        public bool IsMetBy(object item)
        {
            return test(item);
        }
    }

    /// <summary>
    /// The detailed filters of the search pane: an item passes when it meets every one.
    /// </summary>
    public class FilteringCriteriaSet : IEnumerable<DetailedFilterCriteria>
    {
        private readonly List<DetailedFilterCriteria> list = new List<DetailedFilterCriteria>();

        public int Count
        {
            get { return list.Count; }
        }

        public void Add(DetailedFilterCriteria criteria)
        {
            list.Add(criteria);
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool IsMetBy(object item)
        {
            return list.TrueForAll(c => c.IsMetBy(item));
        }

        internal FilteringCriteriaSet Copy()
        {
            FilteringCriteriaSet copy = new FilteringCriteriaSet();
            copy.list.AddRange(list);
            return copy;
        }

        public IEnumerator<DetailedFilterCriteria> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    /// <summary>
    /// Makes the filters of the search pane's fields. Texts match when contained, case aside; dates are
    /// "dd-MM-yyyy" and take whole days (a file's modified date, a mail's sent date); sizes are in bytes.
    /// </summary>
    public static class DetailedFilterCriteriaFactory
    {
        /// <summary>
        /// The name of a file or folder.
        /// </summary>
        public static DetailedFilterCriteria CreateFileName(string name)
        {
            return new DetailedFilterCriteria(o =>
                (o is LFile && Has(((LFile)o).Name, name)) || (o is LFolder && Has(((LFolder)o).Name, name)));
        }

        /// <summary>
        /// A file's extension, with or without its dot.
        /// </summary>
        public static DetailedFilterCriteria CreateFileType(string type)
        {
            string ext = type.TrimStart('*', '.');
            return new DetailedFilterCriteria(o => o is LFile &&
                string.Equals(Path.GetExtension(((LFile)o).Name).TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase));
        }

        public static DetailedFilterCriteria CreateFileSizeFrom(int bytes)
        {
            return new DetailedFilterCriteria(o => Size(o) >= bytes);
        }

        public static DetailedFilterCriteria CreateFileSizeTo(int bytes)
        {
            return new DetailedFilterCriteria(o => Size(o) >= 0 && Size(o) <= bytes);
        }

        public static DetailedFilterCriteria CreateFileDateFrom(string ddMMyyyy)
        {
            DateTime from = Day(ddMMyyyy);
            return new DetailedFilterCriteria(o => Date(o) != null && Date(o).Value >= from);
        }

        public static DetailedFilterCriteria CreateFileDateTo(string ddMMyyyy)
        {
            DateTime to = Day(ddMMyyyy).AddDays(1);
            return new DetailedFilterCriteria(o => Date(o) != null && Date(o).Value < to);
        }

        public static DetailedFilterCriteria CreateMailSubject(string subject)
        {
            return new DetailedFilterCriteria(o => o is LMail && Has(((LMail)o).Subject, subject));
        }

        public static DetailedFilterCriteria CreateMailFrom(string from)
        {
            return new DetailedFilterCriteria(o =>
                o is LMail && (Has(((LMail)o).SenderName, from) || Has(((LMail)o).SenderEmail, from)));
        }

        public static DetailedFilterCriteria CreateMailTo(string to)
        {
            return new DetailedFilterCriteria(o => o is LMail && Has(((LMail)o).To, to));
        }

        private static bool Has(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static DateTime Day(string ddMMyyyy)
        {
            return DateTime.ParseExact(ddMMyyyy, "dd-MM-yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A file's length, or -1 for what is no file or is gone.
        /// </summary>
        private static long Size(object o)
        {
            FileInfo fi = o is LFile ? ((LFile)o).FileInfo : null;
            return fi != null && fi.Exists ? fi.Length : -1;
        }

        private static DateTime? Date(object o)
        {
            if (o is LFile)
                return ((LFile)o).LastModified;
            if (o is LFolder)
                return ((LFolder)o).LastModified;
            if (o is LMail)
                return ((LMail)o).SentOn;
            return null;
        }
    }
}
