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
    /// <summary>
    /// The SPI link protocol. It allows only platform I/O as the communication protocol.
    /// </summary>
    public class SPILinkProtocol : Protocol
    {
        public override string Kind
        {
            get { return "link"; }
        }

        /// <summary>
        /// PlatformIOChannelIdGenerator.Match compares this name.
        /// </summary>
        public override String Name { get { return "SPI"; } }

        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }
        private Protocol[] m_SupportedCoProtocols = new Protocol[] { PlatformIOProtocol.Key };

        #region [Properties]
        /// <summary>
        /// The bus number defaults to 1.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SPILinkProtocol))]
        public static readonly PropertyDefinitionBase<Byte> BusNumberProperty = PropertyDefinitions.DefineAggregable<Byte>
        (
            "SPILinkProtocol.BusNumber",
            (Byte)1
        );
        #endregion [Properties]

        /// <summary>
        /// DeviceSPILinkParameters.DefiningProtocol returns this shared instance.
        /// </summary>
        public static readonly Protocol Key = new SPILinkProtocol();
        /// <summary>
        /// Only delegates to the base reader, since no SPI-specific state is read here.
        /// </summary>
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
        }
    }
}
