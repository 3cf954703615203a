using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel;

namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
    /// <summary>
    /// Represents a HMI drop target.
    /// </summary>
    public interface IHmiDropTarget : ISelectable, ICopyPaste
    {
        /// <summary>
        /// Peforms the drop operation. Dragged objects are newly created objects and there is
        /// no guarantee that the operation will be finished until nothing happens because
        /// of the new objects being created - for example, drop a global variable in a dataset where
        /// a conflicting variable already exists (which could trigger a dialog).
        /// </summary>
        /// <param name="dragged">The dragged objects.</param>
        /// <param name="dropMode">The drop mode.</param>
        /// <param name="effects">The dragged objects effects before the drop.</param>
        /// <param name="selectOnDrop">if set to <c>true</c> selects the dragged objects once result from translation is available and elements are inserted into the target.</param>
        void Drop(IHmiDragSource[] dragged, HmiDragAndDropMode dropMode, DragDropEffects effects, bool selectOnDrop);

        /// <summary>
        /// Gets a value indicating whether this instance can drop the specified dragged objects with the specified drop mode and effect.
        /// </summary>
        /// <param name="dragged">The dragged objects.</param>
        /// <param name="dropMode">The drop mode.</param>
        /// <param name="effects">The effects.</param>
        /// <returns></returns>
        bool CanDrop(IHmiDragSource[] dragged, HmiDragAndDropMode dropMode, DragDropEffects effects);
    }
}
