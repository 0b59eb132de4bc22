using System.Collections.Generic;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Back/forward list for a pane, bound as the DataContext of its Back and Forward buttons.
    /// Adding an entry cuts off the entries ahead of the current one.
    /// </summary>
    public class HistoryVM<T> : BaseVM
    {
        private readonly List<T> entries = new List<T>();
        private int current = -1;

        public void Add(T entry)
        {
            entries.RemoveRange(current + 1, entries.Count - current - 1);
            entries.Add(entry);
            current = entries.Count - 1;
            SetEnabled();
        }

        public void Back()
        {
            if (IsBackEnabled)
            {
                current--;
                SetEnabled();
            }
        }

        public void Forward()
        {
            if (IsForwardEnabled)
            {
                current++;
                SetEnabled();
            }
        }

        /// <summary>
        /// The current entry; default(T) while there is none.
        /// </summary>
        public T GetCurrent()
        {
            return current < 0 ? default(T) : entries[current];
        }

        public bool IsBackEnabled
        {
            get { return current > 0; }
        }

        public bool IsForwardEnabled
        {
            get { return current < entries.Count - 1; }
        }

        private void SetEnabled()
        {
            DoPropertyChanged("IsBackEnabled", "IsForwardEnabled");
        }
    }
}
