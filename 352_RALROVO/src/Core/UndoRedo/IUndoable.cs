namespace RALROVO.Core.UndoRedo
{
    /// <summary>
    /// Defines an undoable object.
    /// </summary>
    public interface IUndoable
    {
        /// <summary>
        /// Gets or sets the undo redo service.
        /// </summary>
        /// <value>The undo redo service.</value>
        UndoManager UndoManager { get; set; }
    }
}
