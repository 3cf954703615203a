/*
 * Declares the properties of the "dp_table_template" solution item and of a "terminal" item, plus
 * grid metadata for the terminal's device template. The template item reuses the shared name and
 * document stream path definitions. It overrides the document property to build a DpTableTemplate
 * lazily from the item and turns edit support on. The terminal carries three aggregable
 * TemplateExportInfo values, each null by default.
 */
#region Usings

using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE;
using RALROVO.SharkPLC.IDE.Definitions;
using Definitions = RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using Gettext = RALROVO.Core.Gettext.GT;
using PropertyGridGroupPaths = RALROVO.SharkPLC.IDE.Definitions.PropertyGridGroupPaths;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DpTableTemplateSolutionItemProperties
    {
        /// <summary>
        /// Reference to a terminal item. Unlike most fields, it is built with the
        /// SimplePropertyDefinition constructor directly, and its metadata marks it read-only in
        /// the grid.
        /// </summary>
        [ItemDefinition]
        [Definition("dp_table_template")]
        public static readonly SimplePropertyDefinition<ItemReference> AssociatedTerminalProperty = new SimplePropertyDefinition<ItemReference>("DpTableTemplate.AssociatedTerminal");

        /// <summary>
        /// Item property helping to describe what type of HmiTemplate we are dealing with
        /// </summary>
        [ItemDefinition]
        [Definition("dp_table_template")]
        public static readonly SimplePropertyDefinition<HmiTemplateType> TypeProperty =
            new SimplePropertyDefinition<HmiTemplateType>("DpTableTemplate.Type");

        /// <summary>
        /// File name of document
        /// </summary>
        [ItemDefinition]
        [Definition("dp_table_template")]
        public static readonly SimplePropertyDefinition<string> NameProperty = ItemProperties.NameProperty;

        /// <summary>
        /// Wraps DpTableTemplate construction in a Lazy, so the document is only built from the
        /// item when Value is first read. The (Item)x cast throws InvalidCastException if the owner
        /// is not an Item. The field is neither readonly nor generic-typed, unlike its neighbours.
        /// </summary>
        [ItemDefinition]
        [Definition("dp_table_template")]
        public static PropertyDefinitionBase DocumentLazyProperty =
            PropertyDefinitions.Override<Lazy<IDocument>>(
                ItemProperties.DocumentLazyProperty, 
                null,
                x => new Lazy<IDocument>(() => new Definitions.DpTableTemplateModel.DpTableTemplate((Item)x)));
        
        /// <summary>
        /// Shares the common stream path definition with other document items instead of defining
        /// its own id.
        /// </summary>
        [ItemDefinition]
        [Definition("dp_table_template")]
        public static readonly PropertyDefinitionBase<string> DocumentStreamPathProperty = ItemProperties.DocumentStreamPathProperty;

        /// <summary>
        /// Overrides the shared SupportsEditProperty with true for template items. The field is
        /// private because it is only reached through its definition attributes.
        /// </summary>
        [ItemDefinition]
        [Definition("dp_table_template")]
        private static readonly SimplePropertyDefinition<bool> SupportsEditProperty =
            PropertyDefinitions.Override(ItemProperties.SupportsEditProperty, true);
    }
    
}

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Property grid metadata for DeviceTemplate: a translated display name, a hint, and the SCADA
    /// group path.
    /// </summary>
    public static class SCADATerminalPropertiesMetadata
    {
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DeviceTemplateMetadata =
            MetadataDefinition.Create(SCADATerminalProperties.DeviceTemplate,
                MetadataProperties.DisplayName, Gettext._("Device Template"),
                MetadataProperties.Hint, Gettext._(""),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath);
    }
    /// <summary>
    /// Properties attached to "terminal" items. All three use DefineAggregable with a null
    /// TemplateExportInfo default.
    /// </summary>
    public static class SCADATerminalProperties
    {
        /// <summary>
        /// The (TemplateExportInfo)null cast fixes the generic property type, as a bare null could
        /// not be inferred.
        /// </summary>
        [ItemDefinition]
        [Definition("terminal")]
        public static readonly PropertyDefinitionBase<TemplateExportInfo> DeviceTemplate =
            PropertyDefinitions.DefineAggregable("SCADATerminalProperties.DeviceTemplate", (TemplateExportInfo)null);
    
        /// <summary>
        /// The data point table and the graphical schema exported to the terminal's SCADA project (the
        /// deploy exporter and the schema export read them, removing a template clears them), as the device template.
        /// </summary>
        [ItemDefinition]
        [Definition("terminal")]
        public static readonly PropertyDefinitionBase<TemplateExportInfo> DataPointTableProperty =
            PropertyDefinitions.DefineAggregable("SCADATerminalProperties.DataPointTable", (TemplateExportInfo)null);

        /// <summary>
        /// Same shape as DataPointTableProperty, under its own "SCADATerminalProperties.Schema" id.
        /// </summary>
        [ItemDefinition]
        [Definition("terminal")]
        public static readonly PropertyDefinitionBase<TemplateExportInfo> SchemaProperty =
            PropertyDefinitions.DefineAggregable("SCADATerminalProperties.Schema", (TemplateExportInfo)null);
}
}
