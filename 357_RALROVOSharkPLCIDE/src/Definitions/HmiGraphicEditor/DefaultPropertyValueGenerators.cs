namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows.Media;

    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.Compiler.Utilities;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    using RALROVO.SharkPLC.IDE.Definitions.View;

    using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

    /// <summary>
    /// Defines the Default Property Value Generators that are available for the HMI Graphic editor.
    /// </summary>
    internal partial class DefaultPropertyValueGenerators
    {
        #region Default gadget for style inheritance.

        #region Exported generators.

        /// <summary>
        /// Defines a generator which returns the name of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator NameGenerator =
            new DefaultPropertyValueFromStyleGenerator<string>(GadgetProperties.NameProperty, true);

        /// <summary>
        /// Defines a generator which returns the width of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator WidthGenerator =
            new DefaultPropertyValueFromStyleGenerator<int>(GadgetProperties.WidthProperty, true);

        /// <summary>
        /// Defines a generator which returns the height of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HeightGenerator =
            new DefaultPropertyValueFromStyleGenerator<int>(GadgetProperties.HeightProperty, true);
            
        /// <summary>
        /// Defines a generator which returns the min width of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinWidthGenerator =
            new DefaultPropertyValueFromStyleGenerator<int>(GadgetProperties.MinWidthProperty, true);

        /// <summary>
        /// Defines a generator which returns the min height of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinHeightGenerator =
            new DefaultPropertyValueFromStyleGenerator<int>(GadgetProperties.MinHeightProperty, true);

        /// <summary>
        /// Defines a generator which returns the background color of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BackgroundGenerator =
            new DefaultPropertyValueFromStyleGenerator<Color>(GadgetProperties.BackgroundProperty, true);

        /// <summary>
        /// Defines a generator which returns the background color of any digital boolean state indicators on the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalindicator", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator OptionsBackgroundColorGenerator =
            new DefaultPropertyValueFromStyleGenerator<Color>(GadgetProperties.OptionsBackgroundColorProperty, true);

        /// <summary>
        /// Defines a generator which returns the border color of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BorderColorGenerator =
            new DefaultPropertyValueFromStyleGenerator<Color>(GadgetProperties.BorderColorProperty, true);

        /// <summary>
        /// Defines a generator which returns the border thickness of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BorderThicknessGenerator =
            new DefaultPropertyValueFromStyleGenerator<int>(GadgetProperties.BorderThicknessProperty, true);

        /// <summary>
        /// Defines a generator which returns the corner radius of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator CornerRadiusGenerator =
            new DefaultPropertyValueFromStyleGenerator<int>(GadgetProperties.CornerRadiusProperty, true);

        /// <summary>
        /// Defines a generator which returns the font size of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FontSizeGenerator =
            new DefaultPropertyValueFromStyleGenerator<int>(GadgetProperties.FontSizeProperty, true);

        /// <summary>
        /// Defines a generator which returns the font family name of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FontFamilyGenerator =
            new DefaultPropertyValueFromStyleGenerator<string>(GadgetProperties.FontFamilyProperty, true);

        /// <summary>
        /// Defines a generator which returns the text bold setting of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BoldTextGenerator =
            new DefaultPropertyValueFromStyleGenerator<bool>(GadgetProperties.BoldTextProperty, true);

        /// <summary>
        /// Defines a generator which returns the text italic setting of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ItalicTextGenerator =
            new DefaultPropertyValueFromStyleGenerator<bool>(GadgetProperties.ItalicTextProperty, true);

        /// <summary>
        /// Defines a generator which returns the text color of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ForegroundGenerator =
            new DefaultPropertyValueFromStyleGenerator<Color>(GadgetProperties.ForegroundProperty, true);

        /// <summary>
        /// Defines a generator which returns the text property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator TextGenerator =
            new DefaultPropertyValueFromStyleGenerator<string>(GadgetProperties.TextProperty, true);

        /// <summary>
        /// Defines a generator which returns the vertical alignment property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalAlignmentGenerator =
            new DefaultPropertyValueFromStyleGenerator<System.Windows.VerticalAlignment>((GadgetProperties.VerticalAlignmentProperty), true);

        /// <summary>
        /// Defines a generator which returns the horizontal alignment property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator HorizontalAlignmentGenerator =
            new DefaultPropertyValueFromStyleGenerator<System.Windows.HorizontalAlignment>((GadgetProperties.HorizontalAlignmentProperty), true);

        /// <summary>
        /// Defines a generator which returns the image vertical alignment property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ImageVerticalAlignmentGenerator =
            new DefaultPropertyValueFromStyleGenerator<System.Windows.VerticalAlignment>((GadgetProperties.ImageVerticalAlignmentProperty), true);

        /// <summary>
        /// Defines a generator which returns the image horizontal alignment property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ImageHorizontalAlignmentGenerator =
            new DefaultPropertyValueFromStyleGenerator<System.Windows.HorizontalAlignment>((GadgetProperties.ImageHorizontalAlignmentProperty), true);

        /// <summary>
        /// Defines a generator which returns the source property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SourceGenerator =
            new DefaultPropertyValueFromStyleGenerator<ItemReference>(GadgetProperties.SourceProperty, true);

        /// <summary>
        /// Defines a generator which returns the stretch property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StretchGenerator =
            new DefaultPropertyValueFromStyleGenerator<GadgetImageStretch>((GadgetProperties.StretchProperty), true);

        /// <summary>
        /// GT._ runs once, when the static field is initialized, so this text is translated in the
        /// language active at that moment.
        /// </summary>
        private static string ConfirmAlarmAcknowledgeText = GT._("Are you sure that you want to Acknowledge Alarm?");

        /// <summary>
        /// This text is likewise translated once, at static initialization.
        /// </summary>
        private static string ConfirmAlarmResetText = GT._("Are you sure that you want to Reset Alarm?");

        /// <summary>
        /// Defines a generator which returns the confirm alarm acknowledge property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ConfirmAlarmAcknowledgeGenerator =
            new DefaultPropertyValueFromStyleGenerator<string>((GadgetProperties.ConfirmAlarmAcknowledgeProperty), true);

        /// <summary>
        /// Defines a generator which returns the confirm alarm reset property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ConfirmAlarmResetGenerator =
            new DefaultPropertyValueFromStyleGenerator<string>((GadgetProperties.ConfirmAlarmResetProperty), true);

        /// <summary>
        /// Defines a generator which returns the Unit property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UnitGenerator =
            new DefaultPropertyValueFromStyleGenerator<string>((GadgetProperties.UnitProperty), true);

        /// <summary>
        /// Defines a generator which returns the Format property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeIndicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeSetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormatGenerator =
            new DefaultPropertyValueFromStyleGenerator<string>((GadgetProperties.FormatProperty), true);

        /// <summary>
        /// Defines a generator which returns the Automated Spaces property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("valueindicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeIndicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeSetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AutomatedSpacesGenerator =
            new DefaultPropertyValueFromStyleGenerator<bool>((GadgetProperties.AutomatedSpacesProperty), true);

        /// <summary>
        /// Defines a generator which returns the Value Visible property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgbool", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgint", 100)]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueVisibleGenerator =
            new DefaultPropertyValueFromStyleGenerator<bool>((GadgetProperties.ValueVisibleProperty), true);

        /// <summary>
        /// Defines a generator which returns the decrease button source property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DecreaseButtonSourceGenerator =
            new DefaultPropertyValueFromStyleGenerator<ItemReference>((GadgetProperties.DecreaseButtonSourceProperty), true);

        /// <summary>
        /// Defines a generator which returns the decrease button stretch property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DecreaseButtonStretchGenerator =
            new DefaultPropertyValueFromStyleGenerator<GadgetImageStretch>((GadgetProperties.DecreaseButtonStretchProperty), true);

        /// <summary>
        /// Defines a generator which returns the Increase Button Source property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IncreaseButtonSourceGenerator =
            new DefaultPropertyValueFromStyleGenerator<ItemReference>((GadgetProperties.IncreaseButtonSourceProperty), true);

        /// <summary>
        /// Defines a generator which returns the Increase Button Stretch property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IncreaseButtonStretchGenerator =
            new DefaultPropertyValueFromStyleGenerator<GadgetImageStretch>((GadgetProperties.IncreaseButtonStretchProperty), true);

        /// <summary>
        /// Defines a generator which returns the Min Value property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinValueGenerator =
            new DefaultPropertyValueFromStyleGenerator<double?>((GadgetProperties.MinValueProperty), true);

        /// <summary>
        /// Defines a generator which returns the Max Value property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxValueGenerator =
            new DefaultPropertyValueFromStyleGenerator<double?>((GadgetProperties.MaxValueProperty), true);

        /// <summary>
        /// Defines a generator which returns the Step Value property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StepValueGenerator =
            new DefaultPropertyValueFromStyleGenerator<double?>((GadgetProperties.StepValueProperty), true);

        /// <summary>
        /// Defines a generator which returns the States Mapping property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalindicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsettercombobox", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator =
            new DefaultPropertyValueFromStyleGenerator<HmiGraphicStateMappings>((GadgetProperties.StatesMappingProperty), true);

        /// <summary>
        /// Defines a generator which returns the Alarm States Mapping property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator AlarmStatesMappingGenerator =
            new DefaultPropertyValueFromStyleGenerator<HmiGraphicStateMappings>((GadgetProperties.AlarmStatesMappingProperty), true);

        /// <summary>
        /// Defines a generator which returns the tpgInt States Mapping property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgint", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator IntTpgStatesMappingGenerator =
            new DefaultPropertyValueFromStyleGenerator<HmiGraphicIntTPGStateMappings>((GadgetProperties.IntTpgStatesMappingProperty), true);
        
        /// <summary>
        /// Defines a generator which returns the tpgBool States Mapping property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgbool", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator BoolTpgStatesMappingGenerator =
            new DefaultPropertyValueFromStyleGenerator<HmiGraphicBoolTPGStateMappings>((GadgetProperties.BoolTpgStatesMappingProperty), true);

        /// <summary>
        /// Defines a generator which returns the Use Target Device RTC property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeIndicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("dateTimeSetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator UseTargetDeviceRTCGenerator =
            new DefaultPropertyValueFromStyleGenerator<bool>((GadgetProperties.UseTargetDeviceRTCProperty), true);

        /// <summary>
        /// Defines a generator which returns the Chart Legend property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("chart", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ChartLegendGenerator =
            new DefaultPropertyValueFromStyleGenerator<ChartLegendSettings>((GadgetProperties.ChartLegendProperty), true);

        /// <summary>
        /// Defines a generator which returns the Chart Type property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("chart", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ChartTypeGenerator =
            new DefaultPropertyValueFromStyleGenerator<ChartTypes>((GadgetProperties.ChartTypeProperty), true);

        /// <summary>
        /// Defines a generator which returns the Duration property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("chart", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DurationGenerator =
            new DefaultPropertyValueFromStyleGenerator<TimeSpan>((GadgetProperties.DurationProperty), true);

        /// <summary>
        /// Defines a generator which returns the Sample Rate property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("chart", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator SampleRateGenerator =
            new DefaultPropertyValueFromStyleGenerator<TimeSpan>((GadgetProperties.SampleRateProperty), true);

        /// <summary>
        /// Defines a generator which returns the name of a gadget grouping.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("gadgetGrouping", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator NameGenerator_GadgetGrouping =
            new ConstantDefaultPropertyValueGenerator<string>(GadgetProperties.NameProperty, "Grouping");
        #endregion

        #endregion

        #region Default gadget for alarm gadgets.

        /// <summary>
        /// Defines the default variable for the AlrStatus tag path.
        /// </summary>
        public static readonly IIdentifier AlarmStatusVariablePath = CasePreservingIdentifier.Create("AlrStatus");

        /// <summary>
        /// Defines the default variable for the MkoAckSw.In tag path.
        /// </summary>
        public static readonly IIdentifier AlarmAcknowledgeVariablePath = CasePreservingCompoundIdentifier.Create(new[] { "MkoAckSw", "In" }, false);

        /// <summary>
        /// Defines the default variable for the MkoRstSw.In tag path.
        /// </summary>
        public static readonly IIdentifier AlarmResetVariablePath = CasePreservingCompoundIdentifier.Create(new[] { "MkoRstSw", "In" }, false);

        /// <summary>
        /// Defines a generator which returns the default Alarm Status Variable property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator AlarmStatusVariableGenerator = new RelativeLinkFromLinkedVariableDefaultValueGenerator(GadgetProperties.VariableProperty, GadgetProperties.AlarmStatusVariableProperty, AlarmStatusVariablePath);

        /// <summary>
        /// Defines a generator which returns the default Acknowledge Variable property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator AcknowledgeVariableGenerator = new RelativeLinkFromLinkedVariableDefaultValueGenerator(GadgetProperties.VariableProperty, GadgetProperties.AcknowledgeVariableProperty, AlarmAcknowledgeVariablePath);

        /// <summary>
        /// Defines a generator which returns the default Reset Variable property of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("alarm", 100)]
        public static IHmiGadgetPropertyDefaultValueGenerator ResetVariableGenerator = new RelativeLinkFromLinkedVariableDefaultValueGenerator(GadgetProperties.VariableProperty, GadgetProperties.ResetVariableProperty, AlarmResetVariablePath);
        #endregion

        #region Linked properties with default generated values.

        /// <summary>
        /// Defines a generator which returns the Formatting String property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("valueindicator", 110)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormattingStringGenerator =
            new LinkedPropertyDefaultValueGenerator<string>(
                GadgetProperties.VariableProperty,
                GadgetProperties.FormatProperty,
                HmiTemporaryProperties.DefaultFormattingString,
                "RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid");

        /// <summary>
        /// Defines a generator which returns the Formatting String property for a string text variable.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 120)]
        [HmiPropertyDefaultValueGeneratorExport("valueindicator", 120)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormattingStringGenerator_StringType =
            new LinkedVariableCustomPropertyValueGenerator<string>(
                GadgetProperties.VariableProperty,
                GadgetProperties.FormatProperty,
                GetDefaultFormattingString_StringType,
                HmiInheritance.InheritedValue);

        /// <summary>
        /// This constant "##.#" is registered at 100 for the same three gadget keys where
        /// FormattingStringGenerator is registered at 110 and takes its value from the linked
        /// variable.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 100)]
        [HmiPropertyDefaultValueGeneratorExport("valueindicator", 100)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 100)]
        /// <summary>
        /// Defines a generator which returns the Formatting String property generator for fallback behaviour on non [DateTime]/[STRING] types.
        /// </summary>
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormattingStringGenerator_NumericalFallback =
            new ConstantDefaultPropertyValueGenerator<string>(GadgetProperties.FormatProperty, "##.#");

        /// <summary>
        /// Defines a generator which returns the Formatting String property generator for text input fallback behaviour on non [DateTime]/[STRING] types.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator FormattingStringGenerator_TextFallback =
            new ConstantDefaultPropertyValueGenerator<string>(GadgetProperties.FormatProperty, @"#");

        /// <summary>
        /// Defines a generator which returns the unit property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("valueindicator", 110)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 110)]
        [HmiPropertyDefaultValueGeneratorExport("textSetter", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator DefaultUnitGenerator =
            new LinkedPropertyDefaultValueGenerator<string>(
                GadgetProperties.VariableProperty,
                GadgetProperties.UnitProperty,
                PropertyGridRulesTemporaryProperties.Unit,
                null);

        /// <summary>
        /// Defines a generator which returns the Step property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StepGenerator =
            new LinkedVariableCustomPropertyValueGenerator<double?>(
                GadgetProperties.VariableProperty,
                GadgetProperties.StepValueProperty,
                GetDefaultStep,
                HmiInheritance.InheritedValue);

        /// <summary>
        /// Defines a generator which returns the Min property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MinGenerator =
            new LinkedVariableCustomPropertyValueGenerator<double?>(
                GadgetProperties.VariableProperty,
                GadgetProperties.MinValueProperty,
                GetDefaultMin,
                HmiInheritance.InheritedValue);

        /// <summary>
        /// Defines a generator which returns the Max property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 105)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 105)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxGenerator =
            new LinkedVariableCustomPropertyValueGenerator<double?>(
                GadgetProperties.VariableProperty,
                GadgetProperties.MaxValueProperty,
                GetDefaultMax,
                HmiInheritance.InheritedValue);

        /// <summary>
        /// Defines a generator which returns the Max property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("analogsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("tpgreal", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator MaxGenerator_Inherited =
            new LinkedVariableCustomPropertyValueGenerator<double?>(
                GadgetProperties.VariableProperty,
                GadgetProperties.MaxValueProperty,
                GetDefaultMaxInherited,
                HmiInheritance.InheritedValue);

        /// <summary>
        /// Defines a generator which returns the States Mapping property of an tpgInt variable.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgint", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_IntTPG =
            new LinkedVariableCustomPropertyValueGenerator<HmiGraphicIntTPGStateMappings>(
                GadgetProperties.VariableProperty,
                GadgetProperties.IntTpgStatesMappingProperty,
                GetDefaultIntTpgStates,
                HmiInheritance.InheritedValue);

        /// <summary>
        /// Defines a generator which returns the States Mapping property of an tpgBool variable.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("tpgbool", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_BoolTPG =
            new LinkedVariableCustomPropertyValueGenerator<HmiGraphicBoolTPGStateMappings>(
                GadgetProperties.VariableProperty,
                GadgetProperties.BoolTpgStatesMappingProperty,
                GetDefaultBoolTpgStates,
                HmiInheritance.InheritedValue);

        /// <summary>
        /// Defines a generator which returns the States Mapping property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalindicator", 99)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetter", 99)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsettercombobox", 99)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_Default =
            new LinkedVariableCustomPropertyValueGenerator<HmiGraphicStateMappings>(
                GadgetProperties.VariableProperty,
                GadgetProperties.StatesMappingProperty,
                GetDefaultStatesMapping,
                HmiInheritance.InheritedValue);

        /// <summary>
        /// Defines a generator which returns the States Mapping property.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalindicator", 110)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetter", 110)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsettercombobox", 110)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_Inherited =
            new LinkedVariableCustomPropertyValueGenerator<HmiGraphicStateMappings>(
                GadgetProperties.VariableProperty,
                GadgetProperties.StatesMappingProperty,
                GetInheritedStatesMapping,
                HmiInheritance.InheritedValue);

        /// <summary>
        /// Defines a generator which returns the States Mapping property of an Enumerated variable.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport("digitalindicator", 120)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsetter", 120)]
        [HmiPropertyDefaultValueGeneratorExport("digitalsettercombobox", 120)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator StatesMappingGenerator_EnumeratedType =
            new LinkedVariableCustomPropertyValueGenerator<HmiGraphicStateMappings>(
                GadgetProperties.VariableProperty,
                GadgetProperties.StatesMappingProperty,
                GetDefaultStatesMapping_EnumeratedType,
                HmiInheritance.InheritedValue);

        #endregion

        #region Custom default generators.

        /// <summary>
        /// Defines a generator which returns the style value of the gadget.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExport(typeof(GadgetBase), 100)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator GadgetStyle =
            new LinkedVariableCustomPropertyValueGenerator<ItemReference>(
                GadgetProperties.VariableProperty,
                GadgetProperties.GadgetStylesProperty,
                GetDefaultGadgetStyle,
                HmiInheritance.InheritedValue);

        /// <summary>
        /// Returns the value that should be generated for the Gadget Style property.
        /// </summary>
        /// <param name="arg">The object that should be used as a base for generating the property value.</param>
        /// <returns>The value that can be used as the default value for the gadget style property or null.</returns>
        private static Tuple<ItemReference, bool> GetDefaultGadgetStyle(object arg)
        {
            // Arguments that are not gadgets produce no style.
            var component = arg as GadgetBase;
            if (component != null)
            {
                // A gadget that is not yet placed on a page has no ParentPage, so it gets no style
                // default.
                var page = component.ParentPage;
                if (page != null)
                {
                    // The gadget inherits the style reference stored on its parent page. A null
                    // page value is still wrapped in a tuple rather than returned as a null
                    // result.
                    return Tuple.Create((ItemReference)GraphicEditorPageProperties.GadgetStylesProperty.Get(page), true);
                }
            }

            // Null here means that no default could be derived, as opposed to a derived default
            // whose value happens to be null.
            return null;
        }

        /// <summary>
        /// Returns the value that should be generated for the States Mapping property.
        /// </summary>
        /// <param name="obj">The object that should be used as a base for generating the property value.</param>
        /// <param name="variable">The object that should be used as a base for generating the property value.</param>
        /// <returns>The value that can be used as the default value for the states mapping property or null.</returns>
        private static Tuple<HmiGraphicStateMappings, bool> GetDefaultStatesMapping(object obj, object variable)
        {
            // The shared Default instance is cloned, so the text formatting copied below never
            // alters the static default. Removing Clone would leak one gadget's formatting into
            // every later gadget.
            var mapping = HmiGraphicStateMappings.Default.Clone() as HmiGraphicStateMappings;

            var component = obj as GadgetBase;
            if (component != null)
            {
                // The text formatting is copied onto the mapping only when obj really is a
                // GadgetBase. For any other object, the cloned default is returned unchanged.
                HmiGraphicStateMappings.CopyTextFormatting(component, mapping);
            }

            // This method never returns null, whether or not the variable is null. At priority 99
            // it is therefore the fallback below the inherited (110) and enumerated (120) states
            // mapping generators.
            return Tuple.Create(mapping, true);
        }

        /// <summary>
        /// The states of the enumerated type of the gadget's linked variable (as the text editor's
        /// generator makes them), formatted as the gadget's text; null for a link of another type.
        /// </summary>
        private static Tuple<HmiGraphicStateMappings, bool> GetDefaultStatesMapping_EnumeratedType(object obj, object variable)
        {
            if (!(variable is IHmiLinkBase link) || !link.TryGetVariableType(out var type) || !(type is EnumeratedType enumeratedType))
                return null;

            var mapping = new HmiGraphicStateMappings(LibraryModel.StateMappings.CreateFromEnumeratedType(enumeratedType));
            if (obj is GadgetBase component)
                HmiGraphicStateMappings.CopyTextFormatting(component, mapping);
            return Tuple.Create(mapping, true);
        }

        /// <summary>
        /// Returns the value that should be generated for the States Mapping property.
        /// </summary>
        /// <param name="obj">The object that should be used as a base for generating the property value.</param>
        /// <param name="variable">The object that should be used as a base for generating the property value.</param>
        /// <returns>The value that can be used as the default value for the states mapping property or null.</returns>
        private static Tuple<HmiGraphicStateMappings, bool> GetInheritedStatesMapping(object obj, object variable)
        {
            // A gadget without a linked variable produces no inherited mapping.
            if (variable != null)
            {
                // If the variable has no DefaultStatesMapping, this method returns null instead of
                // a mapping. Any other states mapping generator registered for the gadget is then
                // left to supply the value.
                var defaultStatesMapping = HmiTemporaryProperties.DefaultStatesMapping.Get(variable);
                if (defaultStatesMapping != null)
                {
                    // Only Text and Value are taken from each inherited entry. Every other field
                    // is fixed here: the font is "Open Sans" at size 12 with the flags shown,
                    // until CopyTextFormatting below overwrites the formatting from the gadget.
                    var mapping = new HmiGraphicStateMappings(defaultStatesMapping.Select(mapping1 => new HmiGraphicStateMapping(mapping1.Text, mapping1.Value, null, "Open Sans", 12, false, false, true, true, null, null)));

                    var component = obj as GadgetBase;
                    if (component != null)
                    {
                        HmiGraphicStateMappings.CopyTextFormatting(component, mapping);
                    }

                    return Tuple.Create(mapping, true);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the value that should be generated for the States Mapping property.
        /// </summary>
        /// <param name="obj">The object that should be used as a base for generating the property value.</param>
        /// <param name="variable">The object that should be used as a base for generating the property value.</param>
        /// <returns>The value that can be used as the default value for the states mapping property or null.</returns>
        private static Tuple<HmiGraphicBoolTPGStateMappings, bool> GetDefaultBoolTpgStates(object obj, object variable)
        {
            // A mapping built from the variable is preferred. The cloned image-free default is
            // used only when CreateFromTPG returns null.
            var mapping =
                HmiGraphicBoolTPGStateMappings.CreateFromTPG(variable) ??
                HmiGraphicBoolTPGStateMappings.DefaultWithoutImages.Clone() as HmiGraphicBoolTPGStateMappings;

            // The mapping can still be null here if the Clone result is not a
            // HmiGraphicBoolTPGStateMappings, because the as cast then yields null.
            if (mapping != null)
            {
                var component = obj as GadgetBase;
                if (component != null)
                {
                    // The bool mapping is passed to HmiGraphicStateMappings.CopyTextFormatting, so
                    // the gadget's text formatting is applied to it in the same way as to the
                    // digital states mappings.
                    HmiGraphicStateMappings.CopyTextFormatting(component, mapping);
                }

                return Tuple.Create(mapping, true);
            }

            return null;
        }

        /// <summary>
        /// Returns the value that should be generated for the States Mapping property.
        /// </summary>
        /// <param name="obj">The object that should be used as a base for generating the property value.</param>
        /// <param name="variable">The object that should be used as a base for generating the property value.</param>
        /// <returns>The value that can be used as the default value for the states mapping property or null.</returns>
        private static Tuple<HmiGraphicIntTPGStateMappings, bool> GetDefaultIntTpgStates(object obj, object variable)
        {
            // This follows the same order as the bool version: a mapping built from the variable
            // first, then a clone of the shared image-free default, so the static instance is
            // never modified.
            var mapping =
                HmiGraphicIntTPGStateMappings.CreateFromTPG(variable) ??
                HmiGraphicIntTPGStateMappings.DefaultWithoutImages.Clone() as HmiGraphicIntTPGStateMappings;

            // As in the bool version, a failed as cast leaves the mapping null, and the method
            // then returns null.
            if (mapping != null)
            {
                var component = obj as GadgetBase;
                if (component != null)
                {
                    // The int mapping receives the gadget's text formatting through the same
                    // shared helper.
                    HmiGraphicStateMappings.CopyTextFormatting(component, mapping);
                }

                return Tuple.Create(mapping, true);
            }

            return null;
        }

        /// <summary>
        /// Returns the value that should be generated for the Step property.
        /// </summary>
        /// <param name="gadget">The object that should be used as a base for generating the property value.</param>
        /// <param name="variable">The object that should be used as a base for generating the property value.</param>
        /// <returns>The value that can be used as the default value for the property or null.</returns>
        private static Tuple<double?, bool> GetDefaultStep(object gadget, object variable)
        {
            // Step, min and max are all derived from the linked variable, so without one these
            // generators return null.
            if (variable == null)
            {
                return null;
            }

            // The true argument is passed to every GetVariableType call in this class, so all the
            // type checks see the type resolved the same way.
            Type variableType = variable.GetVariableType(true);
            // Only real types produce a step. Integer, bool and other variables fall through to
            // null, so no step value is generated for them here.
            if (variableType.IsRealVariableType())
            {
                // The raw Step metadata is read first and then clamped, so a value outside the
                // type's range never reaches the gadget.
                var step = CommonMetadataProperties.StepProperty.Get(variable);

                // Ensure valid range. This is most important for the minimum value being greater or 
                // equal to the biggest negative single float - which is not the same value as
                // C# provides for the float.MinValue (biggest negative single float is indeed
                // a very big value but not as big as the smallest (biggest negative) value used in
                // XIP) which lead to conversion errors otherwise.
                var realTypeRange = variableType.GetRealVariableTypeRange();
                // The step is clamped into the real type's range: the inner Math.Min caps it at
                // the upper bound (Item2), then Math.Max lifts it to the lower bound (Item1). For
                // a range of (-10, 10), a step of 25 becomes 10, a step of -40 becomes -10, and a
                // step of 0.5 stays 0.5.
                return new Tuple<double?, bool>(Math.Max(Math.Min(realTypeRange.Item2, step), realTypeRange.Item1), true);
            }

            return null;
        }

        /// <summary>
        /// Returns the value that should be generated for the Min property.
        /// </summary>
        /// <param name="gadget">The object that should be used as a base for generating the property value.</param>
        /// <param name="variable">The object that should be used as a base for generating the property value.</param>
        /// <returns>The value that can be used as the default value for the property or null.</returns>
        private static Tuple<double?, bool> GetDefaultMin(object gadget, object variable)
        {
            // A gadget without a linked variable gets no generated Min.
            if (variable == null)
            {
                return null;
            }

            // The type is resolved here so the range used for the clamp matches the variable's own
            // real type.
            Type variableType = variable.GetVariableType(true);
            if (variableType.IsRealVariableType())
            {
                // The raw Min metadata may lie outside the real type's range, and it is clamped
                // below.
                var min = CommonMetadataProperties.MinProperty.Get(variable);

                // Ensure valid range. This is most important for the minimum value being greater or 
                // equal to the biggest negative single float - which is not the same value as
                // C# provides for the float.MinValue (biggest negative single float is indeed
                // a very big value but not as big as the smallest (biggest negative) value used in
                // XIP) which lead to conversion errors otherwise.
                var realTypeRange = variableType.GetRealVariableTypeRange();
                // Same clamp as for the step, applied to the variable's Min metadata. The lower
                // bound comes from GetRealVariableTypeRange rather than float.MinValue, so a min
                // of minus infinity, or anything below Item1, is raised to Item1.
                return new Tuple<double?, bool>(Math.Max(Math.Min(realTypeRange.Item2, min), realTypeRange.Item1), true);
            }

            return null;
        }

        /// <summary>
        /// Returns the value that should be generated for the format property.
        /// </summary>
        /// <param name="gagdet">The object that should be used as a base for generating the property value.</param>
        /// <param name="variable">The object that should be used as a base for generating the property value.</param>
        /// <returns>The value that can be used as the default value for the property or null.</returns>
        private static Tuple<string, bool> GetDefaultFormattingString_StringType(object gagdet, object variable)
        {
            // Null is returned for any non-string variable, so another format generator has to
            // supply the value. For these gadget keys, FormattingStringGenerator is registered at
            // 110, FormattingStringGenerator_NumericalFallback at 100, and
            // FormattingStringGenerator_TextFallback at 100.
            if (variable == null || !(variable.GetVariableType(true) is StringType)) 
            {
                return null;
            }

            // String variables get "#", which is the same text as the textSetter constant
            // fallback.
            return Tuple.Create("#", true);
        }

        /// <summary>
        /// Returns the value that should be generated for the Max property.
        /// </summary>
        /// <param name="gadget">The object that should be used as a base for generating the property value.</param>
        /// <param name="variable">The object that should be used as a base for generating the property value.</param>
        /// <returns>The value that can be used as the default value for the property or null.</returns>
        private static Tuple<double?, bool> GetDefaultMax(object gadget, object variable)
        {
            // A gadget without a linked variable gets no generated Max.
            if (variable == null)
            {
                return null;
            }

            // The variable's type is resolved once and reused for both the integer/bool test and
            // the real test.
            Type variableType = variable.GetVariableType(true);
            if (variableType.IsIntegerVariableType() || 
                variableType.IsBoolVariableType())
            {
                // Integer and bool variables share one branch and take their bound from the
                // integer range. The default is capped at 100. A type whose upper bound is 1
                // yields 1, and a type whose upper bound is 255 yields 100.
                return new Tuple<double?, bool>(Math.Min(variableType.GetIntegerVariableTypeRange().Item2, 100), true);
            }
            else if (variableType.IsRealVariableType())
            {
                // Real variables get the same cap of 100, taken from the real range, so any real
                // type with an upper bound above 100 yields exactly 100. This generator is
                // registered at 105 and reads no variable metadata. GetDefaultMaxInherited,
                // registered at 110, reads the variable's Max instead.
                return new Tuple<double?, bool>(Math.Min(variableType.GetRealVariableTypeRange().Item2, 100), true);
            }

            return null;
        }

        /// <summary>
        /// Returns the value that should be generated for the Max property.
        /// </summary>
        /// <param name="gadget">The object that should be used as a base for generating the property value.</param>
        /// <param name="variable">The object that should be used as a base for generating the property value.</param>
        /// <returns>The value that can be used as the default value for the property or null.</returns>
        private static Tuple<double?, bool> GetDefaultMaxInherited(object gadget, object variable)
        {
            // A gadget without a linked variable gets no inherited Max.
            if (variable == null)
            {
                return null;
            }

            Type variableType = variable.GetVariableType(true);
            // Only real variables inherit a Max here. For integer and bool variables, this method
            // returns null.
            if (variableType.IsRealVariableType())
            {
                // The variable's Max metadata is read here, and the upper bound of the type is
                // applied to it on the next line.
                var max = CommonMetadataProperties.MaxProperty.Get(variable);
                // Only the upper bound is applied here, unlike the step and min generators, which
                // clamp on both sides. For an upper bound of 1000, a Max metadata of 5000 becomes
                // 1000, while a max below the type's lower bound is passed through unchanged.
                return new Tuple<double?, bool>(Math.Min(variableType.GetRealVariableTypeRange().Item2, max), true);
            }

            return null;
        }

        #endregion
    }
}
