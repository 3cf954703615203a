/*
 * Declares which HMI temporary properties are exported into the deployed project metadata section
 * on page HmiMetadataCodePage, and supplies the formatter for the one value that is not plain
 * text. Each private field refers to a member of HmiTemporaryProperties, so the attributes on the
 * field attach export settings to that member. All five fields carry the same export handler name
 * and the same two variable predicates. The states-mapping entry names its formatter through
 * DefaultStatesMappingFormatterKey, the same key that tags the stateMappingFormatter field, and
 * that is how the property is paired with the formatter instance. The formatter writes mappings
 * into an XML attribute as comma-separated key:text pairs and refuses element output.
 */
using System;
using System.Xml;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    #region metadata
    public static class DeployTaskProjectMetadataHmiMetadataPropertiesExports
    {
        /// <summary>
        /// One constant names the formatter on the states-mapping property and tags the formatter
        /// field, so the two stay paired. Changing it in one place changes both.
        /// </summary>
        private const string DefaultStatesMappingFormatterKey = "DefaultStatesMappingFormatter";
        /// <summary>
        /// (chosen; the callers named it as the HMI section of the variable property manager): the code
        /// page of the HMI entries in the deployed project metadata, beside the common page 2 (340).
        /// </summary>
        public const int HmiMetadataCodePage = 3;

        #region properties

        /// <summary>
        /// Only the section attribute differs between the five entries: each has its own second
        /// argument, from 12 to 16, and its own metadata name on the HMI page.
        /// </summary>
        [VariablePropertyMetadataAttribute("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.HmiImport" })]
        [VariableMetadataSectionProperty(HmiMetadataCodePage, 12, "hmiUsed", 45, true)]
        private static readonly PropertyDefinitionBase<bool> m_HmiUsedProperty = HmiTemporaryProperties.HmiUsed;
        [VariablePropertyMetadataAttribute("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.HmiImport" })]
        [VariableMetadataSectionProperty(HmiMetadataCodePage, 13, "hmiImport", 40, true)]
        private static readonly PropertyDefinitionBase<bool?> m_HmiImportProperty = HmiTemporaryProperties.HmiImport;
        [VariablePropertyMetadataAttribute("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.HmiImport" })]
        [VariableMetadataSectionProperty(HmiMetadataCodePage, 14, "defaultDisplayName", 55, true)]
        private static readonly PropertyDefinitionBase<string> m_DefaultDisplayNameProperty = HmiTemporaryProperties.DefaultDisplayNameLcd;
        [VariablePropertyMetadataAttribute("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.HmiImport" })]
        [VariableMetadataSectionProperty(HmiMetadataCodePage, 15, "defaultFormattingString", 60, true)]
        private static readonly PropertyDefinitionBase<string> m_DefaultFormattingStringProperty = HmiTemporaryProperties.DefaultFormattingString;
        /// <summary>
        /// This section attribute is the only one that passes a formatter key. It selects
        /// StateMappingFormatter for the StateMappings value instead of the default text output.
        /// </summary>
        [VariablePropertyMetadataAttribute("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", new[] { "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.HmiImport" })]
        [VariableMetadataSectionProperty(HmiMetadataCodePage, 16, "defaultStatesMapping", DefaultStatesMappingFormatterKey, 65, true)]
        private static readonly PropertyDefinitionBase<StateMappings> m_DefaultStatesMappingProperty = HmiTemporaryProperties.DefaultStatesMapping;
        #endregion

        /// <summary>
        /// A single static formatter instance, found through the key in its attribute.
        /// </summary>
        [VariableMetadataSectionPropertyFormatter(DefaultStatesMappingFormatterKey)]
        private static readonly StateMappingFormatter stateMappingFormatter = new StateMappingFormatter();

        #region formatters
        /// <summary>
        /// Turns a StateMappings value into one attribute string. It supports attribute output
        /// only.
        /// </summary>
        private class StateMappingFormatter : MetadataPropertyValueFormatter
        {
            /// <summary>
            /// Values that are not StateMappings leave the attribute untouched. For mappings
            /// (0,"Off") and (1,"On") the attribute becomes "0:Off,1:On".
            /// </summary>
            public override void FormatAttribute(XmlAttribute valueAttribute, WBXmlDocument parentDocument, PropertyDefinitionBase property, object value)
            {
                if (value is StateMappings sm)
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (var mapping in sm)
                    {
                        var text = mapping.Text;
                        var key = mapping.Value.ToString();
                        // An entry whose text is null is skipped completely, so it adds neither a
                        // pair nor a separator.
                        if (key != null && text != null)
                        {
                            // A comma is written only before the second and later pairs, so the
                            // string has no leading or trailing comma.
                            if (sb.Length > 0)
                            {
                                sb.Append(",");
                            }
                            sb.Append(key + ":" + text);
                        }
                    }
                    // Assigned even when no pair was written, which gives an empty attribute for
                    // an empty mapping set.
                    valueAttribute.Value = sb.ToString();
                }
            }

            /// <summary>
            /// Element output is not supported. A caller that asks for the element form gets
            /// NotSupportedException.
            /// </summary>
            public override void FormatElement(XmlElement valueElement, WBXmlDocument parentDocument, PropertyDefinitionBase prop, object value)
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
#endregion
