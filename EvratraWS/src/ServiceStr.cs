/*
 * Holds the command names and pipe names as string constants, a recovery action enumeration, and
 * the delegate types whose signatures the request handlers in MonitorService match.
 */
namespace Evratra.Secretary.EvratraMonitor.Service
{
    class ServiceStr
    {
        public const string CreateEntry = "CreateEntry";
        public const string Remove = "Remove";
        public const string GetPath = "GetPath";
        public const string GetTracks = "GetTracks";
        public const string GetEntryStatus = "GetEntryStatus";
        public const string ClearTracks = "ClearTracks";
        public const string GetAllEntries = "GetAllEntries";
        public const string ClearAllEntries = "ClearAllEntries";
        /// <summary>
        /// The client and server sides of the pipe connection use these two separate names.
        /// </summary>
        public const string EvratraMonitorClientPipe = "EvratraMonitorClientPipe";
        public const string EvratraMonitorServerPipe = "EvratraMonitorServerPipe";
    }

    public enum RecoverAction
    {
        None,
        Restart,
        Reboot,
        RunCommand
    }

    /// <summary>
    /// Requests on one entry take its int id, creation takes a path, and the two requests covering
    /// all entries take no argument.
    /// </summary>
    delegate void CreateEntryRequest(string path);
    delegate void RemoveRequest(int id);
    delegate void GetPathRequest(int id);
    delegate void GetEntryStatusRequest(int id);
    delegate void GetTracksRequest(int id);
    delegate void ClearTracksRequest(int id);
    delegate void GetAllEntriesRequest();
    delegate void ClearAllEntriesRequest();
}
