/*
 * Base type for undoable actions. Its Do and Undo do nothing, and CanDo and CanUndo both return
 * false.
 */
namespace Evratra.Secretary.App
{
    class IAction
    {
        public virtual void Undo()
        {
        }

        public virtual void Do()
        {
        }

        public virtual bool CanUndo()
        {
            return false;
        }

        public virtual bool CanDo()
        {
            return false;
        }
    }
}
