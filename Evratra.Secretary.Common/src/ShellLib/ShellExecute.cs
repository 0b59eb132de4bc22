namespace ShellLib
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Starts a file, folder or program through the Windows shell (ShellExecuteEx) with a verb and parameters.
    /// Off Windows the same request goes to Process.Start with UseShellExecute. Throws when the shell refuses,
    /// so that callers can fall back.
    /// </summary>
    public class ShellExecute
    {
        public string Path;
        public string Parameters;
        public string Verb;

        private const int SW_SHOWNORMAL = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            public string lpVerb;
            public string lpFile;
            public string lpParameters;
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        public void Execute()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
                info.cbSize = Marshal.SizeOf(info);
                info.lpVerb = Verb;
                info.lpFile = Path;
                info.lpParameters = Parameters;
                info.nShow = SW_SHOWNORMAL;
                if (!ShellExecuteEx(ref info))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            else
            {
                ProcessStartInfo psi = new ProcessStartInfo(Path, Parameters ?? "");
                psi.UseShellExecute = true;
                psi.Verb = Verb ?? "";
                Process.Start(psi);
            }
        }
    }
}
