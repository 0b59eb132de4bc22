namespace IWshRuntimeLibrary
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Text;

    /// <summary>
    /// The part of Windows Script Host's shell object that reads shortcuts: CreateShortcut opens a .lnk file
    /// and gives an IWshShortcut. Declared by hand, since a COM reference does not build with the dotnet tools.
    /// </summary>
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        /// <summary>The path the shortcut points to; empty for a new file or a link to no file.</summary>
        string TargetPath { get; }
    }

    /// <summary>
    /// Reads the link through the shell's own ShellLink object (IShellLinkW, IPersistFile), as Script Host
    /// does. Only Windows has it: elsewhere CreateShortcut throws PlatformNotSupportedException.
    /// </summary>
    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException("Shortcuts are read by the Windows shell.");
            }
            string target = "";
            if (File.Exists(PathLink))
            {
                IShellLinkW link = (IShellLinkW)new ShellLink();
                try
                {
                    ((IPersistFile)link).Load(PathLink, 0);
                    StringBuilder sb = new StringBuilder(32768);
                    link.GetPath(sb, sb.Capacity, IntPtr.Zero, 0);
                    target = sb.ToString();
                }
                finally
                {
                    Marshal.ReleaseComObject(link);
                }
            }
            return new WshShortcut(target);
        }

        private class WshShortcut : IWshShortcut
        {
            public WshShortcut(string target)
            {
                TargetPath = target;
            }

            public string TargetPath { get; private set; }
        }

        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class ShellLink
        {
        }

        // only the first method of the interface is called, so only it is declared
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
        }
    }
}
