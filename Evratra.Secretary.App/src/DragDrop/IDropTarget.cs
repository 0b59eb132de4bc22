namespace Evratra.Secretary.DragDrop
{
    /// <summary>
    /// Decides in DragOver what a drop would do (Effects None refuses it) and does it in Drop.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(DropInfo dropInfo);

        void Drop(DropInfo dropInfo);
    }
}
