namespace Evratra.Secretary.EvratraMonitor.Service
{
    /// <summary>
    /// The client's copy of the service's request and pipe names (ServiceStr in EvratraWS, which is internal there).
    /// </summary>
    internal static class MonitorStr
    {
        public const string CreateEntry = "CreateEntry";
        public const string GetPath = "GetPath";
        public const string GetEntryStatus = "GetEntryStatus";
        public const string EvratraMonitorClientPipe = "EvratraMonitorClientPipe";
        public const string EvratraMonitorServerPipe = "EvratraMonitorServerPipe";
        /// <summary>
        /// The service's status of an entry that is followed and found.
        /// </summary>
        public const string StatusOk = "0";
    }
}
