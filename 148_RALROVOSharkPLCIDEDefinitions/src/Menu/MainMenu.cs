using System;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Context-menu definitions for the ZalraTor protocols, registered through the Menu attribute on
    /// static fields.
    /// </summary>
    internal static class MainMenu
    {
        private static Func<object, bool> m_ZalratorProtocol =
            x => ChannelProperties.CommunicationProtocol.Get(x) == ZalratorDbNetProtocol.Key;

        /// <summary>
        /// True only for an Item whose parent channel uses ZalraTor DB-Net; a null parent gives false
        /// rather than a lookup on null.
        /// </summary>
        private static Func<object, bool> m_ZalratorProtocolDevice =
            x => x is Item i && i.Parent != null &&
                 ChannelProperties.CommunicationProtocol.Get(i.Parent) == ZalratorDbNetProtocol.Key;

        /// <summary>
        /// Needs a non-empty selection where every entry is a channel on ZalraTor DB-Net, so a mixed
        /// selection hides the command.
        /// </summary>
        private static MenuEnumerablePredicate predZalratorChannel = PredicateSources.Contexts.NotEmpty()
                                                                 & PredicateSources.Contexts.All(IsItem.Channel)
                                                                 & PredicateSources.Contexts.All(m_ZalratorProtocol);

        /// <summary>
        /// Built like predZalratorChannel but for devices under a DB-Net channel; the import command
        /// below uses the channel predicate.
        /// </summary>
        private static MenuEnumerablePredicate predZalratorDevice = PredicateSources.Contexts.NotEmpty()
                                                                & PredicateSources.Contexts.All(IsItem.Device)
                                                                & PredicateSources.Contexts.All(m_ZalratorProtocolDevice);

        /// <summary>
        /// Shown only when predZalratorChannel holds, so the import runs from a DB-Net channel, not
        /// from an Arion one.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ImportDefinitionMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.CM_Specific, "Zalrator Import Device Definition"),
            ZalratorCommands.ImportDefinition, GT._("Import Device Definition"), predZalratorChannel);
    }
}
