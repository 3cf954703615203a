/*
 * Builds the property grid for "dpcouple" items from four parts: the simple-mode basic and
 * specific generators, the data point basic generator, and a nested generator for the read and
 * write data point names. The nested generator turns each name into a drop-down of matching data
 * points from the same device. That drop-down is writable only while GenerateVariables is set, and
 * both names are cleared when the flag is turned off.
 */
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesDataPointCouple
    {
        [ItemDefinition]
        [Definition("dpcouple")]
        static SimplePropertyGridPart m_GenRules = new PropertyGridRulesSimpleMode.BasicRulesGenerator();

        [ItemDefinition]
        [Definition("dpcouple")]
        static SimplePropertyGridPart m_Gen2Rules = new PropertyGridRulesSimpleMode.SpecificRulesGenerator();

        [ItemDefinition]
        [Definition("dpcouple")]
        static SimplePropertyGridPart m_CouplePointRules = new PropertyGridRulesDataPoint.BasicRulesGenerator();

        [ItemDefinition]
        [Definition("dpcouple")]
        static SimplePropertyGridPart m_CoupleSpecificRules = new SpecificRulesGenerator();

        public class SpecificRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Only ReadDataPointName and WriteDataPointName get rules here. Any other property
            /// gets EmptyRules and is left to the other registered generators.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // generates a different DataPoint selector for read and write DataPoints
                if (prop.Equals(DataPointCoupleProperties.ReadDataPointName) || prop.Equals(DataPointCoupleProperties.WriteDataPointName))
                {
                    // The name property chooses both the group type that filters the options and
                    // the typed reference the getter reads. ReadDataPointName pairs with ReadOnly
                    // and ReadDataPoint, and WriteDataPointName pairs with WriteOnly and
                    // WriteDataPoint.
                    var groupType = prop.Equals(DataPointCoupleProperties.ReadDataPointName) ? GroupTypeEnum.ReadOnly : GroupTypeEnum.WriteOnly;
                    var typedProp = (prop.Equals(DataPointCoupleProperties.ReadDataPointName) ? DataPointCoupleProperties.ReadDataPoint : DataPointCoupleProperties.WriteDataPoint);

                    // The Getter returns null when the reference has no target, so the selector
                    // shows nothing. The Setter stores the chosen item's name, not a reference.
                    // The options are datapoint descendants of the first "device" parent that
                    // share the group type and are either uncoupled (CoupleReferenceProperty at
                    // its default) or already coupled to this item, ordered by name.
                    return new SimplePropertyGridRules<ItemView>()
                    {
                        WriteabilityPredicate = x => DataPointPropertiesSimpleMode.GenerateVariables.Get(x),
                        Sensitivity = (WrappedItem, action) =>
                        {
                            // Binds through EventWeakBinding to PropertyChanged for
                            // GenerateVariables. When the flag reads false, both name properties
                            // are reset to UnsetValue before action runs, so the grid refreshes
                            // with cleared values.
                            return EventWeakBinding.Create((System.ComponentModel.INotifyPropertyChanged)WrappedItem,
                                (x) =>
                                {
                                    if (x.Get(DataPointPropertiesSimpleMode.GenerateVariables) == false)
                                    {
                                        DataPointCoupleProperties.ReadDataPointName.Set(WrappedItem, PropertyDefinitionBase.UnsetValue);
                                        DataPointCoupleProperties.WriteDataPointName.Set(WrappedItem, PropertyDefinitionBase.UnsetValue);
                                    }
                                    action();
                                }
                            , DataPointPropertiesSimpleMode.GenerateVariables.Name);
                        },
                        Getter = x => (typedProp.Get(x).Target != null) ? new ItemView(typedProp.Get(x).Target.GetRef()) : null,
                        Setter = (x, value) => prop.Set(x, value.WrappedItem.Element.GetName()),
                        OptionGenerator =  // datapoints with types matching prop
                             x => ((Item)x).ParentsFirstOrDefault("device").Descendants().OfType<Item>().WhereIsItem("datapoint").Where(dp => DataPointProperties.GroupTypeProperty.Get(dp) == groupType).Where(dp => DataPointPropertiesSimpleMode.CoupleReferenceProperty.HasDefaultValue(dp) || DataPointPropertiesSimpleMode.CoupleReferenceProperty.Get(dp).Target.Equals(x)).OrderBy(dp => ItemProperties.NameProperty.Get(dp)).Select(dp => new ItemView(dp.GetRef())),
                        View = new ResetPropertyViewWrapper<ItemView>(new EnumeratedPropertyViewWrapper<ItemView>(new SimplePropertyView<ItemView>()))
                    };
                }
                else
                    return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }
        }
    }
}
