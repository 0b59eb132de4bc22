using System.Collections.Generic;
using System.Xml;

namespace Evratra.Secretary.EvratraMonitor.Service
{
    /// <summary>
    /// Reply items of the list requests, each in ServiceHelper's list encoding.
    /// </summary>
    static class MonitorHelper
    {
        /// <summary>
        /// [path, time]
        /// </summary>
        public static string EncodeTrack(Track track)
        {
            return ServiceHelper.Encode(new List<string> { track.Path, XmlConvert.ToString(track.Time, XmlDateTimeSerializationMode.RoundtripKind) });
        }

        /// <summary>
        /// [id, status, current path]
        /// </summary>
        public static string EncodeEntry(Entry entry)
        {
            Track last = entry.Tracks.Count > 0 ? entry.Tracks[entry.Tracks.Count - 1] : null;
            return ServiceHelper.Encode(new List<string> { "" + entry.ID, "" + entry.Status, last == null ? "" : last.Path });
        }
    }
}
