/*
 * Adds two entries to the item context menu for the hardware server model. Adding a server channel
 * is offered for any controller. Adding a server device is offered only when some current context
 * is a "hw.server.channel" item.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	internal static class SolutionMenuHwServerModel
	{
		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_AddChannelMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "012 HwServerModelAddChannel"),
			SolutionItemCommandsHwServerModel.AddChannel,
			GT._("Add Server Channel"), MenuPredicates.AnyController);
		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_AddDeviceMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "013 HwServerModelAddDevice"),
			SolutionItemCommandsHwServerModel.AddDevice,
			GT._("Add Server Device"), PredicateSources.Contexts.Any(x => x.IsItem("hw.server.channel")));
	}
}
