/*
 * Computes the numeric value range of PLC variable types so HMI properties can be edited within
 * limits. GetVariableNumberRange gets a range and an integer flag from TypeExtensions. The integer
 * and real variants throw when the type is of the other kind. The overloads that take properties
 * then pass that range through ApplyPropertyValueLimits, which narrows it so a gadget's minimum,
 * maximum and step stay consistent with each other. Where values fit, the arithmetic runs in
 * decimal to avoid binary rounding.
 */
namespace RALROVO.Core.Extensions
{
    using System;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.ImageParser;
    using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

    /// <summary>
    /// Extensions for manipulating with HMI types.
    /// </summary>
    public static class HmiTypeExtensions
	{
        /// <summary>
        /// Bound for the decimal arithmetic paths; values beyond plus or minus this limit use plain
        /// double arithmetic, because decimal cannot hold them.
        /// </summary>
        private const double DecimalLimit = 7.922816251426434E+28;

        /// <summary>
        /// Gets the integer <paramref name="type"/> range.
        /// </summary>
        /// <param name="type">Type to obtain range for.</param>
        /// <param name="prop">Property that was used to get the <paramref name="target"/> value.</param>
        /// <param name="target">Gadget being editing.</param>
        /// <param name="minProperty">Just to check for the property.</param>
        /// <param name="maxProperty">The property, which determines the maximum of range.</param>
        /// <param name="stepProperty">The property with range step.</param>
        /// <returns>Range from <paramref name="type"/> with adjustments from <paramref name="target"/>.</returns>
        public static Tuple<double, double> GetIntegerVariableTypeRange(this Type type,
            PropertyDefinitionBase prop,
            object target,
            PropertyDefinitionBase<double?> minProperty = null,
            PropertyDefinitionBase<double?> maxProperty = null,
            PropertyDefinitionBase<double?> stepProperty = null)
        {
            // Throws ArgumentException for a null, unsupported or non-integer type before any
            // property adjustment happens.
            Tuple<double, double> turn = HmiTypeExtensions.GetIntegerVariableTypeRange(type);
            turn = ApplyPropertyValueLimits(prop, target, turn, minProperty, maxProperty, stepProperty);

            return turn;
        }

        /// <summary>
        /// Next to the <see cref="HmiTypeExtensions.GetIntegerVariableTypeRange(Type, PropertyDefinitionBase, object, PropertyDefinitionBase{double?}, PropertyDefinitionBase{double?}, PropertyDefinitionBase{double?})"/>.
        /// </summary>
        public static Tuple<double, double> ApplyPropertyValueLimits(PropertyDefinitionBase prop, object target, Tuple<double, double> typeRange,
            PropertyDefinitionBase<double?> minProperty = null,
            PropertyDefinitionBase<double?> maxProperty = null, 
            PropertyDefinitionBase<double?> stepProperty = null)
        {
            // With no target or no edited property, the type range is returned unchanged. The
            // three checks below are independent ifs, so each matching branch applies in turn.
            if (target != null && prop != null)
            {
                // Editing the minimum lowers the upper bound to max minus step, so at least one
                // step fits between min and max. Example: Int range (-32768, 32767) with max 100
                // and step 5 gives (-32768, 95).
                if (prop.Equals(minProperty))
                {
                    double? value = null;
                    if (maxProperty != null && maxProperty.IsDefinedFor(target))
                    {
                        // A property that is defined but holds null counts as 0, so the bound is
                        // still applied.
                        value = maxProperty.Get(target) ?? 0;
                    }

                    // The step only adjusts a known maximum; with no maximum defined, the range
                    // stays as the type gives it.
                    if (value != null && stepProperty != null && stepProperty.IsDefinedFor(target))
                    {
                        var step = stepProperty.Get(target) ?? 0;
                        // Decimal subtraction keeps values such as 0.3 minus 0.1 at exactly 0.2,
                        // where double arithmetic yields 0.19999999999999998.
                        if (IsInDecimalRange(value.Value) && IsInDecimalRange(step))
                            value = (double)((decimal)value.Value - (decimal)step);
                        else
                            value -= step;
                    }

                    if (value != null)
                    {
                        typeRange = new Tuple<double, double>(typeRange.Item1,
                            Math.Min(value.Value, typeRange.Item2));
                    }
                }

                // Editing the step limits it to the distance between min and max. Example: max 100
                // and min 20 give the range (0, 80), capped by the type's upper bound.
                if (prop.Equals(stepProperty))
                {
                    double? value = null;
                    if (maxProperty != null && maxProperty.IsDefinedFor(target))
                    {
                        value = maxProperty.Get(target) ?? 0;
                    }

                    if (value != null && minProperty != null && minProperty.IsDefinedFor(target))
                    {
                        var min = minProperty.Get(target) ?? 0;
                        if (IsInDecimalRange(value.Value) && IsInDecimalRange(min))
                            value = (double)((decimal)value.Value - (decimal)min);
                        else
                            value -= min;
                    }

                    if (value != null)
                    {
                        // The lower bound is set to 0 regardless of the type's own minimum.
                        typeRange = new Tuple<double, double>(0,Math.Min(value.Value, typeRange.Item2));
                    }
                }

                // Editing the maximum raises the lower bound to min plus step. Example: min 10 and
                // step 5 give a lower bound of 15, unless the type's minimum is higher.
                if (prop.Equals(maxProperty))
                {
                    double? value = null;
                    if (minProperty != null && minProperty.IsDefinedFor(target))
                    {
                        value = minProperty.Get(target) ?? 0;
                    }

                    // Without a defined minimum there is nothing to add the step to, so the type
                    // range is left alone.
                    if (value != null && stepProperty != null && stepProperty.IsDefinedFor(target))
                    {
                        var step = stepProperty.Get(target) ?? 0;
                        if (IsInDecimalRange(value.Value) && IsInDecimalRange(step))
                            value = (double)((decimal)step + (decimal)value.Value);
                        else
                            value += step;
                    }

                    if (value != null)
                    {
                        typeRange = new Tuple<double, double>(Math.Max(value.Value, typeRange.Item1),
                            typeRange.Item2);
                    }
                }
            }

            return typeRange;
        }

