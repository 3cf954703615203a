namespace RALROVO.SharkPLC.IDE.Definitions.HmiGadgetModel.Oceanic
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
    using RALROVO.SharkPLC.IDE.HmiEditor.MK;
    using System.ComponentModel.Composition;
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// HmiPropertyDefaultValueGenerators used by the <see cref="IHmiGadgetDefinition">Gadgets</see> of the Oceanic system part.
    /// </summary>
    public partial class DefaultPropertyValueGenerators
    {
        /// <summary>
        /// The Name property default value generator for <see cref="PrimaryButton_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_PrimaryButton_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PrimaryButton_NameDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<string>(
                GadgetProperties.NameProperty,
                GT._("Primary Button - Oceanic"));

        /// <summary>
        /// The Width property default value generator for <see cref="PrimaryButton_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_PrimaryButton_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PrimaryButton_WidthDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(
                GadgetProperties.WidthProperty, 5);

        /// <summary>
        /// The Height property default value generator for <see cref="PrimaryButton_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_PrimaryButton_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PrimaryButton_HeightDefaultGenerator =
            new GridSizeDefaultPropertyValueGenerator(
                GadgetProperties.HeightProperty, 5);

        /// <summary>
        /// The ButtonType property default value generator for <see cref="PrimaryButton_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_PrimaryButton_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PrimaryButton_ButtonTypeDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<ButtonType>(
                (PropertyDefinitionBase<ButtonType>)EwMkGadgetProperties.ButtonTypeProperty,
                ButtonType.Icon);

        /// <summary>
        /// The IconId property default value generator for <see cref="PrimaryButton_Definition_Oceanic"/> gadgets.
        /// </summary>
        [Export(typeof(IHmiGadgetPropertyDefaultValueGenerator))]
        [HmiPropertyDefaultValueGeneratorExportAttribute("ew_PrimaryButton_Oceanic", 10)]
        public static readonly IHmiGadgetPropertyDefaultValueGenerator PrimaryButton_IconIdDefaultGenerator =
            new ConstantDefaultPropertyValueGenerator<uint>(
                (PropertyDefinitionBase<uint>)EwMkGadgetProperties.IconIdProperty,
                50);
    }
}
