namespace RALROVO.SharkPLC.IDE.Definitions.HmiGadgetModel.Oceanic
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
    using RALROVO.SharkPLC.IDE.HmiEditor.MK;
    using System.ComponentModel.Composition;
    using System.Resources;

    /// <summary>
    /// HmiPropertyDefaultValueGenerators used by the <see cref="IHmiGadgetDefinition">Gadgets</see> of the Oceanic system part.
    /// </summary>
    public partial class DefaultPropertyValueGenerators
    {
        /// <summary>
        /// The Name property default value generator for <see cref="ValueBlock3_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_ValueBlock3_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock3_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(
                GadgetProperties.NameProperty,
                GT._("Value Block 3 - Oceanic"));

        /// <summary>
        /// The Width property default value generator for <see cref="ValueBlock3_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_ValueBlock3_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock3_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(
                GadgetProperties.WidthProperty, 7);

        /// <summary>
        /// The Height property default value generator for <see cref="ValueBlock3_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_ValueBlock3_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock3_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(
                GadgetProperties.HeightProperty, 2);

        /// <summary>
        /// The Format property default value generator for <see cref="ValueBlock3_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_ValueBlock3_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator ValueBlock3_FormatDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(
                (PropertyDefinitionBase<string>)EwMkGadgetProperties.FormatProperty,
                "###");
    }
}
