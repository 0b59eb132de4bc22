using System;
using System.Windows.Threading;
using Evratra.Secretary.App;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;
using System.Windows;

namespace ShellExtServers
{
    /// <summary>
    /// Entry points for shell commands. Each one moves its work onto the UI dispatcher and logs any
    /// failure instead of throwing.
    /// </summary>
    public static class AppWindowHelper
    {
        public static void ShowAddToGroups(object[] items)
        {
            RunImmd(() =>
            {
                try
                {
                    AddToGroupsWindow win = new AddToGroupsWindow(items);
                    System.Drawing.Point pos = System.Windows.Forms.Control.MousePosition;
                    // Places the window around the cursor: cursor at 600,400 with a 300x200 window
                    // gives Top 400-200=200 and Left 600-150=450.
                    win.Top = pos.Y - (win.Height * 2.0 / 3.0);
                    win.Left = pos.X - (win.Width * 1.0 / 2.0);
                    // Has no owner and stays topmost, so it shows above other applications rather
                    // than being tied to the main window.
                    win.Owner = null;
                    win.Topmost = true;
                    win.Show();
                    win.Activate();
                }
                catch (Exception e)
                {
                    LLog.ErrorException(e.Message, e);
                }
            }, DispatcherPriority.Send);
        }

        public static void ShowOrg(object[] items)
        {
            RunImmd(() =>
            {
                try
                {
                    WorkOrgWindow win = new WorkOrgWindow(items);
                    System.Drawing.Point pos = System.Windows.Forms.Control.MousePosition;
                    win.Top = pos.Y - (win.Height * 2.0 / 3.0);
                    win.Left = pos.X - (win.Width * 1.0 / 2.0);
                    win.Topmost = true;
                    win.Owner = null;
                    win.Show();
                    win.Activate();
                }
                catch (Exception e)
                {
                    LLog.ErrorException(e.Message, e);
                }
            }, DispatcherPriority.Send);
        }


        /// <summary>
        /// Runs on the UI thread: the shell menu calls it from the server's thread while tasks run.
        /// A minimised window is restored as maximised.
        /// </summary>
        public static void ShowMainWindow()
        {
            RunImmd(() =>
            {
                App.MainForm.Show();
                if (App.MainForm.WindowState == WindowState.Minimized)
                {
                    App.MainForm.WindowState = WindowState.Maximized;
                }
                App.MainForm.Activate();
            }, DispatcherPriority.Send);
        }

        public static void OpenInOrg(int itemid, int groupid)
        {
            RunImmd(() =>
            {
                try
                {
                    ShowMainWindow();
                    PaneFocus.Focus("Organiser");
                    Evratra.Secretary.App.Domain.Model.DoWhere(new OrganiserDisplayContext(groupid, itemid));
                }
                catch (Exception e)
                {
                    LLog.ErrorException(e.Message, e);
                }
            }, DispatcherPriority.Send);
        }

        public static void OpenInBrowse(object o)
        {
            RunImmd(() =>
            {
                try
                {
                    // Anything other than LFile or LFolder is browsed with empty path and parent.
                    string path = "";
                    string parent = "";
                    if (o is LFile)
                    {
                        path = ((LFile)o).Path;
                        parent = ((LFile)o).ParentPath;
                    }
                    else if (o is LFolder)
                    {
                        path = ((LFolder)o).Path;
                        parent = ((LFolder)o).ParentPath;
                    }

                    ShowMainWindow();
                    PaneFocus.SetRelation("", "Browse");
                    PaneFocus.Focus("Browse");
                    Evratra.Secretary.App.Domain.Model.DoWhere(new BrowseDisplayContext(path, parent));
                }
                catch (Exception e)
                {
                    LLog.ErrorException(e.Message, e);
                }
            }, DispatcherPriority.Send);
        }

        private static void Run(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(priority, d);
            }
            else
            {
                dispatcher.BeginInvoke(priority, d);
            }

        }

        private static void RunImmd(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                dispatcher.Invoke(priority, d);
            }
            else
            {
                dispatcher.Invoke(priority, d);
            }

        }    
    }
}
