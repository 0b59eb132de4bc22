// PENDING placeholder so that part 002 builds whole while issue 3 is written: the real class replaces it; delete this file then.
#pragma warning disable
namespace Evratra.Secretary.EvratraMonitor.Service
{
    public class MonitorServiceAccess { public int CreateEntry(string p) { return -1; } public string GetEntryPath(int i) { return ""; } public bool GetEntryStatus(int i) { return false; } }
}
