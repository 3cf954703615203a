using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    /// <summary>
    /// Contains SCADA terminal related settings.
    /// </summary>
    public class SCADATerminalParameters : TerminalParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCADATerminalParameters"/> class.
        /// </summary>
        public SCADATerminalParameters()
            : base("SCADATerminalParameters")
        {
        }

        /// <summary>
        /// Creates a new instance of this class (executor pattern).
        /// </summary>
        /// <returns>
        /// An instance of this class.
        /// </returns>
        public override TerminalParameters Create()
        {
            // Returns a new object rather than this one, so callers never share the property
            // values of the prototype.
            return new SCADATerminalParameters();
        }

        /// <summary>
        /// Gets the definition of <see cref="SCADATerminalParameters.ScadaProjectId"/> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalParameters))]
        public static readonly PropertyDefinitionBase<System.Guid>
            ScadaProjectId = PropertyDefinitions.DefineSimple(
                "SCADATerminalParameters.ProjectId",                            // The property name.
                default(System.Guid),                                           // The default value.
                (_) => System.Guid.NewGuid(),                                   // Generator function (used when needed but the property value has not been set so far).
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                                      // Property flags.
                );

        /// <summary>
        /// Gets the definition of <see cref="SCADATerminalParameters.ScadaProjectName"/> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalParameters))]
        public static readonly PropertyDefinitionBase<string>
            ScadaProjectName = PropertyDefinitions.DefineSimple(
                "SCADATerminalParameters.ProjectName",                          // The property name.
                "ScadaProjectName",                                             // The default value.
                null,                                                           // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                                      // Property flags.
                );

        /// <summary>
        /// Gets the definition of <see cref="SCADATerminalParameters.ScadaProjectTimeZone"/> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalParameters))]
        public static readonly PropertyDefinitionBase<string>
            ScadaProjectTimeZone = PropertyDefinitions.DefineSimple(
                "SCADATerminalParameters.ProjectTimeZone",                      // The property name.
                "Europe/Berlin",                                                // The default value.
                null,                                                           // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                                      // Property flags.                
                );

        /// <summary>
        /// Gets the definition of <see cref="SCADATerminalParameters.ScadaDbUrl"/> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalParameters))]
        public static readonly PropertyDefinitionBase<string>
            ScadaDbUrl = PropertyDefinitions.DefineSimple(
                "SCADATerminalParameters.DbUrl",                                    // The property name.
                "http://localhost:9876/TorsaRixAccess",                            // The default value.
                null,                                                               // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                                          // Property flags.
                );

        /// <summary>
        /// Gets the definition of <see cref="SCADATerminalParameters.ScadaDbUser"/> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalParameters))]
        public static readonly PropertyDefinitionBase<string>
            ScadaDbUser = PropertyDefinitions.DefineSimple(
                "SCADATerminalParameters.DbUser",                                    // The property name.
                "rc_user",                                                           // The default value.
                null,                                                                // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                                          // Property flags.       
                );

        /// <summary>
        /// Gets the definition of <see cref="SCADATerminalParameters.ScadaDbPassword"/> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalParameters))]
        public static readonly PropertyDefinitionBase<string>
            ScadaDbPassword = PropertyDefinitions.DefineSimple(
                "SCADATerminalParameters.DbPassword",                                // The property name.
                "<db-password>",                                                     // The default value.
                null,                                                                // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                                          // Property flags.  
                );

        /// <summary>
        /// Gets the definition of <see cref="SCADATerminalParameters.ScadaDbReadOnly"/> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalParameters))]
        public static readonly PropertyDefinitionBase<bool>
            ScadaDbReadOnly = PropertyDefinitions.DefineSimple(
                "SCADATerminalParameters.DbReadOnly",                               // The property name.
                true,                                                              // The default value.
                null,                                                              // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                                          // Property flags.
                );
    
        // The SCADA project's domain and default schema rights (the schema export sets its groups' rights
        // from them) and the terminal's own history profiles (the history profiles cache lists them)

        [ItemDefinition]
        [Definition(typeof(SCADATerminalParameters))]
        public static readonly PropertyDefinitionBase<string>
            ScadaProjectDomain = PropertyDefinitions.DefineSimple(
                "SCADATerminalParameters.ProjectDomain", default(string), null,
                PropertyFlags.Persistent | PropertyFlags.Serializable);

        [ItemDefinition]
        [Definition(typeof(SCADATerminalParameters))]
        public static readonly PropertyDefinitionBase<Task.DefaultScadaRights>
            ScadaProjectDefaultRights = PropertyDefinitions.DefineSimple(
                "SCADATerminalParameters.ProjectDefaultRights", Task.DefaultScadaRights.EveryoneReadWrite, null,
                PropertyFlags.Persistent | PropertyFlags.Serializable);

        [ItemDefinition]
        [Definition(typeof(SCADATerminalParameters))]
        public static readonly PropertyDefinitionBase<HistoryProfileParameters[]>
            ScadaHistoryProfiles = PropertyDefinitions.DefineSimple(
                "SCADATerminalParameters.HistoryProfiles", default(HistoryProfileParameters[]), null,
                PropertyFlags.Persistent | PropertyFlags.Serializable);
}
}
