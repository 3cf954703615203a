/*
 * Supplies property-grid rules for NetworkItemView objects through one static generator instance
 * registered by definition attributes. GenerateRulesFor compares the requested property definition
 * with the static definitions in NetworkItemViewProperties and returns custom rules for gateway,
 * DNS and routing table, and EmptyRules for any other property. Gateway and DNS are edited as
 * IPAddressValue wrappers around a stored string, while the routing table is edited in a dialog.
 * Each custom rule hides its row unless a mode property holds a given value, and subscribes to
 * changes of that mode property so visibility can be re-evaluated.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Properties;
    using RALROVO.SharkPLC.IDE.Views.SolutionTree;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// This class contains generator for SimplePropertyGridPart for:
    /// * SolutionTree.NetworkItemView
    /// </summary> 
    public static class PropertyGridRulesNetworkItemView
    {
        #region SolutionTree.NetworkItemView
        /// <summary>
        /// The attributes tie this instance to NetworkItemView, and the field initializer creates
        /// it when the containing static class is initialized.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(NetworkItemView))]
        static SimplePropertyGridPart m_NetworkItemViewPropertyGridRulesGenerator
                = new NetworkItemViewPropertyGridRulesGenerator();

        class NetworkItemViewPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The stored gateway value is a string but the grid edits IPAddressValue, so the
                // setter unwraps ValueProperty and writes through the non-generic Set.
                if (prop.Equals(NetworkItemViewProperties.GatewayProperty))
                {
                    return new SimplePropertyGridRules<IPAddressValue>()
                    {
                        Setter = (x, value) =>
                        {
                            ((PropertyDefinitionBase)prop).Set(x, value.ValueProperty);
                        },
                        Getter = x =>
                        {
                            // A stored value that is not a string becomes null before it is
                            // wrapped.
                            string value = prop.Get(x) as string;
                            return new IPAddressValue(value);
                        },
                        VisibilityPredicate = x =>
                        {
                            // Shown only in Static gateway mode, so switching the mode to
                            // RoutingTable hides this row and shows the routing table row instead.
                            return NetworkItemViewProperties.DefaultGatewayConfigurationProperty.Get(x) == NspIpMode.Static;
                        },
                        Sensitivity = CreatePropertyChangeSensitivity(NetworkItemViewProperties.DefaultGatewayConfigurationProperty.Name),
                        View = new EditablePropertyViewWrapper<IPAddressValue>(new SimplePropertyView<IPAddressValue>(target, prop), null, null)
                    };
                }
                else if (prop.Equals(NetworkItemViewProperties.RoutingTableProperty))
                {
                    // No Getter or Setter is assigned here; editing goes through the dialog view,
                    // wrapped so the value can also be reset.
                    return new SimplePropertyGridRules<IEnumerable<RoutingTableItem>>()
                    {
                        VisibilityPredicate = x =>
                        {
                            return NetworkItemViewProperties.DefaultGatewayConfigurationProperty.Get(x) == NspIpMode.RoutingTable;
                        },
                        Sensitivity = CreatePropertyChangeSensitivity(NetworkItemViewProperties.DefaultGatewayConfigurationProperty.Name),
                        View = new ResetPropertyViewWrapper<IEnumerable<RoutingTableItem>>(
                                new OpenDialogPropertyViewWrapper<IEnumerable<RoutingTableItem>>(new SimplePropertyView<IEnumerable<RoutingTableItem>>(target, prop),
                                (wrappedItem, rules) =>
                                {
                                    // The grid may wrap its target, so it is unwrapped and the
                                    // first NetworkItemView is taken, or null when there is none.
                                    NetworkItemView networkItemView = SimplePropertyGrid.UnwrapTarget(wrappedItem).OfType<NetworkItemView>().FirstOrDefault();
                                    return new RALROVO.SharkPLC.IDE.View.RoutingTableDialog(networkItemView);
                                },
                                (wrappedItem, rules, result) =>
                                {
                                    // The dialog result is written back through the rules handed
                                    // to this callback rather than to the property directly.
                                    rules.Setter(wrappedItem, result);
                                },
                                (dialog, wrappedItem) =>
                                {
                                },
                                Core.Gettext.GT._("Edit Routing Table")))
                    };
                }
                else if (prop.Equals(NetworkItemViewProperties.DnsProperty))
                {
                    return new SimplePropertyGridRules<IPAddressValue>()
                    {
                        Setter = (x, value) =>
                        {
                            ((PropertyDefinitionBase)prop).Set(x, value.ValueProperty);
                        },
                        Getter = x =>
                        {
                            // As for the gateway, a non-string stored value becomes null before it
                            // is wrapped.
                            string value = prop.Get(x) as string;
                            return new IPAddressValue(value);
                        },
                        VisibilityPredicate = x =>
                        {
                            // DNS visibility follows DnsIpModeProperty, which is separate from the
                            // gateway mode.
                            return NetworkItemViewProperties.DnsIpModeProperty.Get(x) == NspIpMode.Static;
                        },
                        Sensitivity = CreatePropertyChangeSensitivity(NetworkItemViewProperties.DnsIpModeProperty.Name),
                        View = new EditablePropertyViewWrapper<IPAddressValue>(new SimplePropertyView<IPAddressValue>(target, prop), null, null)
                    };
                }
                else return EmptyRules<T>();
            }
            /// <summary>
            /// Builds the Sensitivity factory: for a target object it subscribes the callback to
            /// changes of the named properties and returns the subscription as an IDisposable.
            /// </summary>
            static Func<object, Action, IDisposable> CreatePropertyChangeSensitivity(params string[] propertyNames)
            {
                return (x, action) =>
                {
                    INotifyPropertyChanged notifyPc = x as INotifyPropertyChanged;
                    // The is check guarantees notifyPc is non-null in the true branch; a target
                    // without change notification gets null and no subscription.
                    var result = (x is INotifyPropertyChanged) ? notifyPc!.AddPropertyChangedHandler(_ => action(), propertyNames) : null;
                    return result;
                };
            }
        }
        #endregion
    }
}
