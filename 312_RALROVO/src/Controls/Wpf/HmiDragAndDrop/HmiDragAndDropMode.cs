using System.Windows.Controls;

namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
    /// <summary>
    /// Represents drag and drop mode, determining where the dragged items will be inserted into target.
    /// </summary>
    public enum HmiDragAndDropMode
    {
        /// <summary>
        /// The dragged items are inserted before the drop target.
        /// </summary>
        Before,
        /// <summary>
        /// The dragged items are inserted as children of the drop target
        /// at the end of the collection.
        /// </summary>
        AsChild,
        /// <summary>
        /// The dragged items are inserted after the drop target.
        /// </summary>
        After,
        // The names the HMI text editor (262) gives the same places
        Above = Before,
        Onto = AsChild,
        Into = AsChild,
        Below = After
    }
}
