using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The drive that arrived or left, e.g. "E:\".
    /// </summary>
    public class DriveDetectorEventArgs : EventArgs
    {
        public DriveDetectorEventArgs(string drive)
        {
            Drive = drive;
        }

        public string Drive { get; private set; }
    }

    /// <summary>
    /// Reports drives (and disks put into drives) arriving and leaving, from the device messages Windows
    /// broadcasts to top-level windows (WM_DEVICECHANGE for volumes). It owns a hidden window on the thread that
    /// creates it, which must run a message loop (the UI thread).
    /// </summary>
    public class DriveDetector : NativeWindow
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_VOLUME = 2;

        public event DriveDetectorEventHandler DeviceArrived;
        public event DriveDetectorEventHandler DeviceRemoved;

        public DriveDetector()
        {
            CreateHandle(new CreateParams());
        }

        protected override void WndProc(ref Message m)
        {
            long evt = m.Msg == WM_DEVICECHANGE ? m.WParam.ToInt64() : 0;
            // DEV_BROADCAST_VOLUME: size, device type, reserved, then the mask of drive letters (bit 0 = A)
            if ((evt == DBT_DEVICEARRIVAL || evt == DBT_DEVICEREMOVECOMPLETE)
                && m.LParam != IntPtr.Zero && Marshal.ReadInt32(m.LParam, 4) == DBT_DEVTYP_VOLUME)
            {
                int mask = Marshal.ReadInt32(m.LParam, 12);
                DriveDetectorEventHandler handler = evt == DBT_DEVICEARRIVAL ? DeviceArrived : DeviceRemoved;
                for (int i = 0; i < 26; i++)
                {
                    if ((mask & (1 << i)) != 0 && handler != null)
                    {
                        handler(this, new DriveDetectorEventArgs((char)('A' + i) + ":\\"));
                    }
                }
            }
            base.WndProc(ref m);
        }
    }
}
