using System.Windows;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// A group as one crumb of the organiser's path trail: bold when it is the group shown, gray and
    /// indented when it lies past the crumb clicked.
    /// </summary>
    class OrgGroupPathVM : OrgGroupVM
    {
        private bool gray;
        private FontWeight fontWeight = FontWeights.Regular;
        private int spaceIndent;

        public OrgGroupPathVM(int id, int parentId)
            : base(id, parentId)
        {
        }

        public new bool Gray
        {
            get { return gray; }
            set { gray = value; DoPropertyChanged("Gray"); }
        }

        public FontWeight FontWeight
        {
            get { return fontWeight; }
            set { fontWeight = value; DoPropertyChanged("FontWeight"); }
        }

        public int SpaceIndent
        {
            get { return spaceIndent; }
            set { spaceIndent = value; DoPropertyChanged("SpaceIndent"); }
        }
    }
}
