/*
 * Downloads one update version and hands it to the update copier. Construction stores the
 * requested version. Once the window has loaded, a connectivity check leads to a start notice to
 * the server and a background thread that streams the package into a temporary file, posting
 * progress to the bar. Unless Cancel has set its flag, the copier process is run on that file and
 * waited for; then the version is stored as downloaded and an end notice is sent. Every path out
 * of the thread, including errors, closes the dialog through the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;
using System.Windows.Input;
using System.Net;
using System.IO;

using Evratra.Secretary.AppStore;
using Evratra.Secretary.Support.Common;

using System.Web;

namespace Evratra.Secretary.Support
{
    /// <summary>
    /// Interaction logic for DownloadDialog.xaml
    /// </summary>
    public partial class DownloadDialog : Window
    {
        protected delegate void ADelegate();
        /// <summary>
        /// Set on the UI thread by Cancel and read by the download thread before each chunk is
        /// written.
        /// </summary>
        bool cancelDownload;
        /// <summary>
        /// Set only after the copier process has exited. It gates recording the downloaded version
        /// and sending the end notice.
        /// </summary>
        bool successDownload;
        string downloadVer = "";

        public DownloadDialog(String downloadVer)
        {
            InitializeComponent();
            this.downloadVer = downloadVer;
            // The version is recorded as soon as the dialog is created, before any connection is
            // tried.
            LSStore.Write(SupportPaths.RegKey_CheckVersion, downloadVer);
        }


        private void StartDownload()
        {
            // Without a connection nothing is downloaded, and the dialog closes after the error is
            // shown.
            if (WebUtils.Connect())
            {
                DownloadStart();
                DownloadFile(SupportPaths.URL_DownloadUpdates + "?version=" + downloadVer);
            }
            else
            {
                AppError.ShowError("Download is unable to connect to the server. Please check your internet connection");
                Close();
            }
        }

        // Giving information
        //
        private void DownloadStart()
        {
            if (WebUtils.Connect())
            {
                // Reports the installed version, the account token and the version being fetched.
                // The token is URL-encoded because it travels in a query string.
                String webCallString = SupportPaths.URL_SetUpdateInfo +
                        "?dtversion=" + UpdateLib.CurrentInstalledVersion +
                        "&token=" + HttpUtility.UrlEncode(ActivationLib.EToken) +
                        "&dlversion=" + downloadVer;

                WebUtils.WebCall(webCallString);
            }
        }
        private void DownloadEnd()
        {
            if (WebUtils.Connect())
            {
                // Same notice as at the start, plus whether the copier ran to completion.
                String webCallString = SupportPaths.URL_SetUpdateInfo +
                        "?dtversion=" + UpdateLib.CurrentInstalledVersion +
                        "&token=" + HttpUtility.UrlEncode(ActivationLib.EToken) +
                        "&dlversion=" + downloadVer +
                        "&success=" + (successDownload ? "yes" : "no");

                WebUtils.WebCall(webCallString);
            }
        }

        private void DownloadFile(String url)
        {
            // The transfer runs on its own background thread so the window stays responsive. It
            // must not touch controls directly, which is why progress and closing go through Run.
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    String path = Path.GetTempFileName();

                    using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                        request.CookieContainer = WebUtils.ckc;
                        using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        using Stream responseStream = response.GetResponseStream();

                        long bytesDownloaded = 0;
                        int bytesCount = 100000;
                        // ContentLength is -1 when the server sends no length, and in that case no
                        // progress is shown.
                        long fileSize = response.ContentLength;
                        byte[] buffer = new byte[bytesCount];

                        int count = responseStream.Read(buffer, 0, bytesCount);
                        while (count > 0)
                        {
                            if (cancelDownload) break;

                            fileStream.Write(buffer, 0, count);
                            bytesDownloaded += count;
                            count = responseStream.Read(buffer, 0, bytesCount);

                            // This is the percent of bytes written so far. For example, 100000 of
                            // 250000 bytes gives 100 * 100000 / 250000 = 40.
                            if (fileSize > 0) SetProgress((int)(100L * bytesDownloaded / fileSize));

                            System.Threading.Thread.Sleep(10);
                        }

                        responseStream.Close();
                        fileStream.Flush();
                        fileStream.Close();

                        // A cancelled download skips the copier and the success steps.
                        if (!cancelDownload)
                        {

                            // Start UpdateRollbackCopier.exe
                            using (Process process = Process.Start(
                                new ProcessStartInfo()
                                {
                                    FileName = "Evratra.Secretary.UpdateRollbackCopier.exe",
                                    Arguments = "-update \"" + path + "\""
                                }
                            )) { process.WaitForExit(); }

                            successDownload = true;
                        }
                    }



                    if (cancelDownload)
                        AppError.ShowError("Downloading of updates is cancelled. You may download again from Secretary Support.");

                    if (successDownload)
                    {
                        LSStore.Write(SupportPaths.RegKey_DownloadedUpdateVersion, downloadVer);
                        DownloadEnd();
                    }

                    // Close is queued at Send priority so it runs ahead of pending progress
                    // updates. Any exception thrown by Close is ignored.
                    Run(new ADelegate(() => { try { Close(); } catch {} }), DispatcherPriority.Send);

                }
                catch (Exception ex)
                {
                    // Any failure, from the request through to the copier, ends up here, and the
                    // dialog is closed the same way.
                    AppError.ShowError("Error encoutered downloading updates. You may try again from Secretary Support.", ex.Message);
                    Run(new ADelegate(() => { try { Close(); } catch {} }), DispatcherPriority.Send);
                }

            }))
            { ApartmentState = ApartmentState.STA, IsBackground = true, Name = "SupportDownloadDialog" }.Start();

        }

        /// <summary>
        /// Called from the download thread. The control updates are queued to the UI thread at
        /// Normal priority.
        /// </summary>
        private void SetProgress(int progress)
        {
            Run(new ADelegate(() =>
            {
                DownloadProgress.Value = progress;
                DownloadProgressText.Text = "Downloading: " + progress + "% Completed";
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Only raises the flag. The download thread stops at its next chunk and then closes the
        /// dialog.
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            cancelDownload = true;
        }



        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        // WndProc
        //
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }

        /// <summary>
        /// Returns zero without setting handled, so every message goes on to normal processing.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            hwndSource.AddHook(WndProc);
            // started once shown, so that a failed start can close the dialog
            StartDownload();
        }


        /// Custom Run
        /// 
        protected void Run(ADelegate d, DispatcherPriority priority)
        {
            // Queues d on the window's dispatcher at the given priority from any thread, and
            // returns before d runs.
            if (this.Dispatcher.CheckAccess())
                this.Dispatcher.BeginInvoke(priority, d);
            else
                this.Dispatcher.BeginInvoke(priority, d);
        }
    }
}
