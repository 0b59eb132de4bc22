/*
 * Relays clipboard-change notifications from a ClipMonForm instance to the static
 * WindowsClipboardChanged event, so listeners never handle the form.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using ShellLib;

namespace Evratra.Secretary.App
{
    internal static class WindowsClipboardMonitor
    {
        #region Clipboard Monitor
        /// <summary>
        /// Runs once, on first use of the class. A failure while creating or subscribing the form
        /// is only logged, and the event is then never raised.
        /// </summary>
        static WindowsClipboardMonitor()
        {
            try
            {
                ClipMonForm form = new ClipMonForm();
                form.WindowsClipboardChanged += new WindowsClipboardChanged(form_WindowsClipboardChanged);
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        private static void form_WindowsClipboardChanged()
        {
            // The null check skips the call when nobody has subscribed.
            if (WindowsClipboardChanged != null)
            {
                WindowsClipboardChanged();
            }
        }

        public static event WindowsClipboardChanged WindowsClipboardChanged;
        #endregion Clipboard Monitor
    }
}
