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
        public static readonly RoutedCommand AddPage = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.AddPage", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Deletes a page.
        /// </summary>
        [Export]
        public static readonly RoutedCommand DeletePage = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.DeletePage", typeof(HmiGraphicEditorCommands));

        #region context menu commands

        /// <summary>
        /// Increases page Z-Interation order.
        /// </summary>
        [Export]
        public static readonly RoutedCommand IncreaseZIndex = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.IncreaseZIndex", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Decreases page Z-Interation order.
        /// </summary>
        [Export]
        public static readonly RoutedCommand DecreaseZIndex = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.DecreaseZIndex", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Brings the selected gadgets to front (increases the gadget Z-Index so the gadgets
        /// will be drawn later than the other ones)
        /// </summary>
        [Export]
        public static readonly RoutedCommand BringToFront = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.BringToFront", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Sends the selected gadgets to back (decreases the gadget Z-Index so the gadgets
        /// will be drawn earlier than the other ones)
        /// </summary>
        [Export]
        public static readonly RoutedCommand SendToBack = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.SendToBack", typeof(HmiGraphicEditorCommands));

        #region alignment and size commands

        /// <summary>
        /// Aligns the left edges of the selected gadgets.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AlignToLeft = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.AlignToLeft", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Aligns the centers of the selected gadgets vertically.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AlignToCenter = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.AlignToCenter", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Aligns the right edges of the selected gadgets.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AlignToRight = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.AlignToRight", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Aligns the top edges of the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand AlignToTop = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.AlignToTop", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Aligns the middles of the selected gadgets horizontally.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand AlignToMiddle = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.AlignToMiddle", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Aligns the bottom edges of the selected gadgets.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AlignToBottom = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.AlignToBottom", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Makes the widths of the selected gadgets the same as the width of the first gadget.
        /// </summary>
        [Export]
        public static readonly RoutedCommand MakeSameWidth = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.MakeSameWidth", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Makes the heights of the selected gadgets the same as the height of the first gadget.
        /// </summary>
        [Export]
        public static readonly RoutedCommand MakeSameHeight = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.MakeSameHeight", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Makes the size of the selected gadgets the same as the size of the first gadget.
        /// </summary>
        [Export]
        public static readonly RoutedCommand MakeSameSize = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.MakeSameSize", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Makes the horizontal spacing between the selected gadgets equal.
        /// </summary>
        [Export]
        public static readonly RoutedCommand EquateHorizontalSpacing = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.EquateHorizontalSpacing", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Increases horizontal spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand IncreaseHorizontalSpacing = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.IncreaseHorizontalSpacing", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Decreases horizontal spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand DecreaseHorizontalSpacing = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.DecreaseHorizontalSpacing", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Removes horizontal spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand RemoveHorizontalSpacing = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.RemoveHorizontalSpacing", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Makes the vertical spacing between the selected gadgets equal.
        /// </summary>
        [Export]
        public static readonly RoutedCommand EquateVerticalSpacing = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.EquateVerticalSpacing", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Increases vertical spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand IncreaseVerticalSpacing = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.IncreaseVerticalSpacing", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Decreases vertical spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand DecreaseVerticalSpacing = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.DecreaseVerticalSpacing", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Removes vertical spacing between the selected gadgets.
        /// </summary>        
        [Export]
        public static readonly RoutedCommand RemoveVerticalSpacing = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.RemoveVerticalSpacing", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Selects a gadget in the selected template if the parameter of the command is gadget an instance in it
        /// (e.g. the color editor, label, etc.)
        /// </summary>        
        [Export]
        public static readonly RoutedCommand SelectGadgetInTemplate = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.SelectGadgetInTemplate", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Selects a gadget by the index
        /// </summary>        
        [Export]
        public static readonly RoutedCommand SelectGadgetByIndex = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.SelectGadgetByIndex", typeof(HmiGraphicEditorCommands));


        /// <summary>
        /// Groups the selected gadgets (if less than 2 gadgets is selected the command will be disabled)
        /// </summary>        
        [Export]
        public static readonly RoutedCommand GroupGadgets = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.GroupGadgets", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Ungroups the selected gadgets
        /// </summary>        
        [Export]
        public static readonly RoutedCommand UngroupGadgets = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.UngroupGadgets", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Unlocks the selected editor template. If the template is nested inside another one, then the
        /// template will be cloned and the clone will be unlocked
        /// </summary>
        [Export]
        public static readonly RoutedCommand UnlockTemplate = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.UnlockTemplate", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Unlocks the selected editor template. If the template is nested inside another one, then the
        /// template will be cloned and the clone will be unlocked. With Ctrl key pressed the template will be unlocked recursively.
        /// </summary>
        [Export]
        public static readonly RoutedCommand UnlockTemplateRecursively = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.UnlockTemplateRecursively", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Adds a gadget to HMI gadget styles file (if there are more Styles then the user will be
        /// prompted to choose one).
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddGadgetToStyles = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.AddGadgetToStyles", typeof(HmiGraphicEditorCommands));
        
        /// <summary>
        /// Copies selected gadgets with position.
        /// </summary>
        [Export]
        public static readonly RoutedCommand CopyWithPosition = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.CopyWithPosition", typeof(HmiGraphicEditorCommands));
        
        #endregion alignment and size commands

        #region other commands

        /// <summary>
        /// Increases page zoom for a single step.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ZoomIn = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.ZoomIn", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Decreases page zoom for a single step.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ZoomOut = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.ZoomOut", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Command for setting up the gadgets to fit into the current view of the graphic template.
        /// </summary>
        [Export]
        public static readonly RoutedCommand FitToWidth = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.FitToWidth", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Command for refreshing scroll info of the graphic template.
        /// </summary>
        [Export]
        public static readonly RoutedCommand UpdateScrollInfo = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.UpdateScrollInfo", typeof(HmiGraphicEditorCommands));

        /// <summary>
        /// Command for jumping to the gadget in the editor (takes gadget view as a paramter)
        /// </summary>
        [Export]
        public static readonly RoutedCommand JumpToEditor = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditorCommands.JumpToEditor", typeof(HmiGraphicEditorCommands));

        #endregion other commands

        #endregion context menu commands

    }
}
