/*
 * Hosts Windows Forms content in WPF while keeping the host from taking keyboard focus. After the
 * base class builds the window, a private listener field of the base class is cleared. Four window
 * messages are also swallowed before the base window procedure sees them.
 */
using System;




using System.Reflection;

using System.Runtime.InteropServices;


using System.Windows.Forms.Integration;

namespace Evratra.Secretary.App
{
    class EvratraWindowsFormsHost : WindowsFormsHost
    {
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            HandleRef hwnd = base.BuildWindowCore(hwndParent);

            // Prevent kb focus
            FieldInfo activateWindowListener = typeof(WindowsFormsHost).GetField("_activateWindowListener", BindingFlags.NonPublic | BindingFlags.Instance);

            // If the base class has no field of that name, the lookup returns null and the
            // listener is left in place without an error.
            if (activateWindowListener != null)
                activateWindowListener.SetValue(this, null);

            return hwnd;
        }
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_SHOWWINDOW, WM_SETFOCUS, WM_KILLFOCUS, WM_ACTIVATEAPP
            if (msg == 0x0018 || msg == 0x0007 || msg == 0x0008 || msg == 0x001C)
            {
                // Prevent focus
                handled = true;
                // Setting handled and returning zero keeps the base class from running its own
                // handling for these messages.
                return IntPtr.Zero;
            }

            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }
    }
}
