/*
 * Adds three context-menu entries for SmaNet channels. All three share one predicate, so they
 * appear only when the selection is not empty and every selected item is a channel whose
 * communication protocol equals the SmaNet protocol key.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using System;
	using System.Linq;


	static class MainMenu
	{
		/// <summary>
		/// Applied to each selected item in turn. It reads the channel's communication protocol and
		/// compares it with the SmaNet protocol key.
		/// </summary>
		static Func<Object, Boolean> m_SmaNetProtocol = new Func<Object, Boolean>(x => ChannelProperties.CommunicationProtocol.Get(x) == Hw.SmaNetProtocol.Key);

		/// <summary>
		/// NotEmpty is needed because the two All tests alone say nothing about a selection with no
		/// items.
		/// </summary>
		static MenuEnumerablePredicate pred = PredicateSources.Contexts.NotEmpty() & PredicateSources.Contexts.All(IsItem.Channel) & PredicateSources.Contexts.All(m_SmaNetProtocol);

		/// <summary>
		/// The numeric prefixes in the menu paths set the order of the three entries under the
		/// specific section. The GT._ strings give the translated captions.
		/// </summary>
		[Menu(MenuType = MenuType.ContextMenu)]
		static readonly MenuPartDefinition m_Context_CreateSmaNetDeviceMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "01 Create SmaNet device"), SmaNetCommands.CreateSmaNetDevice, GT._("Create SmaNet device"), pred);

		[Menu(MenuType = MenuType.ContextMenu)]
		static readonly MenuPartDefinition m_Context_SearchForMetersMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "02 Search SmaNet devices"), SmaNetCommands.SearchForDevices, GT._("Search SmaNet devices"), pred);

		[Menu(MenuType = MenuType.ContextMenu)]
		static readonly MenuPartDefinition m_Context_SetSmaNetAddress = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "03 Set device address"), SmaNetCommands.SetDeviceAddressTask, GT._("Set device address"), pred);
	}
}
