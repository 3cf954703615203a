/*
 * Declares the one setting a device has on an SPI link, its chip-select byte with default 0, and
 * reports the shared SPILinkProtocol.Key as the protocol it belongs to.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class DeviceSPILinkParameters : DeviceParameters
    {
        [ItemDefinition]
        [Definition(typeof(DeviceSPILinkParameters))]
        public static readonly PropertyDefinitionBase<Byte> ChipSelectProperty = PropertyDefinitions.DefineAggregable<Byte>
        (
            "Device.SPILink.ChipSelect",
            0
        );

        public override Protocol DefiningProtocol
        {
            get { return m_DefiningProtocol; }
        }

        /// <summary>
        /// Shared singleton, so DefiningProtocol is the same object for every instance.
        /// </summary>
        private Protocol m_DefiningProtocol = SPILinkProtocol.Key;
    }
}
