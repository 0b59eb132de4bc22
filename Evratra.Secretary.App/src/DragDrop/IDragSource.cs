namespace Evratra.Secretary.DragDrop
{
    /// <summary>
    /// Fills DragInfo.Data and Effects when a drag starts on an element marked IsDragSource; a drag
    /// with no data or no effect does not start.
    /// </summary>
    public interface IDragSource
    {
        void StartDrag(DragInfo dragInfo);
    }
}
