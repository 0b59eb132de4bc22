/*
 * Keeps a lazily filled list of drive entries for browsing, along with Desktop and Documents
 * folder entries. On its first read, Drives returns an empty collection at once, and a background
 * thread then adds each ready drive through the dispatcher, waiting for each add. A disk watcher
 * started in the constructor reports drive changes. Each report queues a pass on the dispatcher
 * that drops entries whose drive is no longer ready and adds ready root drives not yet listed. The
 * collection in directories is the shared state, and the code changes it only from inside
 * dispatcher delegates.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Evratra.Secretary.BlackBox;
using System.Threading;

namespace Evratra.Secretary.App
{
    class BrowseDrivesVM:IDisposable
    {
        ObservableCollection<object> directories;

        public BrowseDrivesVM()
        {
            diskWatcher = new BrowseDiskWatcher();
            diskWatcher.Start();
            diskWatcher.DiskEvent += new DiskEvent(diskWatcher_DiskEvent);
        }

        /// <summary>
        /// Reconciliation is queued at background priority and the watcher's thread does not wait
        /// for it; a failure is logged, not rethrown.
        /// </summary>
        void diskWatcher_DiskEvent()
        {
            Run(

           delegate()
           {
               try
               {
                   // Iterating backwards keeps the indices still to be visited valid after an
                   // entry is removed.
                   for (int i = directories.Count - 1; i >= 0; i--)
                   {
                       FolderVM fvm = (FolderVM)directories[i];
                       // The drive is taken from the root of the entry's path, so Desktop and
                       // Documents entries are removed together with the drive that holds them.
                       DriveInfo di = new DriveInfo(fvm.Folder.Path);
                       if (!di.IsReady)
                       {
                           directories.Remove(fvm);
                       }
                   }

                   foreach (DriveInfo di in DriveInfo.GetDrives())
                   {
                       if (di.IsReady)
                       {
                           // A root with nothing after its trimmed drive part passes; for example,
                           // 'C:\' trims to 'C:', which has no backslash. A longer root is
                           // skipped.
                           if (!di.RootDirectory.FullName.TrimEnd(new char[] { '\\' }).Contains("\\"))
                           {
                               {
                                   bool listed = false;
                                   // Listed roots and the drive name are compared with trailing
                                   // backslashes trimmed and case ignored, so 'c:' and 'C:\' count
                                   // as the same drive.
                                   for (int j = directories.Count - 1; j >= 0; j--)
                                   {
                                       FolderVM driveVM = (FolderVM)directories[j];
                                       string path = driveVM.Folder.Path.TrimEnd(new char[] { '\\' });
                                       if (path.Equals(di.Name.TrimEnd(new char[] { '\\' }), StringComparison.InvariantCultureIgnoreCase))
                                       {
                                           listed = true;
                                           break;
                                       }
                                   }
                                   if (!listed)
                                   {
                                       DriveVM dvm = new DriveVM(di.RootDirectory.FullName);
                                       directories.Add(dvm);
                                   }
                               }
                           }
                       }
                   }
               }
               catch (Exception ex)
               {
                   LLog.ErrorException(ex.Message, ex);
               }
               return;
           }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public ObservableCollection<object> Drives
        {
            get
            {
                // The collection is created on first access only; later reads return the same
                // instance.
                if (directories == null)
                {
                    directories = new ObservableCollection<object>();

                    // Drive enumeration runs on a worker thread so the getter itself returns
                    // without enumerating drives.
                    ThreadStart start = delegate()
                    {
                        try
                        {
                            foreach (DriveInfo di in DriveInfo.GetDrives())
                            {
                                if (di.IsReady)
                                {
                                    // Each iteration has its own local copy, which the dispatcher
                                    // delegate captures.
                                    DriveInfo diFinal = di;
                                    // The DriveVM is built on the worker thread, and only the
                                    // collection change runs on the dispatcher.
                                    DriveVM newd = new DriveVM(diFinal.RootDirectory.FullName);

                                    // RunImmd waits for each add, so entries appear in the order
                                    // GetDrives returns the drives.
                                    RunImmd(

                                   delegate()
                                   {
                                       try
                                       {
                                           // The drive whose root name starts the system directory
                                           // gets the Desktop and Personal folders listed just
                                           // before it. For example, system directory
                                           // 'C:\Windows\system32' with root 'C:\' adds both ahead
                                           // of C:.
                                           if (Environment.SystemDirectory.StartsWith(diFinal.RootDirectory.Name))
                                           {
                                               directories.Add(new FolderVM(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)));
                                               directories.Add(new FolderVM(Environment.GetFolderPath(Environment.SpecialFolder.Personal)));
                                           }
                                           directories.Add(newd);
                                       }
                                       catch (Exception ex)
                                       {
                                           LLog.ErrorException(ex.Message, ex);
                                       }
                                       return;
                                   }, System.Windows.Threading.DispatcherPriority.Background);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LLog.ErrorException(ex.Message, ex);
                        }
                        return;
                    };

                    Thread newThread = new Thread(start);
                    // As a background thread, it does not keep the process running at exit.
                    newThread.IsBackground = true;
                    newThread.Name = "BrowseDrivesVMDrivesPopulate";
                    newThread.Start();
                }

                // This is usually still empty when returned, and it fills as the worker adds
                // drives.
                return directories;
            }
        }

        public void Dispose()
        {
        }

        private BrowseDiskWatcher diskWatcher;

        private delegate void ADelegate();

        /// <summary>
        /// Both branches queue d with BeginInvoke, and the caller never waits for it to run.
        /// </summary>
        private void Run(ADelegate d, System.Windows.Threading.DispatcherPriority priority)
        {
            Dispatcher dp = System.Windows.Application.Current.Dispatcher;
            if (dp.CheckAccess())
            {
                dp.BeginInvoke(priority, d);
            }
            else
            {
                dp.BeginInvoke(priority, d);
            }
        }

        /// <summary>
        /// Both branches use Dispatcher.Invoke, which returns only after d has run.
        /// </summary>
        private void RunImmd(ADelegate d, System.Windows.Threading.DispatcherPriority priority)
        {
            Dispatcher dp = System.Windows.Application.Current.Dispatcher;
            if (dp.CheckAccess())
            {
                dp.Invoke(priority, d);
            }
            else
            {
                dp.Invoke(priority, d);
            }
        }
    }
}
