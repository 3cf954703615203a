/*
 * Holds the predicates that decide when the IEC 104 context-menu entries are visible, each testing
 * whether any current context matches.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Solution;
using RALROVO.ExtensionManager;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationChannel.ViewModel;
using RALROVO.SharkPLC.IDE.Definitions.ExectutionNode.Interface;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Interface;
using RALROVO.SharkPLC.IDE.Definitions.PathSelectorDialog.Interface;
using RALROVO.SharkPLC.IDE.Definitions.PouSelectorDialog.Interface;
using RALROVO.SharkPLC.IDE.Definitions.Solution.ViewModel;
using RALROVO.SharkPLC.IDE.Definitions.Xi32ServerEditor.ViewModel;
using RALROVO.SharkPLC.IDE.Views.IEC104ServerEditor;
using RALROVO.SharkPLC.IDE.Views.OpenStructFileExplorer;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    internal static class Iec104MenuPredicates
    {
        /// <summary>
        /// True when any context satisfies Extends&lt;Iec104ServerVariablesEditor&gt;.All.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyIec104ServerVariablesEditor =
            PredicateSources.Contexts.Any(Extends<Iec104ServerVariablesEditor>.All);

        /// <summary>
        /// Matches an item of type hw.server.device whose parent is an hw.server.channel item that
        /// uses this protocol. The pattern checks short-circuit, so a non-item context, or a device
        /// without an item parent, fails before the protocol is read.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyIec104ServerDevice =
            PredicateSources.Contexts.Any(x =>
                x is Item item
                && item.TypeId == "hw.server.device"
                && item.Parent is Item item1
                && item1.TypeId == "hw.server.channel"
                && SolutionModel.ChannelProperties.CommunicationProtocol.Get(item1) == Iec608705104ServerProtocol.Key);
    }
}
