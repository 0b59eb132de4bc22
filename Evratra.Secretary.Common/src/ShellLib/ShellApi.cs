namespace ShellLib
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Windows shell calls: tells Explorer that items changed so that it redraws icons, overlays and menus.
    /// Off Windows there is no shell to tell, and the call does nothing.
    /// </summary>
    public static class ShellApi
    {
        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        private static extern void NativeSHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        public static void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                NativeSHChangeNotify(wEventId, uFlags, dwItem1, dwItem2);
            }
        }
    }
}
