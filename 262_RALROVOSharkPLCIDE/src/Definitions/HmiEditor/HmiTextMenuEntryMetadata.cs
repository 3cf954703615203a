using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Each field pairs one type with the same two property grid settings: it is shown under the
    /// "HMI" group and may be edited there. The fields are never read in this class; they are
    /// picked up through their ItemDefinition and Definition attributes, so renaming or reordering
    /// them changes nothing, but removing one drops that type from the property grid.
    /// </summary>
    public static class HmiTextMenuEntryMetadata
    {
        #region Property exporter metadata
        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextMenuEntryMetadata = MetadataDefinition.Create(
              definesType: typeof(HmiTextMenuEntry),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// The mirrored entry gets its own registration rather than inheriting the one for
        /// HmiTextMenuEntry, with the same group and editable flag, so it shows up in the property
        /// grid like any other entry.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiMirroredTextMenuEntryMetadata = MetadataDefinition.Create(
              definesType: typeof(HmiMirroredTextMenuEntry),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata1 = MetadataDefinition.Create(
              definesType: typeof(AlarmStatusGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Alarm point gadgets follow the same pattern as the numbered gadget fields; any new
        /// gadget type needs a field of this shape to be editable.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadataAlarmPoint = MetadataDefinition.Create(
              definesType: typeof(AlarmPointGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });
        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata2 = MetadataDefinition.Create(
              definesType: typeof(AnalogIndicatorGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata3 = MetadataDefinition.Create(
              definesType: typeof(AnalogSetterGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata4 = MetadataDefinition.Create(
              definesType: typeof(DigitalIndicatorGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata5 = MetadataDefinition.Create(
              definesType: typeof(DigitalSetterGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata6 = MetadataDefinition.Create(
              definesType: typeof(BoolTPGGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata7 = MetadataDefinition.Create(
              definesType: typeof(HmiTemplateGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata8 = MetadataDefinition.Create(
              definesType: typeof(IntTPGGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata9 = MetadataDefinition.Create(
              definesType: typeof(LoginGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata10 = MetadataDefinition.Create(
              definesType: typeof(RealTPGGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata11 = MetadataDefinition.Create(
              definesType: typeof(StaticTextGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata12 = MetadataDefinition.Create(
              definesType: typeof(SystemDateTimeIndicatorGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata13 = MetadataDefinition.Create(
              definesType: typeof(SystemDateTimeSetterGadget),
              attributes: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });
        #endregion
    }
}
