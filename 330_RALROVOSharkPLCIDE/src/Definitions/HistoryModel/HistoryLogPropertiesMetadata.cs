/*
 * Declares property-grid metadata for variable probes: the VariableProbe type is marked editable
 * in the property grid, and four of its properties get a translated display name and a sort
 * position. Each definition is a static field that carries ItemDefinition and Definition
 * attributes. No code here reads these fields, which is why warning 169 is suppressed below.
 */
#region Using directives

using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

using DefinitionAttribute = RALROVO.ApplicationModel.Definitions.CompositionAttributes.DefinitionAttribute;

#endregion

#pragma warning disable 169 // meta data values are not referenced

namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    static class HistoryLogPropertiesMetadata
    {
        /// <summary>
        /// Definition(typeof(Type)) fits this entry because it is keyed by the VariableProbe type.
        /// The entries below use PropertyDefinitionBase because each is keyed by a property
        /// definition.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition m_VariableProbeMetadata = MetadataDefinition.Create(
            typeof(VariableProbe), MetadataProperties.EditableInPropertyGrid, true);

        /// <summary>
        /// PropertyGridOrder values rise in steps of ten (10, 20, 30, 40), so State Mapping sorts
        /// first and Decimal Places sorts last.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_StateMapMetadata = MetadataDefinition.Create(
            VariableProbeProperties.StateMapProperty,
            MetadataProperties.DisplayName, GT._("State Mapping"),
            MetadataProperties.PropertyGridOrder, 10
        );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_MetadataMetadata = MetadataDefinition.Create(
            VariableProbeProperties.MetadataProperty,
            MetadataProperties.DisplayName, GT._("Metadata"),
            MetadataProperties.PropertyGridOrder, 20
        );

        /// <summary>
        /// Sampling Rate keeps order 30 but is also given HideInPropertyGrid set to true.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_SamplingRateMetadata = MetadataDefinition.Create(
            VariableProbeProperties.SamplingRateProperty,
            MetadataProperties.DisplayName, GT._("Sampling Rate"),
            MetadataProperties.PropertyGridOrder, 30,
            MetadataProperties.HideInPropertyGrid, true
        );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DecimalPlaces = MetadataDefinition.Create(
            VariableProbeProperties.DecimalPlacesProperty,
            MetadataProperties.DisplayName, GT._("Decimal Places"),
            MetadataProperties.PropertyGridOrder, 40
        );
    }
}
