/*
 * Defines the EnOcean communication protocol: a shared instance in Key, which the EnOcean
 * parameter classes return as their DefiningProtocol, a protocol version property, fixed Kind and
 * Name strings, and the serial line and TCP link protocols listed as co-protocols.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class EnoceanProtocol : Protocol
    {
        /// <summary>
        /// Static initializers run in textual order, so this instance is constructed before
        /// ProtocolTypeProperty is assigned, and the constructor must not depend on that property.
        /// </summary>
        public static readonly Protocol Key = new EnoceanProtocol();

        /// <summary>
        /// Default is ESP2. Flagged as used at runtime and mandatory, so the chosen protocol
        /// version goes with the runtime settings.
        /// </summary>
        [ItemDefinition, Definition(typeof(EnoceanProtocol))]
        public static readonly PropertyDefinitionBase<EnoceanProtocolType> ProtocolTypeProperty = PropertyDefinitions.DefineSimple<EnoceanProtocolType>("Protocol.Enocean.ProtocolType", 
            EnoceanProtocolType.ESP2, null, PropertyFlags.NeverDefault | PropertyFlags.UsedAtRuntime | PropertyFlags.Mandatory);

        public override string Kind
            => "communication";

        public override string Name
            => "Enocean";

        public override IEnumerable<Protocol> SupportedCoProtocols
            => m_SupportedCoProtocols;

        /// <summary>
        /// An instance field, so each construction, including Key's, builds its own array from the
        /// two link protocols' Key values.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = {
            SerialLineLinkProtocol.Key,
            TcpLinkProtocol.Key
        };    
    }
}
