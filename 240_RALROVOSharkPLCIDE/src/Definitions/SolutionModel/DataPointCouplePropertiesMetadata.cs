/*
 * Attaches property-grid metadata to the couple's two datapoint name properties. Each gets a
 * display name and hint passed through GT._ for translation, a grid order, no editing when the
 * item is prototyped, and placement under a "Couple" group path.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions;

using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    static class DataPointCouplePropertiesMetadata
    {
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ReadDataPointMetadata = MetadataDefinition.Create(
            DataPointCoupleProperties.ReadDataPointName,
            MetadataProperties.DisplayName, GT._("Read Datapoint"),
            MetadataProperties.Hint, GT._("Datapoint assigned for reading from hardware to mapped variable"),
            MetadataProperties.PropertyGridOrder, -9,
            MetadataProperties.IsWritableWhenPrototyped, false,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath() { "Couple" }
            );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_WriteDataPointMetadata = MetadataDefinition.Create(
            DataPointCoupleProperties.WriteDataPointName,
            MetadataProperties.DisplayName, GT._("Write Datapoint"),
            MetadataProperties.Hint, GT._("Datapoint assigned for writing from a mapped variable to hardware"),
            MetadataProperties.PropertyGridOrder, -8,
            MetadataProperties.IsWritableWhenPrototyped, false,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath() { "Couple" }
            );
    }
}
