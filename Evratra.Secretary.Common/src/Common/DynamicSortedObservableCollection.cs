namespace Evratra.Secretary.Common
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// An observable list kept in the order of its Comparer as items are added with AddSorted.
    /// Without a Comparer, AddSorted appends.
    /// </summary>
    public class DynamicSortedObservableCollection<T> : ObservableCollection<T>
    {
        public IComparer<T> Comparer { get; set; }

        /// <summary>
        /// Inserts by binary search after any equal items, so equal items keep the order they came in.
        /// </summary>
        public void AddSorted(T item)
        {
            IComparer<T> comparer = Comparer;
            if (comparer == null)
            {
                Add(item);
                return;
            }
            int lo = 0, hi = Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (comparer.Compare(this[mid], item) <= 0)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            InsertItem(lo, item);
        }
    }
}
