/*
 * Builds the menu predicates that decide when BACnet commands apply to the current selection.
 * Private item tests compare a channel's CommunicationProtocol with the BACnet key or the BACnet
 * server key. The device test does this on the parent returned by ParentsFirstOrDefault for
 * hw.server.channel. The public predicates either require a non-empty selection whose every item
 * passes a kind test and a protocol test, or require any context accepted by Extends of a BACnet
 * server editor view.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.BacnetServerEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class BacnetMenuPredicates
    {
        private static Func<object, bool> m_BacnetProtocol = item => ChannelProperties.CommunicationProtocol.Get(item) == BacnetProtocol.Key;
        private static Func<object, bool> m_BacnetServerProtocol = item => ChannelProperties.CommunicationProtocol.Get(item) == BacnetServerModel.BacnetServerProtocol.Key;
        /// <summary>
        /// Anything that is not an Item, or an Item without such a parent channel, yields false.
        /// Under the All check below, that one item makes the whole selection fail.
        /// </summary>
        private static Func<object, bool> m_BacnetServerDeviceProtocol = item =>
        {
            if (item is Item)
            {
                var channel = ((Item)item).ParentsFirstOrDefault("hw.server.channel");
                if (channel != null)
                {
                    return m_BacnetServerProtocol(channel);
                }
            }
            return false;
        };

        /// <summary>
        /// Each of these three combines NotEmpty with an item-kind test and a protocol test. The
        /// entry applies only when something is selected and every selected item passes both tests.
        /// </summary>
        public static readonly MenuEnumerablePredicate AllBacnetChannel = PredicateSources.Contexts.NotEmpty()
                                                                        & PredicateSources.Contexts.All(IsItem.Channel)
                                                                        & PredicateSources.Contexts.All(m_BacnetProtocol);
        public static readonly MenuEnumerablePredicate AllBacnetServerChannel = PredicateSources.Contexts.NotEmpty()
                                                                               & PredicateSources.Contexts.All(IsItem.ServerChannel)
                                                                               & PredicateSources.Contexts.All(m_BacnetServerProtocol);
        /// <summary>
        /// A server device has no protocol test of its own and is judged by its parent channel's
        /// protocol.
        /// </summary>
        public static readonly MenuEnumerablePredicate AllBacnetServerDevice = PredicateSources.Contexts.NotEmpty()
                                                                               & PredicateSources.Contexts.All(IsItem.ServerDevice)
                                                                               & PredicateSources.Contexts.All(m_BacnetServerDeviceProtocol);
        /// <summary>
        /// These editor predicates use Any instead of All, so one matching context in the selection
        /// is enough.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyBacnetServerEditor = PredicateSources.Contexts.Any(Extends<BacnetServerEditor>.All);
        public static readonly MenuEnumerablePredicate AnyBacnetServerLazyVariable = PredicateSources.Contexts.Any(Extends<BacnetServerEditorVariableItemView>.All);
        public static readonly MenuEnumerablePredicate AnyNotificationClassesEditor = PredicateSources.Contexts.Any(Extends<BacnetNotificationClassesEditor>.All);
        public static readonly MenuEnumerablePredicate AnyBacnetServerVariablesEditor = PredicateSources.Contexts.Any(Extends<BacnetServerVariablesEditor>.All);
    }
}
