/*
 * Runs a Windows service that answers record requests arriving through a listener. The constructor
 * prepares a folder under the roaming application data folder and starts logging there. OnStart
 * creates the Manager, attaches one handler per request event of MonitorServiceListener and starts
 * it, and OnStop stops the listener. Each handler calls into manager.Records. For requests that
 * return data, it writes one string reply back through ServiceHelper.ServerWriteToClient, and
 * sends a fixed fallback reply when the call throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using Evratra.Secretary.BlackBox;
using System.Windows.Forms;

namespace Evratra.Secretary.EvratraMonitor.Service
{
    internal class MonitorService : ServiceBase
    {
        /// <summary>
        /// Created in OnStart, so handlers can reach the record store only after the service has
        /// started; every request goes through its Records property.
        /// </summary>
        private Manager manager;
        private MonitorServiceListener listener;
        #region core functions

        public MonitorService()
        {
            // Name the Windows Service
            ServiceName = "Evratra Service";
            CanPauseAndContinue = true;
            CanShutdown = true;
            CanStop = true;
            AutoLog = false;
            // The path ends in a backslash, so appending Log below places the log directly inside
            // this folder.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Evratra Corporation\\Evratra Secretary\\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(path);
            // The bitwise OR adds NotContentIndexed while keeping any attribute flags the folder
            // already has.
            folder.Attributes = folder.Attributes | FileAttributes.NotContentIndexed;
            // Logging is set up in the constructor, so the LLog.Info calls in OnStart and OnStop
            // have a target.
            LLog.Initialize(path + "Log");
        }

        private static void Main()
        {
            // In debug mode the instance is built and started directly, without the service
            // control manager, so OnStart runs in-process; otherwise ServiceBase.Run hands it to
            // the service control manager.
            if (ServiceHelper.IsDebug)
            {
                MonitorService service = new MonitorService();
                service.OnStart(new string[]{});
            }
            else
            {
                Run(new MonitorService());
            }
        }

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            manager = new Manager();
            listener = new MonitorServiceListener();
            // Every handler is attached before listener.Start, so requests raised once listening
            // begins find a subscriber.
            listener.CreateEntryRequest += new CreateEntryRequest(listener_CreateEntryRequest);
            listener.RemoveRequest += new RemoveRequest(listener_RemoveRequest);
            listener.GetPathRequest += new GetPathRequest(listener_GetPathRequest);
            listener.GetEntryStatusRequest += new GetEntryStatusRequest(listener_GetEntryStatusRequest);
            listener.GetTracksRequest += new GetTracksRequest(listener_GetTracksRequest);
            listener.ClearTracksRequest += new ClearTracksRequest(listener_ClearTracksRequest);
            listener.GetAllEntriesRequest += new GetAllEntriesRequest(listener_GetAllEntriesRequest);
            listener.ClearAllEntriesRequest += new ClearAllEntriesRequest(listener_ClearAllEntriesRequest);
            listener.Start();
            LLog.Info("LanviRo Started");
        }

        protected override void OnStop()
        {
            listener.Stop();
            LLog.Info("LanviRo Stopped");
            base.OnStop();
        }

        #endregion

        #region events

        /// <summary>
        /// Replies with the new entry's id as text, or -1 if creating it throws.
        /// </summary>
        private void listener_CreateEntryRequest(string path)
        {
            try
            {
                Console.WriteLine("Create Entry " + path);
                int id = manager.Records.CreateEntry(path);
                ServiceHelper.ServerWriteToClient("" + id);
            }
            catch (Exception ex)
            {
                // In debug mode the exception is shown in a modal message box, which blocks this
                // handler until it is closed, before the fallback reply is sent.
                if (ServiceHelper.IsDebug)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                }
                ServiceHelper.ServerWriteToClient("-1");
            }
        }
        /// <summary>
        /// Sends no reply, whether the removal succeeds or throws; a failure is visible only in
        /// debug mode.
        /// </summary>
        private void listener_RemoveRequest(int id)
        {
            try
            {
                Console.WriteLine("Remove Entry " + +id);
                manager.Records.Remove(id);
            }
            catch (Exception ex)
            {
                if (ServiceHelper.IsDebug)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Replies with the path of the entry's last track. The reply is an empty string both when
        /// there is no last track and when the lookup throws, so the client cannot tell those cases
        /// apart.
        /// </summary>
        private void listener_GetPathRequest(int id)
        {
            try
            {
                Console.WriteLine("Get Path " + +id);
                var track = manager.Records.GetLastTrack(id);
                string result = "";
                if (track != null)
                {
                    result = manager.Records.GetLastTrack(id).Path;
                }
                ServiceHelper.ServerWriteToClient(result);
            }
            catch (Exception ex)
            {
                if (ServiceHelper.IsDebug)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                }
                ServiceHelper.ServerWriteToClient("");
            }
        }
        /// <summary>
        /// Replies with the entry's Status as text; if GetEntry throws, or returns null so that
        /// reading Status throws, the reply is 1.
        /// </summary>
        private void listener_GetEntryStatusRequest(int id)
        {
            try
            {
                Console.WriteLine("Get Status " + +id);
                ServiceHelper.ServerWriteToClient("" + manager.Records.GetEntry(id).Status);
            }
            catch (Exception ex)
            {
                if (ServiceHelper.IsDebug)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                }
                ServiceHelper.ServerWriteToClient("1");
            }
        }

        /// <summary>
        /// Each track is encoded by MonitorHelper.EncodeTrack, and ServiceHelper.Encode joins the
        /// list into one reply. An entry with no tracks yields Encode of an empty list, while a
        /// failure yields an empty string.
        /// </summary>
        private void listener_GetTracksRequest(int id)
        {
            try
            {
                Console.WriteLine("Get Tracks " + +id);
                List<Track> tracks = manager.Records.GetTracks(id);
                List<string> result = new List<string>();
                foreach (var track in tracks)
                {
                    result.Add(MonitorHelper.EncodeTrack(track));
                }
                ServiceHelper.ServerWriteToClient(ServiceHelper.Encode(result));
            }
            catch (Exception ex)
            {
                if (ServiceHelper.IsDebug)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                }
                ServiceHelper.ServerWriteToClient("");
            }
        }
        /// <summary>
        /// Like the remove handler, it sends no reply on success or failure.
        /// </summary>
        private void listener_ClearTracksRequest(int id)
        {
            try
            {
                Console.WriteLine("Clear Tracks " + +id);
                manager.Records.ClearTracks(id);
            }
            catch (Exception ex)
            {
                if (ServiceHelper.IsDebug)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Builds its reply like the tracks handler, encoding each entry with
        /// MonitorHelper.EncodeEntry and sending an empty string if anything throws.
        /// </summary>
        private void listener_GetAllEntriesRequest()
        {
            try
            {
                Console.WriteLine("Get All Entries ");
                var entries = manager.Records.GetAllEntries();
                List<string> result = new List<string>();
                foreach (var entry in entries)
                {
                    result.Add(MonitorHelper.EncodeEntry(entry));
                }
                ServiceHelper.ServerWriteToClient(ServiceHelper.Encode(result));
            }
            catch (Exception ex)
            {
                if (ServiceHelper.IsDebug)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                }
                ServiceHelper.ServerWriteToClient("");
            }
        }
        /// <summary>
        /// Sends no reply, so the client gets no confirmation that all entries were cleared.
        /// </summary>
        void listener_ClearAllEntriesRequest()
        {
            try
            {
                Console.WriteLine("Clear All Entries ");
                manager.Records.ClearAllEntries();
            }
            catch (Exception ex)
            {
                if (ServiceHelper.IsDebug)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                }
            }

        }
        #endregion

    }
}
