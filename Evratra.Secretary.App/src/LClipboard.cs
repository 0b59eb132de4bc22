/*
 * Keeps the app's own clipboard alongside the system one. Cut and Copy store the chosen objects in
 * a static cache and put marker formats on the system clipboard; unless the copy is internal, they
 * also add a file drop list and a preferred drop effect. GetDomain returns the cached objects
 * while any are held, and otherwise rebuilds file and folder items from the system file list. A
 * clipboard monitor empties the cache when the clipboard changes from outside. Outside changes,
 * Cut, Copy and Clear all raise ClipboardChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
    internal static class LClipboard
    {
        /// <summary>
        /// While the cache holds objects, the app's own cut marker decides. Otherwise the drop
        /// effect byte decides: Populate writes Move (2) for a cut and Copy|Link (5) for a copy, so
        /// 2 gives true and 5 or any other value gives false. Any exception, such as a busy
        /// clipboard or a failed cast, also gives false.
        /// </summary>
        public static bool IsCut
        {
            get{
                try
                {
                    if (sObjs.Count > 0)
                    {
                        return Clipboard.ContainsData("EvratraCut");
                    }
                    else
                    {
                        if (Clipboard.ContainsFileDropList() && Clipboard.ContainsData("Preferred DropEffect"))
                        {
                            MemoryStream ms = (MemoryStream)(Clipboard.GetDataObject().GetData("Preferred DropEffect", true));
                            // The effect is stored as four bytes with the value in the first one,
                            // the layout Populate writes.
                            int dEffect = ms.ReadByte();
                            if (dEffect == (int)DragDropEffects.Move || dEffect == (int)(DragDropEffects.Copy | DragDropEffects.Link))
                            {
                                return dEffect == (int)DragDropEffects.Move;
                            } else
                            {
                                return false;
                            }
                        } else
                        {
                            return false;
                        }
                    }
                } catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Present only when Populate ran with intra set; such data has no file drop list.
        /// </summary>
        public static bool IsOrgIntra
        {
            get 
            {
                return Clipboard.ContainsData("EvratraOrgIntra");
            }
        }

        /// <summary>
        /// Every Populate call sets this marker, whatever its options.
        /// </summary>
        public static bool IsIntra
        {
            get
            {
                return Clipboard.ContainsData("EvratraIntra");
            }
        }

        /// <summary>
        /// True only while Populate runs, so notifications caused by the app's own write do not
        /// empty the cache it just filled.
        /// </summary>
        private static bool internalChange = false;
        /// <summary>
        /// Objects from the last Cut or Copy. Clear or an outside change empties it, which makes
        /// GetDomain and IsCut fall back to the system clipboard.
        /// </summary>
        private static List<object> sObjs = new List<object>();

        static LClipboard()
        {
            WindowsClipboardMonitor.WindowsClipboardChanged += WindowsClipboardMonitor_WindowsClipboardChanged;
        }

        /// <summary>
        /// The cache is dropped before subscribers are told, so they read what the other program
        /// placed; errors are logged rather than thrown back to the monitor.
        /// </summary>
        private static void WindowsClipboardMonitor_WindowsClipboardChanged()
        {
            try
            {
                if (!internalChange)
                {
                    sObjs.Clear();
                    DoClipboardChanged();
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }

        public static void Cut(List<object> objs)
        {
            Populate(objs, false, true);
        }

        public static void Cut(List<object> objs, bool intra)
        {
            Populate(objs, intra, true);
        }

        public static void Copy(List<object> objs)
        {
            Populate(objs, false, false);
        }

        public static void Copy(List<object> objs, bool intra)
        {
            Populate(objs, intra, false);
        }

        /// <summary>
        /// Returns a new list, so callers may change it without touching the cache. Without cached
        /// objects, each file drop path that still exists becomes a FileVM or FolderVM; three paths
        /// with one deleted give two items. On error, the items built so far are returned.
        /// </summary>
        public static List<object> GetDomain()
        {
            List<object> ret = new List<object>();

            if (sObjs.Count > 0)
            {
                ret = new List<object>(sObjs);
            }
            else
            {
                if (Clipboard.ContainsData(DataFormats.FileDrop))
                {
                    try
                    {
                        List<string> paths = GetSystem();

                        foreach (string path in paths)
                        {
                            if (File.Exists(path))
                            {
                                ret.Add(new FileVM(path));
                            }
                            else if (Directory.Exists(path))
                            {
                                ret.Add(new FolderVM(path));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LLog.ErrorException(ex.Message, ex);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns an empty list, not null, when there is no file drop data or reading it fails.
        /// </summary>
        public static List<string> GetSystem()
        {
            List<string> ret = new List<string>();
            try
            {
                if (Clipboard.ContainsData(DataFormats.FileDrop))
                {
                    ret = new List<string>((string[])Clipboard.GetData(DataFormats.FileDrop));
                }
            } catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
            return ret;
        }

        public static void Clear()
        {
           sObjs.Clear();
           Clipboard.Clear();
           DoClipboardChanged();
        }

        /// <summary>
        /// The flag is raised before the clipboard is touched, and the cache is replaced before
        /// SetDataObject, so the notification that follows cannot clear the new objects.
        /// </summary>
        private static void Populate(List<object> objs, bool intra, bool isCut)
        {
            internalChange = true;
            try
            {
                sObjs.Clear();
                Clipboard.Clear();
                IDataObject data = new DataObject();
                // A copy of the caller's list, so later edits to that list do not change what is
                // pasted.
                sObjs = new List<object>(objs);

                if (intra)
                {
                    // Marker formats hold an empty object; only their presence is checked.
                    data.SetData("EvratraOrgIntra", new object());
                }
                if (isCut)
                {
                    data.SetData("EvratraCut", new object());
                }
                data.SetData("EvratraIntra", new object());

                // Internal copies skip the file list, so other programs find no files to paste.
                if (!intra)
                {
                    List<string> paths = new List<string>();
                    foreach (object obj in objs)
                    {
                        if (obj is FileVM)
                        {
                            paths.Add(((FileVM)obj).File.Path);
                        }
                        if (obj is FolderVM)
                        {
                            paths.Add(((FolderVM)obj).Folder.Path);
                        }
                        // Mail items are offered by their stored file only on copy, and only when
                        // that file exists.
                        if ((obj is MailVM) && !isCut && File.Exists(((MailVM)obj).Mail.InternalPath))
                        {
                            paths.Add(((MailVM)obj).Mail.InternalPath);
                        }
                    }
                    data.SetData(DataFormats.FileDrop, paths.ToArray());

                    MemoryStream ms = new MemoryStream(4);
                    // Move (2) for a cut and Copy|Link (5) for a copy, the two values IsCut
                    // compares against.
                    byte[] bytes = { (byte)(isCut ? DragDropEffects.Move : DragDropEffects.Copy | DragDropEffects.Link), 0, 0, 0 };
                    ms.Write(bytes, 0, bytes.Length);

                    data.SetData("Preferred DropEffect", ms);
                }

                Clipboard.SetDataObject(data);
                DoClipboardChanged();
            }
            finally
            {
                // Reset only after the notification, and also when a clipboard call throws (another
                // program holds it open), so later outside changes still clear the cache.
                internalChange = false;
            }
        }

        private static ClipboardChangedEvent clipboardChangedHandler;
        public static event ClipboardChangedEvent ClipboardChanged
        {
            add
            {
                clipboardChangedHandler += value;
            }

            remove
            {
                clipboardChangedHandler -= value;
            }
        }

        /// <summary>
        /// A subscriber's exception is logged so Cut, Copy and Clear still finish; it does stop the
        /// subscribers after it in the list.
        /// </summary>
        private static void DoClipboardChanged()
        {
            try
            {
                if (clipboardChangedHandler != null)
                {
                    clipboardChangedHandler();
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }
    }
}
