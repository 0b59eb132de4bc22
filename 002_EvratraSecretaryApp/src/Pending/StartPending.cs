// PENDING placeholder so that part 002 builds whole while issue 8 is written: the real class replaces it; delete this file then.
#pragma warning disable
namespace Evratra.Secretary.App
{
    partial class App : System.Windows.Application { public static MainForm MainForm { get; set; } public static void DoResponse() { } public static void DoEvents() { } }
    static class AppComment { public static void ShowCommentBox(System.Windows.Point p) { } }
    class AddToGroupsWindow : System.Windows.Window { public AddToGroupsWindow(object[] i) { } }
    static class ShellOrgUtils { public static int GetFirstOrgGroup(object o) { return -1; } }
    class IShellOrgRes { public enum OrgBits { KIS = 2, IMP = 3, INT = 4 } }
}
