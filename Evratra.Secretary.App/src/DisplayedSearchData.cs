using System;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The search shown when the program closes (phrases, ticks, active criterion and type), kept in
    /// AppState and written back at the next start. Made while no criterion is active, it throws.
    /// </summary>
    [Serializable]
    internal class DisplayedSearchData
    {
        private SearchDisplayContext search;

        public DisplayedSearchData()
        {
            search = new SearchDisplayContext(null);
        }

        public void Restore()
        {
            search.Restore();
        }
    }
}
