/*
 * Keeps two action stacks, one for undo and one for redo, behind a lazily created shared instance,
 * and keeps each stack's ActionText label in step with its top action. Pushing an action sets the
 * stack's label from that action. Popping sets the label from the action now on top. Clearing
 * empties a stack and restores its plain label.
 */
namespace Evratra.Secretary.App
{
	// Encapsulates the browse history

	internal class GlobalBrowseAction
	{
        public static GlobalBrowseAction Instance
        {
            get
            {
                // The instance is created on first access and reused by every later call.
                if (instance == null)
                    instance = new GlobalBrowseAction();
                return instance;
            }
        }

        public GlobalBrowseAction()
		{
            us.ActionText = "Undo";
            rs.ActionText = "Redo";
		}

        // --- Global events relating to browser actions ---

        public void PushUndo( IAction action )
        {
            us.PushAction( action );
            SetUndoToolTip( action );
        }

        public void PushRedo( IAction action )
        {
            rs.PushAction( action );
            SetRedoToolTip( action );
        }

        public IAction PopUndo()
        {
            IAction action = null;
            // Popping an empty stack returns null and leaves the label unchanged.
            if (us.Count > 0)
            {
                action = us.PopAction();
                // After the pop, the label is recomputed from the action now on top, so it names
                // what the next undo would reverse.
                if (us.Count > 0)
                {
                    IAction act = us.Peek();
                    SetUndoToolTip( act );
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
                // As in PopUndo, the redo label follows the new top action.
                if (rs.Count > 0)
                {
                    IAction act = rs.Peek();
                    SetRedoToolTip( act );
                }
            }
            return action;
        }

        public void ClearUndo()
        {
            us.ClearActions();

            // This restores the same plain label the constructor sets.
            us.ActionText = "Undo";
        }

        public void ClearRedo()
        {
            rs.ClearActions();

            rs.ActionText = "Redo";
        }

        private void SetUndoToolTip( IAction action )
        {
            // The label starts plain, so an unrecognised action type leaves "Undo". The checks are
            // separate ifs, so an action matching more than one type gets the last matching label.
            us.ActionText = "Undo";
            if (action is BrowseRenamedAction)
            {
                us.ActionText = "Undo Rename";
            }
            if (action is BrowseCutPasteAction)
            {
                us.ActionText = "Undo Move";
            }
            if (action is BrowseCopyPasteAction)
            {
                us.ActionText = "Undo Copy";
            }
        }

        private void SetRedoToolTip( IAction action )
        {
            // Works like SetUndoToolTip, with the redo labels.
            rs.ActionText = "Redo";
            if (action is BrowseRenamedAction)
            {
                rs.ActionText = "Redo Rename";
            }
            if (action is BrowseCutPasteAction)
            {
                rs.ActionText = "Redo Move";
            }
            if (action is BrowseCopyPasteAction)
            {
                rs.ActionText = "Redo Copy";
            }
        }

        // -- Member fields ----
        public ActionStack us = new ActionStack();
        /// <summary>
        /// The redo stack; us above is the undo stack.
        /// </summary>
        public ActionStack rs = new ActionStack();

        /// <summary>
        /// Backing field for Instance, null until first accessed.
        /// </summary>
        private static GlobalBrowseAction instance;
	}
}
