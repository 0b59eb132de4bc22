namespace ShellLib
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sends files and folders to the Windows recycle bin (SHFileOperation with FOF_ALLOWUNDO), the shell
    /// asking its usual confirmation and showing its progress. Off Windows, where there is no recycle bin,
    /// the items are deleted. The structure's layout is that of a 64-bit process.
    /// </summary>
    public static class WinRecycle
    {
        private const uint FO_DELETE = 3;
        private const ushort FOF_ALLOWUNDO = 0x40;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        public static void Delete(List<string> paths)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                SHFILEOPSTRUCT op = new SHFILEOPSTRUCT();
                op.wFunc = FO_DELETE;
                // the list of paths: each ends with a null character, the whole with a second one
                op.pFrom = string.Join("\0", paths) + "\0\0";
                op.fFlags = FOF_ALLOWUNDO;
                int r = SHFileOperation(ref op);
                // the user's own cancel is no failure
                if (r != 0 && !op.fAnyOperationsAborted)
                {
                    throw new Win32Exception(r);
                }
                return;
            }
            foreach (string path in paths)
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }
    }
}
