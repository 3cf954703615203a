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
        /// The Name property default value generator for <see cref="VerticalText_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalText_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(
                GadgetProperties.NameProperty,
                GT._("Vertical Text - Oceanic"));

        /// <summary>
        /// The Width property default value generator for <see cref="VerticalText_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalText_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(
                GadgetProperties.WidthProperty, 1);

        /// <summary>
        /// The Height property default value generator for <see cref="VerticalText_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalText_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(
                GadgetProperties.HeightProperty, 18);

        /// <summary>
        /// The Text property default value generator for <see cref="VerticalText_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalText_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_TextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(
                (PropertyDefinitionBase<string>)GadgetProperties.TextProperty,
                    GT._("Vertical Text"));

        /// <summary>
        /// The FontSize property default value generator for <see cref="VerticalText_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalText_Oceanic", 10)]
        public static readonly ConstantDefaultPropertyValueGenerator<FontSize> VerticalText_FontSizeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<FontSize>(
                (PropertyDefinitionBase<FontSize>)EwMkGadgetProperties.FontSizeProperty,
                (FontSize)2);

        /// <summary>
        /// The BoldText property default value generator for <see cref="VerticalText_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalText_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_BoldTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(
                (PropertyDefinitionBase<bool>)GadgetProperties.BoldTextProperty,
                false);

        /// <summary>
        /// The ItalicText property default value generator for <see cref="VerticalText_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalText_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalText_ItalicTextDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<bool>(
                (PropertyDefinitionBase<bool>)GadgetProperties.ItalicTextProperty,
                false);

        /// <summary>
        /// The Color property default value generator for <see cref="VerticalText_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalText_Oceanic", 10)]
        public static readonly ConstantDefaultPropertyValueGenerator<Color> VerticalText_ColorDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<Color>(
                (PropertyDefinitionBase<Color>)EwMkGadgetProperties.ColorProperty,
                ColorsMK_Oceanic.White);
    }
}
