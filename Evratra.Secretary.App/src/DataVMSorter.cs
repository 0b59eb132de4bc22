/*
 * Orders DataVM items by one of four keys chosen at construction, breaking ties on ColumnA and
 * ColumnB with a natural string comparer. Descending order is produced by swapping the two
 * arguments before any comparison, so every key and tie-breaker reverses together. Compare writes
 * its working values into instance fields rather than locals, overwriting them on every call.
 * Dispose releases the shared string comparer.
 */
using System;
using System.Collections.Generic;
using Evratra.Secretary.Common;
using Evratra.Secretary.Search;
using Evratra.Secretary.Common.Utils;

namespace Evratra.Secretary.App
{
    public class DataVMSorter : IComparer<object>, IDisposable
    {
        NaturalComparer naturalComparer = new NaturalComparer();

        /// <summary>
        /// These are scratch values, each written in a comparison branch before it is read, so
        /// nothing carries from one Compare call to the next.
        /// </summary>
        int relevance1 = 0;
        int relevance2 = 0;

        string title1 = "";
        System.DateTime date1 = new System.DateTime();
        string title2 = "";
        System.DateTime date2 = new System.DateTime();

        bool ascending = true;
        /// <summary>
        /// Can be changed after construction, and the next Compare call honours it.
        /// </summary>
        public bool Ascending
        {
            get { return this.ascending; }
            set { this.ascending = value; }
        }

        ComparisonType comparison;
        /// <summary>
        /// Read-only: the key is fixed by the constructor, so using a different sort key means
        /// building a new sorter.
        /// </summary>
        public ComparisonType Comparison
        {
            get { return this.comparison; }
        }
        public enum ComparisonType
        {
            Relevance, Title, Folder, Date
        }
        /// <param name="ascending">Determines if the comparition x>y will be x>y or x<y</param>
        public DataVMSorter(ComparisonType type, bool ascending)
        {
            this.ascending = ascending;
            this.comparison = type;
        }
        #region IComparer<object> Members
        /// <summary>
        /// Returns negative, zero or positive in the usual IComparer sense, after any descending
        /// swap. Example with Relevance and ascending order: x has 3 and y has 7, so 3.CompareTo(7)
        /// is negative and x sorts first. With ascending false the arguments swap, the result turns
        /// positive and x sorts after y.
        /// </summary>
        public int Compare(object x, object y)
        {
            // Swapping the arguments, rather than negating the result, reverses every key and
            // tie-breaker at once, including the natural string comparisons.
            if (!this.ascending)
            {
                object temp = x;
                x = y;
                y = temp;
            }

            if (x is DataVM == false || y is DataVM == false)
                return 1;
            DataVM xItem = (DataVM)x;
            DataVM yItem = (DataVM)y;

            int result;
            
            switch (this.comparison)
            {
                case ComparisonType.Relevance:
                    this.relevance1 = xItem.Relevance;
                    this.relevance2 = yItem.Relevance;
                    result = this.relevance1.CompareTo(this.relevance2);
                    if (result != 0)
                        return result;
                    // Equal relevance falls back to ColumnA and then to ColumnB, the same as the
                    // Title order.
                    title1 = xItem.ColumnA;
                    title2 = yItem.ColumnA;
                    result = this.naturalComparer.Compare(title1, title2);
                    if (result != 0)
                        return result;
                    title1 = xItem.ColumnB;
                    title2 = yItem.ColumnB;
                    return this.naturalComparer.Compare(title1, title2);

                case ComparisonType.Title:
                    title1 = xItem.ColumnA;
                    title2 = yItem.ColumnA;
                    result = this.naturalComparer.Compare(title1, title2);
                    if (result != 0)
                        return result;
                    title1 = xItem.ColumnB;
                    title2 = yItem.ColumnB;
                    return this.naturalComparer.Compare(title1, title2);

                // Folder order uses ColumnB as the primary key and ColumnA only to break ties,
                // which is the reverse of Title.
                case ComparisonType.Folder:
                    title1 = xItem.ColumnB;
                    title2 = yItem.ColumnB;
                    result = this.naturalComparer.Compare(title1, title2);
                    if (result != 0)
                        return result;
                    title1 = xItem.ColumnA;
                    title2 = yItem.ColumnA;
                    return this.naturalComparer.Compare(title1, title2);

                // An item that is not a file, folder or mail gets the earliest date.
                case ComparisonType.Date:
                    object xDomainItem = xItem.DomainItem;
                    object yDomainItem = yItem.DomainItem;
                    // Both dates start at DateTime's default on each call, so the value left in
                    // these fields by the previous pair never carries over.
                    this.date1 = this.date2 = new System.DateTime();
                    if (xDomainItem is LFile)
                        this.date1 = ((LFile)xDomainItem).LastModified;
                    if (xDomainItem is LFolder)
                        this.date1 = ((LFolder)xDomainItem).LastModified;
                    if (xDomainItem is LMail)
                        this.date1 = ((LMail)xDomainItem).SentOn;

                    if (yDomainItem is LFile)
                        this.date2 = ((LFile)yDomainItem).LastModified;
                    if (yDomainItem is LFolder)
                        this.date2 = ((LFolder)yDomainItem).LastModified;
                    if (yDomainItem is LMail)
                        this.date2 = ((LMail)yDomainItem).SentOn;

                    // Example: a file last modified before a mail was sent compares negative
                    // against it, so the file comes first when ascending. Equal dates fall through
                    // to the title tie-breaks.
                    result = this.date1.CompareTo(this.date2);
                    if (result != 0)
                        return result;
                    title1 = xItem.ColumnA;
                    title2 = yItem.ColumnA;
                    result = this.naturalComparer.Compare(title1, title2);
                    if (result != 0)
                        return result;
                    title1 = xItem.ColumnB;
                    title2 = yItem.ColumnB;
                    return this.naturalComparer.Compare(title1, title2);

                default:
                    return 0;
            }
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Call this only when no further Compare calls will be made, because every string
        /// tie-break uses this comparer.
        /// </summary>
        public void Dispose()
        {
            this.naturalComparer.Dispose();
        }

        #endregion
    }
}
