/*
 * Supplies property-grid editing rules for the parameters of a device assigned to an SSCP
 * terminal. A static field marked with composition attributes holds one generator, which the grid
 * asks for rules property by property. Username, password and proxy id share a whitespace check.
 * The interface property is offered as a choice among the network interface identifications of the
 * referenced controller. It is shown only for the zero endpoint value and only when that
 * controller has interfaces. Every other property gets empty rules.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.ComponentModel;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesUnipiSpecificParameters
    {
        /// <summary>
        /// Typing the field as the grid part base lets the composition attributes mark a single
        /// shared generator instance.
        /// </summary>
        [ItemDefinition, Definition]
        private static SimplePropertyGridPart m_SscpTerminalAssignedDeviceParametersRules = new SscpTerminalAssignedDeviceParametersPropertyGenerator();
        public class SscpTerminalAssignedDeviceParametersPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Matches the requested property against each known definition with Equals and returns
            /// the rules of the first match; the three string properties get only a validation
            /// delegate.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(SscpTerminalAssignedDeviceParameters.UsernameProperty))
                {
                    return new SimplePropertyGridRules<string>()
                    {
                        Validation = (x, val) =>
                        {
                            // Check for leading or trailing whitespaces
                            if (val?.Trim() != val)
                            {
                                // The error is returned, not thrown. A null value passes because
                                // null?.Trim() is null and so equals val; " admin" trims to
                                // "admin", differs, and fails.
                                return new ValidationException(GT._("Value contains leading or trailing whitespace characters"));
                            }
                            // Null signals that the value is valid.
                            return null;
                        }
                    };
                }
                else if (prop.Equals(SscpTerminalAssignedDeviceParameters.PasswordProperty))
                {
                    // Same whitespace rule as for the username.
                    return new SimplePropertyGridRules<string>()
                    {
                        Validation = (x, val) =>
                        {
                            // Check for leading or trailing whitespaces
                            if (val?.Trim() != val)
                            {
                                return new ValidationException(GT._("Value contains leading or trailing whitespace characters"));
                            }
                            return null;
                        }
                    };
                }
                else if (prop.Equals(SscpTerminalAssignedDeviceParameters.ProxyIdProperty))
                {
                    // Same whitespace rule again, applied to the proxy id.
                    return new SimplePropertyGridRules<string>()
                    {
                        Validation = (x, val) =>
                        {
                            // Check for leading or trailing whitespaces
                            if (val?.Trim() != val)
                            {
                                return new ValidationException(GT._("Value contains leading or trailing whitespace characters"));
                            }
                            return null;
                        }
                    };
                }
                else if (prop.Equals(SscpTerminalAssignedDeviceParameters.InterfaceProperty))
                {
                    // Sensitivity casts the wrapped item to INotifyPropertyChanged and calls the
                    // grid's action when the endpoint property name changes, so visibility is
                    // re-evaluated after the endpoint is edited.
                    return new SimplePropertyGridRules<string>()
                    {
                        VisibilityPredicate = (x) =>
                        {
                            var endpoint = SscpTerminalAssignedDeviceParameters.EndPointProperty.Get(x);
                            // Any endpoint other than the zero value hides the interface row at
                            // once.
                            if (endpoint == (SscpDeviceEndPoint)0)
                            {
                                // The device reference is read from targetSource, not from the
                                // parameters object x, because it lives on the terminal
                                // assignment.
                                var model = TerminalAssignedDeviceProperties.DeviceReference.Get(targetSource);
                                // An unresolved reference or a device without configuration leaves
                                // the row hidden.
                                if (model != null && model.IsResolved)
                                {
                                    var device = model.Element;
                                    var config = ControllerProperties_Configuration.Configuration.Get(device);
                                    if (config != null)
                                    {
                                        var advParams = ControllerConfigurationProperties.AdvancedNetworkProperty.Get(config);
                                        var nics = AdvancedNetworkParameters.Nics.Get(advParams);
                                        // Visible only if at least one network interface is
                                        // configured, so the option list below cannot be empty
                                        // when shown.
                                        return nics.Any();
                                    }
                                }
                            }
                            return false;
                        },
                        OptionGenerator = x =>
                        {
                            // Walks the same reference, configuration and network chain as the
                            // visibility predicate, but without the endpoint check.
                            var model = TerminalAssignedDeviceProperties.DeviceReference.Get(targetSource);
                            if (model != null && model.IsResolved)
                            {
                                var device = model.Element;
                                var config = ControllerProperties_Configuration.Configuration.Get(device);
                                if (config != null)
                                {
                                    var advParams = ControllerConfigurationProperties.AdvancedNetworkProperty.Get(config);
                                    var nics = AdvancedNetworkParameters.Nics.Get(advParams);
                                    // One option per interface, using its identification string;
                                    // duplicate identifications are not removed.
                                    return nics.Select(nic => NetworkInterfaceParameters.IdentificationProperty.Get(nic));
                                }
                            }
                            // An empty sequence rather than null when the chain breaks, so the
                            // enumerated view always has something to list.
                            return Array.Empty<string>();
                        },
                        View = new EnumeratedPropertyViewWrapper<string>(new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))),
                        Sensitivity = (WrappedItem, action) => EventWeakBinding.Create( (INotifyPropertyChanged)WrappedItem,
                                                x => action(),
                                                SscpDeviceParameters.EndPointProperty.Name )
                    };
                }

                // Properties not matched above get default empty rules.
                return EmptyRules<T>();
            }
        }
    }
}
