/*
 * Undoable link operation. Do and Undo do not change the organiser themselves but queue
 * OrgLinkActionDoTask or OrgLinkActionUnDoTask on TaskManager. Each task gets the same OrgLink
 * list, the optional newly created group and that group's parent. The parent is found once at
 * construction, so both directions use the same value.
 */
using System.Collections.Generic;
using Evratra.Secretary.Organise;


namespace Evratra.Secretary.App
{
    /// <summary>
    /// Records one parent-item pair and whether the item was already under the parent; this is the
    /// data the link tasks receive.
    /// </summary>
    class OrgLink
    {
        public OrgLink(OrgItem parent, OrgItem item, bool previouslyExists)
        {
            this.Parent = parent;
            this.Item = item;
            this.PreviouslyExists = previouslyExists;
        }

        public OrgItem Parent { get; set; }
        public OrgItem Item { get; set; }
        public bool PreviouslyExists { get; set; }
    }


    class OrgLinkAction : IAction
    {
        private List<OrgLink> links;
        /// <summary>
        /// Null when the operation created no group, in which case newGroupParent stays null too.
        /// </summary>
        private OrgItem newGroupCreated;
        private OrgItem newGroupParent;

        public OrgLinkAction(List<OrgLink> links)
            : this(links,null)
        {
        }

        public OrgLinkAction(List<OrgLink> links, OrgItem newGroupCreated)
        {
            this.links = links;
            this.newGroupCreated = newGroupCreated;
            SetNewGroupParent();
        }

        private void SetNewGroupParent()
        {
            if (this.newGroupCreated != null)
            {
                // Takes only the first parent returned; with no parents, newGroupParent stays
                // null.
                OrgItemCollection parents = newGroupCreated.GetParents();
                
                foreach (OrgItem item in parents)
                {
                    this.newGroupParent = item;
                    break;
                }
            }
        }


        public override void Undo()
        {
            if (this.CanUndo())
            {
                TaskManager.AddTask(new OrgLinkActionUnDoTask(links,newGroupCreated,newGroupParent));
            }
        }

        public override void Do()
        {
            if (this.CanDo())
            {
                TaskManager.AddTask(new OrgLinkActionDoTask(links,newGroupCreated,newGroupParent));
            }
        }

        /// <summary>
        /// Always true, so Do and Undo always queue their task.
        /// </summary>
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
