using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class MetadataMappingTypeAndMaskAtributesFix : SolutionValidatorTask
    {
        private MetadataMappingTypeAndMaskAtributesFix() { }

        public static MetadataMappingTypeAndMaskAtributesFix Create()
        {
            return new MetadataMappingTypeAndMaskAtributesFix();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Cleared on every call so the result reflects only this solution.
            IssueDetected = false;

            var metadataFiles = (from fileInfo in SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
                                 where fileInfo.Extension == ".spr"
                                 from hmiProjFileInfo in SolutionValidatorHelpers.GetMetadataFiles(fileInfo)
                                 select hmiProjFileInfo).ToArray();

            foreach (var metadataFileInfo in metadataFiles)
            {
                // Files that fail to load are skipped, both here and in FixIssue.
                if (!XDocumentHelpers.TryLoad(metadataFileInfo.FullName, out XDocument metadataDocument)) continue;

                if (CheckMetadataDocument(metadataDocument))
                {
                    /*
                        <m xsi:type="ExportImportScada_Metadata_Point">
                            <ExportImportScada_StateMappings and="61696" LowState="NotActive" HighState="Active" LowText="Not Active"
                                                             HighText="Active" PropInactive="[Not Active]" PropActive="[Active]" />
                        </m>
                     */
                    /*
                        <m xsi:type="ExportImportScada_Metadata_Point">
                            <ExportImportScada_StateMappings LowState="NotActive" HighState="Active" LowText="Not Active"
                                                             HighText="Active" PropInactive="[Not Active]" PropActive="[Active]" />
                        </m>
                     */

                    IssueDetected = true;
                    Message = GT._("Solution contains Project Metadata files with obsolete State Mapping definitions and needs to be converted.");
                    break;
                }
            }
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            var metadataFiles = (from fileInfo in SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
                                 where fileInfo.Extension == ".spr"
                                 from hmiProjFileInfo in SolutionValidatorHelpers.GetMetadataFiles(fileInfo)
                                 select hmiProjFileInfo).ToArray();

            foreach (var metadataFileInfo in metadataFiles)
            {
                if (!XDocumentHelpers.TryLoad(metadataFileInfo.FullName, out XDocument metadataDocument)) continue;

                // Only changed documents are saved; each is overwritten from offset 0 and then cut
                // to its new length.
                if (FixMetadataDocument(metadataDocument))
                {
                    FileAccessLock.PerformActionSafe(metadataFileInfo, (fileStream) =>
                    {
                        fileStream.Position = 0;
                        metadataDocument.Save(fileStream);
                        fileStream.Flush();

                        //truncate the rest of the file, if the documents length is smaller than the previous one
                        if (fileStream.Length > fileStream.Position) fileStream.SetLength(fileStream.Position);
                    });
                }
            }
        }

        /// <summary>
        /// Returns true if any s element (name in any case, at any depth) still has an and or nop
        /// attribute, or if any ExportImportScada_StateMappings element lacks mappingType. A
        /// document with neither returns false.
        /// </summary>
        public static bool CheckMetadataDocument(XDocument metadataDocument)
        {
            //check 'and' and 'nop' attributes first
            var hasObsoleteAttributes =  metadataDocument.Descendants().Where(element => element.Name.LocalName.Equals("s", StringComparison.InvariantCultureIgnoreCase) &&
                                                                                        (SolutionValidatorHelpers.GetAttributeByInvariantName(element, "and") != null ||
                                                                                         SolutionValidatorHelpers.GetAttributeByInvariantName(element, "nop") != null)).Any();

            //check for empty mapping type attribute
            var hasEmptyMappingTypeAttribute = metadataDocument.Descendants().Where(element => element.Name.LocalName.Equals("ExportImportScada_StateMappings", StringComparison.InvariantCultureIgnoreCase))
                                                             .Where(element => element != null && SolutionValidatorHelpers.GetAttributeByInvariantName(element, "mappingType") == null)
                                                             .Any();

            return hasObsoleteAttributes || hasEmptyMappingTypeAttribute;
        }

        /// <summary>
        /// Runs both conversions one after the other. It returns true if any element was touched,
        /// which is what makes FixIssue save the file.
        /// </summary>
        public static bool FixMetadataDocument(XDocument metadataDocument)
        {
            var result = false;

            {
                //fix 'and' and 'nop' attributes first
                var resultElements = (from element in metadataDocument.Descendants()
                                      where element.Name.LocalName.Equals("s", StringComparison.InvariantCultureIgnoreCase) &&
                                            (SolutionValidatorHelpers.GetAttributeByInvariantName(element, "and") != null ||
                                             SolutionValidatorHelpers.GetAttributeByInvariantName(element, "nop") != null)
                                      select element).ToArray();

                foreach (var resultElement in resultElements)
                {
                    // Every element selected here is changed, so being selected alone sets the
                    // result.
                    result = true;

                    var andAttribute = SolutionValidatorHelpers.GetAttributeByInvariantName(resultElement, "and");
                    if (andAttribute != null)
                    {
                        // The value moves unchanged to the new name, and setting the old attribute
                        // to null then removes it; for example, <s and="5"/> becomes <s
                        // andMask="5"/>. If andMask already exists, its value is overwritten.
                        resultElement.SetAttributeValue("andMask", andAttribute.Value);
                        resultElement.SetAttributeValue("and", null);
                    }

                    // Read after the and conversion, so an element with both attributes gets both
                    // renamed.
                    var nopAttribute = SolutionValidatorHelpers.GetAttributeByInvariantName(resultElement, "nop");
                    if (nopAttribute != null)
                    {
                        resultElement.SetAttributeValue("nopMask", nopAttribute.Value);
                        resultElement.SetAttributeValue("nop", null);
                    }
                }
            }

            // Queried after the first block has run. The two conversions select elements with
            // different names and do not depend on each other.
            var stateMappingsElements = (from element in metadataDocument.Descendants()
                                where element.Name.LocalName.Equals("ExportImportScada_StateMappings", StringComparison.InvariantCultureIgnoreCase)
                                where element != null && SolutionValidatorHelpers.GetAttributeByInvariantName(element, "mappingType") == null
                                select element).ToArray();

            foreach (var resultElement in stateMappingsElements)
            {
                result = true;

                // Elements that already carry mappingType, whatever its value, were filtered out
                // above and keep it.
                resultElement.SetAttributeValue("mappingType", StateMappingType.Mask);
            }

            return result;
        }
    }
}
