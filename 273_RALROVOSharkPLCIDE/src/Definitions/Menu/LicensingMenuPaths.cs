/*
 * Holds the context-menu path of the licensing folder, placed one level under the base
 * PLC-operation path with the segment "Licensing".
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class LicensingMenuPaths
    {
        public static readonly MenuPath CM_Specific_PlcOperation_Licensing =
            MenuPath.Create(BaseMenuPaths.CM_Specific_PlcOperation, "Licensing");
    }

}
