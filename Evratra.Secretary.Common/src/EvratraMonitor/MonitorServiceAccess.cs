namespace Evratra.Secretary.EvratraMonitor.Service
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using Evratra.Secretary.BlackBox;

    /// <summary>
    /// The program's client of the monitor service (EvratraWS). Each call sends one request over the request pipe and
    /// waits briefly for the reply on the reply pipe; a service that is absent or silent only means "not tracked".
    /// </summary>
    public class MonitorServiceAccess
    {
        private const int ConnectTimeout = 500;
        private const int ReplyTimeout = 2000;

        /// <summary>
        /// The reply pipe has one fixed name, so one request at a time.
        /// </summary>
        private static readonly object sync = new object();

        /// <summary>
        /// Starts following the file or folder; its entry id, or -1 on failure.
        /// </summary>
        public int CreateEntry(string path)
        {
            int id;
            string reply = Request(MonitorStr.CreateEntry, path);
            return reply != null && int.TryParse(reply, out id) ? id : -1;
        }

        /// <summary>
        /// The entry's current path, or "" when the entry is unknown or the service does not answer.
        /// </summary>
        public string GetEntryPath(int id)
        {
            return Request(MonitorStr.GetPath, id.ToString()) ?? "";
        }

        /// <summary>
        /// True when the service follows the entry and finds it at its current path.
        /// </summary>
        public bool GetEntryStatus(int id)
        {
            return Request(MonitorStr.GetEntryStatus, id.ToString()) == MonitorStr.StatusOk;
        }

        private static string Request(string command, string arg)
        {
            lock (sync)
            {
                try
                {
                    using (NamedPipeServerStream reply = new NamedPipeServerStream(MonitorStr.EvratraMonitorClientPipe,
                        PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        ServiceHelper.WriteToPipe(MonitorStr.EvratraMonitorServerPipe,
                            ServiceHelper.Encode(new List<string> { command, arg }), ConnectTimeout);
                        if (!reply.WaitForConnectionAsync().Wait(ReplyTimeout))
                        {
                            return null;
                        }
                        using (StreamReader reader = new StreamReader(reply, ServiceHelper.Utf8))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LLog.Trace("Monitor service: " + command + " " + ex.Message);
                    return null;
                }
            }
        }
    }
}
