/*
 * Describes Modbus as a communication protocol that runs over a serial line or TCP, and supplies
 * defaults for when it is set up. One shared instance is exposed through Key. Telegram timing uses
 * property definitions taken from GenericProtocolProperties, while one Modbus-specific broadcast
 * flag is defined here. Link defaults come from a lazily built list of initializers, one per
 * supported link protocol, and each reacts only to a particular property definition passed to it.
 * InitializeProtocol writes the timing values onto the protocol object itself.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using IDE.Definitions.Hw;
    using IDE.Definitions.SolutionModel;

    public class ModbusProtocol : Protocol
    {
        private List<ProtocolParametersInitializer> m_ParametersInitializator;

        /// <summary>
        /// Cache for SupportedCoProtocols, filled on first read.
        /// </summary>
        Protocol[] m_SupportedCoProtocols;

        public TimeSpan MaxTelegramDuration
        {
            get
            {
                return MaxTelegramDurationProperty.Get(this);
            }
            set
            {
                MaxTelegramDurationProperty.Set(this, value);
            }
        }

        public TimeSpan PauseBetweenTelegrams
        { 
            get
            {
                return PauseBetweenTelegramsProperty.Get(this);
            }
            set
            {
                PauseBetweenTelegramsProperty.Set(this, value);
            }
        }

        public override string Kind => "communication";

        public override string Name => "Modbus";

        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get
            {
                // Built on first read and reused after that. Only the serial-line and TCP link
                // keys are listed, so UDP is not among them.
                return m_SupportedCoProtocols ?? (m_SupportedCoProtocols = new[] { SerialLineLinkProtocol.Key, TcpLinkProtocol.Key });
            }
        }

        protected override IEnumerable<ProtocolParametersInitializer> ParametersInitializator
        {
            get
            {
                // The list is created once and then returned as-is on every later read.
                if (m_ParametersInitializator == null)
                {
                    m_ParametersInitializator = new List<ProtocolParametersInitializer>()
                    {
                        new ProtocolParametersInitializer()
                        {
                            Protocol = SerialLineLinkProtocol.Key,
                            Initializer = (dp, prop) =>
                                {
                                    // Serial defaults are written only when the triggering
                                    // property is the channel's link protocol. They set 9600 baud,
                                    // 8 data bits, no parity and one stop bit, the common 8N1
                                    // setting.
                                    if (prop.Equals(ChannelProperties.LinkProtocol))
                                    {
                                        SerialLineLinkProtocol.BaudRateProperty.Set(dp, SerialPortBaudRates.CBR_9600);
                                        SerialLineLinkProtocol.DataBitsProperty.Set(dp, 8u);
                                        ((PropertyDefinitionBase)SerialLineLinkProtocol.ParityProperty).Set(dp, Parity.None);
                                        ((PropertyDefinitionBase)SerialLineLinkProtocol.StopBitsProperty).Set(dp, StopBits.One);
                                    }
                                }
                        },
                        new ProtocolParametersInitializer()
                        {
                            Protocol = TcpLinkProtocol.Key,
                            Initializer = (dp, prop) =>
                                {
                                    // The TCP initializer ignores a link-protocol change and acts
                                    // only when it is given the device link parameters property.
                                    if (!prop.Equals(ChannelProperties.LinkProtocol))
                                    {
                                        if (prop.Equals(DeviceProperties.DeviceLinkParameters))
                                        {
                                            // The default device is the local machine on port 502,
                                            // the registered Modbus TCP port.
                                            DeviceTcpLinkParameters.DeviceIpAddressProperty.Set(dp, "127.0.0.1");
                                            DeviceTcpLinkParameters.DevicePortProperty.Set(dp, (uint)502);
                                        }
                                    }
                                },
                        },
                    };
                }

                return m_ParametersInitializator;
            }
        }

        /// <summary>
        /// These three fields reuse the generic protocol definitions instead of defining new keys,
        /// so the same definition instances are also attributed to ModbusProtocol.
        /// </summary>
        [Definition(typeof(ModbusProtocol))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> MaxTelegramDurationProperty =
            GenericProtocolProperties.MaxTelegramDurationProperty;

        [Definition(typeof(ModbusProtocol))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> MaxTelegramDurationCommissioningProperty =
            GenericProtocolProperties.MaxTelegramDurationCommissioningProperty;

        [Definition(typeof(ModbusProtocol))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> PauseBetweenTelegramsProperty =
            GenericProtocolProperties.PauseBetweenTelegramsProperty;

        /// <summary>
        /// Uses DefineSimple with default false, whereas the device address uses DefineAggregable.
        /// Both carry the same JSON, rebuild and export flags.
        /// </summary>
        [Definition(typeof(ModbusProtocol))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> ZeroAddressIsBroadcastProperty =
            PropertyDefinitions.DefineSimple("CommProtocol.Modbus.ModbusZeroAddressIsBroadcast", false, null, PropertyFlags.CanSaveToJson | PropertyFlags.NeedsRebuild | PropertyFlags.Exportable);

        /// <summary>
        /// The channel argument is not read. Telegrams get a 250 ms duration limit and a 100 ms
        /// pause between them, both written through the wrappers above.
        /// </summary>
        public override void InitializeProtocol(Item channel)
        {
            MaxTelegramDuration = TimeSpan.FromMilliseconds(250);
            PauseBetweenTelegrams = TimeSpan.FromMilliseconds(100);
        }

        /// <summary>
        /// Declared after the static property definitions. Static fields initialize in textual
        /// order, so those fields are already assigned when this instance is constructed.
        /// </summary>
        public static readonly Protocol Key = new ModbusProtocol();
    }
}
