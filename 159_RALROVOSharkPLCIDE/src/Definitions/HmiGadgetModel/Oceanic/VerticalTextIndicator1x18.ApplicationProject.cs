namespace RALROVO.SharkPLC.IDE.Definitions.HmiGadgetModel.Oceanic
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.HmiData.EmbeddedWizard.MK;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
    using RALROVO.SharkPLC.IDE.HmiEditor.MK;
    using System.ComponentModel.Composition;
    using System.Resources;
    using System.Windows.Media;

    /// <summary>
    /// HmiPropertyDefaultValueGenerators used by the <see cref="IHmiGadgetDefinition">Gadgets</see> of the Oceanic system part.
    /// </summary>
    public partial class DefaultPropertyValueGenerators
    {
        /// <summary>
        /// The Name property default value generator for <see cref="VerticalTextIndicator_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalTextIndicator_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalTextIndicator_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(
                GadgetProperties.NameProperty,
                GT._("Vertical Text Indicator - Oceanic"));

        /// <summary>
        /// The Width property default value generator for <see cref="VerticalTextIndicator_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalTextIndicator_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalTextIndicator_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(
                GadgetProperties.WidthProperty, 1);

        /// <summary>
        /// The Height property default value generator for <see cref="VerticalTextIndicator_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalTextIndicator_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalTextIndicator_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(
                GadgetProperties.HeightProperty, 18);

        /// <summary>
        /// The FontSize property default value generator for <see cref="VerticalTextIndicator_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalTextIndicator_Oceanic", 10)]
        public static readonly ConstantDefaultPropertyValueGenerator<FontSize> VerticalTextIndicator_FontSizeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<FontSize>(
                (PropertyDefinitionBase<FontSize>)EwMkGadgetProperties.FontSizeProperty,
                (FontSize)2);

        /// <summary>
        /// The BoldText property default value generator for <see cref="VerticalTextIndicator_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalTextIndicator_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalTextIndicator_BoldTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(
                (PropertyDefinitionBase<bool>)GadgetProperties.BoldTextProperty,
                false);

        /// <summary>
        /// The ItalicText property default value generator for <see cref="VerticalTextIndicator_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalTextIndicator_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalTextIndicator_ItalicTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(
                (PropertyDefinitionBase<bool>)GadgetProperties.ItalicTextProperty,
                false);

        /// <summary>
        /// The Color property default value generator for <see cref="VerticalTextIndicator_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalTextIndicator_Oceanic", 10)]
        public static readonly ConstantDefaultPropertyValueGenerator<Color> VerticalTextIndicator_ColorDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<Color>(
                (PropertyDefinitionBase<Color>)EwMkGadgetProperties.ColorProperty,
                ColorsMK_Oceanic.White);
    }
}
