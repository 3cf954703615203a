using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Services;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Defines all paths used in the SCADA menu.
    /// </summary>
    public static class MenuPaths
    {
        #region Service Ribbon

		/// <summary>
        /// Datapoint Table Editor
        /// </summary>
        public static readonly MenuPath RM_DpTableEditor = MenuPath.Create("80 DpTableEditor");
        
        #endregion
    }
}
