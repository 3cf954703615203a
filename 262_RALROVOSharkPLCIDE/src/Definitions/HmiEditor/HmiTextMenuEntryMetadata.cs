/*
 * Registers property-grid metadata for HmiTextMenuEntry, its mirrored subtype and a set of gadget
 * types, placing each in a localized HMI group and marking it editable there. Every entry is a
 * private static readonly field built by MetadataDefinition.Create from a target type and a
 * subitems array. Nothing in this class reads the fields; they are marked by the ItemDefinition
 * and Definition(typeof(Type)) attributes instead. All blocks share the same two settings and
 * differ only in their target type.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Holds only field initializers, which C# runs in textual order when the type is initialized.
    /// There are no methods, so supporting another type means adding one more attributed field with
    /// its own name and target.
    /// </summary>
    public static class HmiTextMenuEntryMetadata
    {
        #region Property exporter metadata
        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextMenuEntryMetadata = MetadataDefinition.Create(
              target: typeof(HmiTextMenuEntry),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// HmiMirroredTextMenuEntry gets an entry of its own, with the same settings as the one for
        /// its base type HmiTextMenuEntry. The EditableInPropertyGrid value here is set
        /// independently of that class's IsLocked and CanAddChildren overrides, which stay true and
        /// false.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiMirroredTextMenuEntryMetadata = MetadataDefinition.Create(
              target: typeof(HmiMirroredTextMenuEntry),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata1 = MetadataDefinition.Create(
              target: typeof(AlarmStatusGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Each subitems array alternates key and value: PropertyGridGroupName followed by the
        /// group title passed through GT._, then EditableInPropertyGrid followed by true. When
        /// adding a setting, put its key directly before its value. Field names carry no meaning of
        /// their own, as the mix of numbered and descriptive names shows; entries differ only in
        /// their target type.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadataAlarmPoint = MetadataDefinition.Create(
              target: typeof(AlarmPointGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });
        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata2 = MetadataDefinition.Create(
              target: typeof(AnalogIndicatorGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata3 = MetadataDefinition.Create(
              target: typeof(AnalogSetterGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata4 = MetadataDefinition.Create(
              target: typeof(DigitalIndicatorGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata5 = MetadataDefinition.Create(
              target: typeof(DigitalSetterGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata6 = MetadataDefinition.Create(
              target: typeof(BoolTPGGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata7 = MetadataDefinition.Create(
              target: typeof(HmiTemplateGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata8 = MetadataDefinition.Create(
              target: typeof(IntTPGGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata9 = MetadataDefinition.Create(
              target: typeof(LoginGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata10 = MetadataDefinition.Create(
              target: typeof(RealTPGGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata11 = MetadataDefinition.Create(
              target: typeof(StaticTextGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata12 = MetadataDefinition.Create(
              target: typeof(SystemDateTimeIndicatorGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });

        /// <summary>
        /// Gadgets HMI
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_HmiTextGadgetMetadata13 = MetadataDefinition.Create(
              target: typeof(SystemDateTimeSetterGadget),
              subitems: new object[]
              {
                    MetadataProperties.PropertyGridGroupName, GT._("HMI"),
                    MetadataProperties.EditableInPropertyGrid, true,
              });
        #endregion
    }
}
