/*
 * Supplies property grid behaviour for generic parser parameters of data points: MEF-exported
 * value validators, one hide rule and one rules generator. Nearly every decision reads the
 * formatter type from the same target. A property is validated only when the selected formatter
 * uses it and is hidden otherwise. HasPrefixSuffix is shared by the prefix and suffix validators
 * and the hide rule, so both sides agree on which parsers carry them. The generator builds a live
 * preview, checks the formatter against the owning data point's type and group type, and opens a
 * dialog for state mappings whose validation reuses the exported validator group.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt.Collections;
using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.Compiler.STLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using STLib = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// Contains all the necessary property grid rule overrides for <see cref="Hw.GenericParserParameters"/>.
    /// </summary>
    internal static class PropertyGridRulesGenericParserParameters
    {
        #region Validators

        /// <summary>
        /// Checks that text fits into maxLength UTF-8 bytes, with one byte reserved when automated
        /// spaces are on. Null is treated as empty, and empty text always passes.
        /// </summary>
        private static ValidationResult ValidateUTF8Length(string text, int maxLength, bool hasAutomatedSpaces)
        {
            // Normalising null here lets both byte counting calls below run without a null check.
            text = text ?? string.Empty;

            // Subtract 1 byte due to the possible automatic space if the automatic space is enabled.
            if (hasAutomatedSpaces)
                maxLength = maxLength > 0 ? maxLength - 1 : 0;

            // GetMaxByteCount is a cheap upper bound of (n + 1) * 3 bytes for n chars, so the
            // exact count runs only when the bound could exceed the limit. Example with automated
            // spaces and a limit of 254: 80 chars give a bound of 243, so the text passes without
            // encoding. 100 ASCII chars give a bound of 303, but the exact count is 100, so the
            // text still passes.
            if (Encoding.UTF8.GetMaxByteCount(text.Length) > maxLength
                && Encoding.UTF8.GetByteCount(text) > maxLength)
                return ValidationResult.CreateError(SH.Format(GT._("Value is limited to {0} UTF8 bytes"), maxLength));

            // Reached both when the bound alone proves the text fits and when the exact count
            // does.
            return ValidationResult.OK;
        }

        /// <summary>
        /// Lists the seven parser types that take a prefix and suffix. The prefix and suffix
        /// validators and the hide rule all call this, so adding a type here changes validation and
        /// visibility together.
        /// </summary>
        private static bool HasPrefixSuffix(ParserType type)
        {
            return type == ParserType.Integer
                || type == ParserType.IntegerDec
                || type == ParserType.Hexadecimal
                || type == ParserType.IntegerFormat
                || type == ParserType.FloatingPoint
                || type == ParserType.DateTime
                || type == ParserType.Mapping;
        }

        #endregion

        #region Parser parameters - Validators

        /// <summary>
        /// Raw is the only parser that uses the byte count, and it accepts 1 to 8 inclusive. For
        /// every other formatter the value is left unchecked, so a stale out-of-range count left
        /// over from an earlier Raw setting raises no error.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GenericParserParameters), validatorKey: "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        static readonly PropertyValueValidatorBase m_ByteCountValidator = GenericParserParameters.ByteCountProperty.CreateValidator((target, value) =>
        {
            // The formatter is read from the validated target on each call, so switching the
            // formatter changes which branch applies without touching this property.
            var formatterType = GenericParserParameters.FormatterTypeProperty.Get(target);

            return formatterType != ParserType.Raw
                ? ValidationResult.Ignored // Byte count not used for selected parser.
                : (value >= 1 && value <= 8)
                    ? ValidationResult.OK
                    : ValidationResult.CreateError("Value must be between 1 and 8");
        });

        /// <summary>
        /// Validates the byte order only for Hexadecimal and Raw, the same two formatters for which
        /// the hide rule shows the property.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GenericParserParameters), validatorKey: "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        static readonly PropertyValueValidatorBase m_ByteOrderValidator = GenericParserParameters.ByteOrderProperty.CreateValidator((target, value) =>
        {
            var formatterType = GenericParserParameters.FormatterTypeProperty.Get(target);

            // Validate byte order is valid only for these types...
            if (formatterType == ParserType.Hexadecimal
                || formatterType == ParserType.Raw)
            {
                // Hexadecimal always checks against 8 bytes, while Raw uses the configured byte
                // count.
                byte byteCount = 8;
                if (formatterType == ParserType.Raw)
                    byteCount = GenericParserParameters.ByteCountProperty.Get(target);

                // Only the result category is used here; the transformed value is discarded.
                var parserResult = RealTimeChannelDeployHelper.TryTransformU32ByteOrder(value, byteCount, out _);

                switch (parserResult)
                {
                    // Success breaks out and reaches the same Ignored result as formatters that do
                    // not use a byte order.
                    case RealTimeChannelDeployHelper.ByteOrderParserResult.Success:
                        // OK
                        break;
                    case RealTimeChannelDeployHelper.ByteOrderParserResult.NegativeValue:
                    case RealTimeChannelDeployHelper.ByteOrderParserResult.InvalidLength:
                        return ValidationResult.CreateError(GT._("Invalid byte order"));
                    // The upper bound in the message is capped at 8. For example, Raw with a byte
                    // count of 4 reports the range 0..4.
                    case RealTimeChannelDeployHelper.ByteOrderParserResult.IndexTooHigh:
                        return ValidationResult.CreateError(SH.Format(GT._("Indexes in byte order must be in range 0..{0}"), Math.Min(8, (int)byteCount)));
                }
            }

            // Also returned for any result value not listed in the switch.
            return ValidationResult.Ignored;
        });


        /// <summary>
        /// Applies only to the Mapping formatter. A null mapping collection is accepted as OK.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GenericParserParameters), validatorKey: "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        static readonly PropertyValueValidatorBase m_StateMappingsValidator = GenericParserParameters.StateMappingsProperty.CreateValidator((target, value) =>
        {
            var formatterType = GenericParserParameters.FormatterTypeProperty.Get(target);
            if (formatterType != ParserType.Mapping)
                return ValidationResult.Ignored;

            if (value != null)
            {
                foreach (var mapping in (StateMappings)value)
                {
                    // The range test runs before the cast, and short-circuiting means the cast
                    // comparison only sees values inside the int range. The cast then rejects any
                    // value that changes when converted, so 2.5 fails because (int)2.5 is 2.
                    if (mapping.Value > Int32.MaxValue || mapping.Value < Int32.MinValue || (int)mapping.Value != mapping.Value)
                        return ValidationResult.CreateError(SH.Format(GT._("Mapping values must be integers between {0} and {1}"), Int32.MinValue, Int32.MaxValue));

                    var text = mapping.Text ?? string.Empty;
                    // Uses the same bound-then-exact byte counting as ValidateUTF8Length, with a
                    // limit of UInt16.MaxValue (65535) bytes and no space reservation. The first
                    // mapping that fails stops the loop.
                    if (Encoding.UTF8.GetMaxByteCount(text.Length) > UInt16.MaxValue
                        && Encoding.UTF8.GetByteCount(text) > UInt16.MaxValue)
                        return ValidationResult.CreateError(SH.Format(GT._("Mapping text is limited to {0} UTF8 bytes"), UInt16.MaxValue));
                }
            }

            return ValidationResult.OK;
        });

        /// <summary>
        /// The prefix may take 255 UTF-8 bytes, or 254 when automated spaces are on. It is ignored
        /// for parsers without a prefix.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GenericParserParameters), validatorKey: "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        static readonly PropertyValueValidatorBase m_PrefixValidator = GenericParserParameters.PrefixProperty.CreateValidator((target, value) =>
        {
            var formatterType = GenericParserParameters.FormatterTypeProperty.Get(target);
            if (!HasPrefixSuffix(formatterType))
                return ValidationResult.Ignored;

            var hasAutomatedSpaces = GenericParserParameters.AutomatedSpacesProperty.Get(target);

            var result = ValidateUTF8Length(value, 255, hasAutomatedSpaces);
            return result;
        });

        /// <summary>
        /// Mirrors the prefix validator, with the same 255-byte limit and the same automated-space
        /// reservation.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GenericParserParameters), validatorKey: "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        static readonly PropertyValueValidatorBase m_SuffixValidator = GenericParserParameters.SuffixProperty.CreateValidator((target, value) =>
        {
            var formatterType = GenericParserParameters.FormatterTypeProperty.Get(target);
            if (!HasPrefixSuffix(formatterType))
                return ValidationResult.Ignored;

            var hasAutomatedSpaces = GenericParserParameters.AutomatedSpacesProperty.Get(target);
            return ValidateUTF8Length(value, 255, hasAutomatedSpaces);
        });

        #endregion

        #region Parser parameters - Rules and hides

        /// <summary>
        /// A true result hides the property for this target. Visibility mostly follows the
        /// formatter type and matches the validators above, so a hidden property is also one whose
        /// validator returns Ignored. Properties the rule does not mention fall through to visible.
        /// </summary>
        [ItemDefinition, Definition("datapoint")]
        static SimplePropertyGridPart m_GenericParserDataPointHideRules = SimplePropertyGridPart.CreateHide((target, compoundTarget, property) =>
        {
            // GenericParser is of LocalParameters type.
            if (property.Equals(DataPointParametersGenericParser.GenericParserProperty))
                return true;

            // Every rule below applies only when the grid row belongs to a GenericParserParameters
            // target.
            if (target is GenericParserParameters)
            {
                // The measure type is shown only for the Length formatter.
                if (property.Equals(GenericParserParameters.MeasureTypeProperty))
                {
                    if (GenericParserParameters.FormatterTypeProperty.Get(target) == ParserType.Length)
                        return false;

                    return true;
                }

                // Offsets and byte count belong to the Raw formatter only, matching the byte count
                // validator.
                if (property.Equals(GenericParserParameters.DataOffsetProperty)
                    || property.Equals(GenericParserParameters.BitOffsetProperty)
                    || property.Equals(GenericParserParameters.ByteCountProperty))
                {
                    return GenericParserParameters.FormatterTypeProperty.Get(target) != ParserType.Raw;
                }

                // Shown for Hexadecimal and Raw, the same pair the byte order validator checks.
                if (property.Equals(GenericParserParameters.ByteOrderProperty))
                {
                    var formatterType = GenericParserParameters.FormatterTypeProperty.Get(target);
                    if (formatterType == ParserType.Hexadecimal || formatterType == ParserType.Raw)
                        return false;

                    return true;
                }

                // The format string is shown only for IntegerFormat, FloatingPoint and DateTime.
                if (property.Equals(GenericParserParameters.FormatStringProperty))
                {
                    var formatterType = GenericParserParameters.FormatterTypeProperty.Get(target);
                    if (formatterType == ParserType.IntegerFormat
                     || formatterType == ParserType.FloatingPoint
                     || formatterType == ParserType.DateTime)
                        return false;

                    return true;
                }

                // The preview is grouped with prefix, suffix and automated spaces, so all four
                // appear or disappear together.
                if (property.Equals(GenericParserParameters.PrefixProperty)
                    || property.Equals(GenericParserParameters.SuffixProperty)
                    || property.Equals(GenericParserParameters.AutomatedSpacesProperty)
                    || property.Equals(GenericParserParameters.DummyPreviewProperty))
                {
                    return !HasPrefixSuffix(GenericParserParameters.FormatterTypeProperty.Get(target));
                }

                // Requires the IntegerDec formatter first. Even then the property is hidden unless
                // CheckParentGroupTypes returns true for WriteOnly on the parent data point
                // parameters.
                if (property.Equals(GenericParserParameters.DecimalPlacesProperty))
                {
                    if (GenericParserParameters.FormatterTypeProperty.Get(target) != ParserType.IntegerDec)
                        return true;

                    return !PropertyGridRulnorvaTiaParameters.CheckParentGroupTypes(compoundTarget,
                        DataPointParametersGenericParser.GenericParserProperty,
                        DataPointProperties.DataPointParameters,
                        GroupTypeEnum.WriteOnly); // Can be edited in parameter data point.

                    // Doesn't do status point, because that would override previously set the RO fit from above.
                }

                // State mappings are visible only for the Mapping formatter, matching their
                // validator.
                if (property.Equals(GenericParserParameters.StateMappingsProperty))
                {
                    return !(GenericParserParameters.FormatterTypeProperty.Get(target) == ParserType.Mapping);
                }

                // Shown only for Integer, IntegerDec and Hexadecimal, and then subject to the same
                // WriteOnly parent check as decimal places.
                if (property.Equals(GenericParserParameters.MinLengthProperty)
                    || property.Equals(GenericParserParameters.PadSpacesProperty))
                {
                    var formatterType = GenericParserParameters.FormatterTypeProperty.Get(target);
                    if (formatterType != ParserType.Integer && formatterType != ParserType.IntegerDec &&
                        formatterType != ParserType.Hexadecimal)
                        return true;

                    return !PropertyGridRulnorvaTiaParameters.CheckParentGroupTypes(compoundTarget,
                        DataPointParametersGenericParser.GenericParserProperty,
                        DataPointProperties.DataPointParameters,
                        GroupTypeEnum.WriteOnly); // Can be edited in parameter data point.

                    // Doesn't do status point, because that would override previously set the RO fit from above.
                }

                // The force sign option is limited to Integer and IntegerDec, plus the WriteOnly
                // parent check.
                if (property.Equals(GenericParserParameters.ForceSignProperty))
                {
                    var formatterType = GenericParserParameters.FormatterTypeProperty.Get(target);
                    if (formatterType != ParserType.Integer && formatterType != ParserType.IntegerDec)
                        return true;

                    return !PropertyGridRulnorvaTiaParameters.CheckParentGroupTypes(compoundTarget,
                        DataPointParametersGenericParser.GenericParserProperty,
                        DataPointProperties.DataPointParameters,
                        GroupTypeEnum.WriteOnly); // Can be edited in parameter data point.

                    // Doesn't do status point, because that would override previously set the RO fit from above.
                }

                // Hex-only options, again gated by the WriteOnly parent check.
                if (property.Equals(GenericParserParameters.UpperCaseProperty)
                    || property.Equals(GenericParserParameters.HexPrefixProperty))
                {
                    if (GenericParserParameters.FormatterTypeProperty.Get(target) != ParserType.Hexadecimal)
                        return true;

                    return !PropertyGridRulnorvaTiaParameters.CheckParentGroupTypes(compoundTarget,
                        DataPointParametersGenericParser.GenericParserProperty,
                        DataPointProperties.DataPointParameters,
                        GroupTypeEnum.WriteOnly); // Can be edited in parameter data point.

                    // Doesn't do status point, because that would override previously set the RO fit from above.
                }

                // Hidden unless the formatter is LocalBlob. The LocalBlob case has no return here
                // and falls through to the visible result at the end.
                if (property.Equals(GenericParserParameters.MaxLengthProperty)
                    || property.Equals(GenericParserParameters.BlobIdentifierProperty))
                {
                    if (GenericParserParameters.FormatterTypeProperty.Get(target) != ParserType.LocalBlob)
                        return true;
                }
            }

            // Reached for targets of other types, for LocalBlob blob properties and for any
            // property not listed above.
            return false;
        });
        #endregion

        #region GenericParserRule

        /// <summary>
        /// Supplies custom rules for three properties: the preview, the formatter type and the
        /// state mappings. Every other property gets empty rules.
        /// </summary>
        [ItemDefinition, Definition("datapoint")]
        static SimplePropertyGridPart m_GenericParserRulesGenerator = new GenericParserRulesGenerator();
        public class GenericParserRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The preview value is computed on read, and the subscription asks the grid to
                // refresh it when the helper reports a change. Objects that are not
                // GenericParserParameters yield null for both.
                if (prop.Equals(GenericParserParameters.DummyPreviewProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        // We fill the dummy preview property with a constructed preview. It's recalculated automatically by listening on certain other properties.
                        Getter = obj =>
                        {
                            if (obj is GenericParserParameters genericParserParameters)
                            {
                                return GenericParserParametersHelpers.GeneratePreview(genericParserParameters);
                            }
                            return null;
                        },
                        SensitivityRefreshAction = SensitivityRefreshAction.RefreshValue,
                        Sensitivity = (obj, action) =>
                        {
                            if (obj is GenericParserParameters p)
                            {
                                return GenericParserParametersHelpers.RegisterPreviewChangeSubscription(p, _ => action());
                            }
                            return null;
                        },
                        View = new SimplePropertyView<string>()
                    };
                }

                // The options come from the ParserType enum. The validation returns
                // WarningException warnings rather than errors, so an unsupported combination is
                // flagged but not rejected.
                if (prop.Equals(GenericParserParameters.FormatterTypeProperty))
                {
                    return new SimplePropertyGridRules<ParserType>()
                    {
                        OptionGenerator = EnumCache.GetConstantResolver<object, ParserType>(),
                        Validation = (obj, value) =>
                        {
                            // Searches upward from the edited object for a data point item. A
                            // negative result index is clamped to 0 before use.
                            var dataPoint = SimplePropertyGrid.FindTargetsUpwards(obj, obj, DataPointPropertyGridLookupPredicate, out var resultIndex);
                            resultIndex = resultIndex >= 0 ? resultIndex : 0;

                            // When no data point item is found, no warning is produced. When the
                            // data type is known but unsupported, that warning takes precedence
                            // over the group type check.
                            if (dataPoint?[resultIndex] is Item item)
                            {
                                var type = DataPointProperties.TypeProperty.Get(item)?.Element;
                                if (type != null)
                                {
                                    if (!GenericParserParametersHelpers.IsValidTypeForFormatter(value, type))
                                        return new WarningException(GT._("Not supported combination of type and formatter"));
                                }

                                GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(item);

                                // A read-only formatter is accepted only when the data point's
                                // group type is ReadOnly. Example: a read-only formatter on a
                                // WriteOnly data point gets the second warning.
                                if (GenericParserParametersHelpers.IsReadOnlyFormatter(value) && groupType != GroupTypeEnum.ReadOnly)
                                {
                                    return new WarningException(GT._("Not supported combination of group type and formatter"));
                                }
                            }
                            return null;
                        },
                        View = new ResetPropertyViewWrapper<ParserType>(new ValidatedPropertyViewWrapper<ParserType>(new EditablePropertyViewWrapper<ParserType>(new EnumeratedPropertyViewWrapper<ParserType>(new SimplePropertyView<ParserType>()))))
                    };
                }

                // Edits state mappings through a modal dialog. Reset writes the property's default
                // value through the same setter.
                if (prop.Equals(GenericParserParameters.StateMappingsProperty))
                {
                    return new SimplePropertyGridRules<StateMappings>
                    {
                        Setter = GenericParserParameters.StateMappingsProperty.Set,
                        View = ResetPropertyViewWrapper.CreateWithRules(
                            new OpenDialogPropertyViewWrapper<StateMappings>(
                                new SimplePropertyView<StateMappings>(target, prop),
                                (x, rules) =>
                                {
                                    var targets = SimplePropertyGrid.UnwrapTarget(x);

                                    // This is null when the data points disagree on group type or
                                    // none is found.
                                    GroupTypeEnum? groupType = ResolveGroupTypeFromParserParameters(x);

                                    // The dialog starts from the first non-null mapping across the
                                    // selected targets.
                                    var currentValue = targets.Select(ut => GenericParserParameters.StateMappingsProperty.Get(ut)).FirstOrDefault(val => val != null);
                                    var baseRanges = GetRangeInfos(x, targets);
                                    // With one shared group type, ReadOnly allows only text
                                    // mappings and any other group type allows only value
                                    // mappings. When the group type is unknown or mixed, both are
                                    // offered.
                                    var allowedTypes = groupType.HasValue
                                        ? new[] { groupType != GroupTypeEnum.ReadOnly ? StateMappingType.Value : StateMappingType.TextMapping }
                                        : new[] { StateMappingType.TextMapping, StateMappingType.Value };

                                    // Builds validation for the same validator group key used by
                                    // the exported validators above, so the dialog's checks come
                                    // after ValidateMappings' own checks.
                                    var genericValidation = ValidationManager.Current.BuildMultiValidation(
                                        targets, GenericParserParameters.StateMappingsProperty,
                                        new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" });

                                    return new StateMappingsDialog(currentValue,
                                        baseRanges,
                                        allowedTypes,
                                        prototypedValue => ValidateMappings(prototypedValue, genericValidation),
                                        false,
                                        true);
                                },
                                (obj, rules, result) => rules.Setter(obj, result),
                                (obj, rules) => { }, GT._("States mapping")
                            ),
                            (x, rules) => rules.Setter(x, GenericParserParameters.StateMappingsProperty.DefaultValue)
                        )
                    };
                }

                // All properties not handled above get empty rules, leaving them to the default
                // grid behaviour.
                return EmptyRules<T>();
            }

            /// <summary>
            /// Matches a lookup step whose property is the self property and whose first target is
            /// an item of kind "datapoint".
            /// </summary>
            private static bool DataPointPropertyGridLookupPredicate(object[] targets, PropertyDefinitionBase property)
            {
                return property == BaseProperties.SelfProperty
                       && targets.Length > 0
                       && (targets[0] as Item)?.IsItem("datapoint") == true;
            }

            /// <summary>
            /// Returns the group type shared by all data points above the target. A single mismatch
            /// returns null. For example, one ReadOnly and one WriteOnly data point give null.
            /// </summary>
            GroupTypeEnum? ResolveGroupTypeFromParserParameters(object wrappedTarget)
            {
                var dataPoint = SimplePropertyGrid.FindTargetsUpwards(wrappedTarget, DataPointPropertyGridLookupPredicate);
                if (dataPoint != null && dataPoint.Length > 0)
                {
                    var dpFirstGroupType = DataPointProperties.GroupTypeProperty.Get(dataPoint[0]);
                    for (int i = 1; i < dataPoint.Length; i++)
                    {
                        if (DataPointProperties.GroupTypeProperty.Get(dataPoint[i]) != dpFirstGroupType)
                            return null;
                    }

                    return dpFirstGroupType;
                }
                return null;
            }

            /// <summary>
            /// Runs local structural checks first, then the generic validators. The first failing
            /// local check wins, in this order: unknown count, duplicate text, duplicate value.
            /// </summary>
            private ValidationResult ValidateMappings(StateMappings arg, Func<StateMappings, IEnumerable<ValidationResult>> genericValidation)
            {
                var textSet = new HashSet<string>();
                var numSet = new HashSet<decimal>();
                int unknown = 0;
                string duplicitText = null;
                decimal? duplicitValue = null;

                // Records only the first duplicate text and value seen, which the error messages
                // quote. Example: the texts On, Off, On leave a text set of 2 against a count of 3
                // and report 'On'.
                foreach (var mapping in arg)
                {
                    if (mapping.IsUnknownValue)
                        unknown++;
                    if (!textSet.Add(mapping.Text) && duplicitText == null)
                        duplicitText = mapping.Text;
                    if (!numSet.Add(mapping.Value) && duplicitValue == null)
                        duplicitValue = mapping.Value;
                }

                // More than one mapping flagged as the unknown value is rejected whatever the
                // mapping type.
                if (unknown > 1)
                    return ValidationResult.CreateError(SH.Format(GT._("Only one mapping can be unknown value")));

                // Duplicates are checked only for the active mapping type, so repeated values are
                // allowed in text mode and repeated texts in value mode.
                if (arg.MappingType == StateMappingType.TextMapping && arg.Count != textSet.Count)
                    return ValidationResult.CreateError(SH.Format(GT._("Duplicit mapping of text '{0}'"), duplicitText));

                if (arg.MappingType == StateMappingType.Value && arg.Count != numSet.Count)
                    return ValidationResult.CreateError(SH.Format(GT._("Duplicit mapping of value '{0}'"), duplicitValue));

                // With no generic validation, the local checks decide alone.
                return genericValidation is null
                    ? ValidationResult.OK
                    : genericValidation(arg).PickHighestPriorityResult();
            }

            /// <summary>
            /// Collects the number ranges of the distinct data types of the parent data points and
            /// passes them to the dialog.
            /// </summary>
            private TypeNumberRangeInfo[] GetRangeInfos(object compoundTarget, object[] unwrappedTargets)
            {
                var targets = SimplePropertyGrid.GetParentTargets(compoundTarget,
                    DataPointParametersGenericParser.GenericParserProperty,
                    DataPointProperties.DataPointParameters);

                var types = new HashSet<STLib.Type>();
                var ranges = new List<TypeNumberRangeInfo>();
                TypeNumberRangeInfo rangeInfoHelper = default;
                for (int i = 0; i < targets.Length; i++)
                {
                    // Calling types.Add before TryGetNumberRangeInfo queries each distinct type
                    // once. Types without range info are skipped.
                    if (targets[i] is Item item
                        && DataPointProperties.TypeProperty.Get(item)?.Element is STLib.Type type
                        && types.Add(type)
                        && type.TryGetNumberRangeInfo(out rangeInfoHelper))
                        ranges.Add(rangeInfoHelper);
                }

                // When no parent type yields a range, the range of the elementary Uint type is
                // used instead, so the dialog normally receives at least one range.
                if (ranges.Count == 0
                    && ElementaryType.Uint.TryGetNumberRangeInfo(out rangeInfoHelper))
                    ranges.Add(rangeInfoHelper);

                return ranges.ToArray();
            }
        }

        #endregion
    }
}
