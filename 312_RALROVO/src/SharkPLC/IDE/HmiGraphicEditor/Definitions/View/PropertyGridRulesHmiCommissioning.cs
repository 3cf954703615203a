/*
 * Supplies property-grid behaviour for the HMI commissioning template and dataset properties of
 * device items. The grid asks one generator instance for rules for each property definition. It
 * returns tailored rules for the two commissioning properties and empty rules for any other
 * property. The two properties are coupled: choosing a resolved template copies its associated
 * user dataset into the dataset property. The dataset can only be edited while no template is set,
 * and resetting the template also resets the dataset.
 */
namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.View
{
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Views.SolutionModel;
    using System;
    using System.Linq;

    using A = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DeviceProperties;
    using P = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DevicePrototypePropertiesHmi;

    internal static class PropertyGridRulesHmiCommissioning
    {
        /// <summary>
        /// The attributes register this generator instance as an item definition tagged "device".
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(new []{ "device" })]
        internal static readonly SimplePropertyGridPart s_HmiCommissioningRulesGenerator = new HmiCommissioningRulesGenerator();

        private sealed class HmiCommissioningRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // Properties are matched by equality with the definitions, so the branch order
                // decides which rules a property gets.
                if (prop.Equals(P.CommissioningDataset))
                {
                    // Both rows are shown only when the current deploy platform accepts the target
                    // for commissioning. Options are the "solution_items" lookup entries of kind
                    // "hmi_resources_user_dataset", wrapped as references.
                    return new SimplePropertyGridRules<ItemView>()
                    {
                        VisibilityPredicate = DeployPlatformsManager.Current.IsValidCommissioningTarget,
                        Sensitivity = (obj, action) =>
                        {
                            // The row is refreshed when the device parameters or the template
                            // change, because a set template makes the dataset read-only. Items
                            // that are not Data-role devices get no subscription and null is
                            // returned.
                            return TryGetDevice(obj, out var item) ? item.AddPropertyChangedHandler(_ => action(), A.DeviceParameters.Name, P.CommissioningTemplate.Name) : null;
                        },
                        Getter = obj => new ItemView(P.CommissioningDataset.Get(obj) ?? new ItemReference()),
                        Setter = (obj, value) => P.CommissioningDataset.Set(obj, value.WrappedItem),
                        WriteabilityPredicate = x => P.CommissioningTemplate.Get(x) == null,
                        OptionGenerator = __ => GlobalContext.LookupManager.GlobalLookup["solution_items"]
                            .WhereIsItem("hmi_resources_user_dataset")
                            .OfType<Item>()
                            .Select(v => new ItemView(v.GetRef())).ToArray(),
                        View = new ResetPropertyViewWrapper<ItemView>(new EnumeratedPropertyViewWrapper<ItemView>(new SimplePropertyView<ItemView>()),
                            obj =>
                            {
                                // When the selection cannot be unwrapped, the reset does nothing.
                                var targets = SimplePropertyGrid.UnwrapTarget(obj);
                                if (targets == null)
                                {
                                    return;
                                }

                                // Every selected item of kind "device" is reset, so a
                                // multi-selection is cleared in one action.
                                foreach (var item in targets.WhereIsItem("device").OfType<Item>())
                                {
                                    prop.Set(item, prop.DefaultValue);
                                }
                            }),
                    };
                }
                else if (prop.Equals(P.CommissioningTemplate))
                {
                    // Options are solution items whose template type is UserDataset. Items that do
                    // not define the type property are excluded rather than read.
                    return new SimplePropertyGridRules<ItemView>()
                    {
                        VisibilityPredicate = DeployPlatformsManager.Current.IsValidCommissioningTarget,
                        Sensitivity = (obj, action) =>
                        {
                            // Unlike the dataset row, this row only listens to device-parameter
                            // changes.
                            return TryGetDevice(obj, out var item) ? item.AddPropertyChangedHandler(_ => action(), A.DeviceParameters.Name) : null;
                        },
                        Getter = obj => new ItemView(P.CommissioningTemplate.Get(obj) ?? new ItemReference()),
                        Setter = (obj, value) =>
                        {
                            P.CommissioningTemplate.Set(obj, value.WrappedItem);
                            var item = value.WrappedItem;
                            // A null or unresolved reference leaves the dataset untouched. For
                            // example, choosing template T whose associated dataset is D sets the
                            // dataset to D, while an unresolvable reference keeps the earlier
                            // dataset.
                            if (item != null && item.IsResolved)
                            {
                                // The associated dataset is read from the resolved template
                                // element, not from the reference.
                                var userDataset = HmiTemplateItemProperties.AssociatedUserDatasetProperty.Get(item.Element);
                                P.CommissioningDataset.Set(obj, userDataset);
                            }
                        },
                        OptionGenerator = obj => GlobalContext.LookupManager.GlobalLookup["solution_items"]
                            .Where(item => HmiTemplateItemProperties.TypeProperty.IsDefinedFor(item) ? HmiTemplateItemProperties.TypeProperty.Get(item) == HmiTemplateType.UserDataset : false)
                            .OfType<Item>()
                            .Select(i => new ItemView(i.GetRef())),
                        View = new ResetPropertyViewWrapper<ItemView>(new EnumeratedPropertyViewWrapper<ItemView>(new SimplePropertyView<ItemView>()),
                            obj =>
                            {
                                var targets = SimplePropertyGrid.UnwrapTarget(obj);
                                if (targets == null)
                                {
                                    return;
                                }

                                var p = P.CommissioningTemplate;
                                foreach (var item in targets.WhereIsItem("device").OfType<Item>())
                                {
                                    // Resetting the template also resets the dataset, so a dataset
                                    // copied from the old template does not linger.
                                    p.Set(item, p.DefaultValue);
                                    P.CommissioningDataset.Set(item, p.DefaultValue);
                                }
                            }),
                    };
                }
                else
                {
                    // Properties other than the two commissioning ones get no extra rules.
                    return SimplePropertyGridRulesGenerator.EmptyRules<T>();
                }
            }

            /// <summary>
            /// Succeeds only for an Item whose device role is Data. On failure the out value is
            /// null.
            /// </summary>
            private static bool TryGetDevice(object arg, out Item device)
            {
                device = null;
                if (!(arg is Item item))
                {
                    return false;
                }

                if (A.DeviceRoleProperty.Get(item) != DeviceRole.Data)
                {
                    return false;
                }

                device = item;
                return true;
            }
        }
    }
}
