/*
 * Registers metadata for items keyed "hmi_directory": a folder icon taken from the solution
 * assembly's resources, and a valid-child set holding only "hmi_directory". Directories can
 * therefore contain further directories.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    internal static class HmiItemMetadata
    {
        #region Directory
        [ItemDefinition, Definition(typeof(Item))]
        private static readonly MetadataDefinition m_HmiDirectoryMetadata =
            MetadataDefinition.Create("hmi_directory",
                                      MetadataProperties.Icon0, @"pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/folder_16_enabled.png",
                                      MetadataProperties.ValidChildKeys, new HashSet<string>
                                          {
                                              "hmi_directory"
                                          });
        #endregion
    }
}
