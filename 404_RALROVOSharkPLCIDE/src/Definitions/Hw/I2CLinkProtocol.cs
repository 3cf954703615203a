/*
 * Describes the I2C link protocol ("link" kind, name "I2C", PlatformIO as its only co-protocol).
 * It adds three bus-level properties: bus number, baud rate and addressing mode. These belong to
 * the channel's link, while device-level I2C settings live in DeviceI2CLinkParameters.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;


namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class I2CLinkProtocol : Protocol
    {
        public override string Kind
        {
            get { return "link"; }
        }

        public override String Name { get { return "I2C"; } }

        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }
        /// <summary>
        /// One-element array holding the shared PlatformIO key; SupportedCoProtocols exposes it
        /// directly as an IEnumerable.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new Protocol[] { PlatformIOProtocol.Key };

        [ItemDefinition]
        [Definition(typeof(I2CLinkProtocol))]
        public static readonly PropertyDefinitionBase<Byte> BusNumberProperty = PropertyDefinitions.DefineAggregable<Byte>
        (
            "I2CLinkProtocol.BusNumber",
            (Byte)1
        );

        [ItemDefinition]
        [Definition(typeof(I2CLinkProtocol))]
        public static readonly PropertyDefinitionBase<RALROVO.SharkPLC.ExecutableImage.I2CBaudRates> BaudRateProperty = PropertyDefinitions.DefineAggregable<RALROVO.SharkPLC.ExecutableImage.I2CBaudRates>
        (
            "I2CLinkProtocol.BaudRate",
            RALROVO.SharkPLC.ExecutableImage.I2CBaudRates.Speed100kHz
        );

        [ItemDefinition]
        [Definition(typeof(I2CLinkProtocol))]
        public static readonly PropertyDefinitionBase<RALROVO.SharkPLC.ExecutableImage.I2CAddressingMode> AddressingModeProperty = PropertyDefinitions.DefineAggregable<RALROVO.SharkPLC.ExecutableImage.I2CAddressingMode>
        (
            "I2CLinkProtocol.AddressingMode",
            RALROVO.SharkPLC.ExecutableImage.I2CAddressingMode.SevenBits
        );

        /// <summary>
        /// Singleton instance; DeviceI2CLinkParameters and the channel-id generator refer to it.
        /// </summary>
        public static readonly Protocol Key = new I2CLinkProtocol();
    }
}
