/*
 * Holds the parent OrgItem passed at construction in a settable property, with no other state or
 * behaviour.
 */
using System.Windows;
using Evratra.Secretary.Organise;
using Evratra.Secretary.Common;


namespace Evratra.Secretary.App
{
    class NewGroupVM
    {
        public NewGroupVM(OrgItem parentGroup)
        {
            ParentGroup = parentGroup;
        }
        public OrgItem ParentGroup { get; set;  }
    }
}
