/*
 * Defines view-only properties for NetworkItemView that read and write network settings stored in
 * the owning controller's configuration, and offers them in the property grid. Each getter and
 * setter walks up from the view to its ControllerConfigurationItemView and takes that controller's
 * configuration parameters; for most values it then takes their runtime part. When any link in
 * that chain is missing, getters return null or a default and setters do nothing. The DNS mode is
 * not stored but derived from the DNS address, and changing either mode rewrites the related
 * address.
 */
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    public static class NetworkItemViewProperties
    {
        #region non-native properties

        /// <summary>
        /// Returns null when the view is null, has no ControllerConfigurationItemView above it, or
        /// that item has no controller; callers treat null as meaning no settings to read or write.
        /// </summary>
        private static ControllerConfigurationParameters GetControllerConfigurationParameters(NetworkItemView networkItemView)
        {
            var parent = networkItemView == null ? null : networkItemView.GetPredecessor<ControllerConfigurationItemView> ();
            if (parent == null) return null;

            var controller = parent.Controller;
            if (controller == null) return null;

            var configParams = ControllerProperties_Configuration.Configuration.Get(controller);
            return configParams;
        }

        /// <summary>
        /// Adds one more step, the runtime part of the configuration; the gateway and DNS values
        /// live there, while the routing table sits on the configuration itself.
        /// </summary>
        private static RuntimePartParameters GetRuntimePartParameters(NetworkItemView networkItemView)
        {
            var configParams = GetControllerConfigurationParameters(networkItemView);
            if (configParams == null) return null;

            var runtimePartParams = ControllerConfigurationProperties.RuntimeProperty.Get(configParams);
            return runtimePartParams;
        }

        #endregion

        public static readonly TemporaryPropertyDefinition<NspIpMode, NetworkItemView>  DefaultGatewayConfigurationProperty = new TemporaryPropertyDefinition<NspIpMode, NetworkItemView>
            (
            name: "NetworkInterfaceItemViewProperties.DefaultGatewayConfigurationProperty",
            getter: target =>
                {
                    var param = GetRuntimePartParameters(target);
                    // Without settings, the getter reports the definition's default mode rather
                    // than null.
                    if (param == null) return NetworkServiceParameters.DefaultGatewayConfigurationProperty.DefaultValue;

                    return NetworkServiceParameters.DefaultGatewayConfigurationProperty.Get (param);
                },
            setter: (target, value) =>
            {
                var param = GetRuntimePartParameters(target);
                if (param == null) return;
                NetworkServiceParameters.DefaultGatewayConfigurationProperty.Set(param, value);
                // Switching to Static fills the gateway with its default address, and any other
                // mode clears it to null, so re-selecting Static overwrites a gateway typed
                // earlier. GatewayProperty is declared below, which works because this lambda only
                // runs after all static fields are initialised.
                GatewayProperty.Set(target, value == NspIpMode.Static ? NetworkServiceParameters.GatewayProperty.DefaultValue : null);
                // Raised by hand so the grid refreshes the mode; it is skipped when no settings
                // were found, because the setter returned early.
                target.RaisePropertyChanged(DefaultGatewayConfigurationProperty.Name);
            }
            );

        public static readonly TemporaryPropertyDefinition<string, NetworkItemView> GatewayProperty = new TemporaryPropertyDefinition<string, NetworkItemView>
            (
            name: "NetworkInterfaceItemViewProperties.GatewayProperty",
            getter: target =>
                {
                    var param = GetRuntimePartParameters(target);
                    // Unlike the gateway mode getter, a missing chain gives null here, not the
                    // definition's default.
                    if (param == null) return null;
                    return NetworkServiceParameters.GatewayProperty.Get (param);
                },
            setter: (target, value) =>
            {
                var param = GetRuntimePartParameters(target);
                if (param == null) return;
                NetworkServiceParameters.GatewayProperty.Set(param, value);
            }
            );

        public static readonly TemporaryPropertyDefinition<System.Collections.Generic.IEnumerable<RoutingTableItem>, NetworkItemView> RoutingTableProperty = new TemporaryPropertyDefinition<System.Collections.Generic.IEnumerable<RoutingTableItem>, NetworkItemView>
            (
            name: "NetworkInterfaceItemViewProperties.RoutingTableProperty",
            getter: target =>
            {
                // Uses the configuration parameters directly, one level above the runtime part
                // used by the gateway and DNS properties.
                var param = GetControllerConfigurationParameters (target);
                if (param == null) return null;
                return ControllerConfigurationProperties.RoutingTableProperty.Get(param);
            },
            setter: (target, value) =>
            {
                var param = GetControllerConfigurationParameters (target);
                if (param == null) return;
                ControllerConfigurationProperties.RoutingTableProperty.Set(param, value);
            }
            );

        public static readonly TemporaryPropertyDefinition<NspIpMode, NetworkItemView> DnsIpModeProperty = new TemporaryPropertyDefinition<NspIpMode, NetworkItemView>
            (
            name: "NetworkInterfaceItemViewProperties.DnsIpModeProperty",
            getter: target =>
                {
                    var dns = DnsProperty.Get(target);
                    return string.IsNullOrWhiteSpace(dns) || dns == "0.0.0.0" ? NspIpMode.Disabled : NspIpMode.Static;
                },
            setter: (target, value) =>
            {
                // Static writes the default DNS address and other modes write null, which then
                // reads back as Disabled. The change event is raised even when DnsProperty.Set
                // found no settings and stored nothing.
                DnsProperty.Set(target, value == NspIpMode.Static ? NetworkServiceParameters.DnsProperty.DefaultValue : null);
                target.RaisePropertyChanged(DnsIpModeProperty.Name);
            }
            );

        public static readonly TemporaryPropertyDefinition<string, NetworkItemView> DnsProperty = new TemporaryPropertyDefinition<string, NetworkItemView>
            (
            name: "NetworkInterfaceItemViewProperties.DnsProperty",
            getter: target =>
                {
                    var param = GetRuntimePartParameters(target);
                    if (param == null) return null;
                    return NetworkServiceParameters.DnsProperty.Get (param);
                },
            setter: (target, value) =>
            {
                var param = GetRuntimePartParameters(target);
                if (param == null) return;
                NetworkServiceParameters.DnsProperty.Set(param, value);
            }
            );

        /// <summary>
        /// Returned by the grid part whenever the network properties should not be shown.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_EmptyProperties = new PropertyDefinitionBase[] {};

        /// <summary>
        /// Must stay after the five property fields: static fields initialise in text order, so
        /// moving this array above them would fill it with nulls.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_NetworkItemViewProperties = new PropertyDefinitionBase[]
                                                                                       {
                                                                                           DefaultGatewayConfigurationProperty,
                                                                                           GatewayProperty,
                                                                                           RoutingTableProperty,
                                                                                           DnsIpModeProperty, DnsProperty,
                                                                                       };

        [DefinitionAttribute (typeof (NetworkItemView))]
        [ItemDefinitionAttribute]
        private static SimplePropertyGridPart m_NetworkItemViewParts = SimplePropertyGridEntryGenerator.Create((targetsource, target) =>
        {
            // Shows the properties only when every selected target is a NetworkItemView and the
            // default editing mode is active; LINQ All is true for an empty selection, so in that
            // case only the editing mode decides.
            if (target.All(t => t is NetworkItemView)
                && EditingModes.Default.IsCurrent())
                return m_NetworkItemViewProperties;
            return m_EmptyProperties;
        });
    }
}
