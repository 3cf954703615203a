/*
 * Adds two context-menu entries for SmaNet devices on channels. Each entry is bound to one of the
 * Photon SmaNet routed commands. Both entries are shown only when the shared predicate accepts the
 * current selection.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    internal static class MainMenu
    {
        #region Predicates

        /// <summary>
        /// True when the object's channel communication protocol property equals the SmaNet
        /// protocol key.
        /// </summary>
        private static Func<object, bool> m_SmaNetProtocol = (x) => ChannelProperties.CommunicationProtocol.Get(x) == SmaNetProtocol.Key;

        /// <summary>
        /// All three conditions must hold: the selection is not empty, every selected context is a
        /// channel item, and every one of them uses the SmaNet protocol, so a mixed selection hides
        /// both entries.
        /// </summary>
        private static MenuEnumerablePredicate pred = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.All(IsItem.Channel)
            & PredicateSources.Contexts.All(m_SmaNetProtocol);

        #endregion

        #region Items

        /// <summary>
        /// The path segment places the entry under the specific context-menu section, while only
        /// the caption passed through GT._ is translated for display.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_CreateSmaNetDeviceMenuItem
            = MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "00 Photon Create SmaNet device"),
                PhotonSmaNetCommands.CreateSmaNetDevice,
                GT._("Photon - Create SmaNet device"),
                pred);

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_SearchForMetersMenuItem
            = MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "00 Photon Search SmaNet devices"),
                PhotonSmaNetCommands.SearchForDevices,
                GT._("Photon - Search SmaNet devices"),
                pred);

        #endregion
    }
}
