/*
 * Undoable group rename applied at once rather than queued: Do writes the new name and Undo the
 * old one. Each builds a DataMapGroup from that name and the group's ID and stores its Data on the
 * group.
 */
using Evratra.Secretary.Organise;
using Evratra.Secretary.Common;


namespace Evratra.Secretary.App
{
    class OrgRenameGroupAction : IAction
    {
        OrgItem group;
        string oldName = "";
        string newName = "";

        public OrgRenameGroupAction(OrgItem group, string oldName, string newName)
        {
            this.group = group;
            this.oldName = oldName;
            this.newName = newName;
        }

        public override void Undo()
        {
            if (this.CanUndo())
            {
                // If CheckOrg reports the organiser full, the rename is skipped with no message
                // beyond CheckOrg's own one-time one.
                if (CheckOrg.IsOrgOK())
                {
                    DataMapGroup dmGroup = new DataMapGroup(oldName, group.ID);
                    group.SetData(dmGroup.Data);
                }
            }
        }

        public override void Do()
        {
            if (this.CanDo())
            {
                if (CheckOrg.IsOrgOK())
                {
                    DataMapGroup dmGroup = new DataMapGroup(newName, group.ID);
                    group.SetData(dmGroup.Data);
                }
            }
        }

        public override bool CanUndo()
        {
            return true;
        }

        public override bool CanDo()
        {
            return true;
        }
    }
}
