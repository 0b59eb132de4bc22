using Evratra.Secretary.Common;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The pane that shows a found item: a folder opens in Browse, a file or mail in InView.
    /// </summary>
    internal static class DataViewSync
    {
        public static string DataToView(object domainObj)
        {
            if (domainObj is LFolder)
                return "Browse";
            if (domainObj is LFile || domainObj is LMail)
                return "InView";
            return null;
        }
    }
}
