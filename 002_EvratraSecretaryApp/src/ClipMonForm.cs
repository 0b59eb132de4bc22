using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The hidden window that Windows tells of every clipboard change (WM_CLIPBOARDUPDATE, once it is added as a
    /// clipboard format listener); it raises WindowsClipboardChanged. It is never shown. Its creator keeps no
    /// reference, so it keeps itself for the life of the program.
    /// </summary>
    class ClipMonForm : Form
    {
        private const int WM_CLIPBOARDUPDATE = 0x031D;
        private static ClipMonForm instance;

        public event WindowsClipboardChanged WindowsClipboardChanged;

        public ClipMonForm()
        {
            ShowInTaskbar = false;
            CreateHandle();
            if (!AddClipboardFormatListener(Handle))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            instance = this;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_CLIPBOARDUPDATE && WindowsClipboardChanged != null)
            {
                WindowsClipboardChanged();
            }
            base.WndProc(ref m);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            RemoveClipboardFormatListener(Handle);
            base.OnHandleDestroyed(e);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);
    }
}
