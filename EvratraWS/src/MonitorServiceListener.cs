using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.EvratraMonitor.Service
{
    /// <summary>
    /// Reads requests from the request pipe, one connection each, and raises the matching event; the handler writes
    /// the reply itself. Runs on a foreground thread, which keeps the debug-mode process alive.
    /// </summary>
    class MonitorServiceListener
    {
        public event CreateEntryRequest CreateEntryRequest;
        public event RemoveRequest RemoveRequest;
        public event GetPathRequest GetPathRequest;
        public event GetEntryStatusRequest GetEntryStatusRequest;
        public event GetTracksRequest GetTracksRequest;
        public event ClearTracksRequest ClearTracksRequest;
        public event GetAllEntriesRequest GetAllEntriesRequest;
        public event ClearAllEntriesRequest ClearAllEntriesRequest;

        private Thread thread;
        private volatile bool stopping;

        public void Start()
        {
            stopping = false;
            thread = new Thread(Listen);
            thread.Name = "MonitorServiceListener";
            thread.Start();
        }

        /// <summary>
        /// Lets the request in hand finish, then ends the loop: an empty connection wakes the waiting pipe.
        /// </summary>
        public void Stop()
        {
            stopping = true;
            try
            {
                using (NamedPipeClientStream wake = new NamedPipeClientStream(".", ServiceStr.EvratraMonitorServerPipe, PipeDirection.Out))
                {
                    wake.Connect(1000);
                }
            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }
            thread.Join(5000);
        }

        private void Listen()
        {
            while (!stopping)
            {
                try
                {
                    string request;
                    using (NamedPipeServerStream pipe = CreatePipe())
                    {
                        pipe.WaitForConnection();
                        using (StreamReader reader = new StreamReader(pipe))
                        {
                            request = reader.ReadToEnd();
                        }
                    }
                    if (!stopping && request != "")
                    {
                        Raise(ServiceHelper.Decode(request));
                    }
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                    // a pipe that cannot be made fails again at once
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// On Windows the service's account owns the pipe, so the users' programs are given write access.
        /// </summary>
        private static NamedPipeServerStream CreatePipe()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return new NamedPipeServerStream(ServiceStr.EvratraMonitorServerPipe, PipeDirection.In, 1);
            }
            PipeSecurity security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                PipeAccessRights.ReadWrite, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                PipeAccessRights.FullControl, AccessControlType.Allow));
            return new NamedPipeServerStream(ServiceStr.EvratraMonitorServerPipe, PipeDirection.In, 1,
                PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, security);
        }

        /// <summary>
        /// [command, argument]; an unknown command or an id that is not a number is ignored.
        /// </summary>
        private void Raise(List<string> request)
        {
            string arg = request.Count > 1 ? request[1] : "";
            int id;
            bool isID = int.TryParse(arg, out id);
            switch (request[0])
            {
                case ServiceStr.CreateEntry:
                    if (CreateEntryRequest != null) CreateEntryRequest(arg);
                    break;
                case ServiceStr.Remove:
                    if (isID && RemoveRequest != null) RemoveRequest(id);
                    break;
                case ServiceStr.GetPath:
                    if (isID && GetPathRequest != null) GetPathRequest(id);
                    break;
                case ServiceStr.GetEntryStatus:
                    if (isID && GetEntryStatusRequest != null) GetEntryStatusRequest(id);
                    break;
                case ServiceStr.GetTracks:
                    if (isID && GetTracksRequest != null) GetTracksRequest(id);
                    break;
                case ServiceStr.ClearTracks:
                    if (isID && ClearTracksRequest != null) ClearTracksRequest(id);
                    break;
                case ServiceStr.GetAllEntries:
                    if (GetAllEntriesRequest != null) GetAllEntriesRequest();
                    break;
                case ServiceStr.ClearAllEntries:
                    if (ClearAllEntriesRequest != null) ClearAllEntriesRequest();
                    break;
            }
        }
    }
}
