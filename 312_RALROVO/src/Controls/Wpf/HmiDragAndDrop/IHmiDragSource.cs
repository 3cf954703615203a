using RALROVO.ApplicationModel;

namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
    /// <summary>
    /// Represents a HMI drag source.
    /// </summary>
    public interface IHmiDragSource : ISelectable, ICopyPaste
    {
        /// <summary>
        /// Gets the drag target.
        /// </summary>
        /// <value>
        /// Business logic model.
        /// </value>
        object DragTarget { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to translate the drag drop mouse position.
        /// </summary>
        /// <value>
        /// <c>true</c> if the drag drop mouse position to be translated; otherwise, <c>false</c>.
        /// </value>
        bool TranslateDragStartMousePosition { get; }

        /// <summary>
        /// Checks whether drag copy is supported by the source.
        /// </summary>
        /// <returns></returns>
        bool CanDragCopy();

        /// <summary>
        /// Checks whether drag move is supported by the source.
        /// </summary>
        /// <returns></returns>
        bool CanDragMove();

        /// <summary>
        /// (AFTER DROP) Cleans the dragged items, so that they could be further translated into dragged objects (like strings or some other stuff).
        /// </summary>
        /// <param name="dirtyEntries">The dirty entries that are to be cleaned.</param>
        /// <returns>Clean result objects.</returns>
        IHmiDragSource[] CleanupDraggedItems(IHmiDragSource[] dirtyEntries);

        /// <summary>
        /// Gets the additional preview items.
        /// </summary>
        /// <param name="draggedEntries">The dragged entries.</param>
        /// <returns></returns>
        IHmiDragSource[] GetExtraPreviewItems(IHmiDragSource[] draggedEntries);
    }
}
