/*
 * Builds property-grid rules for "terminalChannel" items. The link and communication protocols
 * become drop-downs whose options come from the hardware capabilities of the channel's "terminal"
 * ancestor. Choosing one stores a Clone of the matching prototype from
 * DevicePrototypeFactory.Current. Choosing a communication protocol also replaces the link
 * protocol with the first one the terminal offers, and the link list is tied to changes of the
 * communication protocol. Two boolean protocol flags are hidden, and all other properties get
 * empty rules.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using System.Linq;
using System.ComponentModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesTerminalChannel
    {
        public class TerminalChannelPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // Link protocol row. Through Sensitivity, the grid's action runs whenever the item
                // raises PropertyChanged for the CommunicationProtocol property, so this row
                // follows that choice.
                if (prop.Equals(TerminalChannelProperties.LinkProtocol))
                {
                    return new SimplePropertyGridRules<string>()
                    {
                        WriteabilityPredicate = WrappedItem =>
                        {
                            return true;
                        },
                        Sensitivity = (WrappedItem, action) => (WrappedItem as INotifyPropertyChanged).AddPropertyChangedHandler(s => action(),
                            TerminalChannelProperties.CommunicationProtocol.Name),
                        OptionGenerator = x =>
                        {
                            // targetSource is cast directly to Item; a channel without a
                            // "terminal" ancestor ends with no options.
                            var terminal = ((Item)targetSource).ParentsFirstOrDefault("terminal");
                            if (terminal != null)
                            {
                                var hwCapabilities = TerminalProperties.HwCapabilities.Get(terminal);
                                // The key is built from the current communication protocol's name.
                                // For a protocol named "abc" it reads
                                // "capabilities.communication.client.protocols.protocol.id=abc.linkprotocol".
                                // The "" fallback marks a missing entry.
                                if (hwCapabilities != null && hwCapabilities.TryGetValue<string>(string.Format("capabilities.communication.client.protocols.protocol.id={0}.linkprotocol", TerminalChannelProperties.CommunicationProtocol.Get(x).Name), "") != "")
                                {
                                    // The entry is a '|'-separated list; "a|b" yields ["a", "b"].
                                    var tmp = new List<string>(hwCapabilities.TryGetValue<string>(string.Format("capabilities.communication.client.protocols.protocol.id={0}.linkprotocol", TerminalChannelProperties.CommunicationProtocol.Get(x).Name), "").Split('|'));
                                    // Keeps co-protocols of kind "link" whose name occurs,
                                    // ignoring case, inside any listed entry, so entry "TCP-Link"
                                    // admits "tcp". DummyLinkProtocol.Key is admitted regardless
                                    // of the list.
                                    return TerminalChannelProperties.CommunicationProtocol.Get(x).SupportedCoProtocols.Where(y => y.Kind == "link" &&
                                                                                                        ((tmp != null &&
                                                                                                            tmp.Any(s => s.IndexOf(y.Name, StringComparison.OrdinalIgnoreCase) >= 0))
                                                                                                            || y == DummyLinkProtocol.Key))
                                                                                                                .Select(y => y.Name);
                                }
                            }
                            // Reached when there is no terminal, no capabilities, or no link entry
                            // for the protocol; the drop-down is then empty.
                            return new string[] { };
                        },
                        Setter = (WrappedItem, value) =>
                        {
                            // A cleared selection leaves the stored protocol unchanged.
                            if (value == null) return;
                            // Only a prototype of kind "link" with exactly this name is used; an
                            // unknown name changes nothing.
                            var newProtocol = DevicePrototypeFactory.Current.Protocols.FirstOrDefault(y => y.Kind == "link" && y.Name == value);
                            if (newProtocol != null)
                            {
                                // The item receives the result of Clone, not the shared prototype
                                // instance.
                                var newProtocolClone = newProtocol.Clone() as Protocol;
                                prop.Set(WrappedItem, newProtocolClone);

                                // Runs after the new link protocol is stored. The existing
                                // communication protocol, if any, then gets InitializeParameters
                                // with the new link clone and the LinkProtocol property.
                                var oldLinkProtocol = TerminalChannelProperties.CommunicationProtocol.Get(WrappedItem);
                                if (oldLinkProtocol != null) oldLinkProtocol.InitializeParameters(newProtocolClone, newProtocolClone, prop);
                            }

                        },
                        Getter = WrappedItem => (prop.Get(WrappedItem) as Protocol).Name,
                        View = new EnumeratedPropertyView<string>(target, prop)
                    };
                }

                // Communication protocol row; unlike the link row it has no Sensitivity, since
                // nothing here changes its options.
                if (prop.Equals(TerminalChannelProperties.CommunicationProtocol))
                {
                    return new SimplePropertyGridRules<string>()
                    {
                        WriteabilityPredicate = WrappedItem =>
                        {
                            return true;
                        },
                        OptionGenerator = x =>
                        {
                            var terminal = ((Item)targetSource).ParentsFirstOrDefault("terminal");
                            if (terminal != null)
                            {
                                var hwCapabilities = TerminalProperties.HwCapabilities.Get(terminal);
                                if (hwCapabilities != null)
                                {
                                    // A missing key gives null, which leads to the empty option
                                    // list below.
                                    List<string> hwSupportedDrivers = hwCapabilities.TryGetValue<List<string>>("capabilities.communication.client.protocols.protocol.id", null);
                                    if (hwSupportedDrivers != null)
                                    {
                                        // Prototypes of kind "terminalChannel" must match a listed
                                        // id exactly: List.IndexOf uses default string equality,
                                        // so "abc" matches "abc" but not "ABC". DummyProtocol.Key
                                        // is always offered.
                                        return DevicePrototypeFactory.Current.Protocols.Where(y => y.Kind == "terminalChannel" &&
                                                                                                    (hwSupportedDrivers.IndexOf(y.Name) >= 0
                                                                                                        || y == DummyProtocol.Key))
                                                                                        .Select(y => y.Name);
                                    }
                                }
                            }
                            // No terminal, no capabilities, or no id list all give an empty
                            // drop-down.
                            return new string[] { };
                        },
                        Setter = (WrappedItem, value) =>
                        {
                            if (value == null) return;
                            // Unlike the link setter, this lookup matches by name alone, of any
                            // kind; the first prototype with that name wins.
                            var newProtocol = DevicePrototypeFactory.Current.Protocols.FirstOrDefault(y => y.Name == value);
                            if (newProtocol != null)
                            {
                                var newProtocolClone = newProtocol.Clone() as Protocol;
                                // The new protocol is stored before the link lookup below, which
                                // is passed the channel item that already carries it.
                                prop.Set(WrappedItem, newProtocolClone);

                                //set link protocol
                                var terminal = ((Item)targetSource).ParentsFirstOrDefault("terminal");
                                // HwCapabilities is read from the terminal ancestor and used
                                // without a null check.
                                var linkProtocol = TerminalProperties.HwCapabilities.Get(terminal).GetFirstAvailableLinkProtocolForCommunication(WrappedItem as Item); //find the first link protocol that corresponds with the new communication protocol.
                                // The link protocol is overwritten with whatever the lookup
                                // returns, replacing the user's earlier link choice.
                                TerminalChannelProperties.LinkProtocol.Set(WrappedItem, linkProtocol);
                                // The new communication protocol's parameters are initialized from
                                // that link protocol, passing ChannelProperties.LinkProtocol as
                                // the property.
                                newProtocolClone.InitializeParameters(linkProtocol, linkProtocol, ChannelProperties.LinkProtocol);
                            }
                        },
                        Getter = WrappedItem => (prop.Get(WrappedItem) as Protocol).Name,
                        View = new EnumeratedPropertyView<string>(target, prop)
                    };
                }
                // Both mode flags are hidden on every terminal channel, whatever their values.
                if (prop.Equals(Protocol.IntegrationDriverModeProperty) || prop.Equals(Protocol.SyncModeProperty))
                {
                    return new SimplePropertyGridRules<bool>()
                    {
                        VisibilityPredicate = WrappedItem => false
                    };
                }

                // Every other property gets the base generator's empty rules.
                return EmptyRules<T>();
            }
        }

        /// <summary>
        /// The attributes register this generator for the "terminalChannel" definition.
        /// </summary>
        [ItemDefinition()]
        [Definition("terminalChannel")]
        private static SimplePropertyGridPart m_TerminalChannelRules = new TerminalChannelPropertyGenerator();

    }
}
