/*
 * Defines the HW tools menu path under the PLC operation section and a controller setup path
 * nested beneath it.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class HwToolsMenuPaths
    {
        public static readonly MenuPath CM_Specific_ControllerOperation_HwTools = MenuPath.Create( BaseMenuPaths.CM_Specific_PlcOperation, "3 HwTools" );
        /// <summary>
        /// Built from the field above. Static initializers run in textual order, so moving this
        /// line above it would read a null path.
        /// </summary>
        public static readonly MenuPath CM_Specific_ControllerSetup = MenuPath.Create( CM_Specific_ControllerOperation_HwTools, "ControllerSetup" );
    }
}
