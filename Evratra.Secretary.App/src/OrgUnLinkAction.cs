/*
 * Undoable removal of organiser links: Do queues OrgUnLinkActionDoTask and Undo queues
 * OrgUnLinkActionUnDoTask with the same link list. The always-true CanDo and CanUndo never block
 * them.
 */
using System.Collections.Generic;
using Evratra.Secretary.Organise;


namespace Evratra.Secretary.App
{
    class OrgUnLinkAction : IAction
    {
        private List<OrgLink> links;

        public OrgUnLinkAction(List<OrgLink> links)
        {
            this.links = links;
        }

        public override void Undo()
        {
            if (this.CanUndo())
            {
                TaskManager.AddTask(new OrgUnLinkActionUnDoTask(links));
            }
        }

        public override void Do()
        {
            if (this.CanDo())
            {
                TaskManager.AddTask(new OrgUnLinkActionDoTask(links));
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
