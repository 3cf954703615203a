/*
 * Supplies the property-grid behaviour for MQTT data point and group parameters. Exported
 * validators check the raw byte count, the byte order, the state mappings and the prefix/suffix
 * lengths. Hide rules decide which fields appear, based on the chosen formatter and on whether the
 * parent group is write-only. A rules generator adds three things: a computed preview string, a
 * formatter picker that warns about unsupported type combinations, and a dialog for editing state
 * mappings. Nearly every decision first reads FormatterTypeProperty from the target, so the
 * formatter selection controls which other properties are visible and validated. The validators
 * are registered through MEF exports and metadata; the hide rules and the generator are registered
 * by definition kind.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using DataPointParameters = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointParameters;
using LibType = RALROVO.SharkPLC.Compiler.STLib.Type;
using ValidationExtensions = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationExtensions;

namespace RALROVO.SharkPLC.IDE.Definitions.View;

public static class PropertyGridRulesDataPointMqtt
{
    /// <summary>
    /// Shared by every validator's metadata and by BuildMultiValidation in the state-mappings
    /// dialog. This makes the dialog run the same exported validators that the grid runs.
    /// </summary>
    private const string DefaultValidatorGroupName = "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup";

    /// <summary>
    /// Checks a UTF-8 byte limit for prefix and suffix text. A null text is treated as empty. The
    /// exact byte count is computed only when the worst-case bound from GetMaxByteCount could
    /// exceed the limit, so short strings skip the full encoding pass.
    /// </summary>
    private static ValidationResult ValidateUTF8Length(string text, int maxLength, bool hasAutomatedSpaces)
    {
        text = text ?? string.Empty;
        // With automated spaces, one byte of the limit is reserved, matching the single space
        // CreatePreview puts between the value and the prefix or suffix. For example, 255 becomes
        // 254, and a limit of 0 stays 0 instead of going negative.
        if (hasAutomatedSpaces)
            maxLength = maxLength > 0 ? maxLength - 1 : 0;
        if (Encoding.UTF8.GetMaxByteCount(text.Length) > maxLength && Encoding.UTF8.GetByteCount(text) > maxLength)
            return ValidationResult.CreateError(GT._("Value is limited to {0} UTF8 bytes").Format(maxLength));
        return ValidationResult.OK;
    }

    /// <summary>
    /// Lists the formatters whose output is wrapped by a prefix and suffix. Raw, RawBytes, Length
    /// and any unlisted value return false. The hide rules and the prefix/suffix validators both
    /// use this, so a hidden field is also never validated.
    /// </summary>
    private static bool HasPrefixSuffix(ParserType type) => type switch
    {
        ParserType.Integer => true,
        ParserType.FloatingPoint => true,
        ParserType.Hexadecimal => true,
        ParserType.DateTime => true,
        ParserType.Date => true,
        ParserType.Time => true,
        ParserType.Mapping => true,
        _ => false,
    };

    /// <summary>
    /// Applies only to the Raw formatter, which reads a fixed number of bytes; any other formatter
    /// yields Ignored. The accepted range is 1 to 8 inclusive, so 0 or 9 gives an error.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(MqttDataPointParameters), null, DefaultValidatorGroupName)]
    private static readonly PropertyValueValidatorBase m_ByteCountValidator = ValidationExtensions.CreateValidator<byte>(
        MqttDataPointParameters.ByteCountProperty,
        (target, value) => MqttDataPointParameters.FormatterTypeProperty.Get(target) != ParserType.Raw ? ValidationResult.Ignored :
            value >= 1 && value <= 8 ? ValidationResult.OK :
            ValidationResult.CreateError("Value must be between 1 and 8"), true);

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(MqttDataPointParameters), null, DefaultValidatorGroupName)]
    private static readonly PropertyValueValidatorBase m_ByteOrderValidator = ValidationExtensions.CreateValidator<int>(
        MqttDataPointParameters.ByteOrderProperty,
        (target, value) =>
        {
            // Only Hexadecimal and Raw use a byte order, and the hide rule shows the field for
            // exactly these two formatters.
            var formatter = MqttDataPointParameters.FormatterTypeProperty.Get(target);
            if (formatter is ParserType.Hexadecimal or ParserType.Raw)
            {
                // Hexadecimal always checks against 8 bytes, while Raw uses its configured
                // ByteCount. For example, Raw with ByteCount 4 checks indexes against 4 bytes.
                var byteCount = (byte)(formatter is ParserType.Raw ? MqttDataPointParameters.ByteCountProperty.Get(target) : 8);
                // Only the result code is used here; the transformed order in result32 is
                // discarded.
                var result = RealTimeChannelDeployHelper.TryTransformU32ByteOrder(value, byteCount, out uint result32);
                switch (result)
                {
                    case RealTimeChannelDeployHelper.ByteOrderParserResult.Success:
                        // On success the code falls through to the final return, so a valid byte
                        // order reports Ignored rather than OK. Any result code not listed also
                        // ends as Ignored.
                        break;
                    case RealTimeChannelDeployHelper.ByteOrderParserResult.NegativeValue:
                    case RealTimeChannelDeployHelper.ByteOrderParserResult.InvalidLength:
                        return ValidationResult.CreateError(GT._("Invalid byte order"));
                    case RealTimeChannelDeployHelper.ByteOrderParserResult.IndexTooHigh:
                        // The upper bound shown is the smaller of 8 and the byte count. With Raw
                        // and ByteCount 4 the message reads "0..4".
                        return ValidationResult.CreateError(GT._("Indexes in byte order must be in range 0..{0}").Format(Math.Min((byte)8, byteCount)));
                }
            }
            return ValidationResult.Ignored;
        }, true);

    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(MqttDataPointParameters), null, DefaultValidatorGroupName)]
    private static readonly PropertyValueValidatorBase m_StateMappingsValidator = ValidationExtensions.CreateValidator<StateMappings>(
        MqttDataPointParameters.StateMappingsProperty, (target, value) =>
        {
            var formatter = MqttDataPointParameters.FormatterTypeProperty.Get(target);
            // Mapping constraints apply only to the Mapping formatter. A null mapping collection
            // passes as OK.
            if (formatter == ParserType.Mapping)
            {
                if (value is not null)
                {
                    foreach (var mapping in value)
                    {
                        // The range test runs before the cast because converting an out-of-range
                        // decimal to int throws. The cast then truncates, so a fractional value
                        // such as 2.5 becomes 2, differs from the original, and is rejected.
                        if (mapping.Value is > int.MaxValue or < int.MinValue || (int)mapping.Value != mapping.Value)
                        {
                            return ValidationResult.CreateError(GT._("Mapping values must be integers between {0} and {1}").Format(int.MinValue, int.MaxValue));
                        }
                        var text = mapping.Text ?? string.Empty;
                        // Each mapping text must fit in 65535 UTF-8 bytes. The same cheap
                        // worst-case test as in ValidateUTF8Length skips exact counting for short
                        // texts. Validation stops at the first mapping that fails.
                        if (Encoding.UTF8.GetMaxByteCount(text.Length) > ushort.MaxValue && Encoding.UTF8.GetByteCount(text) > ushort.MaxValue)
                        {
                            return ValidationResult.CreateError(GT._("Mapping text is limited to {0} UTF8 bytes").Format(ushort.MaxValue));
                        }
                    }
                }
                return ValidationResult.OK;
            }
            return ValidationResult.Ignored;
        }, true);

    /// <summary>
    /// The prefix is limited to 255 UTF-8 bytes, or 254 when automated spaces are on. It is ignored
    /// when the formatter does not use prefixes.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(MqttDataPointParameters), null, DefaultValidatorGroupName)]
    private static readonly PropertyValueValidatorBase m_PrefixValidator = ValidationExtensions.CreateValidator<string>(
        MqttDataPointParameters.PrefixProperty, (target, value) =>
            !HasPrefixSuffix(MqttDataPointParameters.FormatterTypeProperty.Get(target)) ? ValidationResult.Ignored :
            ValidateUTF8Length(value, 255, MqttDataPointParameters.AutomatedSpacesProperty.Get(target)), true);

    /// <summary>
    /// Same rule as the prefix validator, applied to the suffix.
    /// </summary>
    [Export(typeof(PropertyValueValidatorBase))]
    [PropertyValueValidatorMetadata(typeof(MqttDataPointParameters), null, DefaultValidatorGroupName)]
    private static readonly PropertyValueValidatorBase m_SuffixValidator = ValidationExtensions.CreateValidator<string>(
        MqttDataPointParameters.SuffixProperty, (target, value) =>
            !HasPrefixSuffix(MqttDataPointParameters.FormatterTypeProperty.Get(target)) ? ValidationResult.Ignored :
            ValidateUTF8Length(value, 255, MqttDataPointParameters.AutomatedSpacesProperty.Get(target)), true);

    /// <summary>
    /// Returning true hides the property. This applies to "datapoint" definitions, and only
    /// MqttDataPointParameters targets are handled. All other targets and unlisted properties stay
    /// visible.
    /// </summary>
    [ItemDefinition]
    [Definition(new[] { "datapoint" })]
    private static SimplePropertyGridPart m_MqttDataPointHideRules = SimplePropertyGridPart.CreateHide((target, compoundTarget, property) =>
    {
        if (target is MqttDataPointParameters parameters)
        {
            if (property.Equals(MqttDataPointParameters.MeasureTypeProperty))
            {
                // The measure type matters only for the Length formatter and is hidden for every
                // other formatter.
                if (MqttDataPointParameters.FormatterTypeProperty.Get(target) == ParserType.Length)
                    return false;
                return true;
            }
            else if (property.Equals(MqttDataPointParameters.DataOffsetProperty) ||
                     property.Equals(MqttDataPointParameters.BitOffsetProperty) ||
                     property.Equals(MqttDataPointParameters.ByteCountProperty))
            {
                // Data offset, bit offset and byte count describe a raw binary slice, so they are
                // shown only for Raw.
                return MqttDataPointParameters.FormatterTypeProperty.Get(target) != ParserType.Raw;
            }
            else if (property.Equals(MqttDataPointParameters.ByteOrderProperty))
            {
                var formatter = MqttDataPointParameters.FormatterTypeProperty.Get(target);
                // Matches the byte-order validator, which checks only Hexadecimal and Raw.
                if (formatter is ParserType.Hexadecimal or ParserType.Raw)
                    return false;
                return true;
            }
            else if (property.Equals(MqttDataPointParameters.FormatStringProperty))
            {
                var formatter = MqttDataPointParameters.FormatterTypeProperty.Get(target);
                // The format string is shown only for the date and time formatters. The preview
                // also uses it as the displayed value for those formatters.
                if (formatter is ParserType.DateTime or ParserType.Date or ParserType.Time)
                    return false;
                return true;
            }
            else if (property.Equals(MqttDataPointParameters.PrefixProperty) ||
                     property.Equals(MqttDataPointParameters.SuffixProperty) ||
                     property.Equals(MqttDataPointParameters.AutomatedSpacesProperty) ||
                     property.Equals(MqttDataPointParameters.DummyPreviewProperty))
            {
                // The preview and automated-spaces fields follow the same visibility as prefix and
                // suffix.
                return !HasPrefixSuffix(MqttDataPointParameters.FormatterTypeProperty.Get(target));
            }
            else if (property.Equals(MqttDataPointParameters.DecimalPlacesProperty))
            {
                // Decimal places are shown only when the formatter is FloatingPoint and
                // CheckParentGroupTypes reports WriteOnly for the parent data point parameters.
                return MqttDataPointParameters.FormatterTypeProperty.Get(target) != ParserType.FloatingPoint ||
                       !PropertyGridRulnorvaTiaParameters.CheckParentGroupTypes(compoundTarget, DataPointProperties.DataPointParameters, GroupTypeEnum.WriteOnly);
            }
            else if (property.Equals(MqttDataPointParameters.StateMappingsProperty))
            {
                // The state mappings editor is shown only for the Mapping formatter, the same
                // condition its validator uses.
                return MqttDataPointParameters.FormatterTypeProperty.Get(target) != ParserType.Mapping;
            }
            else if (property.Equals(MqttDataPointParameters.MinLengthProperty) ||
                     property.Equals(MqttDataPointParameters.PadSpacesProperty))
            {
                var formatter = MqttDataPointParameters.FormatterTypeProperty.Get(target);
                // Minimum length and space padding appear for the three numeric formatters, and
                // only under a write-only group.
                return formatter is not ParserType.FloatingPoint and not ParserType.Integer and not ParserType.Hexadecimal
                       || !PropertyGridRulnorvaTiaParameters.CheckParentGroupTypes(compoundTarget, DataPointProperties.DataPointParameters, GroupTypeEnum.WriteOnly);
            }
            else if (property.Equals(MqttDataPointParameters.ForceSignProperty))
            {
                var forceSign = MqttDataPointParameters.FormatterTypeProperty.Get(target);
                // The variable holds the formatter type. Force sign appears only for FloatingPoint
                // and Integer under a write-only group; Hexadecimal is excluded.
                return forceSign is not ParserType.FloatingPoint and not ParserType.Integer
                       || !PropertyGridRulnorvaTiaParameters.CheckParentGroupTypes(compoundTarget, DataPointProperties.DataPointParameters, GroupTypeEnum.WriteOnly);
            }
            else if (property.Equals(MqttDataPointParameters.UpperCaseProperty) ||
                     property.Equals(MqttDataPointParameters.HexPrefixProperty))
            {
                // Letter case and hex prefix apply only to the Hexadecimal formatter under a
                // write-only group.
                return MqttDataPointParameters.FormatterTypeProperty.Get(target) != ParserType.Hexadecimal ||
                       !PropertyGridRulnorvaTiaParameters.CheckParentGroupTypes(compoundTarget, DataPointProperties.DataPointParameters, GroupTypeEnum.WriteOnly);
            }
        }
        return false;
    });

    [ItemDefinition]
    [Definition(new[] { "group" })]
    private static SimplePropertyGridPart m_MqttGroupHideRules = SimplePropertyGridPart.CreateHide((target, compoundTarget, property) =>
    {
        // For MQTT groups, the will, retain, content-type and QoS fields are hidden unless
        // CheckParentGroupTypes reports WriteOnly for the group parameters. Other group properties
        // are never hidden here.
        if (target is MqttGroupParameters)
        {
            if (property.Equals(MqttGroupParameters.IsWillProperty) ||
                property.Equals(MqttGroupParameters.RetainProperty) ||
                property.Equals(MqttGroupParameters.ContentTypeProperty) ||
                property.Equals(MqttGroupParameters.QoSProperty))
            {
                return !PropertyGridRulnorvaTiaParameters.CheckParentGroupTypes(compoundTarget, DataPointProperties.GroupParameters, GroupTypeEnum.WriteOnly);
            }
        }
        return false;
    });

    [ItemDefinition]
    [Definition(new[] { "datapoint" })]
    private static SimplePropertyGridPart m_MqttDataPointRules = new MqttDataPointRulesGenerator();

    /// <summary>
    /// GenerateRulesFor is asked once per property. It returns special rules for the preview, the
    /// formatter and the state mappings, and empty rules for everything else.
    /// </summary>
    public class MqttDataPointRulesGenerator : SimplePropertyGridRulesGenerator
    {
        protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
        {
            // The preview is a read-only computed string. Its getter reads all formatting options
            // on every call, and Sensitivity re-runs it whenever one of the listed property names
            // raises PropertyChanged.
            if (prop.Equals(MqttDataPointParameters.DummyPreviewProperty))
            {
                return new SimplePropertyGridRules<string>
                {
                    Getter = obj =>
                    {
                        var automatedSpaces = MqttDataPointParameters.AutomatedSpacesProperty.Get(obj);
                        var prefix = MqttDataPointParameters.PrefixProperty.Get(obj);
                        var suffix = MqttDataPointParameters.SuffixProperty.Get(obj);
                        var formatter = MqttDataPointParameters.FormatterTypeProperty.Get(obj);
                        var hexPrefix = MqttDataPointParameters.HexPrefixProperty.Get(obj);
                        var forceSign = MqttDataPointParameters.ForceSignProperty.Get(obj);
                        var upperCase = MqttDataPointParameters.UpperCaseProperty.Get(obj);
                        var minLength = MqttDataPointParameters.MinLengthProperty.Get(obj);
                        var decimalPlaces = MqttDataPointParameters.DecimalPlacesProperty.Get(obj);

                        // Each formatter supplies a sample value that is then wrapped by
                        // CreatePreview. Mapping uses the fixed placeholder "###". Formatters
                        // without a textual layout produce an empty preview.
                        switch (formatter)
                        {
                            case ParserType.FloatingPoint:
                                return CreatePreview(prefix, CreateFloatValue(minLength, decimalPlaces, forceSign), suffix, automatedSpaces);
                            case ParserType.Integer:
                                return CreatePreview(prefix, CreateIntvalue(minLength, forceSign), suffix, automatedSpaces);
                            case ParserType.Hexadecimal:
                                return CreatePreview(prefix, CreateHexValue(minLength, upperCase, hexPrefix), suffix, automatedSpaces);
                            case ParserType.Mapping:
                                return CreatePreview(prefix, "###", suffix, automatedSpaces);
                            case ParserType.DateTime:
                            case ParserType.Date:
                            case ParserType.Time:
                                return CreatePreview(prefix, MqttDataPointParameters.FormatStringProperty.Get(obj), suffix, automatedSpaces);
                            case ParserType.RawBytes:
                            case ParserType.Length:
                            case ParserType.Raw:
                                return string.Empty;

                            default:
                                // Any ParserType value not handled above throws. A new formatter
                                // needs a case here, otherwise the preview getter fails.
                                throw new NotImplementedException($"{formatter}");
                        }
                    },
                    SensitivityRefreshAction = SensitivityRefreshAction.RefreshValue,
                    Sensitivity = (obj, action) => (obj as INotifyPropertyChanged)
                        ?.AddPropertyChangedHandler(_ => action(), MqttDataPointParameters.FormatterTypeProperty.Name,
                            MqttDataPointParameters.PrefixProperty.Name,
                            MqttDataPointParameters.SuffixProperty.Name,
                            MqttDataPointParameters.AutomatedSpacesProperty.Name,
                            MqttDataPointParameters.HexPrefixProperty.Name,
                            MqttDataPointParameters.ForceSignProperty.Name,
                            MqttDataPointParameters.UpperCaseProperty.Name,
                            MqttDataPointParameters.MinLengthProperty.Name,
                            MqttDataPointParameters.DecimalPlacesProperty.Name),
                    View = new SimplePropertyView<string>(null, null)
                };
            }
            // The picker offers every ParserType value. Problems are returned as WarningException
            // objects; null means no warning.
            if (prop.Equals(MqttDataPointParameters.FormatterTypeProperty))
            {
                return new SimplePropertyGridRules<ParserType>
                {
                    OptionGenerator = _ => Enum.GetValues(typeof(ParserType)).Cast<ParserType>(),
                    Validation = (obj, value) =>
                    {
                        // If no data point can be resolved from the grid target, no warning is
                        // produced at all.
                        if (TryResolveDataPoint(obj, out MqttDataPointParameters _, out var dataPoint))
                        {
                            var element = DataPointProperties.TypeProperty.Get(dataPoint)?.Element;
                            if (element is not null)
                            {
                                // Date/time formatters need an elementary date or time type, and
                                // the numeric formatters need an integer, real or bool type. See
                                // IsValidTypeForFormatter.
                                if (!IsValidTypeForFormatter(value, element))
                                {
                                    return new WarningException(GT._("Not supported combination of type and formatter"));
                                }
                            }
                            var groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);
                            // Length is accepted only when the data point's group type is
                            // ReadOnly.
                            if (value == ParserType.Length && groupType != GroupTypeEnum.ReadOnly)
                            {
                                return new WarningException(GT._("Not supported combination of group type and formatter"));
                            }
                        }
                        return null;
                    },
                    View = new ResetPropertyViewWrapper<ParserType>(new ValidatedPropertyViewWrapper<ParserType>(
                        new EditablePropertyViewWrapper<ParserType>(new EnumeratedPropertyViewWrapper<ParserType>(new SimplePropertyView<ParserType>(null, null)))))
                };
            }
            // State mappings are edited in a modal dialog rather than inline. The reset action
            // writes back the property's DefaultValue.
            if (prop.Equals(MqttDataPointParameters.StateMappingsProperty))
            {
                return new SimplePropertyGridRules<StateMappings>
                {
                    Setter = MqttDataPointParameters.StateMappingsProperty.Set,
                    View = ResetPropertyViewWrapper.CreateWithRules(
                        new OpenDialogPropertyViewWrapper<StateMappings>(new SimplePropertyView<StateMappings>(target, prop), (x, rules) =>
                    {
                        // With a multi-selection, the first non-null mappings found among the
                        // selected targets become the dialog's starting content.
                        var unwrappedTargets = SimplePropertyGrid.UnwrapTarget(x);
                        var groupType = ResolveGroupTypeFromDataPointParameters(x, unwrappedTargets);
                        var mappings = unwrappedTargets
                            .Select(ut => MqttDataPointParameters.StateMappingsProperty.Get(ut))
                            .FirstOrDefault(val => val is not null);

                        var rangeInfos = GetRangeInfos(x, unwrappedTargets);
                        // When every selected owner shares one group type, ReadOnly allows only
                        // text mappings and any other type allows only value mappings. Mixed or
                        // unresolved group types allow both.
                        var allowedTypes = groupType.HasValue
                            ? new[] { groupType == GroupTypeEnum.ReadOnly ? StateMappingType.TextMapping : StateMappingType.Value }
                            : new[] { StateMappingType.TextMapping, StateMappingType.Value };

                        // Runs the exported validators registered under DefaultValidatorGroupName
                        // against all selected targets. ValidateMappings calls it only after its
                        // own duplicate checks pass.
                        var genericValidation = ValidationManager.Current.BuildMultiValidation<StateMappings>(unwrappedTargets, MqttDataPointParameters.StateMappingsProperty, DefaultValidatorGroupName);
                        var validationProc = (StateMappings prototypedValue) => ValidateMappings(prototypedValue, genericValidation);
                        // The dialog shows the unknown-value row and hides the default-value row.
                        // ValidateMappings permits at most one unknown mapping.
                        return new StateMappingsDialog(mappings, rangeInfos, allowedTypes, validationProc, isDefaultValueVisible: false, isUnknownValueVisible: true);
                    },
                        (obj, rules, result) => rules.Setter(obj, result),
                        (obj, rules) =>
                        {
                        },
                        GT._("States mapping")),
                        (x, rules) => rules.Setter(x, MqttDataPointParameters.StateMappingsProperty.DefaultValue))
                };
            }
            return SimplePropertyGridRulesGenerator.EmptyRules<T>();
        }

        /// <summary>
        /// Builds a sample number with cycling digits 1–9, 0. A minimum length of 0 is treated as
        /// 1. Example: minLength 3, decimalPlaces 2, forceSign true gives span 3+2+1+1 = 7 and the
        /// string "+123.12".
        /// </summary>
        private string CreateFloatValue(byte minLength, byte decimalPlaces, bool forceSign)
        {
            if (minLength == 0)
                minLength = 1;

            int span = minLength + decimalPlaces + (decimalPlaces > 0 ? 1 : 0) + (forceSign ? 1 : 0);

            char[] rented = null;
            // Spans up to 128 chars use a fixed 128-char stack buffer; larger ones, up to
            // 255+255+2 from the byte inputs, rent from the pool. Slicing to span is needed
            // because both buffers can be longer than the string.
            Span<char> buffer = span <= 128 ? stackalloc char[128] : rented = ArrayPool<char>.Shared.Rent(span);
            buffer = buffer.Slice(0, span);
            int idx = 0;
            if (forceSign)
                buffer[idx++] = '+';
            for (int i = 0; i < minLength; ++i)
                buffer[idx++] = (char)('0' + ((i + 1) % 10));

            if (decimalPlaces > 0)
            {
                buffer[idx++] = '.';
                for (int i = 0; i < decimalPlaces; ++i)
                    buffer[idx++] = (char)('0' + (i + 1) % 10);
            }
            // The string is copied out before the rented array is returned to the pool, because
            // the span would no longer be valid after the return.
            var result = buffer.ToString();
            if (rented is not null)
                ArrayPool<char>.Shared.Return(rented);
            return result;
        }

        /// <summary>
        /// Same digit pattern as CreateFloatValue without the fraction. Example: minLength 4 with
        /// forceSign gives "+1234"; minLength 12 gives "123456789012".
        /// </summary>
        private string CreateIntvalue(byte minLength, bool forceSign)
        {
            if (minLength == 0)
                minLength = 1;

            int span = minLength + (forceSign ? 1 : 0);

            char[] rented = null;
            Span<char> buffer = span <= 128 ? stackalloc char[128] : rented = ArrayPool<char>.Shared.Rent(span);
            buffer = buffer.Slice(0, span);
            int idx = 0;
            if (forceSign)
                buffer[idx++] = '+';
            for (int i = 0; i < minLength; ++i)
                buffer[idx++] = (char)('0' + (i + 1) % 10);
            var result = buffer.ToString();
            if (rented is not null)
                ArrayPool<char>.Shared.Return(rented);

            return result;
        }

        /// <summary>
        /// Alternates a letter and a digit so the sample shows letter case. Example: minLength 5,
        /// upperCase, prefix UpperCase gives "0X" + "A0B1C" = "0XA0B1C". Letters cycle A–F and
        /// digits cycle 0–9 every two positions.
        /// </summary>
        private string CreateHexValue(byte minLength, bool upperCase, HexadecimalParser.HexPrefix prefix)
        {
            if (minLength == 0)
                minLength = 1;

            int span = minLength + (prefix != HexadecimalParser.HexPrefix.None ? 2 : 0);
            char[] rented = null;
            Span<char> buffer = span <= 128 ? stackalloc char[128] : rented = ArrayPool<char>.Shared.Rent(span);
            int idx = 0;

            switch (prefix)
            {
                case HexadecimalParser.HexPrefix.LowerCase:
                    buffer[idx++] = '0';
                    buffer[idx++] = 'x';
                    break;
                case HexadecimalParser.HexPrefix.UpperCase:
                    buffer[idx++] = '0';
                    buffer[idx++] = 'X';
                    break;
            }
            byte baseChar = (byte)(upperCase ? 'A' : 'a');
            for (int i = 0; i < minLength; ++i)
            {
                // Even positions take letter (i/2) mod 6 and odd positions take digit (i/2) mod
                // 10, so i = 0..3 produces A, 0, B, 1.
                if ((i & 1) == 0) buffer[idx++] = (char)(baseChar + ((i >> 1) % 6));
                else buffer[idx++] = (char)('0' + ((i >> 1) % 10));
            }

            // Unlike the other builders, this one slices after writing, trimming the buffer to the
            // characters actually written.
            buffer = buffer.Slice(0, idx);
            var hv = buffer.ToString();

            if (rented is not null)
                ArrayPool<char>.Shared.Return(rented);
            return hv;
        }

        /// <summary>
        /// Wraps the sample value with prefix and suffix. A space is inserted next to each
        /// non-empty part only when automatedSpaces is set. Example: "T=", "123", "C" with spaces
        /// gives "T= 123 C", and without spaces "T=123C". When both parts are empty the value is
        /// returned unchanged, whatever the space setting.
        /// </summary>
        private string CreatePreview(string prefix, string value, string suffix, bool automatedSpaces)
        {
            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(suffix))
                return value;
            if (string.IsNullOrEmpty(prefix))
            {
                if (!automatedSpaces)
                    return $"{value}{suffix}";
                return $"{value} {suffix}";
            }
            if (string.IsNullOrEmpty(suffix))
            {
                if (!automatedSpaces)
                    return $"{prefix}{value}";
                return $"{prefix} {value}";
            }
            if (!automatedSpaces)
                return $"{prefix}{value}{suffix}";
            return $"{prefix} {value} {suffix}";
        }

        /// <summary>
        /// Finds the one group type shared by the owners of the edited parameters. It returns null
        /// if the first target is not DataPointParameters, the first owner is not an Item, or any
        /// owner's group type differs from the first owner's.
        /// </summary>
        private GroupTypeEnum? ResolveGroupTypeFromDataPointParameters(object wrappedTarget, object[] dataPointParameters)
        {
            if (dataPointParameters.Length >= 1 && dataPointParameters[0] is DataPointParameters _)
            {
                object[] targetOwners = SimplePropertyGrid.UnwrapTarget(SimplePropertyGrid.TryGetParentTarget(wrappedTarget)?.Item2);
                if (targetOwners.Length >= 1 && targetOwners[0] is Item item)
                {
                    var resultType = DataPointProperties.GroupTypeProperty.Get(item);
                    for (int i = 1; i < targetOwners.Length; i++)
                    {
                        var currentType = DataPointProperties.GroupTypeProperty.Get(targetOwners[i]);
                        if (currentType != resultType)
                            return null;
                    }
                    return resultType;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the dialog's prototype mappings. It counts unknown-value entries and records the
        /// first duplicated text and the first duplicated value, so the error message can name the
        /// clashing entry.
        /// </summary>
        private ValidationResult ValidateMappings(StateMappings arg, Func<StateMappings, IEnumerable<ValidationResult>>? genericValidation)
        {
            var textSet = new HashSet<string>();
            var valueSet = new HashSet<decimal>();
            int unknownMappingsCount = 0;
            string? duplicitText = null;
            decimal? duplicitValue = null;

            foreach (var mapping in arg)
            {
                if (mapping.IsUnknownValue)
                    unknownMappingsCount++;

                // HashSet.Add returns false on a repeat. Only the first repeat is kept for the
                // message, while the set size still exposes every duplicate.
                if (!textSet.Add(mapping.Text) && duplicitText is null)
                    duplicitText = mapping.Text;

                if (!valueSet.Add(mapping.Value) && duplicitValue is null)
                    duplicitValue = mapping.Value;
            }

            // Uniqueness is checked only on the key of the active mapping type: texts for
            // TextMapping, values for Value. Example: TextMapping with texts "On", "Off", "On" has
            // 3 entries but 2 distinct texts, so the error names "On".
            if (unknownMappingsCount > 1)
                return ValidationResult.CreateError(GT._("Only one mapping can be unknown value").Format());
            if (arg.MappingType == StateMappingType.TextMapping && arg.Count != textSet.Count)
                return ValidationResult.CreateError(GT._("Duplicit mapping of text '{0}'").Format(duplicitText));
            if (arg.MappingType == StateMappingType.Value && arg.Count != valueSet.Count)
                return ValidationResult.CreateError(GT._("Duplicit mapping of value '{0}'").Format(duplicitValue));
            // When no generic validation is supplied, or it yields no result, the mappings are
            // reported as OK.
            return genericValidation?.Invoke(arg).PickHighestPriorityResult() ?? ValidationResult.OK;
        }

        /// <summary>
        /// Gathers numeric range information for the dialog from the types of the parent data
        /// points. Each distinct library type is considered once, and only types that expose range
        /// info contribute. If none do, the Uint range is used so the dialog always receives at
        /// least one range when Uint provides it.
        /// </summary>
        private TypeNumberRangeInfo[] GetRangeInfos(object compoundTarget, object[] unwrappedTargets)
        {
            var telegramItems = SimplePropertyGrid.GetParentTargets(compoundTarget, DataPointProperties.DataPointParameters);
            var collectedTypes = new HashSet<LibType>();
            var collectedInfos = new List<TypeNumberRangeInfo>();
            TypeNumberRangeInfo info = default;
            for (int i = 0; i < telegramItems.Length; i++)
            {
                var telegramItem = telegramItems[i] as Item;
                if (telegramItem is not null)
                {
                    var type = DataPointProperties.TypeProperty.Get(telegramItem).Element as LibType;
                    if (type is not null && collectedTypes.Add(type) && type.TryGetNumberRangeInfo(out info))
                    {
                        collectedInfos.Add(info);
                    }
                }
            }
            if (collectedInfos.Count == 0 && ElementaryType.Uint.TryGetNumberRangeInfo(out info))
            {
                collectedInfos.Add(info);
            }
            return collectedInfos.ToArray();
        }

        /// <summary>
        /// Maps each formatter to the variable types it supports. RawBytes accepts any type, the
        /// date/time formatters need elementary date, time-of-day, time or date-time types, and the
        /// remaining listed formatters need integer, real or bool types. Unlisted formatters return
        /// false.
        /// </summary>
        private bool IsValidTypeForFormatter(ParserType value, LibraryElement element)
        {
            switch (value)
            {
                case ParserType.RawBytes:
                    return true;
                case ParserType.DateTime:
                case ParserType.Date:
                case ParserType.Time:
                    var et = element as ElementaryType;
                    return et is not null && (et.IsDateTimeVariableType() || et.IsDateVariableType() || et.IsTimeOfDayVariableType() || et.IsTimeVariableType());
                case ParserType.Integer:
                case ParserType.FloatingPoint:
                case ParserType.Hexadecimal:
                case ParserType.Mapping:
                case ParserType.Length:
                case ParserType.Raw:
                    var type = element as LibType;
                    return type is not null && (type.IsIntegerVariableType() || type.IsRealVariableType() || type.IsBoolVariableType());
            }
            return false;
        }

        /// <summary>
        /// Finds the data point Item that owns a parameters object, by one of two routes. A bare
        /// parameters object is matched by reference against every "datapoint" item in the global
        /// "solution_items" lookup, in a linear scan. A wrapped grid target must contain exactly
        /// one parameters object, and its parent target must be exactly one "datapoint" item, so
        /// multi-selections return false.
        /// </summary>
        private static bool TryResolveDataPoint<T>(object wrappedTarget, out T parameters, out Item dataPoint) where T : DataPointParameters
        {
            parameters = wrappedTarget as T;
            dataPoint = null;
            if (parameters is not null)
            {
                foreach (var item in GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("datapoint"))
                {
                    if (ReferenceEquals(DataPointProperties.DataPointParameters.Get(item), parameters))
                    {
                        dataPoint = (Item)item;
                        return true;
                    }
                }
                // In this branch the parameters output stays set even when no owning item is
                // found, but the method reports false.
                return false;
            }

            var targets = SimplePropertyGrid.UnwrapTarget(wrappedTarget);
            if (targets.Length == 1 && targets[0] is T p)
            {
                parameters = p;
                targets = SimplePropertyGrid.UnwrapTarget(SimplePropertyGrid.TryGetParentTarget(wrappedTarget)?.Item2);
                if (targets is not null && targets.Length == 1 && (dataPoint = targets[0] as Item) is not null && dataPoint.IsItem("datapoint"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
