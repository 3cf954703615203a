/*
 * Declares controller configuration properties and the property-grid metadata for some of them.
 * Each property is a static PropertyDefinitionBase built by PropertyDefinitions and tagged with
 * ItemDefinition plus one or more Definition keys of the config.param form, so one field can
 * belong to several configuration kinds at once. Most definitions pass a null default together
 * with a factory lambda that returns a new parameters object. ConfigurationPropertiesMetadata
 * refers back to these fields and to NetworkServiceParameters properties. It also builds the
 * Common group path in two separate places, and those two paths must stay identical.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// The three runtime fields share one property. RuntimeProperty defines the key
    /// Controller.Configuration.Interface for Generic, Winruntime and Shark. RuntimePropertyFree
    /// and RuntimePropertyFree2 call OverrideSimple on it for Freertos and FreertosLimited,
    /// changing only the factory arguments from (true, true, true) to (true, true, false) and
    /// (false, true, false). None of the three shares a Definition key with another.
    /// AdvancedNetworkProperty's factory casts its argument with as ItemParameters and prefixes its
    /// TypeId with "x", so an item whose TypeId is 7 gets "x7". For an argument that is not
    /// ItemParameters the cast yields null, and reading TypeId throws NullReferenceException.
    /// </summary>
    public static class ControllerConfigurationProperties
    {
        #region Runtime

        /// <summary> Свойство runtime-конфигурации: набор используемых частей среды исполнения.
        ///           <br/> {Type:RuntimePartParameters,Aggregable:false,DefaultValue:null,Scope:item,ModuleBehaviour:EvaluateAsModule}. </summary>
        [ItemDefinition]
        [Definition("config.param.Generic")]
        [Definition("config.param.Winruntime")]
        [Definition("config.param.Shark")]
        public static readonly PropertyDefinitionBase<RuntimePartParameters> RuntimeProperty =
            PropertyDefinitions.DefineSimple("Controller.Configuration.Interface", (RuntimePartParameters)null, x => new RuntimePartParameters(true, true, true));

        /// <summary> Свойство runtime-конфигурации freertos.
        ///           <br/> {Type:RuntimePartParameters,Aggregable:false,DefaultValue:null,Scope:item,ModuleBehaviour:EvaluateAsModule}. </summary>
        [ItemDefinition]
        [Definition("config.param.Freertos")]
        public static readonly PropertyDefinitionBase<RuntimePartParameters> RuntimePropertyFree =
            PropertyDefinitions.OverrideSimple(RuntimeProperty, (RuntimePartParameters)null, x => new RuntimePartParameters(true, true, false));

        /// <summary> Свойство runtime-конфигурации freertos в бесплатном режиме.
        ///           <br/> {Type:RuntimePartParameters,Aggregable:false,DefaultValue:null,Scope:item,ModuleBehaviour:EvaluateAsModule}. </summary>
        [ItemDefinition]
        [Definition("config.param.FreertosLimited")]
        public static readonly PropertyDefinitionBase<RuntimePartParameters> RuntimePropertyFree2 =
            PropertyDefinitions.OverrideSimple(RuntimeProperty, (RuntimePartParameters)null, x => new RuntimePartParameters(false, true, false));

        /// <summary> Параметры работы с датой-временем.
        ///           <br/> {Type:DateTimeParameters,Aggregable:false,DefaultValue:null,Scope:item,ModuleBehaviour:EvaluateAsModule}. </summary>
        [ItemDefinition]
        [Definition("config.param.Generic")]
        [Definition("config.param.Winruntime")]
        [Definition("config.param.Shark")]
        [Definition("config.param.Freertos")]
        public static readonly PropertyDefinitionBase<DateTimeParameters> DateTimeProperty =
            PropertyDefinitions.DefineSimple("Controller.Configuration.DateTime", (DateTimeParameters)null, x => new DateTimeParameters());

        /// <summary> Параметры работы с внешней памятью.
        ///           <br/> {Type:StorageParameters,Aggregable:false,DefaultValue:null,Scope:item,ModuleBehaviour:EvaluateAsModule}. </summary>
        [ItemDefinition]
        [Definition("config.param.Winruntime")]
        [Definition("config.param.Shark")]
        [Definition("config.param.Freertos")]
        public static readonly PropertyDefinitionBase<StorageParameters> StorageProperty =
            PropertyDefinitions.DefineSimple("Controller.Configuration.Storage", (StorageParameters)null, x => new StorageParameters());

        /// <summary> Расширенные сетевые настройки.
        ///           <br/> {Type:AdvancedNetworkParameters,Aggregable:false,DefaultValue:null,Scope:item,ModuleBehaviour:EvaluateAsModule}. </summary>
        [ItemDefinition]
        [Definition("config.param.Winruntime")]
        [Definition("config.param.Shark")]
        [Definition("config.param.Freertos")]
        public static readonly PropertyDefinitionBase<AdvancedNetworkParameters> AdvancedNetworkProperty =
            PropertyDefinitions.DefineSimple("Controller.Configuration.AdvancedNetwork", (AdvancedNetworkParameters)null, x => new AdvancedNetworkParameters("x" + (x as ItemParameters).TypeId));
        #endregion

        /// <summary> Флаг использования .NET драйверов в проекте.
        ///           <br/> {Type:bool,Aggregable:false,DefaultValue:false,Scope:item,ModuleBehaviour:EvaluateAsModule}. </summary>
        [ItemDefinition]
        [Definition("config.param.Winruntime")]
        [Definition("config.param.Shark")]
        public static readonly PropertyDefinitionBase<bool> EnableDotnetProperty =
            PropertyDefinitions.DefineSimple("Controller.Configuration.EnableDotnet", (bool)false);

        /// <summary> (written from the network tree and the logging metadata): the routing table and the
        ///           logging settings, on the configurations that have the advanced network settings. </summary>
        [ItemDefinition]
        [Definition("config.param.Winruntime")]
        [Definition("config.param.Shark")]
        [Definition("config.param.Freertos")]
        public static readonly PropertyDefinitionBase<IEnumerable<RoutingTableItem>> RoutingTableProperty =
            PropertyDefinitions.DefineSimple("Controller.Configuration.RoutingTable", (IEnumerable<RoutingTableItem>)null);

        /// <summary>
        /// LoggingProperty carries the same three Definition keys as RoutingTableProperty and
        /// AdvancedNetworkProperty, matching the summary above, which covers both the routing table
        /// and the logging settings. RoutingTableProperty has a null default and no factory,
        /// whereas this property has a factory that returns a new LoggingParameters.
        /// </summary>
        [ItemDefinition]
        [Definition("config.param.Winruntime")]
        [Definition("config.param.Shark")]
        [Definition("config.param.Freertos")]
        public static readonly PropertyDefinitionBase<LoggingParameters> LoggingProperty =
            PropertyDefinitions.DefineSimple("Controller.Configuration.Logging", (LoggingParameters)null, x => new LoggingParameters());
    }

    /// <summary>
    /// Attaches display names, grid orders and grouping through MetadataDefinition.Create, which
    /// takes the target followed by alternating metadata key and value arguments. The fields are
    /// private and not read in this class. Each one carries ItemDefinition and a Definition
    /// attribute whose type matches its target: PropertyDefinitionBase for properties and
    /// PropertyPath for the group path.
    /// </summary>
    public static class ConfigurationPropertiesMetadata
    {
        #region Network

        /// <summary>
        /// The network entries target NetworkServiceParameters properties and take the consecutive
        /// PropertyGridOrder values 10 through 14, so placing a new entry between two of them
        /// requires renumbering. GT._ passes each display text through gettext.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private readonly static MetadataDefinition m_UseDhcpMeta = MetadataDefinition.Create(NetworkServiceParameters.UseDhcpProperty,
        MetadataProperties.DisplayName, GT._("Use DHCP"),
        MetadataProperties.PropertyGridOrder, 10);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private readonly static MetadataDefinition m_IpAddressMeta = MetadataDefinition.Create(NetworkServiceParameters.IpAddressProperty,
        MetadataProperties.DisplayName, GT._("IP Address"),
        MetadataProperties.PropertyGridOrder, 11);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private readonly static MetadataDefinition m_NetmaskMeta = MetadataDefinition.Create(NetworkServiceParameters.NetmaskProperty,
        MetadataProperties.DisplayName, GT._("Network Mask"),
        MetadataProperties.PropertyGridOrder, 12);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private readonly static MetadataDefinition m_GatewayMeta = MetadataDefinition.Create(NetworkServiceParameters.GatewayProperty,
        MetadataProperties.DisplayName, GT._("Gateway"),
        MetadataProperties.PropertyGridOrder, 13);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private readonly static MetadataDefinition m_DnsMeta = MetadataDefinition.Create(NetworkServiceParameters.DnsProperty,
        MetadataProperties.DisplayName, GT._("DNS"),
        MetadataProperties.PropertyGridOrder, 14);
        #endregion

        /// <summary>
        /// Gives EnableDotnetProperty order 30 and puts it in the group whose path is the
        /// Configuration property followed by the segment "Common".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private readonly static MetadataDefinition m_EnableDotnetMeta = MetadataDefinition.Create(ControllerConfigurationProperties.EnableDotnetProperty,
            MetadataProperties.DisplayName, GT._("Enable .NET Drivers"),
            MetadataProperties.PropertyGridOrder, 30,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath() { ControllerProperties_Configuration.Configuration, "Common" });
 
        /// <summary>
        /// Keyed by a PropertyPath rather than a property, this entry configures the Common group
        /// itself: it starts collapsed and has group order 100. The path is built separately from
        /// the one in m_EnableDotnetMeta, with the same two elements. Changing the segment text in
        /// one place but not the other would leave the settings on a different path.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyPath))]
        private readonly static MetadataDefinition m_ConfigurationCommonPathMetadata = MetadataDefinition.Create(
            new PropertyPath() { ControllerProperties_Configuration.Configuration, "Common" },
            MetadataProperties.PropertyGridGroupInitiallyCollapsed, true,
            MetadataProperties.PropertyGridGroupOrder, 100);
    }
}
