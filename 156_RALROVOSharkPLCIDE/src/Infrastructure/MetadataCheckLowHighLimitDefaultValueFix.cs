using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using System;
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class MetadataCheckLowHighLimitDefaultValueFix : SolutionValidatorTask
    {
        private MetadataCheckLowHighLimitDefaultValueFix() { }

        public static MetadataCheckLowHighLimitDefaultValueFix Create()
        {
            return new MetadataCheckLowHighLimitDefaultValueFix();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Reset before anything else so a reused instance does not report an earlier result;
            // the flag also stays false when the revision check below returns early.
            IssueDetected = false;

            var version = Definitions.IdeVersion.GetVersion_SsnFileXDocument(solutionDocument);

            if (version.RevisionNumberAsInt > 133720) return;

            // Each solution sub-item whose extension is exactly ".spr" is expanded into its
            // metadata files. The == comparison is case-sensitive, so ".SPR" is left out. The
            // result is flattened into one array.
            var metadataFiles = (from fileInfo in SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
                                 where fileInfo.Extension == ".spr"
                                 from hmiProjFileInfo in SolutionValidatorHelpers.GetMetadataFiles(fileInfo)
                                 select hmiProjFileInfo).ToArray();

            foreach (var metadataFileInfo in metadataFiles)
            {
                // A metadata file that cannot be loaded is skipped rather than counted as an
                // issue.
                if (!XDocumentHelpers.TryLoad(metadataFileInfo.FullName, out XDocument metadataDocument)) continue;

                if (CheckMetadataDocument(metadataDocument))
                {
                    /*
                        <m xsi:type="ExportImportScada_Metadata_Point">
                            <ExportImportScada_SCADAImport>True</ExportImportScada_SCADAImport>
                            <ExportImportScada_DataPointType>AnalogOutput</ExportImportScada_DataPointType>
                            <ExportImportScada_AnalogOutputType>PlusMinusInit</ExportImportScada_AnalogOutputType>
                            <ExportImportScada_CheckLowLimit>false</ExportImportScada_CheckLowLimit>
                            <ExportImportScada_CheckHiLimit>false</ExportImportScada_CheckHiLimit>
                        </m>
                     */

                    IssueDetected = true;
                    Message = GT._("Solution contains Project Metadata files with obsolete CheckLowLimit/CheckHighLimit default value definitions and needs to be converted.");
                    // One flagged file is enough to report, so the remaining files are never
                    // loaded.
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

                if (FixMetadataDocument(metadataDocument))
                {
                    FileAccessLock.PerformActionSafe(metadataFileInfo, (fileStream) =>
                    {
                        // Writing starts at offset 0 over the old bytes rather than into a fresh
                        // file. Flushing before the length check puts every written byte into the
                        // file before the remainder is cut.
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
        /// Returns true as soon as one qualifying point lacks either limit element, and false
        /// otherwise. A qualifying point is an element named m, in any case and at any depth, with
        /// descendants ExportImportScada_SCADAImport equal to True and
        /// ExportImportScada_DataPointType equal to AnalogOutput. Those two element names are
        /// compared case-sensitively, while their values ignore case.
        /// </summary>
        public static bool CheckMetadataDocument(XDocument metadataDocument)
        {
            /*
                <m xsi:type="ExportImportScada_Metadata_Point">
                    <ExportImportScada_SCADAImport>True</ExportImportScada_SCADAImport>
                    <ExportImportScada_DataPointType>AnalogOutput</ExportImportScada_DataPointType>
                    <ExportImportScada_AnalogOutputType>PlusMinusInit</ExportImportScada_AnalogOutputType>
                    <ExportImportScada_CheckLowLimit>false</ExportImportScada_CheckLowLimit>
                    <ExportImportScada_CheckHiLimit>false</ExportImportScada_CheckHiLimit>
                </m>
             */

            var resultElements = (from element in metadataDocument.Descendants()
                                 where element.Name.LocalName.Equals("m", StringComparison.InvariantCultureIgnoreCase) &&
                                       element.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_SCADAImport") && string.Equals(child.Value, "True", StringComparison.InvariantCultureIgnoreCase)) &&
                                       element.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_DataPointType") && string.Equals(child.Value, "AnalogOutput", StringComparison.InvariantCultureIgnoreCase))
                                 select element).ToArray();

            // For example, a point whose ExportImportScada_AnalogOutputType is Other is passed
            // over even when both limits are missing.
            foreach (var resultElement in resultElements)
            {
                // A point counts as PlusMinusInit when it has no
                // ExportImportScada_AnalogOutputType descendant at all, or when one of them holds
                // PlusMinusInit in any case.
                var hasPlusMinusInit = !resultElement.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_AnalogOutputType", StringComparison.InvariantCultureIgnoreCase)) ||
                                        resultElement.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_AnalogOutputType", StringComparison.InvariantCultureIgnoreCase) &&
                                                                                 string.Equals(child.Value, "PlusMinusInit", StringComparison.InvariantCultureIgnoreCase));

                if (hasPlusMinusInit)
                {
                    /*
                    * 'ExportImportScada_CheckLowLimit' and 'ExportImportScada_CheckHiLimit' default values are not converted by C# type conversion
                    */
                    var hasScadaCheckLowLimit = resultElement.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_CheckLowLimit", StringComparison.InvariantCultureIgnoreCase));
                    // Missing either limit is enough. A point that has both, whatever their
                    // values, is not flagged.
                    if (!hasScadaCheckLowLimit) return true;

                    var hasScadaCheckHighLimit = resultElement.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_CheckHiLimit", StringComparison.InvariantCultureIgnoreCase));
                    if (!hasScadaCheckHighLimit) return true;
                }
            }

            // Also reached when the document holds no qualifying points.
            return false;
        }

        /// <summary>
        /// Selects points by the same rules as CheckMetadataDocument and appends each missing limit
        /// element with the value false. It returns true if it added at least one element, which
        /// tells FixIssue to save the file.
        /// </summary>
        public static bool FixMetadataDocument(XDocument metadataDocument)
        {
            var result = false;

            /*
                <m xsi:type="ExportImportScada_Metadata_Point">
                    <ExportImportScada_SCADAImport>True</ExportImportScada_SCADAImport>
                    <ExportImportScada_DataPointType>AnalogOutput</ExportImportScada_DataPointType>
                    <ExportImportScada_AnalogOutputType>PlusMinusInit</ExportImportScada_AnalogOutputType>
                    <ExportImportScada_CheckLowLimit>false</ExportImportScada_CheckLowLimit>
                    <ExportImportScada_CheckHiLimit>false</ExportImportScada_CheckHiLimit>
                </m>
             */

            var resultElements = (from element in metadataDocument.Descendants()
                                  where element.Name.LocalName.Equals("m", StringComparison.InvariantCultureIgnoreCase) &&
                                        element.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_SCADAImport") && string.Equals(child.Value, "True", StringComparison.InvariantCultureIgnoreCase)) &&
                                        element.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_DataPointType") && string.Equals(child.Value, "AnalogOutput", StringComparison.InvariantCultureIgnoreCase))
                                  select element).ToArray();

            foreach (var resultElement in resultElements)
            {
                var hasPlusMinusInit = !resultElement.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_AnalogOutputType", StringComparison.InvariantCultureIgnoreCase)) ||
                                        resultElement.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_AnalogOutputType", StringComparison.InvariantCultureIgnoreCase) &&
                                                                                 string.Equals(child.Value, "PlusMinusInit", StringComparison.InvariantCultureIgnoreCase));

                if (hasPlusMinusInit)
                {
                    /*
                    * 'ExportImportScada_CheckLowLimit' and 'ExportImportScada_CheckHiLimit' default values are not converted by C# type conversion
                    */
                    var hasScadaCheckLowLimit = resultElement.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_CheckLowLimit", StringComparison.InvariantCultureIgnoreCase));
                    if (!hasScadaCheckLowLimit)
                    {
                        // The new element is appended as the last child of the point element
                        // itself, in the namespace of the converted format, even when the other
                        // ExportImportScada elements sit deeper. A point missing both limits gets
                        // CheckLowLimit first, then CheckHiLimit.
                        resultElement.Add(new XElement(XNamespace.Get("http://dev.jalmedor.eu/shark-ide-2") + "ExportImportScada_CheckLowLimit", "false"));
                        result = true;
                    }

                    var hasScadaCheckHighLimit = resultElement.Descendants().Any(child => child.Name.LocalName.Equals("ExportImportScada_CheckHiLimit", StringComparison.InvariantCultureIgnoreCase));
                    if (!hasScadaCheckHighLimit)
                    {
                        resultElement.Add(new XElement(XNamespace.Get("http://dev.jalmedor.eu/shark-ide-2") + "ExportImportScada_CheckHiLimit", "false"));
                        result = true;
                    }
                }
            }

            // A false result leaves the file unwritten, which includes a document with no
            // qualifying points.
            return result;
        }
    }
}
