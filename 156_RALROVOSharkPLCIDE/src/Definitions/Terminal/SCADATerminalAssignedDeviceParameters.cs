using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.PropertyModel;
using RALROVO.SharkPLC.IDE.Definitions.PropertyModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    /// <summary>
    /// Contains SCADA terminal assigned device related parameters.
    /// </summary>
    class SCADATerminalAssignedDeviceParameters : TerminalAssignedDeviceParameters
    {
        /// <summary>
        /// The string passed to the base is this parameter set's identity, so changing it would
        /// stop saved projects from matching this type.
        /// </summary>
        public SCADATerminalAssignedDeviceParameters()
            : base("SCADATerminalAssignedDeviceParameters")
        {
        }
        
        

        /// <summary>
        /// Factory override so the base can create a fresh instance of the concrete type without
        /// reflection.
        /// </summary>
        public override TerminalAssignedDeviceParameters Create()
        {
            // Every call returns a new instance with all properties at their defaults.
            return new SCADATerminalAssignedDeviceParameters();
        }

        /// <summary>
        /// Gets the definition of <see cref="DpIdHelper"/> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalAssignedDeviceParameters))]
        public static readonly PropertyDefinitionBase<ushort>
            DpIdHelper = PropertyDefinitions.DefineSimple(
                "SCADATerminalAssignedDeviceParameters.DpIdHelper",         // The property name.
                (ushort)0,                                               // The default value.
                (_) => default(ushort),                                   // Generator function (used when needed but the property value has not been set so far).
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                                  // Property flags.
                );

        /// <summary>
        /// The period the SCADA reads the device's SSCP read groups at (declared from its validator, which
        /// refuses a zero period; the default is chosen).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalAssignedDeviceParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan>
            SscpReadGroupUpdatePeriod = PropertyDefinitions.DefineSimple(
                "SCADATerminalAssignedDeviceParameters.SscpReadGroupUpdatePeriod",
                TimeSpan.FromSeconds(1),
                null,
                PropertyFlags.Persistent |
                PropertyFlags.Serializable
                );

        /// <summary>
        /// Gets the definition of <see cref="GenerateRtcDataPoint"/> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalAssignedDeviceParameters))]
        public static readonly PropertyDefinitionBase<bool>
            GenerateRtcDataPoint = PropertyDefinitions.DefineSimple(
                "SCADATerminalAssignedDeviceParameters.GenerateRtcDp",          // The property name.
                false,                                                    // The default value.
                null,                                                     // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                                      // Property flags.
                );

        /// <summary>
        /// Gets the definition of <see cref="RtcUserFriendlyName"/> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalAssignedDeviceParameters))]
        public static readonly PropertyDefinitionBase<string>
            RtcUserFriendlyName = PropertyDefinitions.DefineSimple(
                "SCADATerminalAssignedDeviceParameters.RtcUserFriendlyName",          // The property name.
                default(string),                                                  // The default value.
                null,                                                             // No generator function.
                PropertyFlags.ReadOnly |
                PropertyFlags.Persistent |
                PropertyFlags.Serializable                                        // Property flags.  
                );
    
        /// <summary>
        /// The history profile the assigned controller's saved variables are logged with (the history
        /// profiles cache lists it as the controller's profile).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SCADATerminalAssignedDeviceParameters))]
        public static readonly PropertyDefinitionBase<HistoryProfileParameters>
            PlcHistoryProfile = PropertyDefinitions.DefineSimple(
                "SCADATerminalAssignedDeviceParameters.PlcHistoryProfile", default(HistoryProfileParameters), null,
                PropertyFlags.Persistent | PropertyFlags.Serializable);
}
}
