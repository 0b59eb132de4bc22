/*
 * Reports whether any process with the exact name Secretary.Support is running.
 */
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
                Process[] supportProcesses = Process.GetProcessesByName("Secretary.Support");
                return (supportProcesses.Length > 0);
            }
        }
    }
}
