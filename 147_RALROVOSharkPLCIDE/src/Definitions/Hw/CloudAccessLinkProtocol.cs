/*
 * Declares the "Cloud Access" protocol of kind "link", shared through the single Key instance, and
 * reports Modbus as the only co-protocol it supports; reading it from storage adds nothing beyond
 * the base Protocol's reading.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw {
    public class CloudAccessLinkProtocol : Protocol {
        public static readonly Protocol Key = new CloudAccessLinkProtocol ();
        
        /// <summary>
        /// Built once per instance, so SupportedCoProtocols hands out this same array on every
        /// call.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new[] {
            ModbusProtocol.Key
        };
        
        #region Protocol members
        public override string Kind => "link";
        public override string Name => "Cloud Access";
        
        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;
        #endregion
        
        #region Object members
        protected override void ReadFrom (IReader reader) {
            base.ReadFrom (reader);
        }
        #endregion
    }
}
