using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The hidden window that Windows tells of every clipboard change: it joins the clipboard viewer chain and
    /// raises WindowsClipboardChanged on WM_DRAWCLIPBOARD. The chain sends that message at once to a window of the
    /// thread that writes the clipboard, so the program's own writes are reported while they happen, as
    /// LClipboard's internalChange expects. It is never shown. Its creator keeps no reference, so it keeps itself
    /// for the life of the program.
    /// </summary>
    class ClipMonForm : Form
    {
        private const int WM_DRAWCLIPBOARD = 0x0308;
        private const int WM_CHANGECBCHAIN = 0x030D;
        private static ClipMonForm instance;
        private IntPtr nextViewer;

        public event WindowsClipboardChanged WindowsClipboardChanged;

        public ClipMonForm()
        {
            ShowInTaskbar = false;
            CreateHandle();
            nextViewer = SetClipboardViewer(Handle);
            instance = this;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DRAWCLIPBOARD)
            {
                if (WindowsClipboardChanged != null)
                {
                    WindowsClipboardChanged();
                }
                if (nextViewer != IntPtr.Zero)
                {
                    SendMessage(nextViewer, m.Msg, m.WParam, m.LParam);
                }
                return;
            }
            if (m.Msg == WM_CHANGECBCHAIN)
            {
                // the window leaving the chain is the next one: link past it; else tell the next one
                if (m.WParam == nextViewer)
                {
                    nextViewer = m.LParam;
                }
                else if (nextViewer != IntPtr.Zero)
                {
                    SendMessage(nextViewer, m.Msg, m.WParam, m.LParam);
                }
                return;
            }
            base.WndProc(ref m);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            ChangeClipboardChain(Handle, nextViewer);
            base.OnHandleDestroyed(e);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        [DllImport("user32.dll")]
        private static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
