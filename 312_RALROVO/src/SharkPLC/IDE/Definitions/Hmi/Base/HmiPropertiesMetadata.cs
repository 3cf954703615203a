/*
 * Registers property-grid metadata for the five persisted HmiProperties definitions, setting
 * HideInPropertyGrid to true on each, so the raw properties are not listed directly. The visible
 * HMI rows come from HmiTemporaryPropertiesMetadata, which labels, groups and orders the temporary
 * wrappers of the same properties. Each field is a static MetadataDefinition built once, when the
 * class is initialised.
 */
using System;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.Compiler.STLib;
using XmlChar = System.UInt16;
using Program = RALROVO.SharkPLC.Compiler.STLib.Program;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using static RALROVO.SharkPLC.IDE.Definitions.VariablePredicates;
using static RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public static class HmiPropertiesMetadata
    {
        /// <summary>
        /// Every field carries the same ItemDefinition and
        /// Definition(typeof(PropertyDefinitionBase)) pair and differs only in the HmiProperties
        /// member it hides.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly MetadataDefinition m_HmiImportMetadata = MetadataDefinition.Create(HmiProperties.HmiImport,
            MetadataBaseProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly MetadataDefinition m_HmiUsedMetadata = MetadataDefinition.Create(HmiProperties.HmiUsed,
            MetadataBaseProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly MetadataDefinition m_DefaultDisplayNameLcdMetadata = MetadataDefinition.Create(HmiProperties.DefaultDisplayNameLcd,
            MetadataBaseProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly MetadataDefinition m_DefaultFormattingStringMetadata = MetadataDefinition.Create(HmiProperties.DefaultFormattingString,
            MetadataBaseProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly MetadataDefinition m_DefaultStatesMappingMetadata = MetadataDefinition.Create(HmiProperties.DefaultStatesMapping,
            MetadataBaseProperties.HideInPropertyGrid, true);
    }
}
