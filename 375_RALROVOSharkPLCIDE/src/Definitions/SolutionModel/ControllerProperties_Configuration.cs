/*
 * Declares the document-level properties of a controller: hardware and platform identifiers, the
 * configuration kind and the configuration object built from it, a display-only platform text, and
 * license strings. It also adds the metadata that decides how each appears in the property grid.
 * Every property here is tagged with the "controller" Definition key. All except
 * PlatformAndDeviceId are created with DefineAggregable and a default value; PlatformAndDeviceId
 * is defined by a getter lambda that asks the platform manager and the hardware capabilities.
 * Configuration's factory reads ConfigurationType from the same item, whose default is
 * "config.param.Emulator".
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Configuration is declared before ConfigurationType. This works as long as the factory runs
    /// after the class's static initializers, because the lambda reads the ConfigurationType field
    /// only when invoked. HwIdentifier is a long defaulting to 0, and PlatformId defaults to enum
    /// value 0 through the implicit conversion of the literal 0.
    /// </summary>
    public static class ControllerProperties_Configuration
    {
        /// <summary> PropertyDefinition - Свойство разделения физического устройства под один проект. For ControllerLibrary
        ///        <br/> {Type:long,DefaultValue:0,Aggregable:false,AggregationKey:none,ModuleBehaviour:none,Scope:Document}. </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<long> HwIdentifier =
            PropertyDefinitions.DefineAggregable("Controller.Configuration.HwIdentifier", (long)0);

        /// <summary>
        /// Gives the PlatformId enum type a localization dictionary that maps five of its values to
        /// translated names. The values are written fully qualified because inside this class the
        /// bare name PlatformId in an expression binds to the static field declared below.
        /// typeof(PlatformId) and the generic type arguments still bind to the enum. Enum values
        /// left out of the dictionary get no entry here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        private readonly static MetadataDefinition PlatformIdEnum_Meatadata = MetadataDefinition.Create(typeof(PlatformId),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {   { RALROVO.Drivers.SscpParser.PlatformId.Windows,       GT._("Windows") },
                { RALROVO.Drivers.SscpParser.PlatformId.uPLC,          GT._("uPLC") },
                { RALROVO.Drivers.SscpParser.PlatformId.Linux,         GT._("Linux") },
                { RALROVO.Drivers.SscpParser.PlatformId.CaldelioOblerio,     GT._("CaldelioOblerio") },
                { RALROVO.Drivers.SscpParser.PlatformId.Idekit,        GT._("Idekit") },
            });

        /// <summary> PropertyDefinition - Platform-specific Identifier of Device. For ControllerLibrary
        ///        <br/> {Type:PlatformId,DefaultValue:0,Aggregable:false,AggregationKey:none,ModuleBehaviour:none,Scope:Document}. </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<PlatformId> PlatformId =
            PropertyDefinitions.DefineAggregable<PlatformId>("Controller.Configuration.PlatformId", 0);

        /// <summary> PropertyDefinition - Controller device type identifier. For ControllerLibrary
        ///        <br/> {Type:string,DefaultValue:null,Aggregable:false,AggregationKey:none,ModuleBehaviour:none,Scope:Document}. </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> DeviceId =
            PropertyDefinitions.DefineAggregable<string>("Controller.Configuration.DeviceId", null);

        /// <summary>  PropertyDefinition - Свойства платформы с учетом типа устройства.
        ///        <br/> {Type:string,DefaultValue:null,Aggregable:false,AggregationKey:AsRef,ModuleBehaviour:EvaluateAsModule,Scope:Solution;Document;Item}. </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> PlatformAndDeviceId =
                PropertyDefinitions.DefineGet("Controller.Configuration.PlatformAndDeviceId", x =>
                {
                    // Only a document Item is resolved; any other argument, including null, falls
                    // through to the "Unknown platform" text.
                    if (x is ApplicationModel.Infrastructure.Document.Item hw)
                    {
                        // A null platform from PlatformsManager.Current also ends in "Unknown
                        // platform".
                        IControllerPlatform platform = PlatformsManager.Current.Get(hw);
                        if (platform != null)
                        {
                            // The capabilities decide between the bare name and the partial-attach
                            // form below.
                            ControllerHwCapabilities caps = ControllerProperties.HwCapabilities.Get(hw);
                            // The bare platform name is returned only when both Verified and
                            // Loaded are true. Verified true with Loaded false, or the reverse,
                            // goes on to the partial-attach text.
                            if (caps.Verified && caps.Loaded)
                                return platform.Name;
                            return SH.Format(GT._("{0} (Partial attach)"), platform.Name);
                        }
                    }
                    // Reached for a non-Item argument or a null platform, and passed through
                    // gettext like the other texts.
                    return GT._("Unknown platform");
                });

        /// <summary> PropertyDefinition - Runtime configuration parameters of the controller.
        ///        <br/> {Type:ControllerConfigurationParameters,Aggregable:true,DefaultValue:null,AggregationKey:none,ModuleBehaviour:none,Scope:Document}. </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly AggregablePropertyDefinition<ControllerConfigurationParameters> Configuration =
            PropertyDefinitions.DefineAggregable("Controller.Configuration.config", (ControllerConfigurationParameters)null,
            x => new ControllerConfigurationParameters(ConfigurationType.Get(x)));

        /// <summary> PropertyDefinition - Configuration identifier. For Package loading as string key.
        ///        <br/> {Type:string,DefaultValue:"config.param.Emulator",Aggregable:false,AggregationKey:none,ModuleBehaviour:none,Scope:Document}. </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> ConfigurationType =
            PropertyDefinitions.DefineAggregable("Controller.Configuration.configType", "config.param.Emulator");

        /// <summary>
        /// The four license properties are strings with a null default and no factory, and
        /// ControllerPropertiesMetadata hides each of them from the property grid.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> LicenseHwInfo =
            PropertyDefinitions.DefineAggregable<string>("Controller.LicenseHwInfo", null);

        /// <summary>
        /// The key Controller.LicenseActivation is also the prefix of the two keys that follow.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> LicenseActivation =
             PropertyDefinitions.DefineAggregable<string>("Controller.LicenseActivation", null);

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> LicenseActivationEmail =
             PropertyDefinitions.DefineAggregable<string>("Controller.LicenseActivation.Email", null);

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> LicenseActivationLicenseNumber =
             PropertyDefinitions.DefineAggregable<string>("Controller.LicenseActivation.LicenseNumber", null);
    }

    /// <summary>
    /// Leaves only HwIdentifier and PlatformAndDeviceId visible in the property grid, both
    /// read-only. Configuration, PlatformId, DeviceId and the four license properties are hidden.
    /// </summary>
    internal static class ControllerPropertiesMetadata
    {
        /// <summary>
        /// Configuration is hidden from the grid yet still receives the display name "Controller
        /// configuration".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        readonly static MetadataDefinition typeids = MetadataDefinition.Create(ControllerProperties_Configuration.Configuration,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.DisplayName, GT._("Controller configuration"));

        /// <summary>
        /// HwIdentifier is the only stored identifier shown, and it cannot be edited in the grid.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        readonly static MetadataDefinition m_HwIdentifierMeta = MetadataDefinition.Create(ControllerProperties_Configuration.HwIdentifier,
            MetadataProperties.ReadOnlyInPropertyGrid, true,
            MetadataProperties.DisplayName, GT._("Device Identifier"));

        /// <summary>
        /// The visible platform text comes from PlatformAndDeviceId, whose getter asks the platform
        /// manager, not from this value or DeviceId.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_PlatformIdMeta = MetadataDefinition.Create(ControllerProperties_Configuration.PlatformId,
            MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DeviceIdMeta = MetadataDefinition.Create(ControllerProperties_Configuration.DeviceId,
            MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// PlatformAndDeviceId has only a getter, so a read-only grid entry matches it; the text
        /// shown is whatever its lambda returns.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        readonly static MetadataDefinition m_PlatformAndDeviceIdMeta = MetadataDefinition.Create(ControllerProperties_Configuration.PlatformAndDeviceId,
            MetadataProperties.DisplayName, GT._("Assigned Device Type"), MetadataProperties.ReadOnlyInPropertyGrid, true);

        /// <summary>
        /// None of the hidden license entries below sets a display name.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_LicenseHwInfoMeta = MetadataDefinition.Create(ControllerProperties_Configuration.LicenseHwInfo,
            MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_LicenseActivationMeta = MetadataDefinition.Create(ControllerProperties_Configuration.LicenseActivation,
            MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_LicenseActivationEmailMeta = MetadataDefinition.Create(ControllerProperties_Configuration.LicenseActivationEmail,
            MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_LicenseActivationLicenseNumberMeta = MetadataDefinition.Create(ControllerProperties_Configuration.LicenseActivationLicenseNumber,
            MetadataProperties.HideInPropertyGrid, true);
    }
}
