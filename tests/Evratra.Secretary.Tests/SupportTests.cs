using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evratra.Secretary.Activation;
using Evratra.Secretary.AppStore;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Support;
using Evratra.Secretary.Support.Common;
using Evratra.Secretary.TMod;
using Evratra.Secretary.TRMod;
using Evratra.Secretary.UTMod;
using Xunit;

namespace Evratra.Secretary.Tests
{
    // Activation, support library, trial, reminder and the Support program, with their classes in Evratra.Secretary.Common, each test on a store of its own.
    public class SupportTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "support-" + Guid.NewGuid().ToString("N"));

        public SupportTests()
        {
            Directory.CreateDirectory(dir);
            LSStore.StorePath = Path.Combine(dir, "store.txt");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StoreIsNullUntilWrittenThenEmptyForAMissingKey()
        {
            Assert.Null(LSStore.Read(SupportPaths.RegKey_AutoUpdate));
            LSStore.Write(SupportPaths.RegKey_Email, "a%0Ab\r\nc");
            Assert.Equal("", LSStore.Read(SupportPaths.RegKey_AutoUpdate));
            Assert.Equal("a%0Ab\r\nc", LSStore.Read(SupportPaths.RegKey_Email));
        }

        [Fact]
        public void LogDayFilesListInTheOrderTheReportTakesThem()
        {
            File.WriteAllText(Path.Combine(dir, "20000101.log"), "");
            LLog.Initialize(dir);
            LLog.Info("started");
            string[] files = Directory.GetFiles(dir, "*.log").OrderBy(f => f, StringComparer.Ordinal).ToArray();
            Assert.Equal(DateTime.Today.ToString("yyyyMMdd") + ".log", Path.GetFileName(files.Last()));
            Assert.Contains(" INFO started", File.ReadAllText(files.Last()));
        }

        [Fact]
        public void AStoredKeyTheLicenceClientRefusesDoesNotActivateAndReactivationAnswersMap()
        {
            ActivationLib.EKey = "AAAA-BBBB-CCCC";
            Assert.False(ActivationLib.IsActivated);
            Assert.Equal(LSActivator.ActivationState.ActivationNotSuccessful, LSActivator.HandleReactivation("NOK"));
            Assert.Equal(LSActivator.ActivationState.ActivationDefault, LSActivator.HandleReactivation("DEFAULT"));
        }

        [Fact]
        public void TheTrialGateOpensOnceASerialIsStored()
        {
            Assert.True(Trial.IsNewTrial());
            LSStore.Write(SupportPaths.RegKey_Serial, "SERIAL1");
            Assert.False(Trial.IsNewTrial());
        }

        [Fact]
        public void LicenseWithNoDataFromTheLicenceClientHasEnded()
        {
            Assert.True(TrialReminder.LicenseEndDays() < 0);
        }

        [Fact]
        public void TheTenthUseOfADayCountsTheDay()
        {
            for (int i = 0; i < 11; i++)
            {
                UsageTracker.AddStat(LSStats.searchItemsOpen);
            }
            Assert.Equal("1", LSStore.Read(TrialReminderPaths.RegKey_HitTenUsageDayCount));
        }

        [Theory]
        [InlineData("-d", "True False Please describe any problems here True")]
        [InlineData("-r|Crash text|log", "False True Crash text|log False")]
        public void SupportArgsReadTheCommandLine(string arg, string expected)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            psi.ArgumentList.Add("exec");
            psi.ArgumentList.Add(typeof(SupportTests).Assembly.Location);
            psi.ArgumentList.Add(arg);
            using (Process p = Process.Start(psi))
            {
                Assert.Equal(expected, p.StandardOutput.ReadToEnd().Trim());
                p.WaitForExit();
            }
        }

        [Fact]
        public void ZipCheckerTellsAGoodZipFromABrokenOne()
        {
            string zip = Path.Combine(dir, "updates.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (StreamWriter w = new StreamWriter(archive.CreateEntry("a.txt", CompressionLevel.NoCompression).Open()))
            {
                w.Write("hello update");
            }
            Assert.True(ZipFileChecker.IsZipFileValid(zip));
            byte[] bytes = File.ReadAllBytes(zip);
            bytes[IndexOf(bytes, Encoding.ASCII.GetBytes("hello"))] ^= 0xFF;
            File.WriteAllBytes(zip, bytes);
            Assert.False(ZipFileChecker.IsZipFileValid(zip));
        }

        [Fact]
        public void UpdateCheckReadsTheServersAnswerButNeedsAnAuthenticatedServer()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string server = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            string versionQuery = null;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(server);
                listener.Start();
                Thread serve = new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext c = listener.GetContext();
                            string path = c.Request.Url.AbsolutePath;
                            if (path == "/version")
                            {
                                versionQuery = c.Request.Url.Query;
                            }
                            byte[] body = Encoding.UTF8.GetBytes(path == "/version" ? "1.2.0.5,2.0.0.0" : path == "/alive" ? "FALSE" : "OK");
                            c.Response.OutputStream.Write(body, 0, body.Length);
                            c.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true };
                serve.Start();
                SupportPaths.URL_CheckSessionAlive = server + "alive";
                SupportPaths.URL_ServerToClientChallenge = server + "challenge";
                SupportPaths.URL_ClientToServerChallenge = server + "response";
                SupportPaths.URL_GetUpdateVersion = server + "version";

                Assert.Equal("1.2.0.5,2.0.0.0", UpdateLib.WebVersionCheck(UpdateLib.CurrentInstalledVersion));
                Assert.Equal("?dtver=1.0.0.0", versionQuery);
                // the server answered every step of the handshake, but the licence client does not trust it
                Assert.Equal("", UpdateLib.AvailableDownloadVersion);
            }
        }

        [Fact]
        public void ActivationAndUpdateDownloadGoToTheServerOverHttps()
        {
            Assert.Equal("https://" + SupportPaths.LSServer + "/app/activate/activation.aspx", SupportPaths.URL_Activation);
            Assert.Equal("https://" + SupportPaths.LSServer + "/app/update/downloadupdates.aspx", SupportPaths.URL_DownloadUpdates);
        }

        [Fact]
        public void UpdateVersionsCompareByTheirNumbers()
        {
            // minor 9 to minor 10, and nothing declined yet
            Assert.True(UpdateLib.ParseVersion("1.9.0.0") < UpdateLib.ParseVersion("1.10.0.0"));
            Assert.True(UpdateLib.ParseVersion("") < UpdateLib.ParseVersion("1.0.0.5"));
        }

        [Fact]
        public void WaitingForAProcessThatOutlivesTheTimeoutDoesNotThrow()
        {
            Assert.Equal(-1, ProcessUtils.RunAndWaitProcess("sleep", "2", 100));
        }

        private static int IndexOf(byte[] data, byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++)
            {
                if (data.Skip(i).Take(part.Length).SequenceEqual(part))
                {
                    return i;
                }
            }
            return -1;
        }
    }

    // Run as a program (dotnet exec <this assembly> <argument>): prints what the Support program's SupportArgs read.
    public static class SupportArgsProbe
    {
        public static void Main(string[] args)
        {
            Console.WriteLine(SupportArgs.ShowUpdates + " " + SupportArgs.ShowReport + " " + SupportArgs.ReportMessage.Replace("\r\n", "|") + " "
                + SupportArgs.ToClearReportMessage);
        }
    }
}
