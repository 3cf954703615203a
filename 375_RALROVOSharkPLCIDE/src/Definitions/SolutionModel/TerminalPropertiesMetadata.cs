/*
 * Attaches property-grid metadata to the two terminal configuration properties.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections.Generic;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class TerminalPropertiesMetadata
    {
        /// <summary>
        /// Hides the raw device id from the property grid.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DeviceIdMetadata = MetadataDefinition.Create(TerminalProperties_Configuration.DeviceId,
            MetadataProperties.HideInPropertyGrid, true);
          
        /// <summary>
        /// Shows the computed platform name read-only, under the translated label "Assigned Device
        /// Type". This makes it the grid-visible counterpart of the hidden device id.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_PlatformAndDeviceIdMetadata = MetadataDefinition.Create(TerminalProperties_Configuration.PlatformAndDeviceId,
            MetadataProperties.DisplayName, GT._("Assigned Device Type"),
            MetadataProperties.ReadOnlyInPropertyGrid, true);

    }
}
