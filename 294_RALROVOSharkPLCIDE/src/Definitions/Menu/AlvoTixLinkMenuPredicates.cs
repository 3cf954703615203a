/*
 * Builds menu predicates that enable alvoTix link commands. Both predicates compare a channel's
 * communication protocol with the alvoTix link key. The first checks the selected channels
 * themselves. The second requires a hardware editor and checks either the editor's root device or
 * the selected items' nearest "channel" ancestor.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.HwEditor;
using JetBrains.Annotations;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Menu predicates that enable alvoTix link commands only when the current selection or
    /// hardware editor context belongs to a channel using that protocol.
    /// </summary>
    public static class AlvoTixLinkMenuPredicates
    {
        /// <summary>
        /// Shared test for contexts that are themselves channels; it reads the protocol directly,
        /// without walking up to a parent.
        /// </summary>
        static Func<object, bool> m_AlvoTixLinkProtocol = x => ChannelProperties.CommunicationProtocol.Get(x) == AlvoTixLinkProtocol.Key;

        /// <summary>
        /// NotEmpty stops an empty selection from enabling the command.
        /// </summary>
        [UsedImplicitly]
        public static readonly MenuEnumerablePredicate AllAlvoTixLinkChannel =
            PredicateSources.Contexts.NotEmpty() &
            PredicateSources.Contexts.All(IsItem.Channel) &
            PredicateSources.Contexts.All(m_AlvoTixLinkProtocol);

        [UsedImplicitly]
        public static readonly MenuEnumerablePredicate HwEditorWithAlvoTixLinkDevice = 
            HwEditorMenuPredicates.HwEditorPresent &
            (PredicateSources.Contexts.IsSingle() &
             PredicateSources.Contexts.All(IsHwEditorWithAlvoTixLinkDevice)
             |
             PredicateSources.Contexts.Where(IsItem.DataPoint | IsItem.Group | IsItem.Device).NotEmpty() &
             PredicateSources.Contexts.Where(IsItem.DataPoint | IsItem.Group | IsItem.Device).All(IsDescendantOfAlvoTixChannel)
             )
            ;

        static bool IsHwEditorWithAlvoTixLinkDevice(object arg)
        {
            var hwEditor = arg as HwEditor;
            if (hwEditor == null) return false;

            var node = hwEditor.RootNode;
            // The root must be a device; the protocol comes from its nearest channel ancestor.
            return node.IsItem("device") && IsDescendantOfAlvoTixChannel(node);
        }

        static bool IsDescendantOfAlvoTixChannel(object arg)
        {
            if (!(arg is Item item)) return false;

            // An item with no channel ancestor fails the predicate.
            var channel = item.ParentsFirstOrDefault("channel"); if (channel == null) return false;

            return ChannelProperties.CommunicationProtocol.Get(channel) == AlvoTixLinkProtocol.Key;
        }
    }
}
