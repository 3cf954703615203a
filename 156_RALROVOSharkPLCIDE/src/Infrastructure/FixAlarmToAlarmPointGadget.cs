/*
 * Finds Gadget elements in a solution's dp_table_template files whose TypeId is dp_alarm and
 * retypes them as dp_alarmPoint. DetectIssue reports the first template that holds such a gadget
 * through IssueDetected and Message. FixIssue loads each template, lets FixDpTableTemplate rewrite
 * the TypeId values in memory and saves the files that changed. Only the TypeId attribute changes,
 * and the gadget's other attributes and children stay as they were.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class FixAlarmToAlarmPointGadget : SolutionValidatorTask
    {
        private FixAlarmToAlarmPointGadget() { }
        public static FixAlarmToAlarmPointGadget Create()
        {
            return new FixAlarmToAlarmPointGadget();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Reset so that an earlier result does not linger when no template matches.
            base.IssueDetected = false;

            var dpTableTemplates = SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
               .Where(fileInfo => fileInfo.Extension == ".hmiproj")
               .SelectMany(hmiProjFileInfo => SolutionValidatorHelpers.GetTemplateFiles(hmiProjFileInfo, "dp_table_template")
               ).ToArray();

            foreach (var dpTableTemplateFileInfo in dpTableTemplates)
            {
                XDocument dpTableTemplateDocument;
                // A template that cannot be loaded is skipped rather than failing the check.
                if (!XDocumentHelpers.TryLoad(dpTableTemplateFileInfo.FullName, out dpTableTemplateDocument, LoadOptions.None)) continue;

                if (CheckDpTableTemplate(dpTableTemplateDocument))
                {
                    base.IssueDetected = true;
                    base.Message = GT._("Solution contains DpTable Templates with obsolete 'Alarm' Data Point definitions (dp_alarm) and needs to be converted to 'Alarm Point'.");
                    // A single match is enough to report, so the scan stops here.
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

                // Unchanged templates are never rewritten.
                if (FixDpTableTemplate(dpTableTemplateDocument))
                {
                    dpTableTemplateFileInfo.PerformActionSafe(fileStream =>
                    {
                        fileStream.Position = 0;
                        dpTableTemplateDocument.Save(fileStream);
                        // Remove any residual content between the end of the DOM and the end of the file.
                        fileStream.Flush();
                        // Trims leftover bytes when the rewritten document is shorter than the old
                        // file.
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
            // The TypeId comparison ignores case, so DP_ALARM or Dp_Alarm also match.
            var analogAlarms = dpTableTemplateDocument.Descendants().Where(element =>
                    element.Name.LocalName.Equals("Gadget", StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(SolutionValidatorHelpers.GetAttributeByInvariantName(element, "TypeId")?.Value, "dp_alarm", StringComparison.InvariantCultureIgnoreCase)
                ).ToArray();
            return analogAlarms != null && analogAlarms.Any();
        }

        public static bool FixDpTableTemplate(XDocument dpTableTemplateDocument)
        {
            bool solutionChanged = false;

            var analogAlarms = dpTableTemplateDocument.Descendants().Where(element =>
                    element.Name.LocalName.Equals("Gadget", StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(SolutionValidatorHelpers.GetAttributeByInvariantName(element, "TypeId")?.Value, "dp_alarm", StringComparison.InvariantCultureIgnoreCase)
                ).ToArray();
            foreach (var element in analogAlarms)
            {
                var typeId = SolutionValidatorHelpers.GetAttributeByInvariantName(element, "TypeId");
                if (typeId != null)
                {
                    // Setting Value replaces the text in place and keeps the attribute's name and
                    // position. The new value is always the lower-case dp_alarmPoint, whatever
                    // case the old one had.
                    typeId.Value = "dp_alarmPoint";
                    solutionChanged = true;
                }

            }
            // True if at least one gadget was retyped, which tells FixIssue to save the file.
            return solutionChanged;
        }

    }
}
