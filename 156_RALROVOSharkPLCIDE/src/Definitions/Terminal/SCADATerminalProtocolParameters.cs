using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.PropertyModel;
using RALROVO.SharkPLC.IDE.Definitions.PropertyModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    /// <summary>
    /// Contains SCADA protocol related settings.
    /// </summary>
    public class SCADATerminalProtocolParameters : DeviceParameters
    {
        /// <summary>
        /// Gets the defining <see cref="Protocol"/> this settings object expand.
        /// </summary>
        /// <value>
        /// The driver this settings object expand.
        /// </value>
        public override Protocol DefiningProtocol
        {
            // Returns the protocol fixed when the instance was built. It never changes, because
            // the backing field is only assigned in its initializer.
            get
            {
                // Every instance shares the single static SCADATerminalProtocol.Key object, so
                // reference comparison against Key holds.
                return m_DefiningProtocol;
            }
        }

        /// <summary>
        /// Initialized from the static Key, so it is never null once SCADATerminalProtocol's type
        /// initializer has run.
        /// </summary>
        private Protocol m_DefiningProtocol = SCADATerminalProtocol.Key;

        /// <summary>
        /// Initializes a new instance of the <see cref="SCADATerminalProtocolParameters"/> class.
        /// </summary>
        public SCADATerminalProtocolParameters()
        {
        }

        /// <summary>
        /// Gets the definition of user property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalProtocolParameters))]
        public static readonly PropertyDefinitionBase<string>
            User = PropertyDefinitions.DefineAggregable(
                "SCADATerminalParameters.user",            // The property name.
                "admin",                                    // The default value.
                null,                                       // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                  // Property flags.
                );

        /// <summary>
        /// Gets the definition of password property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalProtocolParameters))]
        public static readonly PropertyDefinitionBase<string>
            Password = PropertyDefinitions.DefineAggregable(
                "SCADATerminalParameters.password",        // The property name.
                "<password>",                               // The default value.
                null,                                       // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                  // Property flags.
                );

        /// <summary>
        /// Gets the definition of uri property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalProtocolParameters))]
        public static readonly PropertyDefinitionBase<string>
            Uri = PropertyDefinitions.DefineAggregable(
                "SCADATerminalParameters.uri",             // The property name.
                "http://localhost:8520",                   // The default value.
                null,                                       // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                  // Property flags.
                );
    }
}
