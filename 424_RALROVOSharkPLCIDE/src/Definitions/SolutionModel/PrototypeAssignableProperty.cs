/*
 * Maps one named property definition of a target object to and from a raw unsigned 64-bit value,
 * with optional clamping and piecewise-linear scaling read from metadata. PropertyName and
 * Property are kept in step by OnPropertyChanged, so either the name or the definition can be set
 * and the other follows. SetPropertyValue decodes a raw value into the target's property, picking
 * the conversion from the runtime type of that property's current value. GetPropertyValue encodes
 * the value, clamps it to AssignablePropertyLimits, scales it through the first matching
 * AssignablePropertyRanges entry, reports the relative error in percent and shifts the result
 * left.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class PrototypeAssignableProperty : Parameters
    {
        [DefinitionAttribute(typeof(PrototypeAssignableProperty))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string>
        PropertyName = PropertyDefinitions.DefineSimple<string>
        (
            "AssignableProperty.PropertyName",
            null,
            null,
            PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess
        );

        /// <summary>
        /// Holds the resolved definition named by PropertyName. Unlike the name, it is flagged
        /// AttrIgnored, and OnPropertyChanged looks it up again whenever PropertyName changes.
        /// </summary>
        [DefinitionAttribute(typeof(PrototypeAssignableProperty))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<PropertyDefinitionBase>
            Property = PropertyDefinitions.DefineSimple<PropertyDefinitionBase>
            (
                "AssignableProperty.Property",
                null,
                null,
                PropertyFlags.AttrIgnored);

        /// <summary>
        /// Optional display name. GetPropertyDisplayName in SetPropertyValue tries it before the
        /// DisplayName metadata and PropertyName.
        /// </summary>
        [DefinitionAttribute(typeof(PrototypeAssignableProperty))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string>
           UserPropertyName = PropertyDefinitions.DefineSimple<string>
           (
               "AssignableProperty.UserPropertyName",
               null,
               null,
               PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess
           );

        /// <summary>
        /// Typed as the Parameters base, so it can hold either a ModbusAssignablePropertyParameters
        /// or a PiranhaAssignablePropertyParameters instance.
        /// </summary>
        [DefinitionAttribute(typeof(PrototypeAssignableProperty))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<Parameters> AssignedParameters
            = PropertyDefinitions.DefineSimple<Parameters>(
                "AssignableProperty.Parameters",
                null,
                null,
                PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);

        #region "Generic additional shift and offset parameters (for e.g. extra functions)"

        [DefinitionAttribute(typeof(PrototypeAssignableProperty))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<int> Argument1 = PropertyDefinitions.DefineSimple<int>(
            "AssignableProperty.Argument1", 0, null, PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);

        [DefinitionAttribute(typeof(PrototypeAssignableProperty))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<int> Argument2 = PropertyDefinitions.DefineSimple<int>(
            "AssignableProperty.Argument2", 0, null, PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);

        #endregion "Generic additional shift and offset parameters (for e.g. extra functions)"

        [DefinitionAttribute(typeof(PiranhaAssignablePropertyParameters))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<bool> ReadOnly = PropertyDefinitions.DefineSimple<bool>(
            "PiranhaAssignableParameters.ReadOnly",
            false,
            null,
            PropertyFlags.AttrPersisent| PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);

        /// <summary>
        /// The Property and PropertyName branches handle their change here and do not call the
        /// base, so only other property names reach base.OnPropertyChanged.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // Setting the definition copies its Name into PropertyName, so the persisted name
            // follows the resolved definition.
            if (propertyName == Property.Name)
                PropertyName.Set(this, Property.Get(this).Name);
            else if (propertyName == PropertyName.Name)
            {
                string name = PropertyName.Get(this);
                // This is a linear search over all registered definitions. The first definition
                // whose Name matches wins, and if none matches, Property keeps its previous value.
                foreach (var prop in DefinitionManager.Current.Properties)
                {
                    if (prop.Name == name)
                    {
                        Property.Set(this, prop);
                        break;
                    }
                }
            }
            else
                base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Clamps a floating value to the Limits metadata, then scales it through the first range
        /// whose inclusive Low..High contains the clamped value. With no matching range, the
        /// clamped value is returned and the error stays 0. Example: input 12.34, no limits, range
        /// 0..100 with Multiplier 10 and Addition 0. The value 123.4 rounds to 123, back-conversion
        /// gives 12.3, and the error is |12.3 - 12.34| / 12.34 * 100, about 0.32.
        /// </summary>
        private double CalculateLimitsAndRanges(PropertyDefinitionBase propertyImplementation, double input, out double optionalValueError)
        {
            double retval = input;
            var limits = AssignableMetaProperties.Limits.Get(propertyImplementation);
            if (limits != null)
                retval = Math.Max(Math.Min(limits.Maximal, retval), limits.Minimal);
            var ranges = AssignableMetaProperties.Ranges.Get(propertyImplementation);
            optionalValueError = 0;
            if (ranges != null)
            {
                for (int i = 0; i < ranges.Length; ++i)
                {
                    if (retval >= ranges[i].Low
                        && retval <= ranges[i].High)
                    {
                        double newValue = ranges[i].Multiplier * retval + ranges[i].Addition;
                        newValue = Math.Round(newValue);
                        // Maps the limits through the same linear function and keeps the rounded
                        // result inside them. Floor and Ceiling keep it a whole number without
                        // crossing a bound. Example: limits 0..10 with Multiplier 1.5 and Addition
                        // 0.6 give 0.6..15.6, so 10 scales to 15.6, rounds to 16 and is pulled
                        // back to 15.
                        if (limits != null)
                        {
                            double minValue = ranges[i].Multiplier * limits.Minimal + ranges[i].Addition;
                            double maxValue = ranges[i].Multiplier * limits.Maximal + ranges[i].Addition;
                            if (newValue > maxValue)
                                newValue = Math.Floor(maxValue);
                            if (newValue < minValue)
                                newValue = Math.Ceiling(minValue);
                        }
                        // Converts the stored whole number back to the input scale and compares it
                        // with the original, unclamped input, so clamping also shows up in the
                        // error.
                        double tmp = (int)newValue - ranges[i].Addition;
                        tmp /= ranges[i].Multiplier;
                        optionalValueError = Math.Abs(((tmp - input) / input) * 100);
                        retval = newValue;
                        break;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Writes a raw value into the target's property named by Property. Out-of-limit values and
        /// undefined enum values emit an error through CommonTaskHelpers.EmitError and leave the
        /// property unchanged. A value type with no conversion throws ArgumentException instead.
        /// </summary>
        public void SetPropertyValue(object propertyTargetObject, ulong value)
        {
            // Prefers the user-given name, then this object's DisplayName metadata, then the raw
            // PropertyName.
            string GetPropertyDisplayName()
            {
                // property name w/o original
                string tmp = UserPropertyName.Get(this);
                if (!string.IsNullOrEmpty(tmp))
                    return tmp;

                // property name incl. original
                tmp = MetadataProperties.DisplayName.Get(this);
                if (string.IsNullOrEmpty(tmp))
                    return PropertyName.Get(this);
                else
                    return tmp;
            }
            
            var fieldPropDef = Property.Get(this);
            // The current value is read only for its runtime type, which picks the conversion
            // below, so the target property needs a non-null current value.
            var valueObject = fieldPropDef.Get(propertyTargetObject);
            var limits = AssignableMetaProperties.Limits.Get(fieldPropDef);
            var ranges = AssignableMetaProperties.Ranges.Get(fieldPropDef);
            // Limits are checked on the raw value before any conversion, with inclusive bounds:
            // limits 0..100 accept 100 and reject 101.
            if (limits != null)
                if (value > limits.Maximal || value < limits.Minimal)
                {
                    var format = SH.Format(GT._("Value does not fit within range for '{0}'"), GetPropertyDisplayName());
                    CommonTaskHelpers.EmitError("", format);
                    return;
                }
            // Enums are tested last and separately because a boxed enum does not match "is Int32"
            // or the other integer checks. Single reinterprets the low 32 bits as IEEE 754 bits,
            // double reinterprets all 64 bits, and TimeSpan reads the value as whole seconds. The
            // integer types use a plain cast, which in an unchecked context keeps only the low
            // bits, so 0x1_0000_0005 as Int32 gives 5.
            if (valueObject is Boolean)
            {
                // Only exactly 1 becomes true; 0, 2 and any other value give false.
                var val = value == 1;
                fieldPropDef.Set(propertyTargetObject, val);
            }
            else if (valueObject is Single)
                fieldPropDef.Set(propertyTargetObject, BitConverter.ToSingle(BitConverter.GetBytes((UInt32)value), 0));
            else if (valueObject is double)
            {
                double val = BitConverter.Int64BitsToDouble((long)value);
                fieldPropDef.Set(propertyTargetObject, val);
            }
            else if (valueObject is TimeSpan)
            {
                double tmp = (double)value;
                fieldPropDef.Set(propertyTargetObject, TimeSpan.FromSeconds(tmp));
            }
            else if (valueObject is Int32)
                fieldPropDef.Set(propertyTargetObject, (int)value);
            else if (valueObject is UInt32)
                fieldPropDef.Set(propertyTargetObject, (UInt32)value);
            else if (valueObject is Int16)
                fieldPropDef.Set(propertyTargetObject, (Int16)value);
            else if (valueObject is UInt16)
                fieldPropDef.Set(propertyTargetObject, (UInt16)value);
            else if (valueObject is Byte)
                fieldPropDef.Set(propertyTargetObject, (Byte)value);
            else if (valueObject.GetType().IsEnum)
            {
                var valueType = valueObject.GetType().GetEnumUnderlyingType();
                // Convert.ChangeType throws OverflowException when the raw value does not fit the
                // enum's underlying type, before IsDefined is checked.
                var val = Convert.ChangeType(value, valueType);
                // Combined flag values that are not declared members count as undefined and are
                // rejected.
                if (Enum.IsDefined(valueObject.GetType(), val))
                    fieldPropDef.Set(propertyTargetObject, val);
                else
                {
                    var format = SH.Format(GT._("Value of '{0}' is not defined for '{1}'"), val, PropertyName.Get(this));
                    CommonTaskHelpers.EmitError("", format);
                    return;
                }
            }
            else
                throw new ArgumentException(SH.Format("Unsupported type '{0}' for property '{1}'", valueObject.GetType().Name, GetPropertyDisplayName()));
        }

        /// <summary>
        /// Encodes the target's property as a raw ulong and shifts it left by valueShift.
        /// optionalValueError receives the percent change caused by clamping and range rounding,
        /// and is 0 when no range matched.
        /// </summary>
        public ulong GetPropertyValue(object propertyTargetObject, int valueShift, out double optionalValueError)
        {
            var fieldPropDef = Property.Get(this);
            var valueObject = fieldPropDef.Get(propertyTargetObject);
            optionalValueError = 0;
            ulong retval = 0;
            // Booleans skip limits and ranges and encode as 0 or 1.
            if (valueObject is Boolean)
                retval = ((bool)valueObject) ? (UInt64)1 : (UInt64)0;
            else if (valueObject is TimeSpan)
            {
                double value = ((TimeSpan)valueObject).TotalSeconds;
                // The cast truncates the scaled seconds, so 1.9 s with no matching range becomes
                // 1.
                retval = (UInt64)CalculateLimitsAndRanges(fieldPropDef, value, out optionalValueError);
            }
            else if (valueObject is Single)
            {
                var rawValue = (float)CalculateLimitsAndRanges(fieldPropDef, (float)valueObject, out optionalValueError);
                var data = BitConverter.GetBytes(rawValue);
                // Assembles the bytes least significant first. On a little-endian machine, where
                // BitConverter puts the low byte at index 0, this equals the float's IEEE 754 bit
                // pattern. The cast to UInt32 before widening keeps bit 31 from sign-extending.
                retval = (UInt64)(UInt32)((data[3] << 24) | (data[2] << 16) | (data[1] << 8) | data[0]);
            }
            else if (valueObject is Double)
            {
                var data = BitConverter.GetBytes(CalculateLimitsAndRanges(fieldPropDef, (double)valueObject, out optionalValueError));
                Int32 dataLow = (data[3] << 24) | (data[2] << 16) | (data[1] << 8) | data[0];
                UInt32 dataHigh = (UInt32)((data[7] << 24) | (data[6] << 16) | (data[5] << 8) | data[4]);
                // dataLow is cast to UInt32 first so that a set bit 31 does not sign-extend over
                // the high half taken from dataHigh.
                retval = (UInt32)dataLow | (UInt64)dataHigh << 32;
            }
            else
            {
                // A negative Int32 or Int16 value sign-extends to a large ulong. Clamping reads it
                // back as a signed value.
                if (valueObject is Int32)
                    retval = (UInt64)(Int32)valueObject;
                else if (valueObject is UInt32)
                    retval = (UInt64)(UInt32)valueObject;
                else if (valueObject is Int16)
                    retval = (UInt64)(Int16)valueObject;
                else if (valueObject is UInt16)
                    retval = (UInt64)(UInt16)valueObject;
                else if (valueObject is Byte)
                    retval = (UInt64)(Byte)valueObject;
                else if (valueObject.GetType().IsEnum)
                {
                    // An EnumMap metadata entry overrides the enum's own number; otherwise the
                    // underlying numeric value is used.
                    var enumMap = AssignableMetaProperties.EnumMap.Get(fieldPropDef);
                    if (enumMap != null && enumMap.ContainsKey(valueObject))
                        retval = (UInt64)enumMap[valueObject];
                    else
                        retval = (UInt64)Convert.ToInt64(valueObject);
                }
                else
                    throw new ArgumentException(SH.Format("Unsupport type '{0}' for property '{1}'", valueObject.GetType().Name, PropertyName.Get(this)));

                // The unclamped value is kept as the reference for the error percentage.
                var origValue = retval;
                var limits = AssignableMetaProperties.Limits.Get(fieldPropDef);
                if (limits != null)
                {
                    var clamped = Math.Max( Math.Min(limits.Maximal,(double)(long)retval), limits.Minimal);
                    // A negative clamped double goes through long, because converting a negative
                    // double straight to ulong gives an unspecified result in unchecked C#.
                    // Example: Int32 -5 with limits -10..10 stays -5 and returns to
                    // 0xFFFFFFFFFFFFFFFB.
                    retval = clamped < 0 ? (UInt64)(long)clamped : (UInt64)clamped;
                }

                var ranges = AssignableMetaProperties.Ranges.Get(fieldPropDef);
                if (ranges != null)
                {
                    // Uses the first range in array order whose inclusive Low..High contains the
                    // value, compared as an unsigned number.
                    for (int i = 0; i < ranges.Length; ++i)
                    {
                        if (retval >= ranges[i].Low
                            && retval <= ranges[i].High)
                        {
                            // Applies the linear scaling Multiplier * value + Addition with a cast
                            // to ulong, then compares the back-converted value with origValue.
                            // Example: 200 in a range with Multiplier 0.5 and Addition 0 gives
                            // 100, which converts back to 200, so the error is 0.
                            retval = (UInt64)(ranges[i].Multiplier * retval + ranges[i].Addition);
                            retval = (UInt64)Math.Round((double)retval);
                            double tmp = (int)retval - ranges[i].Addition;
                            tmp /= ranges[i].Multiplier;
                            optionalValueError = Math.Abs(((tmp - origValue) / origValue) * 100);
                            break;
                        }
                    }
                }
            }

            // The shift applies to every type, including booleans and float bits. For ulong, C#
            // uses only the low 6 bits of the count, so a shift of 64 leaves the value unchanged.
            // Example: 0x12 with valueShift 8 gives 0x1200.
            retval <<= valueShift;
            return retval;
        }
    }

    /// <summary>
    /// One segment of a piecewise-linear mapping: values in the inclusive Low..High become
    /// Multiplier * value + Addition. The conversions check an array of these in order and stop at
    /// the first match, so overlapping segments resolve to the earlier one.
    /// </summary>
    public class AssignablePropertyRanges
    {
        public double Low { get; set; }
        public double High { get; set; }
        public double Multiplier { get; set; }
        public double Addition { get; set; }

        public byte RangeNumber { get; set; }
        public int RangeNumberShift { get; set; }

        public AssignablePropertyRanges(double low, double high, double multiplier, double addition, byte rangeNumber = 0, int rangeNumberShift = -1)
        {
            Low = low;
            High = high;
            Multiplier = multiplier;
            Addition = addition;
            RangeNumber = rangeNumber;
            RangeNumberShift = rangeNumberShift;
        }
    }

    /// <summary>
    /// Inclusive bounds. SetPropertyValue rejects raw values outside them, while GetPropertyValue
    /// and CalculateLimitsAndRanges clamp into them, and CalculateLimitsAndRanges also maps them
    /// through a matched range to bound the scaled result.
    /// </summary>
    public class AssignablePropertyLimits
    {
        public double Minimal { get; set; }
        public double Maximal { get; set; }

        public AssignablePropertyLimits(double minimal, double maximal)
        {
            Minimal = minimal;
            Maximal = maximal;
        }
    }
}
