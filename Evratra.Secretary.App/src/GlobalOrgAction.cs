/*
 * Keeps one shared pair of undo and redo stacks for organization edits, each with a label naming
 * the kind of action on top. Callers push actions with PushUndo or PushRedo and take them back
 * with PopUndo or PopRedo, and each of these refreshes that stack's label. Clearing a stack
 * empties it and blanks its label.
 */
namespace Evratra.Secretary.App
{
    class GlobalOrgAction
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first read.
        /// </summary>
        private static GlobalOrgAction instance;

        public ActionStack us = new ActionStack();
        public ActionStack rs = new ActionStack();

        public GlobalOrgAction()
        {
            us.ActionText = "Undo";
            rs.ActionText = "Redo";
        }

         // return an instance of GlobalOrgAction: Factory method call
        public static GlobalOrgAction Instance
        {
            get
            {
                // Created on the first read; every later read returns the same object and its
                // stacks.
                if (instance == null)
                {
                    instance = new GlobalOrgAction();
                }
                return instance;
            }
        }

        /// <summary>
        /// Save an undo action to the undo stack
        /// </summary>
        public void PushUndo(IAction action)
        {
            us.PushAction(action);
            SetUndoToolTip(action);

        }

        /// <summary>
        /// Save an redo action to the redo stack
        /// </summary>
        public void PushRedo(IAction action)
        {
            rs.PushAction(action);
            SetRedoToolTip(action);
        }

        public IAction PopUndo()
        {            
            IAction action = null;
            // Returns null when the undo stack is empty, so callers must check the result.
            if (us.Count > 0)
            {
                action = us.PopAction();  //remove the top action first
                // The label is refreshed only if an action remains, so popping the last action
                // leaves the label naming the removed one.
                if(us.Count > 0)
                {
                    IAction newAction = us.Peek();//set the tooltip for the next toppest action
                    SetUndoToolTip(newAction);
                }
            }
            return action;
        }

        public IAction PopRedo()
        {
            IAction action = null;
            if (rs.Count > 0)
            {
                action = rs.PopAction();
                if (rs.Count > 0)
                {
                    IAction newAction = rs.Peek();//set the tooltip for the next toppest action
                    SetRedoToolTip(newAction);
                }
            }
            return action;
        }

        public void ClearUndo()
        {
            us.ClearActions();
            // Sets the label to empty text, not the plain "Undo" that the constructor sets.
            us.ActionText = "";
        }

        public void ClearRedo()
        {
            rs.ClearActions();
            rs.ActionText = "";
        }

        private void SetUndoToolTip(IAction action)
        {
            // Resetting to plain text first makes an unmatched action type show "Undo". The checks
            // are separate ifs, so if an action matched several types, the last match wins.
            us.ActionText = "Undo";
            if (action is OrgLinkAction)
                us.ActionText = "Undo Add";
            if (action is OrgUnLinkAction)
                us.ActionText = "Undo Remove";
            if (action is OrgLinkUnLinkAction)
                us.ActionText = "Undo Move";
            if (action is OrgRenameGroupAction)
                us.ActionText = "Undo Rename";
        }

        private void SetRedoToolTip(IAction action)
        {
            // Follows the same rules as the undo label.
            rs.ActionText = "Redo";
            if (action is OrgLinkAction)
                rs.ActionText = "Redo Add";
            if (action is OrgUnLinkAction)
                rs.ActionText = "Redo Remove";
            if (action is OrgLinkUnLinkAction)
                rs.ActionText = "Redo Move";
            if (action is OrgRenameGroupAction)
                rs.ActionText = "Redo Rename";
        }
    }
}
