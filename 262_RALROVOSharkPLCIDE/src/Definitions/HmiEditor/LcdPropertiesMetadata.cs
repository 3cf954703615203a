/*
 * Hides the LCD target controller property from the property grid while still giving it a grid
 * order of 1.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{

    public static class LcdPropertiesMetadata
    {
        #region Property Metadata Definitions
       /// <summary>
       /// Only the cast to PropertyDefinitionBase links this metadata to the property. The property
       /// itself stays saved and only disappears from the grid.
       /// </summary>
       [ItemDefinition]
       [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_HmiLcdTargetControllerMetadata =
            MetadataDefinition.Create((PropertyDefinitionBase)LcdProperties.HmiLcdTargetController,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.PropertyGridOrder, 1
                );
        #endregion Property Metadata Definitions
    }




}
