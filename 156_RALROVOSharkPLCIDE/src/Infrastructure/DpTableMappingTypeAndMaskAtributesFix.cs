/*
 * Converts the dp_table_template files of a solution's .hmiproj projects from an older
 * state-mapping attribute layout. In s elements, the and, nop and alr attributes are renamed to
 * andMask, nopMask and isAlarmState. StateMappings elements that lack mappingType are given the
 * Mask type. DetectIssue stops at the first template CheckDpTableTemplate flags and sets
 * IssueDetected and Message. FixIssue lets FixDpTableTemplate edit each loaded template and saves
 * only the changed ones. No IDE revision is checked, so detection runs for solutions of any
 * revision.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class DpTableMappingTypeAndMaskAtributesFix : SolutionValidatorTask
    {
        private DpTableMappingTypeAndMaskAtributesFix() { }
        public static DpTableMappingTypeAndMaskAtributesFix Create()
        {
            return new DpTableMappingTypeAndMaskAtributesFix();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Reset so that a previous run's result does not carry over.
            base.IssueDetected = false;

            var dpTableTemplates = SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
               .Where(fileInfo => fileInfo.Extension == ".hmiproj")
               .SelectMany(hmiProjFileInfo => SolutionValidatorHelpers.GetTemplateFiles(hmiProjFileInfo, "dp_table_template")
               ).ToArray();

            foreach (var dpTableTemplateFileInfo in dpTableTemplates)
            {
                XDocument dpTableTemplateDocument;
                // Unloadable templates are skipped silently.
                if (!XDocumentHelpers.TryLoad(dpTableTemplateFileInfo.FullName, out dpTableTemplateDocument, LoadOptions.None)) continue;

                if (CheckDpTableTemplate(dpTableTemplateDocument))
                {
                    base.IssueDetected = true;
                    base.Message = GT._("Solution contains DpTable Templates with obsolete State Mapping definitions and needs to be converted.");
                    // The first flagged template decides the result, so later files are not
                    // opened.
                    break;
                }
            }
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            var dpTableTemplates = SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
              .Where(fileInfo => fileInfo.Extension == ".hmiproj")
              .SelectMany(hmiProjFileInfo => SolutionValidatorHelpers.GetTemplateFiles(hmiProjFileInfo, "dp_table_template")
              ).ToArray();

            foreach (var dpTableTemplateFileInfo in dpTableTemplates)
            {
                XDocument dpTableTemplateDocument;
                if (!XDocumentHelpers.TryLoad(dpTableTemplateFileInfo.FullName, out dpTableTemplateDocument, LoadOptions.None)) continue;

                // Only templates that FixDpTableTemplate actually changed are written back.
                if (FixDpTableTemplate(dpTableTemplateDocument))
                {
                    dpTableTemplateFileInfo.PerformActionSafe(fileStream =>
                    {
                        fileStream.Position = 0;
                        dpTableTemplateDocument.Save(fileStream);
                        // Remove any residual content between the end of the DOM and the end of the file.
                        fileStream.Flush();
                        // Truncating matters when the renamed or added attributes change the
                        // document's size. If the new content is shorter, trailing old bytes would
                        // otherwise follow the saved XML.
                        if (fileStream.Length > fileStream.Position)
                        {
                            fileStream.SetLength(fileStream.Position);
                        }
                    });
                }
            }
        }

        public static bool CheckDpTableTemplate(XDocument dpTableTemplateDocument)
        {
            // Flags a template if it holds either old-style pattern, and the second query's result
            // is OR-ed into the first.
            bool issuesDetected = false;

            // Old style state masking
            // e.g. <s and="63" nop="0"><v nil="true" /></s>
            // or
            // <s nop="48"><v nil="true" /></s>
            var stateMasks =
                dpTableTemplateDocument.Descendants().Where(element =>
                        element.Name.LocalName.Equals("s", StringComparison.InvariantCultureIgnoreCase)
                        && (SolutionValidatorHelpers.GetAttributeByInvariantName(element, "and") != null || SolutionValidatorHelpers.GetAttributeByInvariantName(element, "nop") != null || SolutionValidatorHelpers.GetAttributeByInvariantName(element, "alr") != null)
                    );
            issuesDetected = stateMasks.Any();


            // Old style state Mapping Transition but without mappingType Attribute
            // e.g. <StateMappings number="1" and="32" nop="0"><Trans to="2" num="1" and="0" nop="0" /></StateMappings>
            var stateMappings =
                dpTableTemplateDocument.Descendants().Where(element =>
                        element.Name.LocalName.Equals("StateMappings", StringComparison.InvariantCultureIgnoreCase)
                    ).Where(element =>
                       element != null && SolutionValidatorHelpers.GetAttributeByInvariantName(element, "mappingType") == null);
            // A StateMappings element counts whenever mappingType is missing, whether or not it
            // has old and/nop attributes.
            issuesDetected |= stateMappings.Any();

            return issuesDetected;
        }

        /// <summary>
        /// Mirrors CheckDpTableTemplate, but each query is materialised with ToArray so that the
        /// set of elements is fixed before any attribute is edited.
        /// </summary>
        public static bool FixDpTableTemplate(XDocument dpTableTemplateDocument)
        {
            bool solutionChanged = false;

            var stateMasks =
                dpTableTemplateDocument.Descendants().Where(element =>
                        element.Name.LocalName.Equals("s", StringComparison.InvariantCultureIgnoreCase)
                        && (SolutionValidatorHelpers.GetAttributeByInvariantName(element, "and") != null || SolutionValidatorHelpers.GetAttributeByInvariantName(element, "nop") != null || SolutionValidatorHelpers.GetAttributeByInvariantName(element, "alr") != null)
                    ).ToArray();
            foreach (var element in stateMasks)
            {
                // Every selected element has at least one old attribute, so each one counts as a
                // change.
                solutionChanged = true;
                var maskAnd = SolutionValidatorHelpers.GetAttributeByInvariantName(element, "and");
                if (maskAnd != null)
                {
                    // The value is copied to the new name before the old attribute is removed,
                    // since SetAttributeValue with null deletes an attribute. For example, <s
                    // and="63" nop="0"> ends up as <s andMask="63" nopMask="0">.
                    element.SetAttributeValue("andMask", maskAnd.Value);
                    element.SetAttributeValue("and", null);
                }
                var maskNop = SolutionValidatorHelpers.GetAttributeByInvariantName(element, "nop");
                if (maskNop != null)
                {
                    element.SetAttributeValue("nopMask", maskNop.Value);
                    element.SetAttributeValue("nop", null);
                }
                var maskAlr = SolutionValidatorHelpers.GetAttributeByInvariantName(element, "alr");
                if (maskAlr != null)
                {
                    // alr becomes isAlarmState with its text unchanged.
                    element.SetAttributeValue("isAlarmState", maskAlr.Value);
                    element.SetAttributeValue("alr", null);
                }
            }

            var stateMappings =
                dpTableTemplateDocument.Descendants().Where(element =>
                        element.Name.LocalName.Equals("StateMappings", StringComparison.InvariantCultureIgnoreCase)
                    ).Where(element =>
                       element != null && SolutionValidatorHelpers.GetAttributeByInvariantName(element, "mappingType") == null
                    ).ToArray();
            foreach (var element in stateMappings)
            {
                solutionChanged = true;
                // Only mappingType is added. Any and and nop attributes on StateMappings, as in
                // the example in CheckDpTableTemplate, are kept as they are.
                element.SetAttributeValue("mappingType", StateMappingType.Mask);
            }
            return solutionChanged;
        }

    }
}
