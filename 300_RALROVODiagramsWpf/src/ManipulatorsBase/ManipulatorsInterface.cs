using System.Windows.Input;

namespace RALROVO.Diagrams.Wpf.ManipulatorsBase
{
    //remarks: the information for highlight has been re-located here in order to avoid  
    //         double-inheriance; and it also has no meaning for n-gons!!
    public interface IManipulator
    {
        /// <summary>
        /// Whether the manipulator is drawn highlighted.
        /// </summary>
        bool HighLight
        {
            get;
            set;
        }
        /// <summary>
        /// StartAction, AdjustedAction and EndAction are called in that order over one mouse drag.
        /// </summary>
        void StartAction(MouseEventArgs args);
        void AdjustedAction(MouseEventArgs args);
        void EndAction(MouseEventArgs args);
    }

    public interface ISelectionManipulator : IManipulator
    {
        /// <summary>
        /// The logical selection is settable and kept apart from its visual overlay.
        /// </summary>
        Selection LogicalSelection
        {
            get;
            set;
        }
        /// <summary>
        /// Read-only visual counterpart of LogicalSelection.
        /// </summary>
        SelectionOverlay VisualSelection { get; }

    }
}
