/*
 * Turns drive arrival and removal notifications from a DriveDetector into one parameterless
 * DiskEvent, so subscribers learn that the set of drives changed but not which drive or in which
 * direction. Nothing is raised until Start has created the detector and hooked both handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using System.Windows.Threading;
using Microsoft.Win32;

using Evratra.Secretary.TreeListView.Tree;
using Evratra.Secretary.Common;
using Evratra.Secretary.BlackBox;


namespace Evratra.Secretary.App
{
    public class BrowseDiskWatcher
    {
        DriveDetector dd;

        public void Start()
        {
            dd = new DriveDetector();
            dd.DeviceArrived += new DriveDetectorEventHandler(dd_DeviceArrived);
            dd.DeviceRemoved += new DriveDetectorEventHandler(dd_DeviceRemoved);
        }

        void dd_DeviceArrived(object sender, DriveDetectorEventArgs e)
        {
            if (diskEvent != null)
            {
                diskEvent();
            }
        }

        void dd_DeviceRemoved(object sender, DriveDetectorEventArgs e)
        {
            if (diskEvent != null)
            {
                diskEvent();
            }
        }

        /// <summary>
        /// Backing delegate for DiskEvent. The add and remove accessors are synchronized, while
        /// both detector handlers invoke it only when it is non-null.
        /// </summary>
        DiskEvent diskEvent;

        public event DiskEvent DiskEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                diskEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                diskEvent -= value;
            }
        }
    }
}
