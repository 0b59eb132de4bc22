using System.Collections.ObjectModel;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Tree model of the Browse list: the root holds the two visual groups (path trail and folder
    /// contents), whose items are the rows, as in the organiser's list.
    /// </summary>
    class BrowseResultsVM : OrgResultsVM
    {
        public BrowseResultsVM(ObservableCollection<object> finalRes)
            : base(finalRes)
        {
        }
    }
}
