using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Provides HMI graphic editor commands.
    /// </summary>
    public static class HmiGraphicEditorCommands
    {
        /// <summary>
        /// Adds a page.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddPage;

        /// <summary>
        /// Deletes a page.
        /// </summary>
        [Export]
        public static readonly RoutedCommand DeletePage;

        #region context menu commands

        /// <summary>
        /// Increases page Z-Interation order.
        /// </summary>
        [Export]
        public static readonly RoutedCommand IncreaseZIndex;

        /// <summary>
        /// Decreases page Z-Interation order.
        /// </summary>
        [Export]
        public static readonly RoutedCommand DecreaseZIndex;

        /// <summary>
        /// Brings the selected gadgets to front (increases the gadget Z-Index so the gadgets
        /// will be drawn later than the other ones)
        /// </summary>
        [Export]
        public static readonly RoutedCommand BringToFront;

        /// <summary>
        /// Sends the selected gadgets to back (decreases the gadget Z-Index so the gadgets
        /// will be drawn earlier than the other ones)
        /// </summary>
        [Export]
        public static readonly RoutedCommand SendToBack;

        #region alignment and size commands

        /// <summary>
        /// Aligns the left edges of the selected gadgets.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AlignToLeft;

        /// <summary>
        /// Aligns the centers of the selected gadgets vertically.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AlignToCenter;

        /// <summary>
        /// Aligns the right edges of the selected gadgets.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AlignToRight;

        /// <summary>
        /// Aligns the top edges of the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand AlignToTop;

        /// <summary>
        /// Aligns the middles of the selected gadgets horizontally.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand AlignToMiddle;

        /// <summary>
        /// Aligns the bottom edges of the selected gadgets.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AlignToBottom;

        /// <summary>
        /// Makes the widths of the selected gadgets the same as the width of the first gadget.
        /// </summary>
        [Export]
        public static readonly RoutedCommand MakeSameWidth;

        /// <summary>
        /// Makes the heights of the selected gadgets the same as the height of the first gadget.
        /// </summary>
        [Export]
        public static readonly RoutedCommand MakeSameHeight;

        /// <summary>
        /// Makes the size of the selected gadgets the same as the size of the first gadget.
        /// </summary>
        [Export]
        public static readonly RoutedCommand MakeSameSize;

        /// <summary>
        /// Makes the horizontal spacing between the selected gadgets equal.
        /// </summary>
        [Export]
        public static readonly RoutedCommand EquateHorizontalSpacing;

        /// <summary>
        /// Increases horizontal spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand IncreaseHorizontalSpacing;

        /// <summary>
        /// Decreases horizontal spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand DecreaseHorizontalSpacing;

        /// <summary>
        /// Removes horizontal spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand RemoveHorizontalSpacing;

        /// <summary>
        /// Makes the vertical spacing between the selected gadgets equal.
        /// </summary>
        [Export]
        public static readonly RoutedCommand EquateVerticalSpacing;

        /// <summary>
        /// Increases vertical spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand IncreaseVerticalSpacing;

        /// <summary>
        /// Decreases vertical spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand DecreaseVerticalSpacing;

        /// <summary>
        /// Removes vertical spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand RemoveVerticalSpacing;

        /// <summary>
        /// Selects a gadget in the selected template if the parameter of the command is gadget an instance in it
        /// (e.g. the color editor, label, etc.)
        /// </summary>        
        [Export]
        public static readonly RoutedCommand SelectGadgetInTemplate;

        /// <summary>
        /// Selects a gadget by the index
        /// </summary>        
        [Export]
        public static readonly RoutedCommand SelectGadgetByIndex;


        /// <summary>
        /// Groups the selected gadgets (if less than 2 gadgets is selected the command will be disabled)
        /// </summary>        
        [Export]
        public static readonly RoutedCommand GroupGadgets;

        /// <summary>
        /// Ungroups the selected gadgets
        /// </summary>        
        [Export]
        public static readonly RoutedCommand UngroupGadgets;

        /// <summary>
        /// Unlocks the selected editor template. If the template is nested inside another one, then the
        /// template will be cloned and the clone will be unlocked
        /// </summary>
        [Export]
        public static readonly RoutedCommand UnlockTemplate;

        /// <summary>
        /// Unlocks the selected editor template. If the template is nested inside another one, then the
        /// template will be cloned and the clone will be unlocked. With Ctrl key pressed the template will be unlocked recursively.
        /// </summary>
        [Export]
        public static readonly RoutedCommand UnlockTemplateRecursively;

        /// <summary>
        /// Adds a gadget to HMI gadget styles file (if there are more Styles then the user will be
        /// prompted to choose one).
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddGadgetToStyles;
        
        /// <summary>
        /// Copies selected gadgets with position.
        /// </summary>
        [Export]
        public static readonly RoutedCommand CopyWithPosition;
        
        #endregion alignment and size commands

        #region other commands

        /// <summary>
        /// Increases page zoom for a single step.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ZoomIn;

        /// <summary>
        /// Decreases page zoom for a single step.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ZoomOut;

        /// <summary>
        /// Command for setting up the gadgets to fit into the current view of the graphic template.
        /// </summary>
        [Export]
        public static readonly RoutedCommand FitToWidth;

        /// <summary>
        /// Command for refreshing scroll info of the graphic template.
        /// </summary>
        [Export]
        public static readonly RoutedCommand UpdateScrollInfo;

        /// <summary>
        /// Command for jumping to the gadget in the editor (takes gadget view as a paramter)
        /// </summary>
        [Export]
        public static readonly RoutedCommand JumpToEditor;

        #endregion other commands

        #endregion context menu commands

    }
}
