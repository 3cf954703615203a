/*
 * Defines the editable metadata properties (true/false text, min, max, step, decimal places,
 * time-zone source, description) as temporary properties whose values are inherited from another
 * object. Each property wraps the matching stored definition from CommonMetadataPropertiesBase and
 * reuses its default. CreateInheritedGet builds the shared getter. It asks the current
 * temporary-property manager for the handler registered under "LibraryElementSource" and reads the
 * value from the object that handler points to. It falls back to the default when nothing is
 * there, and copies a found non-default value onto the object being read.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class CommonMetadataProperties
    {
        /// <summary>
        /// Returns a getter closure. propResolver is invoked on each read instead of taking the
        /// property itself, so a field can pass a lambda that refers to that same field; the field
        /// would still be null if it were read during its own initializer. With setVal false, the
        /// getter only reads and never writes.
        /// </summary>
        public static Func<object, T> CreateInheritedGet<T>
            (Func<AdvancedTemporaryProperty<T>> propResolver, T defaultVal, bool setVal = true)
            => originalTarget =>
            {
                var handler = AdvancedTemporaryPropertyManager.Current
                    .GetPropertyTargetHandler(originalTarget, "LibraryElementSource");
                // When no specific handler is registered for the object, nothing is inherited and
                // the default is returned without touching the property.
                if (handler == AdvancedTemporaryPropertyManager.Current.DefaultHandler) return defaultVal;
                var target = handler.GetGetTarget(originalTarget);
                if (target == null) return defaultVal;
                var tempProp = propResolver();
                var hasValue = true;
                // Reads without the default value generator, so an unset value comes back as null
                // or default(T) instead of a generated value. This lets the checks below tell a
                // set value from an unset one.
                var retVal = tempProp.GetWithoutDefaultValueGenerator(target);
                if (typeof(T).IsClass)
                {
                    if (retVal == null)
                    {
                        retVal = defaultVal;
                        hasValue = false;
                    }
                }
                else
                {
                    // For value types the zero value counts as unset, so a stored 0 is replaced by
                    // the default. For example, a Max of 0.0 reads as 100.0 and a DecimalPlaces of
                    // 0 reads as 1, while a Min of 0.0 reads as 0.0 either way.
                    if (Equals(retVal, default(T)))
                    {
                        retVal = defaultVal;
                        hasValue = false;
                    }
                }

                // The value is copied onto the object being read only when it came from a
                // different object, was actually found, and differs from the default. For example,
                // a Max inherited as 50.0 is written, but 100.0 or an unset value is not.
                if (setVal && !ReferenceEquals(target, originalTarget) && hasValue && !Equals(defaultVal, retVal))
                {
                    tempProp.Set(originalTarget, retVal);
                }

                return retVal;
            };
        
        
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.BoolTypes")]
        public static readonly AdvancedTemporaryProperty<string> TrueTextProperty =
            AdvancedTemporaryProperty<string>.Create("Metadata", CommonMetadataPropertiesBase.TrueTextProperty, CreateInheritedGet(() => TrueTextProperty, CommonMetadataPropertiesBase.TrueTextProperty.DefaultValue), true, false);

        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid",
             "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.BoolTypes")]
        public static readonly AdvancedTemporaryProperty<string> FalseTextProperty =
            AdvancedTemporaryProperty<string>.Create("Metadata", CommonMetadataPropertiesBase.FalseTextProperty, CreateInheritedGet(() => FalseTextProperty, CommonMetadataPropertiesBase.FalseTextProperty.DefaultValue), true, false);

        /// <summary>
        /// The numeric properties pass two predicates combined with PredicateMode.OR, whereas the
        /// string properties above name a single predicate.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", null, PredicateMode.OR,
             "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.IntegerTypes", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.RealTypes")]
        public static readonly AdvancedTemporaryProperty<double> MinProperty =
            AdvancedTemporaryProperty<double>.Create("Metadata", CommonMetadataPropertiesBase.MinProperty, CreateInheritedGet(() => MinProperty, CommonMetadataPropertiesBase.MinProperty.DefaultValue), true, false);

        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", null, PredicateMode.OR,
             "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.IntegerTypes", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.RealTypes")]
        public static readonly AdvancedTemporaryProperty<double> MaxProperty =
            AdvancedTemporaryProperty<double>.Create("Metadata", CommonMetadataPropertiesBase.MaxProperty, CreateInheritedGet(() => MaxProperty, CommonMetadataPropertiesBase.MaxProperty.DefaultValue), true, false);

        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", null, PredicateMode.OR,
             "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.IntegerTypes", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.RealTypes")]
        public static readonly AdvancedTemporaryProperty<double> StepProperty =
            AdvancedTemporaryProperty<double>.Create("Metadata", CommonMetadataPropertiesBase.StepProperty, CreateInheritedGet(() => StepProperty, CommonMetadataPropertiesBase.StepProperty.DefaultValue), true, false);

        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", null, PredicateMode.OR,
             "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.IntegerTypes", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.RealTypes")]
        public static readonly AdvancedTemporaryProperty<UInt16>
            DecimalPlaces = AdvancedTemporaryProperty<UInt16>.Create("Metadata",
                CommonMetadataPropertiesBase.DecimalPlacesProperty, CreateInheritedGet(() => DecimalPlaces, CommonMetadataPropertiesBase.DecimalPlacesProperty.DefaultValue), true, false);

        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", null, PredicateMode.OR,
             "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.TimeTypes", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.DateTypes")]
        public static readonly AdvancedTemporaryProperty<string> TimeZoneSource =
            AdvancedTemporaryProperty<string>.Create("Metadata",
                CommonMetadataPropertiesBase.TimeZoneSourceProperty, CreateInheritedGet(() => TimeZoneSource, CommonMetadataPropertiesBase.TimeZoneSourceProperty.DefaultValue), true, false);

        /// <summary>
        /// Unlike the others, Description carries no VariablePropertyMetadata attribute. It still
        /// uses the same inherited getter and the base default, an empty string.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<string> DescriptionProperty =
            AdvancedTemporaryProperty<string>.Create("Metadata",
                CommonMetadataPropertiesBase.DescriptionProperty, CreateInheritedGet(() => DescriptionProperty, CommonMetadataPropertiesBase.DescriptionProperty.DefaultValue), true, false);
    }
}
