/*
 * Builds the default-value generators that the HMI editor finds through MEF. Each one is a static
 * field exported as IHmiGadgetPropertyDefaultValueGenerator and tagged through
 * HmiPropertyDefaultValueGeneratorExport with one or more gadget types and a number. Most of them
 * come from LinkedVariableGeneratorFactory and start from the gadget's Link property plus the
 * property they fill. Create adds a temporary property and usually a constant, CreateCustom adds a
 * function of the gadget, and CreateRelative adds an identifier path. The rest are
 * ConstantDefaultPropertyValueGenerator instances holding one fixed value. Nothing here is
 * instance state; the only shared data are the private constants and the static identifier paths,
 * which must be initialized before the generators that read them.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
#region Using directives

using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

using System;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.Compiler.Utilities;

#endregion
    /// <summary>
    /// Contains the generator functions used by the HmiEditor. 
    /// </summary>
    internal class DefaultPropertyValueGenerators
    {
        // DisplayName LCD Display names

        /// <summary>
        /// Default DisplayName for an AnalogIndicator.
        /// </summary>
        private const string DEFAULT_DisplayName_AnalogIndicator = "RoomTemp";

        /// <summary>
        /// Default DisplayName for an AnalogSetter.
        /// </summary>
        private const string DEFAULT_DisplayName_AnalogSetter = "Setpt.";

        /// <summary>
        /// Default DisplayName for a DigitalIndicator.
        /// </summary>
        private const string DEFAULT_DisplayName_DigitalIndicator = "Status";

        /// <summary>
        /// Default DisplayName for a DigitalSetter.
        /// </summary>
        private const string DEFAULT_DisplayName_DigitalSetter = "Enable";

        /// <summary>
        /// Default DisplayName for a TPG.
        /// </summary>
        private const string DEFAULT_DisplayName_TPG = "TPG is";

        /// <summary>
        /// Default DisplayName for a Template.
        /// </summary>
        private const string DEFAULT_DisplayName_Template = "Template";

        /// <summary>
        /// Default DisplayName for an Alarm.
        /// </summary>
        private const string DEFAULT_DisplayName_Alarm = "Alarm";

        /// <summary>
        /// Default DisplayName for the Login gadget
        /// </summary>
        private const string DEFAULT_DisplayName_Login = "password";

        /// <summary>
        /// Default DisplayName for a static text item.
        /// </summary>
        private const string DEFAULT_DisplayName_StaticText = "text item";

        /// <summary>
        /// Path of the Property which contains the State Variable for the alarm point.
        /// </summary>
        public static readonly IIdentifier AlarmPointStateVariablePath = CasePreservingIdentifier.Create("State");

        /// <summary>
        /// Path of the Property which contains the Reset Variable for the Alarm Display.
        /// </summary>
        public static readonly IIdentifier AlarmResetVariablePath = CasePreservingCompoundIdentifier.Create(new[] { "MkoRstSw", "In" });

        /// <summary>
        /// Path of the Property which contains the Status for the Alarm Display.
        /// </summary>
        public static readonly IIdentifier AlarmStatusVariablePath = CasePreservingIdentifier.Create("AlrStatus");

        /// <summary>
        /// Path of the Property which contains the Acknowledge for the Alarm Display.
        /// </summary>
        public static readonly IIdentifier AlarmAcknowledgeVariablePath = CasePreservingCompoundIdentifier.Create(new[] { "MkoAckSw", "In" });

        /// <summary>
        /// Registered for ten linked gadget types: both analog and both digital gadgets, the
        /// template gadget, the three TPG gadgets and the two alarm gadgets. Each of these also
        /// gets a type-specific DisplayNameLcd generator below tagged 100, while this one is tagged
        /// 110, so every one of these types has two DisplayNameLcd generators. This one computes
        /// the name from the gadget's link, not from a constant. It uses the CreateCustom overload
        /// that takes no constant, with HmiInheritance.InheritedValue. Login and static text
        /// gadgets are not in this list; they get constant generators further down.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogIndicatorGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogSetterGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DigitalIndicatorGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DigitalSetterGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(HmiTemplateGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(BoolTPGGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(IntTPGGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmStatusGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmPointGadget), 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DisplayNameLcdGenerator_DataSource =
            LinkedVariableGeneratorFactory.CreateCustom<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.DisplayNameLcd,
            gadget =>
            {
                // The gadget is cast with 'as', so a gadget that does not implement
                // IHmiLinkedGadget gives null here instead of throwing an InvalidCastException.
                IHmiLinkedGadget linkedGadget = gadget as IHmiLinkedGadget;
                if (linkedGadget != null)
                {
                    // The link is also cast with 'as'. A null link, or a link that is not an
                    // HmiLinkBase, reaches GetDefaultNameFromLink as null, so that helper decides
                    // the name in those cases.
                    return DefaultPropertyValueGeneratorsImpl.GetDefaultNameFromLink(linkedGadget.Link as HmiLinkBase);
                }
                // Reached only when the gadget has no IHmiLinkedGadget interface; such gadgets get
                // a null name from this function rather than a text.
                return null;
            },
            HmiInheritance.InheritedValue);

        /// <summary>
        /// Create takes five arguments in this order: the Link property, the DisplayNameLcd
        /// property to fill, the temporary DefaultDisplayNameLcd property, the constant from
        /// DEFAULT_DisplayName_AnalogIndicator, and null. The next six DisplayNameLcd generators
        /// repeat this exact shape and change only the constant, so a change to the argument order
        /// must be made in all seven.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogIndicatorGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DisplayNameLcdGenerator_AnalogIndicator =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.DisplayNameLcd,
            HmiTemporaryProperties.DefaultDisplayNameLcd,
            DEFAULT_DisplayName_AnalogIndicator,
            null);

        /// <summary>
        /// Same shape as the analog indicator entry, with the AnalogSetter constant. For
        /// AnalogSetterGadget this is one of two DisplayNameLcd generators; the other is the
        /// link-based one tagged 110 at the top of the list.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogSetterGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DisplayNameLcdGenerator_AnalogSetter =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.DisplayNameLcd,
            HmiTemporaryProperties.DefaultDisplayNameLcd,
            DEFAULT_DisplayName_AnalogSetter,
            null);

        /// <summary>
        /// Same five-argument Create call with the DigitalIndicator constant. It is the 100-tagged
        /// counterpart to the link-based DisplayNameLcd generator for DigitalIndicatorGadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DigitalIndicatorGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DisplayNameLcdGenerator_DigitalIndicator =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.DisplayNameLcd,
            HmiTemporaryProperties.DefaultDisplayNameLcd,
            DEFAULT_DisplayName_DigitalIndicator,
            null);

        /// <summary>
        /// Same five-argument Create call with the DigitalSetter constant. It is the 100-tagged
        /// counterpart to the link-based DisplayNameLcd generator for DigitalSetterGadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DigitalSetterGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DisplayNameLcdGenerator_DigitalSetter =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.DisplayNameLcd,
            HmiTemporaryProperties.DefaultDisplayNameLcd,
            DEFAULT_DisplayName_DigitalSetter,
            null);

        /// <summary>
        /// A single field serves all three TPG gadget types: BoolTPGGadget, IntTPGGadget and
        /// RealTPGGadget. They therefore share the DEFAULT_DisplayName_TPG constant, and changing
        /// it changes the default for all three at once.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(BoolTPGGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(IntTPGGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DisplayNameLcdGenerator_TPGGadgets =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.DisplayNameLcd,
            HmiTemporaryProperties.DefaultDisplayNameLcd,
            DEFAULT_DisplayName_TPG,
            null);

        /// <summary>
        /// Same five-argument Create call with the Template constant, registered only for
        /// HmiTemplateGadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(HmiTemplateGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DisplayNameLcdGenerator_HmiTemplate =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.DisplayNameLcd,
            HmiTemporaryProperties.DefaultDisplayNameLcd,
            DEFAULT_DisplayName_Template,
            null);

        /// <summary>
        /// Shared by AlarmStatusGadget and AlarmPointGadget, so both alarm gadgets get the same
        /// DEFAULT_DisplayName_Alarm constant.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmStatusGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmPointGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DisplayNameLcdGenerator_AlarmStatus =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.DisplayNameLcd,
            HmiTemporaryProperties.DefaultDisplayNameLcd,
            DEFAULT_DisplayName_Alarm,
            null);

        /// <summary>
        /// Unlike the DisplayNameLcd generators, this uses the temporary property from
        /// PropertyGridRulesTemporaryProperties, not from HmiTemporaryProperties. Its constant is
        /// read from the Unit property's own DefaultValue, so it always equals whatever default
        /// that property declares. It is shared by the analog indicator, the analog setter and the
        /// real TPG gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogIndicatorGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogSetterGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UnitGenerator =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.Unit,
            PropertyGridRulesTemporaryProperties.Unit,
            HmiTextGadgetProperties.Unit.DefaultValue,
            null);

        /// <summary>
        /// For BoolTPGGadget the true-state text is computed by CreateTPGStateNameForGadget with
        /// the state value decimal.One, that is 1. The literal "True" goes in through the
        /// CreateCustom overload that also takes a constant.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(BoolTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TrueTextGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.TrueText,
            gadget => StateMappingsHelpersHmi.CreateTPGStateNameForGadget(gadget, decimal.One),
            "True",
            HmiInheritance.InheritedValue);

        /// <summary>
        /// Mirrors TrueTextGenerator with the state value decimal.Zero, that is 0, and the literal
        /// "False". Both use the same helper and differ only in the state value, the target
        /// property and the literal.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(BoolTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FalseTextGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.FalseText,
            gadget => StateMappingsHelpersHmi.CreateTPGStateNameForGadget(gadget, decimal.Zero),
            "False",
            HmiInheritance.InheritedValue);

        /// <summary>
        /// The literal is written inline, not as a named constant, and one field covers
        /// AnalogIndicatorGadget, AnalogSetterGadget and RealTPGGadget. The pattern "##.#" has two
        /// digit placeholders before the point and one after it.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogIndicatorGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogSetterGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormattingStringGenerator =
            LinkedVariableGeneratorFactory.Create<string, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.FormattingString,
            HmiTemporaryProperties.DefaultFormattingString,
            "##.#",
            null);

        /// <summary>
        /// CreateRelative takes the Link property, the property to fill, and an identifier path
        /// instead of a value; here that is the single-segment AlarmStatusVariablePath. C# runs
        /// static field initializers in textual order, so the path fields must stay declared above
        /// this generator. If they were moved below it, this call would receive null.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmStatusGadget), 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator AlarmStatusVariableGenerator =
            LinkedVariableGeneratorFactory.CreateRelative<HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.AlarmStatusVariable,
            AlarmStatusVariablePath);

        /// <summary>
        /// Same relative form as the status-variable generator, but it passes the two-segment
        /// compound path AlarmAcknowledgeVariablePath, built from the parts "MkoAckSw" and "In".
        /// Like that generator, it depends on the path field being initialized earlier in the
        /// class.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmStatusGadget), 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator AcknowledgeVariableGenerator =
            LinkedVariableGeneratorFactory.CreateRelative<HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.AcknowledgeVariable,
            AlarmAcknowledgeVariablePath);

        /// <summary>
        /// Relative generator for the reset variable. It passes the two-segment compound path
        /// AlarmResetVariablePath, built from "MkoRstSw" and "In". It is the third of the three
        /// relative generators registered for AlarmStatusGadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmStatusGadget), 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator ResetVariableGenerator =
            LinkedVariableGeneratorFactory.CreateRelative<HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.ResetVariable,
            AlarmResetVariablePath);

        /// <summary>
        /// The only relative generator registered for AlarmPointGadget; the other three all go to
        /// AlarmStatusGadget. It passes the single-segment "State" path held in
        /// AlarmPointStateVariablePath.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmPointGadget), 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator AlarmPointStateVariableGenerator =
            LinkedVariableGeneratorFactory.CreateRelative<HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.AlarmPointStateVariable,
            AlarmPointStateVariablePath);

        /// <summary>
        /// Uses StateMappings.Default as the constant for DigitalIndicatorGadget,
        /// DigitalSetterGadget and AlarmPointGadget. The two digital gadgets also get the
        /// enumerated-type StatesMapping generator tagged 110 that follows; AlarmPointGadget has
        /// only this one.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DigitalIndicatorGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DigitalSetterGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmPointGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator =
            LinkedVariableGeneratorFactory.Create<StateMappings, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.StatesMapping,
            HmiTemporaryProperties.DefaultStatesMapping,
            StateMappings.Default,
            null);

        /// <summary>
        /// Computes the mapping with GetDefaultStatesMapping_EnumeratedType through the
        /// CreateCustom overload that takes no constant. It is the only generator in this class
        /// that passes HmiInheritance.DirectValue. It shares the DigitalIndicatorGadget and
        /// DigitalSetterGadget registrations with StatesMappingGenerator, but is tagged 110 instead
        /// of 100.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DigitalIndicatorGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(DigitalSetterGadget), 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_EnumeratedType =
            LinkedVariableGeneratorFactory.CreateCustom<StateMappings, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.StatesMapping,
            DefaultPropertyValueGeneratorsImpl.GetDefaultStatesMapping_EnumeratedType,
            HmiInheritance.DirectValue);

        /// <summary>
        /// IntTPGGadget gets its state mappings from GetDefaultStateMappings_TPG, with
        /// StateMappings.Default as the constant and InheritedValue inheritance. BoolTPGGadget and
        /// RealTPGGadget have no StatesMapping generator in this class; BoolTPGGadget takes its
        /// state texts from TrueTextGenerator and FalseTextGenerator instead.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(IntTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_IntTPG =
            LinkedVariableGeneratorFactory.CreateCustom<StateMappings, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.StatesMapping,
            DefaultPropertyValueGeneratorsImpl.GetDefaultStateMappings_TPG,
            StateMappings.Default,
            HmiInheritance.InheritedValue);

        /// <summary>
        /// Default generator for <see cref="HmiTemplateGadget.Template"/>
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(HmiTemplateGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HmiTemplateGenerator =
            LinkedVariableGeneratorFactory.Create<TemplateLink, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.Template,
            HmiTextTemporaryProperties.DefaultHmiTextTemplate,
            null);

        /// <summary>
        /// Default generator for <see cref="HmiTextGadgetDefinition.TextDisplayType"/>
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(HmiTemplateGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(LinkedGadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TextDisplayTypeGenerator =
            LinkedVariableGeneratorFactory.Create<IHmiTextGadgetDefinition, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextTemporaryProperties.TextDisplayType,
            HmiTextTemporaryProperties.DefaultTextGadget,
            null);

        /// <summary>
        /// Default generator for <see cref="AnalogSetterGadget.Step"/>.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogSetterGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StepGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<double?, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.Step,
            DefaultPropertyValueGeneratorsImpl.GetDefaultStep,
            1.0,
            HmiInheritance.InheritedValue);

        /// <summary>
        /// Default generator for <see cref="AnalogSetterGadget.Min"/> and <see cref="RealTPGGadget.Min"/>.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogSetterGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<double?, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.Min,
            DefaultPropertyValueGeneratorsImpl.GetDefaultMin,
            0.0,
            HmiInheritance.InheritedValue);

        /// <summary>
        /// Default generator for <see cref="AnalogSetterGadget.Max"/> and <see cref="RealTPGGadget.Max"/>.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogSetterGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxGenerator =
            LinkedVariableGeneratorFactory.CreateCustom<double?, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.Max,
            DefaultPropertyValueGeneratorsImpl.GetDefaultMax,
            100.0,
            HmiInheritance.InheritedValue);

        /// <summary>
        /// Default generator for <see cref="AnalogSetterGadget.Max"/> and <see cref="RealTPGGadget.Max"/> when the
        /// Max is already inherited.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AnalogSetterGadget), 110)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxGenerator_Inherited =
            LinkedVariableGeneratorFactory.CreateCustom<double?, HmiLinkBase>(
            HmiTextGadgetProperties.Link,
            HmiTextGadgetProperties.Max,
            DefaultPropertyValueGeneratorsImpl.GetDefaultMaxInherited,
            HmiInheritance.InheritedValue);

        /// <summary>
        /// Default generator for <see cref="LoginGadget.DisplayNameLcd"/>.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(LoginGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DisplayNameLcdGenerator_Login =
            new ConstantDefaultPropertyValueGenerator<string>(HmiTextGadgetProperties.DisplayNameLcd, DEFAULT_DisplayName_Login);

        /// <summary>
        /// Default generator for <see cref="StaticTextGadget.DisplayNameLcd"/>.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(StaticTextGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DisplayNameLcdGenerator_StaticText =
            new ConstantDefaultPropertyValueGenerator<string>(HmiTextGadgetProperties.DisplayNameLcd, DEFAULT_DisplayName_StaticText);

        /// <summary>
        /// Default generator for <see cref="AlarmStatusGadget.ActionAlarmAcknowledge"/>.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmStatusGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmPointGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ActionAlarmAcknowledgeGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(HmiTextGadgetProperties.ActionAlarmAcknowledge, "ACK");

        /// <summary>
        /// Default generator for <see cref="AlarmStatusGadget.ActionAlarmMemoryReset"/>.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmStatusGadget), 100)]
        [HmiPropertyDefaultValueGeneratorExport(typeof(AlarmPointGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ActionAlarmMemoryResetGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(HmiTextGadgetProperties.ActionAlarmMemoryReset, "RST");

        /// <summary>
        /// Default generator for <see cref="LoginGadget.Pin"/>.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(LoginGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PinGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(HmiTextGadgetProperties.Pin, "0000");

        /// <summary>
        /// Default generator for <see cref="LoginGadget.Timeout"/>.
        /// </summary>
        /// <remarks>
        /// Default Value - 10 minutes
        /// </remarks>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(LoginGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TimeoutGenerator =
            new ConstantDefaultPropertyValueGenerator<TimeSpan>(HmiTextGadgetProperties.Timeout, new TimeSpan(0, 10, 0));

        /// <summary>
        /// Default generator for <see cref="RealTPGGadget.ApplyMin"/>.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ApplyMinGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(HmiTextGadgetProperties.ApplyMin, true);

        /// <summary>
        /// Default generator for <see cref="RealTPGGadget.ApplyMax"/>.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(RealTPGGadget), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ApplyMaxGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(HmiTextGadgetProperties.ApplyMax, true);
    }
}
