using System.Collections;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Model of the organiser's group tree: the child groups of the root (group 0) are the tree's
    /// top items, each bringing its own child groups.
    /// </summary>
    class OrgTreeVM
    {
        public OrgTreeVM()
        {
            Root = new OrgGroupVM(Domain.Model.LOrganise.SystemRoot.ID);
        }

        public OrgGroupVM Root { get; private set; }

        public IEnumerable Groups
        {
            get { return Root.Groups; }
        }

        /// <summary>
        /// Selects the group in the tree, expanding the groups above it.
        /// </summary>
        public void SelectGroup(int id)
        {
            OrgGroupVM.SelectGroup(id);
        }
    }
}