        /// <summary>
        /// True when the value lies within plus or minus DecimalLimit, the span checked before
        /// converting to decimal.
        /// </summary>
        private static bool IsInDecimalRange(double value) => !(value > DecimalLimit) && !(value < -DecimalLimit);

        /// <summary>
        /// Tries to get integer range from figured out integer kind type for the <paramref name="type"/>.
        /// </summary>
        /// <param name="type">Type to check for varible range.</param>
        /// <param name="isInteger">Outputs whether the <paramref name="type"/> is integer.</param>
        /// <returns>
        /// Integer range corresponding to a  <paramref name="type"/>.
        /// </returns>
        /// <exception cref="ArgumentException"><paramref name="type"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="type"/> has no number range.</exception>
        public static Tuple<double, double> GetVariableNumberRange(Type type, out bool isInteger)
        {
            // A null type is rejected with an ArgumentException whose message is just the
            // parameter name.
            if (type == null)
            {
                throw new ArgumentException("type");
            }

            // TypeExtensions supplies both the range and the integer flag. isInteger is also
            // assigned when the lookup fails, which satisfies the out parameter before the throw
            // below.
            if (TypeExtensions.TryGetVariableNumberRange(type, out var range, out isInteger))
            {
                return range;
            }

            // The message is localized through GT._ and names the type by its full plain name.
            throw new ArgumentException(SH.Format(GT._("Unsupported typeName: {0}"), type.GetFullNamePlain()));
        }

        /// <summary>
        /// Tries to get  integer  range from an variable <paramref name="type"/>.
        /// </summary>
        /// <param name="type">Type to check for integer varible range.</param>
        /// <returns>
        /// Integer range corresponding to a integer  <paramref name="type"/>.
        /// </returns>
        /// <exception cref="ArgumentException"><paramref name="type"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="type"/> is not integer.</exception>
        public static Tuple<double, double> GetIntegerVariableTypeRange(this Type type)
        {
            // Any type the shared lookup reports as non-integer is rejected here, so real types
            // never reach the caller.
            var range = GetVariableNumberRange(type, out var isInteger);
            if (!isInteger)
            {
                throw new ArgumentException(SH.Format(GT._("Type: {0} isn't integer type"), type.NameIdentifier.Value));
            }

            return range;
        }

        /// <summary>
        /// Gets the real <paramref name="type"/> range.
        /// </summary>
        /// <param name="type">Type to obtain range for.</param>
        /// <param name="prop">Property that was used to get the <paramref name="target"/> value.</param>
        /// <param name="target">Gadget being editing.</param>
        /// <param name="minProperty">Just to check for the property.</param>
        /// <param name="maxProperty">The property, which determines the maximum of range.</param>
        /// <param name="stepProperty">The property with range step.</param>
        /// <returns>Range from <paramref name="type"/> with adjustments from <paramref name="target"/>.</returns>
        public static Tuple<double, double> GetRealVariableTypeRange(this Type type, 
            PropertyDefinitionBase prop,
            object target,
            PropertyDefinitionBase<double?> minProperty = null,
            PropertyDefinitionBase<double?> maxProperty = null,
            PropertyDefinitionBase<double?> stepProperty = null)
        {
            // Real-typed counterpart of the integer overload; throws for integer types and then
            // applies the same min, max and step adjustments.
            Tuple<double, double> turn = HmiTypeExtensions.GetRealVariableTypeRange(type);
            turn = ApplyPropertyValueLimits(prop, target, turn, minProperty, maxProperty, stepProperty);

            return turn;
        }

        /// <summary>
        /// Corresponding to a <paramref name="type"/> real range.
        /// </summary>
        /// <param name="type">Type to obtain range for.</param>
        /// <returns>Range from <paramref name="type"/>.</returns>
        public static Tuple<double, double> GetRealVariableTypeRange(this Type type)
        {
            // Mirror of the integer check: an integer type is rejected, so only non-integer
            // numeric ranges are returned.
            var range = GetVariableNumberRange(type, out var isInteger);
            if (isInteger)
            {
                throw new ArgumentException(SH.Format(GT._("Type: {0} isn't real type"), type.NameIdentifier.Value));
            }

            return range;
        }

        /// <summary>
        /// Maps sections that pass IsDoubleTPG, IsIntTPG or IsBoolTPG to fixed elementary kinds
        /// (Lreal, Int, Bool), checked in that order so the first match wins. It returns the same
        /// success flag, range and integer flag as the general lookup.
        /// </summary>
        public static bool TryGetVariableNumberRangeExtended(DataTypeSection typeSection, out Tuple<double, double> range, out bool isInteger)
        {
            if (typeSection.IsDoubleTPG())
            {
                return TypeExtensions.TryGetVariableNumberRange(ElementaryType.Kind.Lreal, out range, out isInteger);
            }

            if (typeSection.IsIntTPG())
            {
                return TypeExtensions.TryGetVariableNumberRange(ElementaryType.Kind.Int, out range, out isInteger);
            }
            if (typeSection.IsBoolTPG())
            {
                return TypeExtensions.TryGetVariableNumberRange(ElementaryType.Kind.Bool, out range, out isInteger);
            }

            // Sections matching none of the checks use the general lookup on the section itself.
            return TypeExtensions.TryGetVariableNumberRange(typeSection, out range, out isInteger);
        }
    }
}
