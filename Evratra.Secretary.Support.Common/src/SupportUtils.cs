using Evratra.Secretary.AppStore;
using System.Diagnostics;
using System.Windows;

namespace Evratra.Secretary.Support.Common
{
    public class SupportUtils
    {
        public static bool IsSupportRunning
        {
            get
            {
                // Matching is by process name only, so any process named "Secretary.Support"
                // counts as running.
                Process[] ticalerteProc = Process.GetProcessesByName("Secretary.Support");
                return (ticalerteProc.Length > 0);
            }
        }
    }
}
