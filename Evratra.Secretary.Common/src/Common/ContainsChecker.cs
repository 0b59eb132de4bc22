namespace Evratra.Secretary.Common
{
    using System.Collections.Generic;

    /// <summary>
    /// A set that answers quickly whether a key was added; safe to use from several threads.
    /// </summary>
    public class ContainsChecker<T>
    {
        private readonly HashSet<T> set = new HashSet<T>();

        public void Add(T item)
        {
            lock (set) set.Add(item);
        }

        public bool Has(T item)
        {
            lock (set) return set.Contains(item);
        }

        public void Remove(T item)
        {
            lock (set) set.Remove(item);
        }

        public void Clear()
        {
            lock (set) set.Clear();
        }
    }
}
