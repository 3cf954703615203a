/*
 * Supplies property-grid rules for BACnet settings on data points, through a generator held in a
 * static field registered under the "datapoint" definition. For each property definition the grid
 * asks about, the generator returns matching rules. The custom object-type and custom property-id
 * fields are shown only while their selector equals Custom, and are re-checked when that selector
 * changes. Value-type choices come from the data point's resolved type.
 */
using System;
using System.ComponentModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using BacnetProperty = RALROVO.SharkPLC.IDE.Definitions.Hw.BacnetProperty;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class PropertyGridRulesDataPoint
    {
        [ItemDefinition]
        [Definition(new[] { "datapoint" })]
        static SimplePropertyGridPart m_BacnetRules = new BacnetPropertyGenerator();

        public class BacnetPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, Object targetSource, Object target)
            {
                // Matching uses Equals against the known property definitions, and the first
                // matching branch wins.
                if (prop.Equals(BacnetDataPointParameters.CustomObjectTypeProperty))
                {
                    // Visibility re-runs when the wrapped item raises a change for
                    // ObjectTypeProperty's name; the cast requires WrappedItem to implement
                    // INotifyPropertyChanged, otherwise it throws InvalidCastException.
                    return new SimplePropertyGridRules<ushort>()
                    {
                        VisibilityPredicate = x => BacnetDataPointParameters.ObjectTypeProperty.Get((x)) == BacnetObject.Custom,
                        Sensitivity = (WrappedItem, action) => EventWeakBinding.Create((INotifyPropertyChanged)WrappedItem, x => action(), BacnetDataPointParameters.ObjectTypeProperty.Name),
                    };
                }
                else if (prop.Equals(BacnetDataPointParameters.CustomPropertyIdProperty))
                {
                    // Same pattern as the object-type rule, keyed on PropertyIdProperty being
                    // Custom.
                    return new SimplePropertyGridRules<ushort>()
                    {
                        VisibilityPredicate = x => BacnetDataPointParameters.PropertyIdProperty.Get((x)) == BacnetProperty.Custom,
                        Sensitivity = (WrappedItem, action) => EventWeakBinding.Create((INotifyPropertyChanged)WrappedItem, x => action(), BacnetDataPointParameters.PropertyIdProperty.Name),
                    };
                }
                else if (prop.Equals(BacnetDataPointParameters.ValueTypeProperty))
                {
                    return new SimplePropertyGridRules<BacnetTag>()
                    {
                        OptionGenerator = x =>
                        {
                            // The type is read from targetSource, the data point, not from the
                            // option argument x.
                            var type=DataPointProperties.TypeProperty.Get(targetSource);
                            // An unresolved type yields an empty option list instead of failing.
                            if (type.IsResolved)
                            {
                                return BacnetProtocol.GetValueTypesForDataType(type.Element);
                            }
                            return new BacnetTag[] { };
                        }
                    };
                }
                // Any other property gets empty rules with default grid behaviour.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }
        }
    }
}
