/*
 * Undoable operation over a source group and a list of links. Do queues OrgLinkUnLinkActionDoTask
 * and Undo queues OrgLinkUnLinkActionUnDoTask on TaskManager, each built with the same group and
 * list.
 */
using System.Collections.Generic;
using Evratra.Secretary.Organise;


namespace Evratra.Secretary.App
{
    class OrgLinkUnLinkAction : IAction
    {
        OrgItem srcGroup;
        List<OrgLink> links;
   
        public OrgLinkUnLinkAction(OrgItem srcGroup, List<OrgLink> links)
        {
            this.srcGroup = srcGroup;
            this.links = links;
        }

        public override void Undo()
        {
            if (this.CanUndo())
            {
                TaskManager.AddTask(new OrgLinkUnLinkActionUnDoTask(srcGroup, links));
            }
        }

        public override void Do()
        {
            if (this.CanDo())
            {
                TaskManager.AddTask(new OrgLinkUnLinkActionDoTask(srcGroup, links));
            }
        }

        /// <summary>
        /// Always true, so the gates in Do and Undo never block queuing.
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
