/*
 * Carries out shell actions on the app's items, which are LFile, LFolder and LMail objects or
 * plain paths. Open, Explore and OpenProperties switch on the item's type: files and folders are
 * checked for existence and handed to Launch or ShellExecuteEx, while mail goes to OutlookAccess.
 * Launch works on a background thread and falls back step by step to the shell's default handler
 * and finally to the Open With dialog. Clipboard copy and cut, recycling, renaming with undo
 * recording and queued pasting form the file-operation side. Prompts that belong on the UI thread
 * go through the application dispatcher.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using Evratra.Secretary.Common.Utils;
using Evratra.Secretary.Common;
using System.Threading;
using System.Diagnostics;
using System.Windows.Threading;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Organise;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Windows.Controls;
using System.Windows.Forms;
using ShellLib;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// A class containing utility methods for handling system functions such as
    /// copy, move, rename, file operations in terms of the Shell
    /// 
    /// Methods include:
    ///     1) open file or folder
    ///     2) explore file or folder
    ///     3) detecting if a file is a shortcut
    ///     4) detecting if a file is a folder shortcut
    ///     5) open file or folder properties
    ///     6) Copy or Cut file or folder
    ///     7) Paste folder or file
    ///     8) Delete folder or file
    ///     9) Rename folder or file
    /// </summary>
    public static class DataShellUtils
    {
        #region ADelegate
        /// <summary>
        /// Gives anonymous methods a concrete delegate type, which Dispatcher.Invoke needs before
        /// it can accept them.
        /// </summary>
        private delegate void ADelegate();
        #endregion

        #region ShellExecute32
        /// <summary>
        /// Mask value that lets ShellExecuteEx carry the "properties" verb to the item's shell
        /// handlers, so the Properties sheet opens.
        /// </summary>
        private const int SEE_MASK_INVOKELIST = 12;

        [DllImport("shell32", EntryPoint = "ShellExecuteEx", CharSet = CharSet.Auto)]
        private static extern int ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        /// <summary>
        /// Managed copy of the Win32 SHELLEXECUTEINFO structure. The fields are sequential and in
        /// native order because the call reads them by position, and cbSize must hold the
        /// marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpVerb;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpParameters;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public int lpIDList;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpClass;
            public IntPtr hkeyClass;
            public int dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }
        #endregion ShellExecute32

        #region Open
        /// <summary>
        /// Opens an item with its handler. A path that no longer exists is skipped without a
        /// message, and an object of any other type does nothing.
        /// </summary>
        public static void Open(object o)
        {
            // A shortcut is swapped for what it points at before launching: a file target becomes
            // an LFile and a folder target an LFolder, so the type tests below choose the matching
            // branch.
            if (o is LFile && IsShortcut((LFile)o))
            {
                if (IsFileShortcut((LFile)o))
                {
                    o = new LFile(GetShortcut(((LFile)o).Path));
                }

                if (IsFolderShortcut((LFile)o))
                {
                    o = new LFolder(GetShortcut(((LFile)o).Path));
                }
            }

            if (o is LFile)
            {
                LFile lfile = (LFile)o;
                if (File.Exists(lfile.Path))
                {
                    DataShellUtils.Launch(lfile.Path);
                }
            }

            if (o is LFolder)
            {
                LFolder lfolder = (LFolder)o;
                if (Directory.Exists(lfolder.Path))
                {
                    DataShellUtils.Launch(lfolder.Path);
                }
            }

            if (o is LMail)
            {
                LMail lmail = (LMail)o;
                OutlookAccess.DisplayMail(lmail.EntryID, lmail.StoreID);
            }
        }
        #endregion Open

        #region Explore
        /// <summary>
        /// Shows an item in its container. Files and folders open their parent folder in Explorer
        /// with the item selected, and mail opens its mail folder.
        /// </summary>
        public static void Explore(object o)
        {
            if (o is LFile)
            {
                LFile lfile = (LFile)o;
                if (lfile.FileInfo != null && File.Exists(lfile.Path))
                {
                    // The folder is passed as path and the file as filename, so Launch runs
                    // Explorer with /select on the file.
                    DataShellUtils.Launch(lfile.FileInfo.Directory.FullName, lfile.Path);
                }
            }

            if (o is LFolder)
            {
                LFolder lfolder = (LFolder)o;
                // Both must exist, because Explorer is opened on the parent with this folder
                // selected.
                if (Directory.Exists(lfolder.ParentPath) && Directory.Exists(lfolder.Path))
                {
                    DataShellUtils.Launch(lfolder.ParentPath, lfolder.Path);
                }
            }

            if (o is LMail)
            {
                LMail lmail = (LMail)o;
                OutlookAccess.DisplayMailFolder(lmail.EntryID, lmail.StoreID);
            }
        }
        #endregion Explore

        #region Open Properties
        /// <summary>
        /// Opens the shell Properties sheet for a file or folder. For mail it shows the message
        /// itself, as Open does.
        /// </summary>
        public static void OpenProperties(object o)
        {
            if (o is LFile)
            {
                LFile lfile = (LFile)o;
                if (File.Exists(lfile.Path))
                {
                    SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
                    // ShellExecuteEx checks cbSize against the structure it expects, so cbSize is
                    // set from the marshalled size before the call.
                    info.cbSize = Marshal.SizeOf(info);
                    info.fMask = SEE_MASK_INVOKELIST;
                    info.lpVerb = "properties";
                    info.lpFile = lfile.Path;
                    ShellExecuteEx(ref info);
                }
            }

            if (o is LFolder)
            {
                LFolder lfolder = (LFolder)o;
                if (Directory.Exists(lfolder.Path))
                {
                    SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
                    info.cbSize = Marshal.SizeOf(info);
                    info.fMask = SEE_MASK_INVOKELIST;
                    info.lpVerb = "properties";
                    info.lpFile = lfolder.Path;
                    ShellExecuteEx(ref info);
                }
            }

            if (o is LMail)
            {
                LMail lmail = (LMail)o;
                OutlookAccess.DisplayMail(lmail.EntryID, lmail.StoreID);
            }
        }
        #endregion Open Properties

        #region Launch
        /// <summary>
        /// Opens a path with no item to select.
        /// </summary>
        public static void Launch(string path)
        {
            Launch(path, null);
        }

        /// <summary>
        /// Opens path without blocking the caller. When path is a folder and filename is given,
        /// Explorer opens that folder with filename selected.
        /// </summary>
        public static void Launch(string path, string filename)
        {
            // The work runs on its own thread, so no exception can reach the caller, and each one
            // is handled inside.
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // Office documents are started with the program registered for them, and the
                    // path is quoted so spaces survive. For example, C:\My Docs\a.docx is passed
                    // as "C:\My Docs\a.docx".
                    if (FileTypeTester.IsOfficeFile(path))
                    {
                        string program = FindExeWin32.FindExecutable(path);
                        // FindExecutable answers "Error: (n)" when no program is registered.
                        if (program != "" && !program.StartsWith("Error: "))
                        {
                            // If starting the found program throws, the shell opens the file with
                            // its default handler instead.
                            try
                            {
                                Process process = new Process();
                                process.StartInfo.FileName = program;
                                process.StartInfo.Arguments = "\"" + path + "\"";
                                process.Start();
                            }
                            catch
                            {
                                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                            }
                        }
                        else
                        {
                            // With no registered program, the shell decides how to open the file.
                            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                        }
                    }
                    else
                    {

                        // A folder opens in explorer.exe. With a filename the argument becomes
                        // /select,"filename"; without one it is the folder path itself.
                        if (Directory.Exists(path))
                        {
                            try
                            {
                                ShellExecute shell = new ShellExecute();
                                shell.Path = "explorer.exe";
                                if (filename != null)
                                {
                                    shell.Parameters = @"/select,""" + filename + @"""";
                                }
                                else
                                {
                                    shell.Parameters = path;
                                }
                                shell.Execute();
                            }
                            catch
                            {
                                // If Explorer cannot be started, the folder is opened through the
                                // shell instead.
                                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                            }
                        }
                        else
                        {
                            // Any other path is opened with the open verb. If that throws, the
                            // outer handler offers the Open With dialog.
                            ShellExecute shell = new ShellExecute();
                            shell.Verb = "open";
                            shell.Path = path;
                            shell.Execute();
                        }
                    }
                }
                catch (Exception)
                {
                    // Last resort: rundll32 with shell32's OpenAs_RunDLL shows the Open With
                    // dialog for the path. It also catches failures of the inner fallbacks above,
                    // and if it fails too the error is only logged.
                    try
                    {
                        Process process = new Process();
                        process.StartInfo.FileName = "rundll32.exe";
                        process.StartInfo.Arguments = "shell32.dll,OpenAs_RunDLL " + path;
                        process.Start();
                    }
                    catch (Exception ex)
                    {
                        LLog.ErrorException(ex.Message, ex);
                    }
                }
            }));

            // A background thread does not keep the process alive on exit, and the name identifies
            // it in a debugger.
            t.IsBackground = true;
            t.Name = "DataShellUtilsLaunch";
            t.Start();
        }
        #endregion

        #region Shortcuts
        /// <summary>
        /// Reads the target path of a shortcut file through the Windows Script Host shell. Any
        /// failure yields an empty string.
        /// </summary>
        public static string GetShortcut(string path)
        {
            try
            {
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(path);
                return shortcut.TargetPath;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Relies on LFile's own IsShortcut flag and does not read the file.
        /// </summary>
        public static bool IsShortcut(LFile lfile)
        {
            return (lfile).IsShortcut;
        }

        /// <summary>
        /// A file shortcut is one whose target exists as a file or, if missing, has an extension. A
        /// missing C:\Docs\plan.pdf qualifies and a missing C:\Docs\Plans does not. An existing
        /// folder named with a dot, such as C:\a.b, also passes, so this and IsFolderShortcut can
        /// both answer true.
        /// </summary>
        public static bool IsFileShortcut(LFile lfile)
        {
            if (!lfile.IsShortcut) return false;

            string target = GetShortcut(lfile.Path);
            // An unreadable shortcut has no target and is neither kind.
            if (target == "") return false;

            if (File.Exists(target))
            {
                return true;
            }
            else if (new FileInfo(target).Extension.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of IsFileShortcut: the target is an existing folder, or a missing path with no
        /// extension such as C:\Docs\Plans.
        /// </summary>
        public static bool IsFolderShortcut(LFile lfile)
        {
            if (!lfile.IsShortcut) return false;

            string target = GetShortcut(lfile.Path);
            if (target == "") return false;

            if (Directory.Exists(target))
            {
                return true;
            }
            else if (new FileInfo(target).Extension.Length == 0)
            {
                return true;
            }

            return false;
        }
        #endregion Shortcuts

        #region Copy / Cut
        /// <summary>
        /// Puts paths on the clipboard as a file drop list that Explorer can paste, and marks it as
        /// a move when cut is set.
        /// </summary>
        public static void CopyFiles(bool cut, List<string> paths)
        {
            System.Windows.IDataObject dataObj = new System.Windows.DataObject(System.Windows.DataFormats.FileDrop, paths.ToArray());

            // "Preferred DropEffect" is a 4-byte DragDropEffects value that the shell reads to
            // tell a cut from a copy.
            MemoryStream dropEffect = new MemoryStream(4);

            byte[] arr = new byte[4];
            // The conditional binds looser than |, so a cut stores Move (2) and a copy stores Copy
            // | Link (1 | 4 = 5). Both fit in the low byte, so the other three bytes stay zero.
            arr[0] = (byte)(cut ? System.Windows.DragDropEffects.Move : System.Windows.DragDropEffects.Copy | System.Windows.DragDropEffects.Link);

            dropEffect.Write(arr, 0, arr.Length);
            dataObj.SetData("Preferred DropEffect", dropEffect);
            // Replaces whatever was on the clipboard. The WPF clipboard requires the caller to be
            // on an STA thread.
            System.Windows.Clipboard.SetDataObject(dataObj);
        }
        #endregion Copy / Cut

        #region Delete
        /// <summary>
        /// Sends paths to the recycle bin in one call after checking each against the organiser.
        /// </summary>
        public static void Delete(List<string> paths, FrameworkElement fE)
        {
            List<string> nonSystemAndOkPaths = new List<string>();

            // check if any deleted items were in organiser
            foreach (string rawPath in paths)
            {
                // Trailing backslashes are trimmed, so C:\Docs\ is passed on as C:\Docs.
                string path = rawPath.TrimEnd('\\');

                bool ok = true;

                // FileUtils.GetAllFiles supplies the entries under the path. Each entry is tested
                // as a file and as a folder, and the user is asked first about any entry the
                // organiser knows.
                string[] files = FileUtils.GetAllFiles(path);
                foreach (string itemPath in files)
                {
                    if (File.Exists(itemPath))
                    {
                        DataMapFile dataMap = new DataMapFile(itemPath);
                        if (OrgItem.Exists(dataMap.Data))
                        {
                            DialogResult r = DialogResult.Cancel;
                            r = System.Windows.Forms.MessageBox.Show("The file " + itemPath + " exists in organiser. This file will not be accessible if you continue deleting. Continue Deleting?",
                                                        "Confirm Deletion", MessageBoxButtons.YesNo);
                            // Answering No drops the whole top-level path from deletion and stops
                            // checking its remaining entries. Yes moves on to the next entry, so
                            // one path can raise several prompts.
                            if (r == DialogResult.No)
                            {
                                ok = false;
                                break;
                            }
                        }
                    }
                    else if (Directory.Exists(itemPath))
                    {
                        DataMapFolder dataMap = new DataMapFolder(itemPath);
                        if (OrgItem.Exists(dataMap.Data))
                        {
                            DialogResult r = DialogResult.Cancel;
                            r = System.Windows.Forms.MessageBox.Show("The folder " + itemPath + " exists in organiser. This file will not be accessible if you continue deleting. Continue Deleting?",
                                                        "Confirm Deletion", MessageBoxButtons.YesNo);
                            if (r == DialogResult.No)
                            {
                                ok = false;
                                break;
                            }
                        }
                    }
                }
                // Only paths the user did not refuse are deleted, and if every path is refused the
                // recycle call is skipped.
                if (ok)
                {
                    nonSystemAndOkPaths.Add(path);
                }
            }

            if (nonSystemAndOkPaths.Count > 0)
            {
                WinRecycle.Delete(nonSystemAndOkPaths);
            }
        }
        #endregion Delete

        #region Rename
        /// <summary>
        /// Renames a single file or folder chosen by the user. Any count of paths other than one
        /// does nothing.
        /// </summary>
        public static void Rename(List<string> paths)
        {
            try
            {
                if (paths.Count == 1)
                {
                    string path = paths[0];

                    if (File.Exists(path))
                    {
                        // A system file needs confirmation first. The box runs on the UI thread
                        // through Invoke, which waits, so res is set before it is read.
                        if (IsSystemFile(path))
                        {
                            DialogResult res = DialogResult.Cancel;
                            System.Windows.Application.Current.Dispatcher.Invoke(new ADelegate(delegate
                            {
                                res = System.Windows.Forms.MessageBox.Show("Are you sure you want to rename the system file", 
                                                            "Confirm Rename", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                            }));

                            if (res == DialogResult.No)
                            {
                                return;
                            }
                        }

                        FileInfo finfo = new FileInfo(path);

                        // The current name is offered for editing. An invalid or unchanged name
                        // ends the rename with nothing moved.
                        string newName = AppInput.ShowInputBox("Enter new file name: ", finfo.Name);

                        if (!IsValidFileName(newName)) return;
                       
                        string newPath = finfo.Directory.FullName + "\\" + newName;

                        // The check ignores case, so a change of case alone, such as a.txt to
                        // A.txt, counts as unchanged and is skipped.
                        if (newPath.Equals(finfo.FullName, StringComparison.InvariantCultureIgnoreCase)) return;

                        // The move comes before the undo entry is recorded, so a failed move
                        // leaves the undo history untouched.
                        File.Move(finfo.FullName, newPath);

                        BrowseRenamedAction action = new BrowseRenamedAction(finfo.FullName, newPath);
                        // The rename is pushed for undo, and redo is cleared because the earlier
                        // redo steps no longer follow from the new state.
                        GlobalBrowseAction.Instance.PushUndo(action);
                        GlobalBrowseAction.Instance.ClearRedo();
                    }

                    else if (Directory.Exists(path))
                    {
                        // Folders follow the same steps as files, using the system-folder check,
                        // Directory.Move and the parent folder.
                        if (IsSystemFolder(path))
                        {
                            DialogResult res = DialogResult.Cancel;
                            System.Windows.Application.Current.Dispatcher.Invoke(new ADelegate(delegate
                            {
                                res = System.Windows.Forms.MessageBox.Show("Are you sure you want to rename the system folder",
                                                            "Confirm Rename", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                            }));

                            if (res == System.Windows.Forms.DialogResult.No)
                            {
                                return;
                            }
                        }

                        DirectoryInfo finfo = new DirectoryInfo(path);
                        string newName = AppInput.ShowInputBox("Enter new folder name:", finfo.Name);

                        if (!IsValidFileName(newName)) return;
                        string newPath = finfo.Parent.FullName + "\\" + newName;

                        if (newPath.Equals(finfo.FullName, StringComparison.InvariantCultureIgnoreCase)) return;

                        Directory.Move(finfo.FullName, newPath);

                        BrowseRenamedAction action = new BrowseRenamedAction(finfo.FullName, newPath);
                        GlobalBrowseAction.Instance.PushUndo(action);
                        GlobalBrowseAction.Instance.ClearRedo();
                    }
                }
            }
            catch (System.IO.IOException exc)
            {
                // Only an IOException, such as a name already in use, is shown to the user; other
                // exceptions reach the caller.
                System.Windows.Application.Current.Dispatcher.Invoke(new ADelegate(delegate
                {
                    System.Windows.Forms.MessageBox.Show(exc.Message, "Error Renaming", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
            }
        }
        #endregion Rename

        #region Move / Copy Methods

        #region Paste
        /// <summary>
        /// Pastes with undo recording turned on.
        /// </summary>
        public static void Paste(List<string> paths, string destfolder, bool cut, string sourcefolder, FrameworkElement fE)
        {
            Paste(paths, destfolder, cut, sourcefolder, fE, true);
        }

        /// <summary>
        /// Queues the paste as an FSPasteTask on TaskManager and returns at once. Cut selects a
        /// move rather than a copy, and undo is handed to the task as given.
        /// </summary>
        public static void Paste(List<string> paths, string destfolder, bool cut, string sourcefolder, FrameworkElement fE, bool undo)
        {
            TaskManager.AddTask(new FSPasteTask(paths.ToArray(), destfolder, cut, sourcefolder, undo));
        }
        #endregion Paste

        #region IsSystemFile
        /// <summary>
        /// A file counts as a system file only when its name ends in .sys, in any case, and it also
        /// carries the System attribute. A missing file never counts.
        /// </summary>
        public static bool IsSystemFile(string file)
        {
            if (File.Exists(file))
            {
                FileInfo info = new FileInfo(file);
                if (info.FullName.ToLower().EndsWith(".sys") && (info.Attributes & FileAttributes.System) == FileAttributes.System)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        #endregion IsSystemFile

        #region IsSystemFolder
        /// <summary>
        /// A folder counts as a system folder when its full path equals one of the listed special
        /// folders as an exact, case-sensitive string, or when it carries the System attribute. A
        /// missing folder never counts.
        /// </summary>
        public static bool IsSystemFolder(string dir)
        {
            if (Directory.Exists(dir))
            {
                DirectoryInfo finfo = new DirectoryInfo(dir);
                if (finfo.FullName == Environment.SystemDirectory ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.Cookies) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.Desktop) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.Favorites) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.History) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.MyComputer) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.Personal) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.Personal) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.Programs) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.Recent) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.SendTo) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.Startup) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.System) ||
                    finfo.FullName == Environment.GetFolderPath(Environment.SpecialFolder.Templates) ||
                    (finfo.Attributes & FileAttributes.System) == FileAttributes.System)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        #endregion IsSystemFolder

        #region IsDrive
        /// <summary>
        /// Compares against the logical drive list by exact, case-sensitive match, so "C:\" matches
        /// while "c:\" or "C:" does not.
        /// </summary>
        public static bool IsDrive(string drive) // "C:\\"
        {
            string[] drives = System.Environment.GetLogicalDrives();
            foreach (string str in drives)
            {
                if (str.Equals(drive))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion IsDrive

        #region IsValidFileName
        /// <summary>
        /// returns true if the filename is a valid short filename, doesnt contain characters /\:*?"<>| 
        /// and isnt null or empty
        /// </summary>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static bool IsValidFileName(string newName)
        {
            if (newName == null || newName == "")
            {
                return false;
            }
            // A forbidden character shows an error box on the UI thread before the name is
            // rejected.
            if (newName.Contains('\\') || newName.Contains('/') || newName.Contains(':') || newName.Contains('*') ||
                newName.Contains('?') || newName.Contains('"') || newName.Contains('<') || newName.Contains('>') ||
                newName.Contains('|'))
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new ADelegate(delegate
                {
                    System.Windows.Forms.MessageBox.Show("A file name cannot contain any of the following characters.\n /\\/:*?\"<>|", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
                return false;
            }
            return true;
        }
        #endregion IsValidFileName

        #region Get All Files
        /// <summary>
        /// Appends every file path at or under path to files, depth first. A path that exists as
        /// neither a file nor a folder adds nothing, and errors reading a folder reach the caller.
        /// </summary>
        public static void GetAllFiles(List<string> files, string path)
        {
            if (File.Exists(path))
            {
                files.Add(path);
            }
            else if (Directory.Exists(path))
            {
                string[] currentFiles = Directory.GetFiles(path);
                files.AddRange(currentFiles);

                foreach (string dir in Directory.GetDirectories(path))
                    GetAllFiles(files, dir);
            }
        }
        #endregion Get All Files

        #region Get All Folders
        /// <summary>
        /// Appends path and every folder below it to folders, listing a folder's children before
        /// descending into them. Errors are logged and end only that branch, keeping what was
        /// already added.
        /// </summary>
        public static void GetAllFolders(List<string> folders, string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // The starting folder is added only when the list is empty, so an outer call
                    // with an empty list adds it once. Recursive calls never add their own path,
                    // because the parent already did. For example, C:\A holding B, which holds C,
                    // gives C:\A, C:\A\B, C:\A\B\C.
                    if (folders.Count == 0)
                    {
                        folders.Add(path);
                    }
                    string[] currentFolders = Directory.GetDirectories(path);
                    folders.AddRange(currentFolders);

                    foreach (string f in currentFolders)
                        GetAllFolders(folders, f);
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }
        #endregion Get All Folders

        #region Run
        /// <summary>
        /// Queues d on the application dispatcher at the given priority and returns without
        /// waiting. Only errors raised while queueing are logged, not errors raised by d itself.
        /// </summary>
        private static void Run(ADelegate d, DispatcherPriority priority)
        {
            try
            {
                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                if (dispatcher.CheckAccess())
                {
                    dispatcher.BeginInvoke(priority, d);
                }
                else
                {
                    dispatcher.BeginInvoke(priority, d);
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
        }
        #endregion Run

        #endregion Move / Copy Methods
    }
}
