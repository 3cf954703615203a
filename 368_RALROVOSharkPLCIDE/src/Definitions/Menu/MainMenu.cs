/*
 * Registers one context-menu entry, "Detect Terminals", under CM_Specific. The entry runs the
 * DetectTerminals command and appears only when the selection satisfies
 * KbusMenuPredicates.AllKbusChannel, meaning a non-empty set of KBUS channels.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	using ApplicationModel.Definitions.CompositionAttributes;
	using ApplicationModel.Infrastructure;

	using static BaseMenuPaths;
	using static Commands.KbusCommands;
	using static Core.Gettext.GT;
	using static ApplicationModel.Infrastructure.MenuPath;
	using static ApplicationModel.Infrastructure.MenuPart;

	internal static class MainMenu
	{
		[Menu(MenuType = MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_DetectOneWireMenuItem =

			Define(Create(CM_Specific, "Detect Terminals"),
				   DetectTerminals,
				   _("Detect Terminals"),
				   KbusMenuPredicates.AllKbusChannel);
	}
}
