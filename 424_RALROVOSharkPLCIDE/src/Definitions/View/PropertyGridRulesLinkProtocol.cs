/*
 * Builds property-grid rules for the serial-line link protocol settings of a channel item. A
 * nested generator compares the requested property with the protocol's port, baud rate, data bits,
 * parity, stop bits, flow control and mode properties. It hands each match to a helper from
 * SerialPortHelpers, along with a delegate that reads the chosen port from the target parameters,
 * so each setting's rules follow that port. A private static field, tagged with item-definition
 * attributes, holds one generator instance for the "channel" and "hw.server.channel" definitions.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.SerialPortHelpers;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class PropertyGridRulesLinkProtocol
    {
        public class ComPortRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Checks the properties one by one in a fixed order and returns at the first match.
            /// Each branch casts targetSource to Item, so any other source type throws
            /// InvalidCastException.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(SerialLineLinkProtocol.ComPortProperty))
                {
                    // Returns "server" when the item or any of its ancestors has the
                    // "hw.server.channel" definition, and "client" otherwise. For example, a
                    // channel under a server channel gives "server", while a standalone "channel"
                    // item gives "client".
                    string subdir = ((Item)targetSource).ParentsAndSelfFirstOrDefault("hw.server.channel") != null ? "server" : "client";
                    return GetPortNumberRules(
                        SerialLineLinkProtocol.ComPortProperty,
                        (Item)targetSource,
                        target,
                        true,
                        subdir,
                        (Item targetChannelOrPlc, object targetParameters) =>
                        {
                            // The getter returns the port stored in the parameters, so the grid
                            // shows the current selection.
                            return SerialLineLinkProtocol.ComPortProperty.Get(targetParameters);
                        },
                        (Item targetChannelOrPlc, object targetParameters, ushort value) =>
                        {
                            // A new port is written only when the channel or PLC reports hardware
                            // capabilities. Without them the chosen value is dropped and the
                            // stored port stays as it was.
                            if (ControllerProperties.HwCapabilities.Get(targetChannelOrPlc) != null)
                            {
                                SerialLineLinkProtocol.ComPortProperty.Set(targetParameters, value);
                                // Changing the port resets the mode to the first mode the new port
                                // supports, so the mode can't be left on one the port lacks. If
                                // the list is null or empty, the comparison is false and the old
                                // mode is kept.
                                var supp = GetSupportedModes(targetChannelOrPlc, value);
                                if (supp?.Length > 0)
                                {
                                    SerialLineLinkProtocol.ModeProperty.Set(targetParameters, supp[0]);
                                }
                            }
                        }
                    );
                }
                // This branch and the ones below give their helper the same port getter as above.
                // Their rules are then worked out from the currently selected port, not from a
                // port fixed when the grid was built.
                if (prop.Equals(SerialLineLinkProtocol.BaudRateProperty))
                {
                    return GetBaudRateRulesSimple(
                        SerialLineLinkProtocol.BaudRateProperty,
                        (Item)targetSource,
                        target,
                        (Item targetChannelOrPlc, object targetParameters) =>
                        {
                            return SerialLineLinkProtocol.ComPortProperty.Get(targetParameters);
                        }
                     );
                }
                if (prop.Equals(SerialLineLinkProtocol.DataBitsProperty))
                {
                    return GetDataBitsRulesSimple(
                        SerialLineLinkProtocol.DataBitsProperty,
                        (Item)targetSource,
                        target,
                        (Item targetChannelOrPlc, object targetParameters) =>
                        {
                            return SerialLineLinkProtocol.ComPortProperty.Get(targetParameters);
                        }
                     );
                }
                if (prop.Equals(SerialLineLinkProtocol.ParityProperty))
                {
                    return GetParityRulesSimple(
                        SerialLineLinkProtocol.ParityProperty,
                        (Item)targetSource,
                        target,
                        (Item targetChannelOrPlc, object targetParameters) =>
                        {
                            return SerialLineLinkProtocol.ComPortProperty.Get(targetParameters);
                        }
                     );
                }
                if (prop.Equals(SerialLineLinkProtocol.StopBitsProperty))
                {
                    return GetStopBitsRulesSimple(
                        SerialLineLinkProtocol.StopBitsProperty,
                        (Item)targetSource,
                        target,
                        (Item targetChannelOrPlc, object targetParameters) =>
                        {
                            return SerialLineLinkProtocol.ComPortProperty.Get(targetParameters);
                        }
                     );
                }
                if (prop.Equals(SerialLineLinkProtocol.FlowControlProperty))
                {
                    return GetFlowControlRulesSimple(
                        SerialLineLinkProtocol.FlowControlProperty,
                        (Item)targetSource,
                        target,
                        (Item targetChannelOrPlc, object targetParameters) =>
                        {
                            return SerialLineLinkProtocol.ComPortProperty.Get(targetParameters);
                        }
                     );
                }
                if (prop.Equals(SerialLineLinkProtocol.ModeProperty))
                {
                    return GetPortModeRulesSimple(
                        SerialLineLinkProtocol.ModeProperty,
                        (Item)targetSource,
                        target,
                        (Item targetChannelOrPlc, object targetParameters) =>
                        {
                            return SerialLineLinkProtocol.ComPortProperty.Get(targetParameters);
                        }
                     );
                }
                // Any property not listed above gets empty rules of its own type, so the grid adds
                // no constraints to it.
                return EmptyRules<T>();
            }
        }

        #region PropertyGrid Generators
        /// <summary>
        /// The attributes link this generator to items defined as "channel" and
        /// "hw.server.channel". One instance serves every such item, so the generator keeps no
        /// per-item state.
        /// </summary>
        [ItemDefinition]
        [Definition("channel")]
        [Definition("hw.server.channel")]
        private static SimplePropertyGridPart propgen3 = new ComPortRulesGenerator();
        #endregion
    }
}
