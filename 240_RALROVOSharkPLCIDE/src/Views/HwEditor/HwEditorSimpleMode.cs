using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Menu;

namespace RALROVO.SharkPLC.IDE.Views.HwEditor
{
    static class HwEditorSimpleMode
    {
        /// <summary>
        /// This menu part adds a new data point couple / set.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_AddCommandsClassShowMenuItem =
            MenuPart.ModifyShow(SolutionMenuPathsSimpleMode.CM_AddDataPointCouple,
                HwEditorMenuPredicates.HwEditorPresent  // display the command only if the hardware editor is shown
                    & (HwEditorMenuPredicates.GroupOrDataPointPresent | HwEditorMenuPredicates.DevicePresent | SimpleModeMenuPredicates.PredicateDataPointCouple));

        /// <summary>
        /// This menu part adds a new data point items / group.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_AddCommandsClassShowMenuItem2 =
            MenuPart.ModifyShow(
                SolutionMenuPaths.CM_AddGroup, SolutionMenuPaths.CM_AddDataPoint,
                HwEditorMenuPredicates.HwEditorPresent  // display the command only if the hardware editor is shown
                    & SimpleModeMenuPredicates.PredicateDataPointCouple);
    }
}
