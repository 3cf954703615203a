/*
 * Builds the predicates that decide when PlatformIO menu entries are shown. Private delegates test
 * one object: a channel's CommunicationProtocol and, for OneWire, its LinkProtocol, compared with
 * == against the shared Key singletons. The device variants test the same properties on the
 * device's parent channel. The public predicates combine three conditions with &: the selection is
 * non-empty, every item is of the right kind, and every item passes the delegate.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class PlatformIOMenuPredicates
    {
        /// <summary>
        /// Tests the object itself; the channel variants pair this with an IsItem.Channel check.
        /// </summary>
        private static Func<object, bool> m_PlatformIOProtocol = delegate(object x) { return ChannelProperties.CommunicationProtocol.Get(x) == PlatformIOProtocol.Key; };
        /// <summary>
        /// Devices carry no protocol themselves, so the check reads the parent channel; non-Item
        /// objects and parentless items return false.
        /// </summary>
        private static Func<object, bool> m_PlatformIOProtocolDevice = delegate (object x)
        {
            Item device = x as Item;
            return device != null && device.Parent != null && ChannelProperties.CommunicationProtocol.Get(device.Parent) == PlatformIOProtocol.Key;
        };


        /// <summary>
        /// Both conditions must hold: a OneWire link under a non-PlatformIO communication protocol
        /// does not match.
        /// </summary>
        private static Func<object, bool> m_PlatformIOLinkProtocolOneWire = delegate(object x) { return ChannelProperties.CommunicationProtocol.Get(x) == PlatformIOProtocol.Key && ChannelProperties.LinkProtocol.Get(x) == OneWireLinkProtocol.Key; };
        /// <summary>
        /// Same parent-channel lookup as the plain device predicate, with an added OneWire link
        /// check.
        /// </summary>
        private static Func<object, bool> m_PlatformIOLinkProtocolOneWireDevice = delegate (object x)
        {
            Item device = x as Item;
            return device != null && device.Parent != null && ChannelProperties.CommunicationProtocol.Get(device.Parent) == PlatformIOProtocol.Key && ChannelProperties.LinkProtocol.Get(device.Parent) == OneWireLinkProtocol.Key;
        };

        /// <summary>
        /// NotEmpty makes an empty selection fail, because All over no items would otherwise pass.
        /// </summary>
        public static readonly MenuEnumerablePredicate AllPlatformIODevice = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.All(IsItem.Device)
            & PredicateSources.Contexts.All(m_PlatformIOProtocolDevice);
        public static readonly MenuEnumerablePredicate AllPlatformIOOneWireDevice = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.All(IsItem.Device)
            & PredicateSources.Contexts.All(m_PlatformIOLinkProtocolOneWireDevice);

        public static readonly MenuEnumerablePredicate AllPlatformIOChannel = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.All(IsItem.Channel)
            & PredicateSources.Contexts.All(m_PlatformIOProtocol);
        /// <summary>
        /// Used by the Detect One Wire Sensors entry in MainMenu.
        /// </summary>
        public static readonly MenuEnumerablePredicate AlllPlatformIOOneWireChannel = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.All(IsItem.Channel)
            & PredicateSources.Contexts.All(m_PlatformIOLinkProtocolOneWire);

    }
}
