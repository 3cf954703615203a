/*
 * Checks the property values of DpTableGadget data points. Each check is a static
 * ValidatorImplementation, exported as PropertyValueValidatorBase and tagged with
 * PropertyValueValidatorMetadata that names the gadget class, a gadget type key and, for some, an
 * extra filter key. Three families reuse the same per-gadget type predicates: validators for the
 * stored link and other settings, validators keyed by the link-dialog filter that judge
 * IDialogItemWrapper items, and validators keyed by OffsetDataValidatorKey that judge a
 * ScadaLinkedVariable. Each predicate has a Type overload and a DataTypeSection overload, so a
 * variable can be judged from either form of its type. Results are OK, Ignored, a warning or an
 * error, and the fields are built once at type initialization and hold no mutable state.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Definitions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.Task;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// Every member is static; the validators are reached through the Export attributes on its
    /// private static fields.
    /// </summary>
    public static class PropertyGridRulesValidationDpTableGadget
    {
        #region DpTableGadget

        /// <summary>
        /// Third metadata argument that places a validator in the offset-data family, whose
        /// validators receive a ScadaLinkedVariable instead of the plain link value. It is public,
        /// so the same key can be used outside this class.
        /// </summary>
        public const string OffsetDataValidatorKey = "RALROVO.SharkPLC.IDE.Definitions.Validation.ExportImport.Scada.OffsetDataTarget";

        /// <summary>
        /// Rejects duplicate state mappings and returns on the first duplicate it meets, so at most
        /// one error is reported per call. Value mappings are compared by Value and Mask mappings
        /// by the pair (AndMask, NopMask), in separate sets, so a Value of 5 never clashes with a
        /// mask pair whose AndMask is 5. Mappings flagged IsUnknownValue and mappings of any other
        /// type are never compared. For example, values 1, 2, 1 fail at the third mapping with the
        /// duplicate message for 1.
        /// </summary>
        public static ValidationResult ValidateStates<TMapping>(StateMappings<TMapping>? mappings) where TMapping : StateMapping
        {
            HashSet<string> stateNames = new HashSet<string>();
            HashSet<decimal> requestValues = new HashSet<decimal>();
            // Holds each (AndMask, NopMask) pair already seen; equality uses both parts, so (0x0F,
            // 0x00) and (0x0F, 0x01) count as different.
            HashSet<(ulong mask, ulong size)> nopMaskMappings = new HashSet<(ulong mask, ulong size)>();

            // A null collection is treated as empty and so gives OK.
            foreach (var m in mappings ?? Enumerable.Empty<TMapping>())
            {
                switch(m.MappingType)
                {
                    case StateMappingType.Value:
                        // HashSet.Add returns false when the value is already present, which is
                        // what detects the duplicate; unknown-value mappings skip the Add
                        // entirely, so any number of them may coexist.
                        if (!m.IsUnknownValue && !requestValues.Add(m.Value))
                            return ValidationResult.CreateError(SH.Format(GT._("Duplicit state value {0}"), m.Value));
                        break;
                    case StateMappingType.Mask:
                        // Same Add-based test on the mask pair; the message prints both masks in
                        // hexadecimal, for example (F, 0).
                        if (!m.IsUnknownValue && !nopMaskMappings.Add((m.AndMask, m.NopMask)))
                            return ValidationResult.CreateError(SH.Format(GT._("Duplicit state and / nop mask value ({0:X}, {1:X})"), m.AndMask, m.NopMask));
                        break;
                    default:
                        break;
                }
            }

            return ValidationResult.OK;
        }

        /// <summary>
        /// One validator serves the five gadget types whose StateMappings hold ScadaStateMapping
        /// items; the target is not used, only the mappings themselves.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DigitalInputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DigitalOutputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AlarmPointKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AlarmStatusKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.ControllerConnectionStatusKey)]
        private static readonly ValidatorImplementation<StateMappings<ScadaStateMapping>?> m_StateMappings_StatesValidator = new ValidatorImplementation<StateMappings<ScadaStateMapping>?>(DpTableGadgetProperties.StateMappings, (target, value) => ValidateStates(value));

        /// <summary>
        /// The TPG gadget type keeps its states in TpgStateMappings with ScadaTpgStateMapping
        /// items, so it gets its own field but the same ValidateStates rule.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TPGKey)]
        private static readonly ValidatorImplementation<StateMappings<ScadaTpgStateMapping>?> m_TpgStateMappings_StatesValidator = new ValidatorImplementation<StateMappings<ScadaTpgStateMapping>?>(DpTableGadgetProperties.TpgStateMappings, (target, value) => ValidateStates(value));

        /// <summary>
        /// Bounds the Decrement step of an analog output by the width of its Min..Max range, and
        /// only when AnalogOutputType is Increment; for any other output type the value is Ignored.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogOutputKey)]
        private static readonly ValidatorImplementation<double> m_DecrementValidator = new ValidatorImplementation<double>(DpTableGadgetProperties.Decrement, (target, value) =>
        {
            // The output type is read from the target at validation time, so changing it alone
            // switches which branch applies.
            AnalogOutputType type = DpTableGadgetProperties.AnalogOutputType.Get(target);
            switch (type)
            {
                case AnalogOutputType.Increment:
                    {
                        double min = DpTableGadgetProperties.Min.Get(target);
                        double max = DpTableGadgetProperties.Max.Get(target);
                        // Math.Abs keeps the width positive even if Min is above Max; with Min 10
                        // and Max -20 the width is 30.
                        double limitRange = Math.Abs(max - min);
                        // The step may be negative as well as positive: with Min 0 and Max 100 any
                        // value from -100 to 100 passes, while 150 fails with -100 and 100 in the
                        // message.
                        if (value < -limitRange || value > limitRange)
                        {
                            return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NumberRangeError, -limitRange, limitRange));
                        }
                        return ValidationResult.OK;
                    }
                default:
                    return ValidationResult.Ignored;
            }
        }); 

        /// <summary>
        /// Applies the same rule as the Decrement validator to Increment: with AnalogOutputType
        /// Increment the value must lie within plus or minus the absolute difference of Max and
        /// Min, otherwise it is Ignored.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogOutputKey)]
        private static readonly ValidatorImplementation<double> m_IncrementValidator = new ValidatorImplementation<double>(DpTableGadgetProperties.Increment, (target, value) =>
        {
            AnalogOutputType type = DpTableGadgetProperties.AnalogOutputType.Get(target);
            switch (type)
            {
                case AnalogOutputType.Increment:
                    {
                        double min = DpTableGadgetProperties.Min.Get(target);
                        double max = DpTableGadgetProperties.Max.Get(target);
                        double limitRange = Math.Abs(max - min);
                        if (value < -limitRange || value > limitRange)
                        {
                            return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NumberRangeError, -limitRange, limitRange));
                        }
                        return ValidationResult.OK;
                    }
                default:
                    return ValidationResult.Ignored;
            }
        });

        /// <summary>
        /// Checks a Min or Max value against the numeric range of the linked variable's type,
        /// narrowed by the opposite limit. The type comes from the link's DataTypeSection if one is
        /// found, else from its STLib Type, else Real is assumed, so a gadget with neither is still
        /// bounded by the Real range. prop says which limit is checked and picks the narrowing in
        /// ApplyPropertyValueLimits.
        /// </summary>
        private static ValidationResult ValidateMinMax(object target, double value, PropertyDefinitionBase<double> prop)
        {
            // The link is read from the target, not passed in, so the gadget's current link
            // decides the range.
            IHmiLinkBase? linkBase = DpTableGadgetProperties.VariableLinkProperty.Get(target);
            Tuple<double, double>? range = default;
            bool onlyUnsigned;

            // The type section is tried first; the Type lookup and the Real fallback run only when
            // the earlier lookups fail, and each branch also sets onlyUnsigned.
            if (LinkHelpers.TryGetTypeSection(linkBase, out DataTypeSection? typeSec))
            {
                RALROVO.Core.Extensions.TypeExtensions.TryGetVariableNumberRange(typeSec, out range, out onlyUnsigned);
            }
            else if (LinkHelpers.TryGetVariableType(linkBase, out Type? type))
            {
                RALROVO.Core.Extensions.TypeExtensions.TryGetVariableNumberRange(type, out range, out onlyUnsigned);
            }
            else
            {
                RALROVO.Core.Extensions.TypeExtensions.TryGetVariableNumberRange(ElementaryType.Real, out range, out onlyUnsigned);
            }

            // The boolean results of the lookups are not kept; a null range here leads straight to
            // Ignored.
            if (range != null)
            {
                // Narrowing happens before the comparisons, so the error message shows the
                // narrowed bounds, not the raw type bounds.
                range = ApplyPropertyValueLimits(prop, target, range);

                // For unsigned-only types the value is rounded up first, so 2.3 is compared as 3
                // and -0.5 as 0, which passes a lower bound of 0.
                if (onlyUnsigned)
                    value = Math.Ceiling(value);

                // After narrowing, the lower bound can exceed the upper one; checking Max on a
                // type with range 0..255 while Min is 300 gives 300..255, and this message is
                // returned instead of a range error.
                if (range.Item1 > range.Item2 || range.Item2 < range.Item1)
                {
                    return ValidationResult.CreateError(GT._("No available value range, check other limits."));
                }
                // Both bounds are inclusive: on 0..255 the values 0 and 255 pass and 256 fails.
                if (value < range.Item1 || value > range.Item2)
                {
                    return ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.NumberRangeError, range.Item1.ToString(), range.Item2.ToString()));
                }
                return ValidationResult.OK;
            }

            return ValidationResult.Ignored;
        }

        /// <summary>
        /// Narrows a type range by the other limit of the same gadget. When Max is checked the
        /// lower bound becomes the larger of Min and the type's lower bound; when Min is checked
        /// the upper bound becomes the smaller of Max and the type's upper bound. For a range
        /// -32768..32767 and a current Max of 100, a Min value is checked against -32768..100. Any
        /// other property returns the range unchanged.
        /// </summary>
        private static Tuple<double, double> ApplyPropertyValueLimits(PropertyDefinitionBase<double> prop, object target, Tuple<double, double> typeRange)
        {
            // Properties are matched by Equals on the definition objects, since Min and Max share
            // the same value type.
            if (prop.Equals(DpTableGadgetProperties.Max))
            {
                double min = DpTableGadgetProperties.Min.Get(target);
                // A new tuple is built because Tuple items are read-only.
                typeRange = new Tuple<double, double>(Math.Max(min, typeRange.Item1), typeRange.Item2);
            }
            else if (prop.Equals(DpTableGadgetProperties.Min))
            {
                double max = DpTableGadgetProperties.Max.Get(target);
                typeRange = new Tuple<double, double>(typeRange.Item1, Math.Min(max, typeRange.Item2));
            }

            return typeRange;
        }

        /// <summary>
        /// Min and Max are checked for analog input, analog output and TPG gadgets; each passes its
        /// own property definition so ValidateMinMax knows which side to narrow.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogInputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogOutputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TPGKey)]
        private static readonly ValidatorImplementation<double> m_MinValidator = new ValidatorImplementation<double>(DpTableGadgetProperties.Min, (target, value) => ValidateMinMax(target, value, DpTableGadgetProperties.Min));

        /// <summary>
        /// Mirror of the Min validator; since each is checked against the other's current value, a
        /// change to one can make the other fail when it is checked again.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogInputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogOutputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TPGKey)]
        private static readonly ValidatorImplementation<double> m_MaxValidator = new ValidatorImplementation<double>(DpTableGadgetProperties.Max, (target, value) => ValidateMinMax(target, value, DpTableGadgetProperties.Max));

        /// <summary>
        /// Does not inspect the buttons value: the result is OK when AnalogOutputType is
        /// DiscreteValues and Ignored for any other output type.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogOutputKey)]
        private static readonly ValidatorImplementation<AnalogButtons?> m_AnalogButtonsValidator = new ValidatorImplementation<AnalogButtons?>(DpTableGadgetProperties.AnalogButtons, (target, value) =>
        {
            AnalogOutputType type = DpTableGadgetProperties.AnalogOutputType.Get(target);
            switch (type)
            {
                case AnalogOutputType.DiscreteValues:
                    return ValidationResult.OK;
                default:
                    return ValidationResult.Ignored;
            }
        });

        /// <summary>
        /// Carries only the gadget class in its metadata, with no gadget type key.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget) )]
        private static readonly ValidatorImplementation<string?> m_UnitValidator = new ValidatorImplementation<string?>(DpTableGadgetProperties.Unit, (target, value) =>
        {
            // Only a non-empty value made entirely of whitespace draws the warning; null, an empty
            // string and text with any visible character are OK, so " kW" passes while three
            // spaces warn.
            if (!string.IsNullOrEmpty(value) && string.IsNullOrWhiteSpace(value))
            {
                return ValidationResult.CreateWarning("property value is/are some whitespace character(s)");
            }

            return ValidationResult.OK;
        });

        /// <summary>
        /// Analog input and output gadgets accept a link whose variable type passes the
        /// AnalogGadgetPredicate overloads, as combined by CreateDefaultLinkValidator.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogInputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogOutputKey)]
        private static readonly ValidatorImplementation<HmiLinkBase?> m_AnalogGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkValidator(AnalogGadgetPredicate, AnalogGadgetPredicate));

        /// <summary>
        /// Accepts boolean, integer, real and enumerated types; the type is first replaced by the
        /// result of BackendHelpers.GetTypeBaseType, and only that result is tested.
        /// </summary>
        public static bool AnalogGadgetPredicate(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            return type.IsBoolVariableType() || 
                type.IsIntegerVariableType() || 
                type.IsRealVariableType() || 
                type.IsEnumeratedType();
        }

        /// <summary>
        /// Same accepted set as the Type overload, read from a DataTypeSection: an enum section
        /// passes at once, an elementary section passes if its kind is bool, integer or real, and a
        /// section with no elementary kind fails.
        /// </summary>
        public static bool AnalogGadgetPredicate(DataTypeSection typeSection)
        {
            if (typeSection.IsEnumType())
                return true;

            if (typeSection.TryGetElementaryTypeKind(out var etk))
                return etk.IsBoolKind() || etk.IsIntegerKind() || etk.IsRealKind();

            return false;
        }

        /// <summary>
        /// Digital gadgets use their own predicate pair, which differs from the analog one by
        /// rejecting real types and accepting subranges.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DigitalInputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DigitalOutputKey)]
        private static readonly ValidatorImplementation<HmiLinkBase?> m_DigitalGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkValidator(DigitalGadgetPredicate, DigitalGadgetPredicate));

        /// <summary>
        /// Accepts boolean, integer, enumerated and subrange types after base-type resolution; real
        /// types fail here though AnalogGadgetPredicate accepts them.
        /// </summary>
        public static bool DigitalGadgetPredicate(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            return type.IsBoolVariableType() || 
                type.IsIntegerVariableType() || 
                type.IsEnumeratedType() || 
                type.IsSubrangeType();
        }

        /// <summary>
        /// Enum and subrange sections pass before the elementary-kind check; elementary sections
        /// pass only for bool or integer kinds.
        /// </summary>
        public static bool DigitalGadgetPredicate(DataTypeSection typeSection)
        {
            if (typeSection.IsEnumType())
                return true;

            if (typeSection.IsSubrangeType())
                return true;

            if (typeSection.TryGetElementaryTypeKind(out var etk))
                return etk.IsBoolKind() || etk.IsIntegerKind();

            return false;
        }

        /// <summary>
        /// String input and output gadgets accept only string-typed variables.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.StringInputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.StringOutputKey)]
        private static readonly ValidatorImplementation<HmiLinkBase?> m_StringGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkValidator(StringGadgetPredicate, StringGadgetPredicate));

        /// <summary>
        /// After base-type resolution only a StringType instance passes.
        /// </summary>
        public static bool StringGadgetPredicate(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            return type is StringType;
        }

        public static bool StringGadgetPredicate(DataTypeSection typeSection)
        {
            return typeSection.IsStringType();
        }

        /// <summary>
        /// Date-time gadgets use a written-out link validator instead of
        /// CreateDefaultLinkValidator: a direct device link passes without any type check, other
        /// links must pass the date-time predicates, and a null link that fails them gives Ignored
        /// instead of an error.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DateTimeInputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DateTimeOutputKey)]
        private static readonly ValidatorImplementation<HmiLinkBase?> m_DateTimeGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase?>(DpTableGadgetProperties.VariableLinkProperty, (target, value) =>
        {
            // A DeviceLink that is also an IHmiChainLink does not take this shortcut and must pass
            // the type predicates like a variable link.
            if (value is DeviceLink && value is not IHmiChainLink)
                return ValidationResult.OK;

            // This check is also reached with a null value; if it returns false for null, the next
            // check reports Ignored.
            if (HmiTemplateValidationHelpers.EvaluateLinkVariableTypePredicate(value, DateTimeGadgetPredicate, DateTimeGadgetPredicate))
                return ValidationResult.OK;

            if (value == null)
                return ValidationResult.Ignored;

            return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
        });

        /// <summary>
        /// Accepts date-and-time and date types after base-type resolution.
        /// </summary>
        public static bool DateTimeGadgetPredicate(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            return type.IsDateTimeVariableType() || type.IsDateVariableType();
        }

        /// <summary>
        /// Only elementary sections can pass, and their kind must be date-time or date.
        /// </summary>
        public static bool DateTimeGadgetPredicate(DataTypeSection typeSection)
        {
            if (typeSection.TryGetElementaryTypeKind(out var eKind))
            {
                return eKind.IsDateTimeKind() || eKind.IsDateKind();
            }

            return false;
        }

        /// <summary>
        /// Time-span gadgets take the default link validator with the time and time-of-day
        /// predicates.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TimeSpanInputKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TimeSpanOutputKey)]
        private static readonly ValidatorImplementation<HmiLinkBase?> m_TimeSpanGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkValidator(TimeSpanGadgetPredicate, TimeSpanGadgetPredicate));

        /// <summary>
        /// Accepts time and time-of-day types after base-type resolution.
        /// </summary>
        public static bool TimeSpanGadgetPredicate(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            return type.IsTimeVariableType() || type.IsTimeOfDayVariableType();
        }

        /// <summary>
        /// Only elementary sections can pass, and their kind must be time or time-of-day.
        /// </summary>
        public static bool TimeSpanGadgetPredicate(DataTypeSection typeSection)
        {
            if (typeSection.TryGetElementaryTypeKind(out var eKind))
            {
                return eKind.IsTimeKind() || eKind.IsTimeOfDayKind();
            }

            return false;
        }

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AlarmPointKey)]
        private static readonly ValidatorImplementation<HmiLinkBase?> m_AlarmPointGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkValidator(AlarmPointGadgetPredicate, AlarmPointGadgetPredicate));

        /// <summary>
        /// Tests the type as given, with no GetTypeBaseType step as in the elementary predicates
        /// above.
        /// </summary>
        public static bool AlarmPointGadgetPredicate(Type type)
        {
            return type.IsAlarmPoint();
        }

        public static bool AlarmPointGadgetPredicate(DataTypeSection typeSection)
        {
            return typeSection.IsAlarmPoint();
        }

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AlarmStatusKey)]
        private static readonly ValidatorImplementation<HmiLinkBase?> m_AlarmStatusGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkValidator(AlarmStatusGadgetPredicate, AlarmStatusGadgetPredicate));

        /// <summary>
        /// Like the alarm-point check, this tests IsAlarm on the type as given.
        /// </summary>
        public static bool AlarmStatusGadgetPredicate(Type type)
        {
            return type.IsAlarm();
        }

        public static bool AlarmStatusGadgetPredicate(DataTypeSection typeSection)
        {
            return typeSection.IsAlarm();
        }

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TPGKey)]
        private static readonly ValidatorImplementation<HmiLinkBase?> m_TPGGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkValidator(TPGGadgetPredicate, TPGGadgetPredicate));

        /// <summary>
        /// Also tests the type as given, without base-type resolution.
        /// </summary>
        public static bool TPGGadgetPredicate(Type type)
        {
            return type.IsTPG();
        }

        public static bool TPGGadgetPredicate(DataTypeSection typeSection)
        {
            return typeSection.IsTPG();
        }

        /// <summary>
        /// The controller-connection gadget links only to a device: a direct DeviceLink passes,
        /// null is Ignored, and any other link is an error whatever its type.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.ControllerConnectionStatusKey)]
        private static readonly ValidatorImplementation<HmiLinkBase?> m_ControllerConnectionStatusGadgetVariableLinkValidator = new ValidatorImplementation<HmiLinkBase?>(DpTableGadgetProperties.VariableLinkProperty, (target, value) =>
        {
            // A DeviceLink that is also an IHmiChainLink falls through to the error.
            if (value is DeviceLink && value is not IHmiChainLink)
                return ValidationResult.OK;

            if (value == null)
                return ValidationResult.Ignored;

            return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
        });

        /// <summary>
        /// Warns, never fails, about the history profiles of a controller-connection data point.
        /// The name in both messages is the target's parent name, which is null when the target is
        /// not a DpTableGadget or has no parent.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.ControllerConnectionStatusKey)]
        private static readonly ValidatorImplementation<IEnumerable<Guid>> m_ControllerConnectionStatusGadgetHistoryProfileIdsValidator = new ValidatorImplementation<IEnumerable<Guid>>(DpTableGadgetProperties.HistoryProfileIds, (target, value) =>
        {
            // Null and empty collections both give the missing-profile warning; Count() enumerates
            // the collection to decide that.
            if (value == null || value.Count() == 0)
            {
                return ValidationResult.CreateWarning(SH.Format(GT._("DataPoint '{0}' does not have assigned History Profile."), (target as DpTableGadget)?.Parent?.GetName()));
            }

            // Stops at the first PLC history profile found, so at most one warning is reported;
            // ids not found in HistoryProfilesCache are passed over.
            foreach (Guid profileId in value)
            {
                var historyProfile = HistoryProfilesCache.TryGetHistoryProfile(profileId);
                // Item1 tells whether the id was found and Item2 holds the profile, which is read
                // only when Item1 is true. A PLC profile draws a warning because, as the message
                // says, this data point references no variable.
                if (historyProfile.Item1 && historyProfile.Item2.IsPlcHistoryProfile)
                {
                    return ValidationResult.CreateWarning(SH.Format(GT._("DataPoint '{0}' has assigned Plc History Profile but does not reference a Variable."), (target as DpTableGadget)?.Parent?.GetName()));
                }
            }

            return ValidationResult.OK;
        });
        #endregion DpTableGadget
        #region Dialog

        /// <summary>
        /// Dialog-filter validators, keyed by the LinkDialogTargetFilter string, judge an
        /// IDialogItemWrapper with the same predicate pair that the matching link validator uses,
        /// so the dialog and the stored link follow one rule.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogInputKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogOutputKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper?> m_AnalogGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(AnalogGadgetPredicate, AnalogGadgetPredicate));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DigitalInputKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DigitalOutputKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper?> m_DigitalGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(DigitalGadgetPredicate, DigitalGadgetPredicate));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.StringInputKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.StringOutputKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper?> m_StringGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(StringGadgetPredicate, StringGadgetPredicate));

        /// <summary>
        /// Mirrors the date-time link validator for dialog items: controller and data-source device
        /// items pass, other items must satisfy the date-time predicates, and with no Ignored
        /// outcome a null item that fails the predicate check is an error.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DateTimeInputKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DateTimeOutputKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper?> m_DateTimeGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper?>(DpTableGadgetProperties.VariableLinkProperty, (target, value) =>
        {
            // Only a DeviceWrapper whose Item is "controller" or "dataSource" passes without a
            // type check; other device items go on to the predicate.
            if(value is DeviceWrapper dw && dw.Item.IsAnyItemOf("controller", "dataSource"))
            {
                return ValidationResult.OK;
            }
            if (HmiTemplateValidationHelpers.EvaluateIDialogItemVariableTypePredicate(value, DateTimeGadgetPredicate, DateTimeGadgetPredicate))
            {
                return ValidationResult.OK;
            }

            return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
        });

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TimeSpanInputKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TimeSpanOutputKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper?> m_TimeSpanGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(TimeSpanGadgetPredicate, TimeSpanGadgetPredicate));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AlarmPointKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper?> m_AlarmPointGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(AlarmPointGadgetPredicate, AlarmPointGadgetPredicate));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AlarmStatusKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper?> m_AlarmStatusGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(AlarmStatusGadgetPredicate, AlarmStatusGadgetPredicate));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TPGKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper?> m_TPGGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate(TPGGadgetPredicate, TPGGadgetPredicate));

        /// <summary>
        /// Accepts only controller and data-source device items; every variable item is rejected,
        /// matching the device-only link validator above.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.ControllerConnectionStatusKey, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper?> m_ControllerConnectionErrorGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper?>(DpTableGadgetProperties.VariableLinkProperty, (target, value) =>
        {
            if (value is DeviceWrapper dw && dw.Item.IsAnyItemOf("controller", "dataSource"))
            {
                return ValidationResult.OK;
            }

            return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
        });

        #endregion
        #region OffsetData
        /// <summary>
        /// Offset-data validators, keyed by OffsetDataValidatorKey, check a ScadaLinkedVariable
        /// with the gadget's predicate through CreateDefaultLinkedVariablePredicate.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogInputKey, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AnalogOutputKey, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<ScadaLinkedVariable?> m_AnalogGadgetHmiOffsetValidator = new ValidatorImplementation<ScadaLinkedVariable?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkedVariablePredicate(AnalogGadgetPredicate));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DigitalInputKey, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DigitalOutputKey, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<ScadaLinkedVariable?> m_DigitalGadgetHmiOffsetValidator = new ValidatorImplementation<ScadaLinkedVariable?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkedVariablePredicate(DigitalGadgetPredicate));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.StringInputKey, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.StringOutputKey, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<ScadaLinkedVariable?> m_StringGadgetHmiOffsetValidator = new ValidatorImplementation<ScadaLinkedVariable?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkedVariablePredicate(StringGadgetPredicate));

        /// <summary>
        /// When offset data is obtained, its type section must pass the date-time section
        /// predicate; when it is not, only a device connection is accepted.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DateTimeInputKey, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.DateTimeOutputKey, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<ScadaLinkedVariable?> m_DateTimeGadgetHmiOffsetValidator = new ValidatorImplementation<ScadaLinkedVariable?>(DpTableGadgetProperties.VariableLinkProperty, (target, value) =>
        {
            // A true result means offset data was obtained, though it may still be null; from here
            // the outcome is OK or a type error, never the device check.
            if (value.GetOffsetDataSafe(out var offsetData))
            {
                if (offsetData is not null)
                {
                    // Only a DataTypeSection matches the pattern; any other TypeSection, or a null
                    // one, goes to the type error below.
                    if (offsetData.TypeSection is DataTypeSection eType && DateTimeGadgetPredicate(eType))
                        return ValidationResult.OK;
                }

                return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
            }

            // Reached only when GetOffsetDataSafe returns false; IsDeviceConnection also requires
            // offsetData to be null.
            if (IsDeviceConnection(value, offsetData, target))
                return ValidationResult.OK;

            // The error is built from whatever offsetData holds at this point, null included.
            return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(offsetData);
        });

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TimeSpanInputKey, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TimeSpanOutputKey, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<ScadaLinkedVariable?> m_TimeSpanGadgetHmiOffsetValidator = new ValidatorImplementation<ScadaLinkedVariable?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkedVariablePredicate(TimeSpanGadgetPredicate));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AlarmPointKey, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<ScadaLinkedVariable?> m_AlarmPointGadgetHmiOffsetValidator = new ValidatorImplementation<ScadaLinkedVariable?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkedVariablePredicate(AlarmPointGadgetPredicate));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.AlarmStatusKey, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<ScadaLinkedVariable?> m_AlarmStatusGadgetHmiOffsetValidator = new ValidatorImplementation<ScadaLinkedVariable?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkedVariablePredicate(AlarmStatusGadgetPredicate));

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.TPGKey, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<ScadaLinkedVariable?> m_TPGGadgetHmiOffsetValidator = new ValidatorImplementation<ScadaLinkedVariable?>(DpTableGadgetProperties.VariableLinkProperty, HmiTemplateValidationHelpers.CreateDefaultLinkedVariablePredicate(TPGGadgetPredicate));

        /// <summary>
        /// Reverses the usual rule: obtaining offset data at all is a type error, and only a device
        /// connection with no offset data passes.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DpTableGadget), DpTableGadgetType.ControllerConnectionStatusKey, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<ScadaLinkedVariable?> m_ControllerConnectionErrorGadgetHmiOffsetValidator = new ValidatorImplementation<ScadaLinkedVariable?>(DpTableGadgetProperties.VariableLinkProperty, (target, value) =>
        {
            if (value.GetOffsetDataSafe(out var offsetData))
            {
                return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
            }

            if(IsDeviceConnection(value, offsetData, target))
                return ValidationResult.OK;

            return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(offsetData);
        });
        #endregion

        /// <summary>
        /// True only for a non-null linked variable with no offset data whose HmiLinkBase is either
        /// a DeviceLink that is not also an IHmiChainLink or a DeviceRTCLink.
        /// </summary>
        private static bool IsDeviceConnection(ScadaLinkedVariable value, HmiOffsetData? data, object target)
        {
            return value != null && 
                data == null && 
                ((value.HmiLinkBase is DeviceLink && value.HmiLinkBase is not IHmiChainLink) ||
                value.HmiLinkBase is HmiGraphicEditor.DeviceRTCLink);
        }
    }
}
