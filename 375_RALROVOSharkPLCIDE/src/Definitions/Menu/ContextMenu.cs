/*
 * Adds two context menu entries under the CM_Specific path, a time setup item and an attach
 * terminal item, each bound to a command and a visibility predicate.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class ContextMenu
    {
        /// <summary>
        /// Shown only when some selected context is a StateModel. MainMenu declares a second
        /// TimeSetup item, under PLC setup, gated by AllController instead.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        [Definition(typeof(StateModel))]
        static readonly MenuPartDefinition m_Context_TimeSetup_MenuItem = MenuPart.Define(
        MenuPath.Create( BaseMenuPaths.CM_Specific, "01 TimeSetup" ),
        ControllerCommands.TimeSetup,
        GT._("Time setup"),
        HwToolsMenuPredicates.AnyStateModel );


        /// <summary>
        /// Passes no command parameter, uses the "attachTerminal" icon and is gated by
        /// MenuPredicates.AllTerminal.
        /// </summary>
        [Menu( MenuType = MenuType.Context )]
        static readonly MenuPartDefinition m_Context_AttachTerminal_MenuItem = MenuPart.Define(
        MenuPath.Create( BaseMenuPaths.CM_Specific, "01 AttachTerminal" ),
        null,
        TerminalCommands.AttachTerminal,
        GT._("Attach Terminal"),
        GT._("Attach Terminal to AlvoTix IDE."),
        "attachTerminal",
        MenuPredicates.AllTerminal );
    }

}
