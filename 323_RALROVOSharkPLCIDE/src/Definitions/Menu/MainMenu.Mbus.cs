using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Partial static class; this file adds the M-Bus context menu entries.
    /// </summary>
    static class MainMenu
    {
        #region Specific menu command
        /// <summary>
        /// MenuItem called Create M-Bus meter from real device
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_CreateMbusDeviceMenuItem =
            MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "01 Create mbus device" }), MbusCommands.CreateMbusMeter, GT._("Create M-Bus Meter From Real Device"), MbusMenuPredicates.AllMbusChannel);

        /// <summary>
        /// MenuItem called search for M-Bus meters
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_SearchForMetersMenuItem =
            MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "02 Search for meters" }), MbusCommands.SearchForMeters
                , GT._("Search M-Bus Meters On Network"), MbusMenuPredicates.AllMbusChannel);
        #endregion
    }

    /// <summary>
    /// M-Bus menu predicates
    /// </summary>
    public static class MbusMenuPredicates
    {
        /// <summary>
        /// Checks if channel protocol is M-Bus
        /// </summary>
        private static Func<object, bool> m_MbusProtocol = x => ChannelProperties.CommunicationProtocol.Get(x) == MbusProtocol.Key;

        /// <summary>
        /// Checks whether selected context is M-Bus protocol channel
        /// </summary>
        public static readonly MenuEnumerablePredicate AllMbusChannel = (PredicateSources.Contexts.NotEmpty() & PredicateSources.Contexts.All(IsItem.Channel) & PredicateSources.Contexts.All(m_MbusProtocol));
    }
}
