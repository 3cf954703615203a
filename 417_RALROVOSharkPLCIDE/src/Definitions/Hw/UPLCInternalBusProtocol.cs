/*
 * Describes the internal bus as a communication protocol named uPLCInternalBus, exposed through
 * one shared Key instance, with the link protocol as its only co-protocol.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class UPLCInternalBusProtocol : Protocol
    {
        /// <summary>
        /// Static shared instance that the parameter classes return as their DefiningProtocol.
        /// </summary>
        public static readonly Protocol Key = new UPLCInternalBusProtocol();

        /// <summary>
        /// Null until the first read of SupportedCoProtocols, which fills it; later reads reuse it.
        /// </summary>
        Protocol[] m_SupportedCoProtocols;
        #region Protocol implementation

        public override string Kind => "communication";

        public override string Name => "uPLCInternalBus";

        /// <summary>
        /// The ?? assignment builds the one-element array holding UPLCInternalBusLinkProtocol.Key
        /// only once and returns the stored array after that.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols ?? (m_SupportedCoProtocols = new [] { UPLCInternalBusLinkProtocol.Key });
        
        /// <summary>
        /// Caldelio analog type properties that can be assigned to devices using this protocol; a
        /// new array is built on every read.
        /// </summary>
        public override IEnumerable<RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase> AvailableAssignableProperties => new RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase[]
        {
            CaldelioDevice_Properties.CaldelioVRCv2AnalogTypeProperty,
            CaldelioDevice_Properties.CaldelioRv2AnalogTypeProperty
        };
        #endregion
    }
}
