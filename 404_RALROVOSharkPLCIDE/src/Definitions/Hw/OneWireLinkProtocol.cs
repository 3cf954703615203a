/*
 * Describes the OneWire link protocol ("link" kind, name "OneWire", PlatformIO as its only
 * co-protocol) and defines one bus-number property defaulting to 1. The menu predicates compare a
 * channel's link protocol against Key to decide when the OneWire commands appear.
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
    public class OneWireLinkProtocol : Protocol
    {
        public override string Kind
        {
            get { return "link"; }
        }

        public override String Name { get { return "OneWire"; } }

        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }
        /// <summary>
        /// Lists PlatformIO as the single co-protocol this link can run under.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new Protocol[] { PlatformIOProtocol.Key };

        #region [Properties]
        [ItemDefinition]
        [Definition(typeof(OneWireLinkProtocol))]
        public static readonly PropertyDefinitionBase<Byte> BusNumberProperty = PropertyDefinitions.DefineAggregable<Byte>
        (
            "OneWireLinkProtocol.BusNumber",
            (Byte)1
        );
        #endregion [Properties]

        /// <summary>
        /// The OneWire menu predicates compare against this object with ==.
        /// </summary>
        public static readonly Protocol Key = new OneWireLinkProtocol();
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
        }
    }
}
