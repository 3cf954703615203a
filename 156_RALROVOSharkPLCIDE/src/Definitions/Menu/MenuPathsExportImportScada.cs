/*
 * Creates one shared menu path from a fixed string and keeps it as a static value.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class MenuPathsExportImportScada
    {
        public static readonly MenuPath RM_DpTableEditor = MenuPath.Create("80 DpTableEditor");
    }
}
