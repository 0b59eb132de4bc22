// PENDING placeholder so that part 002 builds whole while issue 6 is written: the real class replaces it; delete this file then.
#pragma warning disable
using System;
using System.Collections;
using Evratra.Secretary.TreeListView.Tree;
namespace Evratra.Secretary.App
{
    [Serializable] class DisplayedSearchData { public void Restore() { } }
    class ResultsVM : ITreeModel { public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged; public dynamic IsCompleted, TotalItems, Results, SortBy, Increasing; public dynamic BeginNewRun(params object[] a) { return null; } public dynamic GetFilteredResults(params object[] a) { return null; } public dynamic GetSubGroup(params object[] a) { return null; } public IEnumerable GetChildren(object p) { return null; } public bool HasChildren(object p) { return false; } }
    static class DataViewSync { public static string DataToView(object o) { return null; } }
    class FilterItemVM { public FilterItemVM(string a, string b, string c, FilterVM v) { } public string FilterType; }
}
