/*
 * Declares the property-value validators for the ew_ gadget types of the HMI graphic editor, each
 * one a static field exported through MEF. Each field holds a ValidatorImplementation bound to one
 * EwMkGadgetProperties property and a predicate. Its stacked metadata attributes tie it to gadget
 * type ids and to a validator group name. Most fields check the type of a variable picked in the
 * link dialog, using HmiTemplateValidationHelpers with either the DINT predicates at the top or
 * the shared predicates of PropertyGridRulesValidationGadgetBase. The date and time fields also
 * accept controller and data-source items directly. Two fields in the default group check plain
 * values: the digit pattern of the value blocks and the target page of link buttons.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

// ReSharper disable once CheckNamespace

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// A static class: it holds no instance state, and each validator field below is built once by
    /// the type initializer in textual order. The DIntTypePredicate overloads are declared before
    /// the fields that pass them as method groups, but as methods they are available regardless of
    /// that order.
    /// </summary>
    public static class PropertyGridRulesValidationEwMkGadget
    {
        /// <summary>
        /// Type here is the STLib type brought in by the using alias, not System.Type, so this
        /// overload applies to a variable's ST type. A caller passing a method group where a
        /// predicate over that type is expected gets this overload. All the DINT-based validators
        /// below pass the name DIntTypePredicate twice and rely on the compiler picking the
        /// overload that fits each delegate parameter.
        /// </summary>
        public static bool DIntTypePredicate(Type type)
        {
            // The parameter is reassigned with whatever GetTypeBaseType returns, and the test
            // below runs on that result rather than on the declared type. A type whose base type
            // is DINT therefore passes even if its own declared type is something else. The
            // caller's reference is unaffected because the parameter is a local copy of the
            // reference.
            type = type.GetTypeBaseType();
            // Both conditions must hold: the reduced type must be an ElementaryType, and its kind
            // must be exactly DINT. Any other elementary kind returns false, and so does any
            // non-elementary type. If GetTypeBaseType yields null, the pattern test fails and
            // false is returned, because an is-pattern never matches null.
            return      (type is ElementaryType elementaryType)
                   &&   (elementaryType.Type == ElementaryType.Kind.DINT);
        }

        /// <summary>
        /// Same DINT rule for a data type section. If TryGetElementaryTypeKind reports no
        /// elementary kind, the &amp;&amp; short-circuits and false is returned without looking at
        /// typeKind. Otherwise the kind must equal DINT exactly. The ITypeDefinition overload below
        /// forwards here once it has confirmed that the definition is a DataTypeSection.
        /// </summary>
        public static bool DIntTypePredicate(DataTypeSection typeSection)
            => typeSection.TryGetElementaryTypeKind(out var typeKind) && (typeKind == ElementaryType.Kind.DINT);

        /// <summary>
        /// The form the link dialog's predicate takes (a variable's type definition, as 357's
        /// predicates have it): a data type section is tested as above, any other definition is rejected.
        /// </summary>
        public static bool DIntTypePredicate(RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition definition)
            => definition is DataTypeSection typeSection && DIntTypePredicate(typeSection);

        /// <summary>
        /// Visibility-variable validator for the plain and _Oceanic gadget ids listed below, all in
        /// the LinkDialogTargetFilter group. The link-dialog choice for VisibilityVariableProperty
        /// is judged by the default predicate that HmiTemplateValidationHelpers builds from the two
        /// DINT tests above. Each metadata attribute repeats the GadgetBase type and group and
        /// changes only the id, so a new gadget needs its own attribute added inside the region.
        /// The delegate cast gives the constructor the Func&lt;object, IDialogItemWrapper,
        /// ValidationResult&gt; shape it is called with.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        #region Visibility, Link Dialog

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AutoModeIndicator",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_LinkButton",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Button",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BarDigitalSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_CircleDigitalSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AnalogClock11",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AnalogClock16",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DigitalClock12h",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DigitalClock24h",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Date",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalAnalogSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalAnalogSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalDigitalSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalDigitalSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_RoomTemperatureIndicator",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_IconStatic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_IconDynamic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalText",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalText",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalTextIndicator",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalTextIndicator",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Timer",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock4",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock3",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock2",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock1",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Graph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SchedulerInt",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SchedulerBool",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SchedulerReal",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Image",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge18",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge12",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DynamicBarGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BipolarDynamicBarGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SwitchButton",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ImageDynamic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_PushButton",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_InfoGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #region Oceanic

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AutoModeIndicator_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_LinkButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_PrimaryButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SecondaryButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BarDigitalSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_CircleDigitalSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AnalogClock11_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AnalogClock16_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DigitalClock12h_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DigitalClock24h_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Date_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalAnalogSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalAnalogSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalDigitalSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalDigitalSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter8_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter10_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter14_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_RoomTemperatureIndicator_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalText_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalText_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalTextIndicator_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalTextIndicator_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Timer_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock4_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock3_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock2_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock1_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge14_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge8_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DynamicBarGraph_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BipolarDynamicBarGraph_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge10_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_PrimarySwitchButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SecondarySwitchButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_PrimaryPushButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SecondaryPushButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #endregion Oceanic

        #endregion Visibility

        private static readonly ValidatorImplementation<IDialogItemWrapper> m_DigitalGadgets_VisibilityVariableProperty_DialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>
                (
                    EwMkGadgetProperties.VisibilityVariableProperty,
                    (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
                        (
                            stTypePredicate: DIntTypePredicate,
                            typeDefinitionPredicate: DIntTypePredicate
                        ),
                    false
                );

        /// <summary>
        /// Main-variable validator for the gadget ids in the Digital region, using the same DINT
        /// link-dialog predicate as the visibility field but bound to VariableProperty instead.
        /// Gadgets missing from this list, such as the clocks, ew_Date, the text indicators and the
        /// schedulers, get their VariableProperty rule from the fields further down. If an id were
        /// added both here and to one of those lists, it would be tagged with two validators for
        /// the same property.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        #region Digital

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AutoModeIndicator",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Button",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BarDigitalSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_CircleDigitalSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalAnalogSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalAnalogSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalDigitalSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalDigitalSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_RoomTemperatureIndicator",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_IconDynamic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Timer",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock4",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock3",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock2",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock1",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge18",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge12",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DynamicBarGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BipolarDynamicBarGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SwitchButton",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ImageDynamic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_PushButton",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_InfoGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #region Oceanic
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AutoModeIndicator_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BarDigitalSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_CircleDigitalSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter8_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter10_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter14_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_RoomTemperatureIndicator_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge14_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge8_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DynamicBarGraph_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BipolarDynamicBarGraph_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_PrimaryButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SecondaryButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock4_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock3_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock2_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock1_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalAnalogSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalAnalogSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalDigitalSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalDigitalSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Timer_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge10_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_PrimarySwitchButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SecondarySwitchButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_PrimaryPushButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SecondaryPushButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #endregion Oceanic

        #endregion Digital

        private static readonly ValidatorImplementation<IDialogItemWrapper> m_DigitalGadgets_VariableProperty_DialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>
                (
                    EwMkGadgetProperties.VariableProperty,
                    (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
                        (
                            stTypePredicate: DIntTypePredicate,
                            typeDefinitionPredicate: DIntTypePredicate
                        ),
                    false
                );

        /// <summary>
        /// VariableProperty validator for ew_Date and ew_Date_Oceanic only. Instead of the default
        /// link-dialog predicate, it is a hand-written lambda. The lambda first accepts controller
        /// and data-source items as a shortcut, then falls back to the date/time predicate
        /// DtGadgetTypePredicate from PropertyGridRulesValidationGadgetBase. As with the other
        /// link-dialog fields, false is passed as the last constructor argument.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        #region Date

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Date",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Date_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #endregion Date

        private static readonly ValidatorImplementation<IDialogItemWrapper> m_DateGadgetConnectionDialogItemValidator
           = new ValidatorImplementation<IDialogItemWrapper>
           (
               EwMkGadgetProperties.VariableProperty,
               (target, value) =>
               {
                   // The shortcut applies only when the value is a wrapper that carries an item.
                   // Plain IDialogItemWrapper values, and a null value, fail the pattern and go
                   // straight to the type check below.
                   if (value is IDialogItemWrapperWithItem dimw)
                   {
                       // The item passes when IsAnyItemOf matches it against either name,
                       // "controller" or "dataSource". No variable type is examined for such
                       // items.
                       if (dimw.Item.IsAnyItemOf("controller", "dataSource"))
                       {
                           // Returns early, so the type predicate below never runs for a
                           // controller or data-source item.
                           return ValidationResult.OK;
                       }
                   }

                   // The same DtGadgetTypePredicate is passed for both predicate slots of
                   // EvaluateIDialogItemVariableTypePredicate, mirroring the
                   // stTypePredicate/typeDefinitionPredicate pair used in the other fields. The
                   // compiler picks the overload that fits each slot.
                   if  (
                            HmiTemplateValidationHelpers.EvaluateIDialogItemVariableTypePredicate(value,
                                PropertyGridRulesValidationGadgetBase.DtGadgetTypePredicate,
                                PropertyGridRulesValidationGadgetBase.DtGadgetTypePredicate)
                        )
                   {
                       // The variable's type satisfied the date/time predicate, so no error is
                       // reported.
                       return ValidationResult.OK;
                   }
                   else
                   {
                       // Reports the shared generic invalid-type error instead of a message naming
                       // the expected type, so the user sees the same text here as from other
                       // validators that return it.
                       return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
                   }
               },
               false
           );

        /// <summary>
        /// VariableProperty validator for the four clock gadgets and their _Oceanic variants. Its
        /// lambda repeats the date validator's steps exactly: the controller/data-source shortcut,
        /// then DtGadgetTypePredicate, then the generic error. The two lambdas are separate, so
        /// editing one does not change the other.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        #region Time

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AnalogClock11",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AnalogClock16",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DigitalClock12h",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DigitalClock24h",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #region Oceanic
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AnalogClock11_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_AnalogClock16_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DigitalClock12h_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DigitalClock24h_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #endregion Oceanic

        #endregion Time

        private static readonly ValidatorImplementation<IDialogItemWrapper> m_TimeGadgetConnectionDialogItemValidator
           = new ValidatorImplementation<IDialogItemWrapper>
           (
               EwMkGadgetProperties.VariableProperty,
               (target, value) =>
               {
                   // Only a wrapper that carries an item can use the shortcut. Any other value,
                   // null included, falls through to the type check.
                   if (value is IDialogItemWrapperWithItem dimw)
                   {
                       // A match on either "controller" or "dataSource" is enough. The item's
                       // variable type is not consulted.
                       if (dimw.Item.IsAnyItemOf("controller", "dataSource"))
                       {
                           // Early return: the DtGadgetTypePredicate evaluation below is skipped
                           // for these items.
                           return ValidationResult.OK;
                       }
                   }

                   // The date/time predicate is passed for both slots, so the ST-type path and the
                   // type-definition path apply the same rule.
                   if  (
                            HmiTemplateValidationHelpers.EvaluateIDialogItemVariableTypePredicate(value,
                                PropertyGridRulesValidationGadgetBase.DtGadgetTypePredicate,
                                PropertyGridRulesValidationGadgetBase.DtGadgetTypePredicate)
                        )
                   {
                       // The type check passed, so the clock accepts the chosen variable.
                       return ValidationResult.OK;
                   }
                   else
                   {
                       // The same shared error object as in the date validator, returned whenever
                       // the item is neither a controller/data-source item nor of an accepted
                       // type.
                       return HmiTemplateValidationErrors.InvalidVariableTypeGenericError;
                   }
               },
               false
           );

        /// <summary>
        /// VariableProperty validator for the horizontal and vertical text indicators and their
        /// _Oceanic variants. It uses the default link-dialog predicate with
        /// StringGadgetTypePredicate in both slots. The plain ew_HorizontalText and ew_VerticalText
        /// ids are not listed here, so only the indicator gadgets get this string rule for their
        /// variable.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        #region Text

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalTextIndicator",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalTextIndicator",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #region Oceanic
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalTextIndicator_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalTextIndicator_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #endregion Oceanic

        #endregion Text

        private static readonly ValidatorImplementation<IDialogItemWrapper> m_TextSetterGadgetDialogItemValidator
           = new ValidatorImplementation<IDialogItemWrapper>
           (
               EwMkGadgetProperties.VariableProperty,
               (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
               (
                   stTypePredicate: PropertyGridRulesValidationGadgetBase.StringGadgetTypePredicate,
                   typeDefinitionPredicate: PropertyGridRulesValidationGadgetBase.StringGadgetTypePredicate
               ),
               false
           );

        /// <summary>
        /// VariableProperty validator for ew_SchedulerBool alone, using BoolTpgGadgetTypePredicate
        /// from PropertyGridRulesValidationGadgetBase for both the ST type and the type definition.
        /// To extend it to another gadget, add a metadata attribute inside the region.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        #region Int/Bool

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SchedulerBool",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #endregion Int/Bool

        private static readonly ValidatorImplementation<IDialogItemWrapper> m_SchedulerBoolGadgetDialogItemValidator
           = new ValidatorImplementation<IDialogItemWrapper>
           (
               EwMkGadgetProperties.VariableProperty,
               (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
               (
                   stTypePredicate: PropertyGridRulesValidationGadgetBase.BoolTpgGadgetTypePredicate,
                   typeDefinitionPredicate: PropertyGridRulesValidationGadgetBase.BoolTpgGadgetTypePredicate
               ),
               false
           );

        /// <summary>
        /// VariableProperty validator for ew_SchedulerInt alone. IntTpgGadgetTypePredicate fills
        /// both predicate slots of the default link-dialog predicate, in the same way as the bool
        /// and real scheduler fields on either side.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        #region Int

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SchedulerInt",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #endregion Int

        private static readonly ValidatorImplementation<IDialogItemWrapper> m_SchedulerIntGadgetDialogItemValidator
           = new ValidatorImplementation<IDialogItemWrapper>
           (
               EwMkGadgetProperties.VariableProperty,
               (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
               (
                   stTypePredicate: PropertyGridRulesValidationGadgetBase.IntTpgGadgetTypePredicate,
                   typeDefinitionPredicate: PropertyGridRulesValidationGadgetBase.IntTpgGadgetTypePredicate
               ),
               false
           );

        /// <summary>
        /// VariableProperty validator for ew_SchedulerReal alone, using RealTpgGadgetTypePredicate.
        /// The same gadget id also appears in the minimum and maximum validator lists below. Those
        /// lists bind MinVariableProperty and MaxVariableProperty to the DINT test, so the
        /// scheduler's main variable and its limit variables are checked by different predicates.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        #region Real
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SchedulerReal",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #endregion Real
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_SchedulerRealGadgetDialogItemValidator
           = new ValidatorImplementation<IDialogItemWrapper>
           (
               EwMkGadgetProperties.VariableProperty,
               (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
               (
                   stTypePredicate: PropertyGridRulesValidationGadgetBase.RealTpgGadgetTypePredicate,
                   typeDefinitionPredicate: PropertyGridRulesValidationGadgetBase.RealTpgGadgetTypePredicate
               ),
               false
           );

        /// <summary>
        /// MinVariableProperty validator for the analog setters, temperature setters, gauges, bar
        /// graphs, ew_SchedulerReal, ew_InfoGraph and their listed _Oceanic variants. A variable
        /// picked for the minimum is checked with the DINT link-dialog predicate. The maximum
        /// validator below carries the same id list, so a gadget added here usually needs the
        /// matching attribute there as well.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        #region Analog Gadgets' min/max value variables
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalAnalogSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalAnalogSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SchedulerReal",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge18",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge12",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DynamicBarGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BipolarDynamicBarGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_InfoGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #region Oceanic
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter8_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter10_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter14_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge14_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge8_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DynamicBarGraph_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BipolarDynamicBarGraph_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalAnalogSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalAnalogSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge10_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #endregion Oceanic

        #endregion Analog Gadgets' min/max value variables
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_AnalogGadgets_MinValueProperty_DialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>
                (
                    EwMkGadgetProperties.MinVariableProperty,
                    (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
                        (
                            stTypePredicate: DIntTypePredicate,
                            typeDefinitionPredicate: DIntTypePredicate
                        ),
                    false
                );

        /// <summary>
        /// MaxVariableProperty counterpart of the minimum validator above, with the same gadget ids
        /// and the same DINT predicate pair. It has no enclosing named region, only the Oceanic
        /// one, but it is built and exported in the same way as the other fields.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalAnalogSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalAnalogSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_SchedulerReal",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge18",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge12",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DynamicBarGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BipolarDynamicBarGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_InfoGraph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #region Oceanic
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter8_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter10_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_TemperatureSetter14_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge14_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge8_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_DynamicBarGraph_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_BipolarDynamicBarGraph_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_VerticalAnalogSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_HorizontalAnalogSetter_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Gauge10_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]

        #endregion Oceanic
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_AnalogGadgets_MaxValueProperty_DialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>
                (
                    EwMkGadgetProperties.MaxVariableProperty,
                    (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
                        (
                            stTypePredicate: DIntTypePredicate,
                            typeDefinitionPredicate: DIntTypePredicate
                        ),
                    false
                );

        /// <summary>
        /// Format-string validator for ew_ValueBlock1 to ew_ValueBlock4 and their _Oceanic
        /// variants. It is registered in DefaultValidatorGroup rather than the link-dialog group
        /// and works on a plain string value. Unlike the link-dialog fields, it passes true as the
        /// last constructor argument. The lambda allows only '#' and '.', forbids '.' at either
        /// end, and caps the '#' count by gadget id.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]

        #region FormatProperty - ValueBlock

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock4",
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock3",
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock2",
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock1",
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]

        #region Oceanic
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock4_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock3_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock2_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]

        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_ValueBlock1_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]

        #endregion Oceanic

        #endregion FormatProperty - ValueBlock
        private static readonly ValidatorImplementation<string> m_Format_Validator
            = new ValidatorImplementation<string>
                (
                    EwMkGadgetProperties.FormatProperty,
                    (target, value) =>
                    {
                        // Counts '#' placeholders as the loop goes. The count is compared against
                        // the per-gadget limit only after the whole string has passed the
                        // character rules.
                        var cntr = 0;
                        // The type id is read from the target when the target is a GadgetBase. Any
                        // other target, or a null one, gives a null id, which later skips the
                        // count limit but still applies the character rules.
                        var id = (target as GadgetBase)?.TypeId;
                        // A null, empty or whitespace-only format returns OK without any checks. "
                        // " is accepted even though a space is not an allowed character.
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            // Walks the string once. The first failing character stops the walk
                            // with an error, so only the first problem is reported.
                            for (var i = 0; i < value.Length; ++i)
                            {
                                var ch = value[i];
                                // Any character other than '#' or '.' fails at once. Because this
                                // test runs before the end-of-string test, "x##" reports the
                                // invalid character 'x' rather than an end position.
                                if (ch != '#' && ch != '.')
                                {
                                    // The offending character is put into the message, so "#a"
                                    // reports 'a'.
                                    return ValidationResult.CreateError(SH.Format(GT._("Invalid character '{0}' in Format string."), ch));
                                }
                                // Index 0 and index Length-1 are the two ends. For "#." the dot at
                                // i=1 equals Length-1 and fails. A single "." fails at i=0, which
                                // is also the last index.
                                if ((i == 0 || i == (value.Length - 1)) && ch == '.')
                                {
                                    // Reached only for a dot at an end, since any other character
                                    // was already rejected above.
                                    return ValidationResult.CreateError(GT._("Character '.' is not allowed at the beginning and at the end of Format string."));
                                }
                                // Dots are not counted, so "##.##" yields cntr = 4, the same as
                                // "####".
                                if (ch == '#')
                                {
                                    // Incremented only after the character has passed both checks
                                    // above, so a string that errors out never reaches the limit
                                    // test.
                                    ++cntr;
                                }
                            }
                            // Without a usable type id the limit is not enforced, and a format
                            // that passes the character rules returns OK.
                            if(!string.IsNullOrWhiteSpace(id))
                            {
                                // Each ValueBlockN id, plain or _Oceanic, allows at most N '#'
                                // characters. For ew_ValueBlock3, "##.#" gives cntr 3, which is
                                // not greater than 3, and passes. "##.##" gives 4 and fails. An id
                                // not named here, such as any other gadget, has no limit applied.
                                if (     (id == "ew_ValueBlock4" && cntr > 4) 
                                    ||   (id == "ew_ValueBlock3" && cntr > 3)
                                    ||   (id == "ew_ValueBlock2" && cntr > 2)
                                    ||   (id == "ew_ValueBlock1" && cntr > 1)
                                    ||   (id == "ew_ValueBlock4_Oceanic" && cntr > 4) 
                                    ||   (id == "ew_ValueBlock3_Oceanic" && cntr > 3)
                                    ||   (id == "ew_ValueBlock2_Oceanic" && cntr > 2)
                                    ||   (id == "ew_ValueBlock1_Oceanic" && cntr > 1))
                                {
                                    // The same message is used for every ValueBlock size. It does
                                    // not state the allowed count, which depends on the gadget id
                                    // matched above.
                                    return ValidationResult.CreateError(GT._("Exceeded allowed digit placeholders '#' count."));
                                }
                            }
                        }
                        // Reached for a null or whitespace format, for a valid format within its
                        // limit, and for a valid format on a target with no id.
                        return ValidationResult.OK;
                    },
                    true
                );

        #region Graph Properties

        /// <summary>
        /// The first of six ew_Graph link-dialog validators, one for each data-series property:
        /// value, minimum and maximum for Data0 and Data1. Each field binds a single property, so
        /// every property of the graph needs its own exported field. This one checks
        /// Data0_ValueVariableProperty with the DINT predicate pair.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Graph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_GraphGadget_Data0_Value_DialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>
                (
                    EwMkGadgetProperties.Data0_ValueVariableProperty,
                    (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
                        (
                            stTypePredicate: DIntTypePredicate,
                            typeDefinitionPredicate: DIntTypePredicate
                        ),
                    false
                );

        /// <summary>
        /// ew_Graph validator for Data0_MinVariableProperty. Apart from the property it binds, it
        /// matches the Data0 value field, using the same DINT link-dialog predicate and the same
        /// false flag.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Graph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_GraphGadget_Data0_Min_DialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>
                (
                    EwMkGadgetProperties.Data0_MinVariableProperty,
                    (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
                        (
                            stTypePredicate: DIntTypePredicate,
                            typeDefinitionPredicate: DIntTypePredicate
                        ),
                    false
                );

        /// <summary>
        /// ew_Graph validator for Data0_MaxVariableProperty, completing the Data0 value, minimum
        /// and maximum trio. Like the rest of the trio, it requires a DINT variable.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Graph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_GraphGadget_Data0_Max_DialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>
                (
                    EwMkGadgetProperties.Data0_MaxVariableProperty,
                    (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
                        (
                            stTypePredicate: DIntTypePredicate,
                            typeDefinitionPredicate: DIntTypePredicate
                        ),
                    false
                );

        /// <summary>
        /// ew_Graph validator for Data1_ValueVariableProperty, the second data series. It repeats
        /// the Data0 pattern with the same DINT predicate pair.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Graph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_GraphGadget_Data1_Value_DialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>
                (
                    EwMkGadgetProperties.Data1_ValueVariableProperty,
                    (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
                        (
                            stTypePredicate: DIntTypePredicate,
                            typeDefinitionPredicate: DIntTypePredicate
                        ),
                    false
                );

        /// <summary>
        /// ew_Graph validator for Data1_MinVariableProperty. It is checked with the DINT
        /// predicates, like every other graph limit variable in this region.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Graph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_GraphGadget_Data1_Min_DialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>
                (
                    EwMkGadgetProperties.Data1_MinVariableProperty,
                    (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
                        (
                            stTypePredicate: DIntTypePredicate,
                            typeDefinitionPredicate: DIntTypePredicate
                        ),
                    false
                );

        /// <summary>
        /// ew_Graph validator for Data1_MaxVariableProperty, the last of the six graph fields. A
        /// further data series would need three more fields of this shape.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_Graph",
                "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_GraphGadget_Data1_Max_DialogItemValidator
            = new ValidatorImplementation<IDialogItemWrapper>
                (
                    EwMkGadgetProperties.Data1_MaxVariableProperty,
                    (Func<object, IDialogItemWrapper, ValidationResult>)HmiTemplateValidationHelpers.CreateDefaultLinkDialogPredicate
                        (
                            stTypePredicate: DIntTypePredicate,
                            typeDefinitionPredicate: DIntTypePredicate
                        ),
                    false
                );

        #endregion Graph Properties

        #region LinkButton - PageId validation

        /// <summary>
        /// Page-link validator for ew_LinkButton and ew_LinkButton_Oceanic in
        /// DefaultValidatorGroup, working on the Guid in PageIdProperty. It passes true as the last
        /// constructor argument, like the format validator. The lambda reports only warnings, never
        /// errors: a missing page and a page that is not visible each produce a warning.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_LinkButton",
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]

        #region Oceanic
        [PropertyValueValidatorMetadata(typeof(GadgetBase),
                "ew_LinkButton_Oceanic",
                "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]

        #endregion Oceanic
        private static readonly ValidatorImplementation<Guid> m_PageId_Validator =
            new ValidatorImplementation<Guid>
            (
                EwMkGadgetProperties.PageIdProperty,
                (target, value) =>
                {
                    // Guid.Empty is treated as no link and accepted before any page lookup, so an
                    // unset PageId never triggers the warnings below.
                    if (value == Guid.Empty)
                    {
                        // Accepted without touching the target's page or template chain.
                        return ValidationResult.OK;
                    }

                    // Each step of the null-conditional chain can end the lookup. If the target is
                    // not a GadgetBase, or if it has no parent page, no parent template or no
                    // EditorPages, page becomes null. Among the template's editor pages, the first
                    // one whose Id equals the value is taken, so with duplicate ids only the
                    // earliest page is checked for visibility.
                    var page = (target as GadgetBase)?.ParentPage?.ParentTemplate?.EditorPages?.Where(page => page.Id == value)?.FirstOrDefault();
                    // A null page covers both an id that no editor page carries and a broken
                    // parent chain above, and both cases get the same message.
                    if (page == null)
                    {
                        // Warning level, not an error. The Guid is inserted into the text so the
                        // user can see which id was not resolved.
                        return new ValidationResult(ValidationResult.Levels.Warning, SH.Format(GT._("Page Id '{0}' not found."), value));
                    }
                    // The page exists, but its Visible flag is false. This is checked only after
                    // the page has been found.
                    if (!page.Visible)
                    {
                        // Also a warning, naming the Guid of the hidden page.
                        return new ValidationResult(ValidationResult.Levels.Warning, SH.Format(GT._("Page Id '{0}' is not Visible."), value));
                    }
                    // The page was found and is visible.
                    return ValidationResult.OK;
                },
                true
            );
        #endregion LinkButton - PageId validation
    }
}
