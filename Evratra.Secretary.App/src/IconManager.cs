using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Evratra.Secretary.App.Images;

namespace Evratra.Secretary.Common
{
    /// <summary>
    /// Row icons: the Windows shell's icons for files, folders and mail, the organiser's group
    /// icon and the "not found" mark. Images are frozen, as the row loader thread asks for them.
    /// </summary>
    public static class IconManager
    {
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private static readonly Dictionary<string, ImageSource> cache = new Dictionary<string, ImageSource>();
        private static ImageSource notFound;

        public static ImageSource GetFolderIcon()
        {
            return Cached("folder", "folder", FILE_ATTRIBUTE_DIRECTORY, SHGFI_SMALLICON);
        }

        /// <summary>
        /// Icons are shared per extension, except for programs, shortcuts and icon files, which
        /// carry their own.
        /// </summary>
        public static ImageSource GetFileIcon(string path, bool large)
        {
            uint size = large ? SHGFI_LARGEICON : SHGFI_SMALLICON;
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if ((ext == ".exe" || ext == ".lnk" || ext == ".ico") && File.Exists(path))
            {
                return ShellIcon(path, FILE_ATTRIBUTE_NORMAL, size);
            }
            return Cached(ext + size, "x" + ext, FILE_ATTRIBUTE_NORMAL, size);
        }

        public static ImageSource GetEmailIcon()
        {
            return Cached("mail", "x.msg", FILE_ATTRIBUTE_NORMAL, SHGFI_SMALLICON);
        }

        /// <summary>
        /// Every group, system groups too, shows as a folder: no other group art exists.
        /// </summary>
        public static ImageSource GetOrgGroupIcon(int groupId)
        {
            return GetFolderIcon();
        }

        public static ImageSource GetNotFound()
        {
            if (notFound == null)
            {
                using (System.Drawing.Bitmap bitmap = ImageResources.notfound)
                {
                    IntPtr hBitmap = bitmap.GetHbitmap();
                    try
                    {
                        BitmapSource image = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        image.Freeze();
                        notFound = image;
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }
            }
            return notFound;
        }

        private static ImageSource Cached(string key, string shellPath, uint attributes, uint size)
        {
            lock (cache)
            {
                ImageSource image;
                if (!cache.TryGetValue(key, out image))
                {
                    image = ShellIcon(shellPath, attributes, size | SHGFI_USEFILEATTRIBUTES);
                    cache[key] = image;
                }
                return image;
            }
        }

        /// <summary>
        /// The shell's icon for the path (by its name and attributes alone with
        /// SHGFI_USEFILEATTRIBUTES); null when the shell has none.
        /// </summary>
        private static ImageSource ShellIcon(string path, uint attributes, uint flags)
        {
            SHFILEINFO info = new SHFILEINFO();
            SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | flags);
            if (info.hIcon == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                BitmapSource image = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                image.Freeze();
                return image;
            }
            finally
            {
                DestroyIcon(info.hIcon);
            }
        }
    }
}
