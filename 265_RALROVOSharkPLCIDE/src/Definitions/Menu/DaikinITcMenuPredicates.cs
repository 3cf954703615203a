/*
 * Adds a context-menu entry for adding a Daikin iTC unit. It is shown only when the current
 * contexts include a group that sits under a channel using the Daikin iTC protocol.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class DaikinITcMenuPredicates
    {
        /// <summary>
        /// True when any context object is a group item whose channel, found among its parents,
        /// uses the Daikin iTC protocol. A group with no channel parent fails the pattern match and
        /// does not count.
        /// </summary>
        public static readonly MenuEnumerablePredicate AllDaikinITcGroup =
            PredicateSources.Contexts.Any(o => o is Item item && item.IsItem(SolutionModel.SolutionItemKeys.Group)
                && item.ParentsFirstOrDefault(SolutionModel.SolutionItemKeys.Channel) is Item channel
                && SolutionModel.ChannelProperties.CommunicationProtocol.Get(channel) == DaikinItcProtocol.Key);

        /// <summary>
        /// Binds the AddDaikinUnit command to the specific context-menu section, gated by the
        /// predicate above.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddDaikinUnit =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "01 AddDaikinUnit"),
                DaikinITcCommands.AddDaikinUnit,
                GT._("Add Daikin iTC unit"),
                AllDaikinITcGroup);
    }
}
