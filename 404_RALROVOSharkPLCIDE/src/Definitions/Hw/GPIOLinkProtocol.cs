/*
 * Describes the GPIO link protocol, whose Kind is "link" and whose Name is "GPIO". It lists
 * PlatformIOProtocol.Key as its only supported co-protocol and defines no link properties of its
 * own.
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
    public class GPIOLinkProtocol : Protocol
    {
        public override string Kind
        {
            get { return "link"; }
        }

        public override String Name { get { return "GPIO"; } }

        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }
        /// <summary>
        /// Each instance gets its own one-element array holding the shared PlatformIO key.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new Protocol[] { PlatformIOProtocol.Key };

        #region [Properties]
        #endregion [Properties]

        /// <summary>
        /// Singleton used wherever GPIO is referenced; PlatformIOChannelIdGenerator compares its
        /// Name rather than the object.
        /// </summary>
        public static readonly Protocol Key = new GPIOLinkProtocol();
        /// <summary>
        /// Only defers to the base reader, since this protocol adds no stored fields.
        /// </summary>
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
        }
    }
}
