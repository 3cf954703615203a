namespace RALROVO.SharkPLC.IDE.Definitions.HmiGadgetModel.Oceanic
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
    using RALROVO.SharkPLC.IDE.HmiEditor.MK;
    using System.ComponentModel.Composition;
    using System.Resources;

    /// <summary>
    /// HmiPropertyDefaultValueGenerators used by the <see cref="IHmiGadgetDefinition">Gadgets</see> of the Oceanic system part.
    /// </summary>
    public partial class DefaultPropertyValueGenerators
    {
        /// <summary>
        /// The Name property default value generator for <see cref="VerticalAnalogSetter_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalAnalogSetter_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalAnalogSetter_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(
                GadgetProperties.NameProperty,
                GT._("Vertical Analog Setter - Oceanic"));

        /// <summary>
        /// The Width property default value generator for <see cref="VerticalAnalogSetter_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalAnalogSetter_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalAnalogSetter_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(
                GadgetProperties.WidthProperty, 3);

        /// <summary>
        /// The Height property default value generator for <see cref="VerticalAnalogSetter_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_VerticalAnalogSetter_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator VerticalAnalogSetter_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(
                GadgetProperties.HeightProperty, 12);
    }
}
