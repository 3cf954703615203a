/*
 * Holds two menu paths, each created with MenuPath.Create under BaseMenuPaths.CM_Specific. The
 * add-network-interface entry and the add-interface-reference entry appear at these paths, and
 * both keys carry the same "0 " prefix.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Menu;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class NetworkMenuPaths
    {
        public static readonly MenuPath CM_Specific_AddNetworkInterface = MenuPath.Create(BaseMenuPaths.CM_Specific, "0 AddNetworkInterface");
        public static readonly MenuPath CM_Specific_AddNetworkInterfaceReference = MenuPath.Create(BaseMenuPaths.CM_Specific, "0 AddNetworkInterfaceReference");
    }
}
