/*
 * Registers display metadata for the data point properties and two group parameters, one private
 * static MetadataDefinition per property. Each field pairs a property definition with alternating
 * metadata keys and values passed to MetadataDefinition.Create, such as display name, hint, grid
 * order, grouping and export or prototype flags. The fields are never read inside this class; the
 * ItemDefinition and Definition attributes are the only link to the code that consumes them.
 * Display texts mostly go through GT._ for translation, while the two mapping entries take their
 * names from the Strings resources.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Solution.Resources;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Every entry below is keyed on PropertyDefinitionBase, so each one describes a single
    /// property definition and not a type.
    /// </summary>
    internal static class DataPointPropertiesMetadata
    {
        /// <summary>
        /// Shares its settings and its "Mapping" group path with the reverse mapping entry below,
        /// so the two directions appear side by side in the grid.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MappingDefinitionMetadata = MetadataDefinition.Create(DataPointProperties.MappingDefinition,
            MetadataProperties.DontExportProperty, true,
            MetadataProperties.IsWritableWhenPrototyped, true,
            MetadataProperties.DisplayName, Strings.IOtoST,
            MetadataProperties.PropertyGridGroupPath,
            new PropertyPath() { GT._("Mapping"), });

        /// <summary>
        /// Mirror of the entry above for the opposite direction; it differs only in the property
        /// and the display name.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_RevMappingDefinitionMetadata = MetadataDefinition.Create(DataPointProperties.RevMappingDefinition,
            MetadataProperties.DontExportProperty, true,
            MetadataProperties.IsWritableWhenPrototyped, true,
            MetadataProperties.DisplayName, Strings.STtoIO,
            MetadataProperties.PropertyGridGroupPath,
            new PropertyPath() { GT._("Mapping"), });

        /// <summary>
        /// The grid order of 2 places it after Group (0) and the two role entries (1), and before
        /// Sort order (5).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GroupTypePropertyMetadata = MetadataDefinition.Create(DataPointProperties.GroupTypeProperty,
            MetadataProperties.DisplayName, GT._("Group Type"),
            MetadataProperties.Hint, GT._("no hint available"),
            MetadataProperties.PropertyGridOrder, 2);

        /// <summary>
        /// The lowest grid order in this class, 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GroupPropertyMetadata = MetadataDefinition.Create(DataPointProperties.GroupProperty,
            MetadataProperties.DisplayName, GT._("Group"),
            MetadataProperties.Hint, GT._("no hint available"),
            MetadataProperties.PropertyGridOrder, 0);

        /// <summary>
        /// The hint states the rule that lower values are communicated first.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SortOrderMetadata = MetadataDefinition.Create(DataPointProperties.SortOrderProperty,
            MetadataProperties.DisplayName, GT._("Sort order"),
            MetadataProperties.Hint, GT._("Priority for communication in ascending order (lowest first, highest last)"),
            MetadataProperties.PropertyGridOrder, 5);

        /// <summary>
        /// It is the only entry here that is both writable when prototyped and exported through the
        /// instance property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TransformParametersPropertyMetadata = MetadataDefinition.Create(DataPointProperties.TransformParametersProperty,
            MetadataProperties.DisplayName, GT._("Transform"),
            MetadataProperties.Hint, GT._("type of the transformation"),
            MetadataProperties.PropertyGridOrder, 102,
            MetadataProperties.IsWritableWhenPrototyped, true,
            MetadataProperties.ExportThroughInstanceProperty, true);

        /// <summary>
        /// The type-related entries take consecutive orders: Comm. Value Mapped Type 99, ST Type
        /// 100, Array Length 101, Transform 102.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TypePropertyMetadata = MetadataDefinition.Create(DataPointProperties.TypeProperty,
            MetadataProperties.DisplayName, GT._("ST Type"),
            MetadataProperties.Hint, GT._("ST type corresponding to value type in device"),
            MetadataProperties.PropertyGridOrder, 100);

        /// <summary>
        /// Sits at 101, between ST Type and Transform.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ArrayTypeLengthMetadata = MetadataDefinition.Create(DataPointProperties.ArrayTypeLength,
            MetadataProperties.DisplayName, GT._("Array Length"),
            MetadataProperties.Hint, GT._("Length of communicated array"),
            MetadataProperties.PropertyGridOrder, 101);

        /// <summary>
        /// Has no hint, unlike its neighbours in the 99 to 102 block.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CommValueTypePropertyMetadata = MetadataDefinition.Create(DataPointProperties.CommValueTypeProperty,
            MetadataProperties.DisplayName, GT._("Comm. Value Mapped Type"),
            MetadataProperties.PropertyGridOrder, 99);

        /// <summary>
        /// No grid order is set here, only the display name and the prototype write flag.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_IntervalPropertyMetadata = MetadataDefinition.Create(DataPointProperties.IntervalProperty,
            MetadataProperties.DisplayName, GT._("Read/Write Interval"),
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// Describes a GroupParameters property rather than a DataPointProperties one, and it
        /// continues the sequence after Transform with 103.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ChangesOnlyPropertyMetadata = MetadataDefinition.Create(GroupParameters.ChangesOnlyProperty,
            MetadataProperties.DisplayName, GT._("Write Only On Change"),
            MetadataProperties.PropertyGridOrder, 103);

        /// <summary>
        /// Also a GroupParameters property, ordered last at 104.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DoLogicalOrOverlappedMetadata = MetadataDefinition.Create(GroupParameters.DoLogicalOrOverlapped,
            MetadataProperties.DisplayName, GT._("Logical OR over Overlapped"),
            MetadataProperties.PropertyGridOrder, 104);

        /// <summary>
        /// Read-only and hidden in the grid; it shares order 1 with the attribute role entry below.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_RolePropertyMetadata = MetadataDefinition.Create(DataPointProperties.RoleProperty,
            MetadataProperties.DisplayName, GT._("Datapoint Role Property"),
            MetadataProperties.Hint, GT._("Datapoint Role Property"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.ReadOnlyInPropertyGrid, true,
            MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Same settings as the role entry above, applied to the attribute role property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_AttributeRolePropertyMetadata = MetadataDefinition.Create(DataPointProperties.AttributeRoleProperty, 
            MetadataProperties.DisplayName, GT._("Attribute Role Property"),
            MetadataProperties.Hint, GT._("Attribute Role Property"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.ReadOnlyInPropertyGrid, true,
            MetadataProperties.HideInPropertyGrid, true);
    }
}
