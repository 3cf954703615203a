/*
 * Upgrades the dp_table_template files of a solution's .hmiproj projects so that analog output
 * gadgets carry explicit CheckLowLimit and CheckHiLimit elements. DetectIssue first reads the
 * solution's IDE revision. It then collects the template files and stops at the first one
 * CheckDpTableTemplate flags, setting IssueDetected and Message on the base task. FixIssue walks
 * the same file set, lets FixDpTableTemplate edit each document in memory and rewrites only the
 * files it changed. The static Check and Fix methods select the same gadgets, so a fixed document
 * no longer passes Check.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class DpTableCheckLowHighLimitDefaultValueFix : SolutionValidatorTask
    {
        /// <summary>
        /// The private constructor leaves Create as the only way to obtain an instance.
        /// </summary>
        private DpTableCheckLowHighLimitDefaultValueFix() { }
        public static DpTableCheckLowHighLimitDefaultValueFix Create()
        {
            return new DpTableCheckLowHighLimitDefaultValueFix();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Cleared first so that a result from an earlier call on this instance does not
            // outlive a run that finds nothing.
            base.IssueDetected = false;
            var ideVersion = IdeVersion.GetVersion_SsnFileXDocument(solutionDocument);
            // Solutions whose revision number is above 133720 return here with IssueDetected still
            // false, and no template is loaded.
            if (ideVersion.RevisionNumberAsInt > 133720)
            {
                // Newer solutions are not affected by this fix.
                return;
            }

            // Only sub-items whose extension is exactly .hmiproj (case-sensitive) are searched for
            // templates, and ToArray fixes the list before any file is opened.
            var dpTableTemplates = SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
               .Where(fileInfo => fileInfo.Extension == ".hmiproj")
               .SelectMany(hmiProjFileInfo => SolutionValidatorHelpers.GetTemplateFiles(hmiProjFileInfo, "dp_table_template")
               ).ToArray();

            foreach (var dpTableTemplateFileInfo in dpTableTemplates)
            {
                XDocument dpTableTemplateDocument;
                // A template that fails to load is skipped without affecting the result.
                if (!XDocumentHelpers.TryLoad(dpTableTemplateFileInfo.FullName, out dpTableTemplateDocument, LoadOptions.None)) continue;

                if (CheckDpTableTemplate(dpTableTemplateDocument))
                {
                    base.IssueDetected = true;
                    base.Message = GT._("Solution contains DpTable Templates with obsolete CheckLowLimit/CheckHighLimit default value definitions and needs to be converted.");
                    // One flagged template is enough for the message, so the remaining templates
                    // are not loaded.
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

                if (FixDpTableTemplate(dpTableTemplateDocument))
                {
                    // Files are rewritten only when FixDpTableTemplate reports a change, so
                    // untouched templates keep their bytes as they were.
                    dpTableTemplateFileInfo.PerformActionSafe(fileStream =>
                    {
                        // Writing starts at the beginning so that the saved document overwrites
                        // the old content in place.
                        fileStream.Position = 0;
                        dpTableTemplateDocument.Save(fileStream);
                        // Remove any residual content between the end of the DOM and the end of the file.
                        fileStream.Flush();
                        // For example, if the file held 1200 bytes and the new document takes
                        // 1150, Position ends at 1150 and SetLength cuts the 50 stale bytes. A
                        // longer document simply extends the file.
                        if (fileStream.Length > fileStream.Position)
                        {
                            fileStream.SetLength(fileStream.Position);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Visits each Gadget whose TypeId is exactly dp_analogOutput (case-sensitive, unlike the
        /// element name) and returns true as soon as one selected gadget lacks either limit
        /// element.
        /// </summary>
        public static bool CheckDpTableTemplate(XDocument dpTableTemplateDocument)
        {
            var gadgetAnalogOutputsWithPlusMinus = dpTableTemplateDocument.Descendants().Where(element =>
                    element.Name.LocalName.Equals("Gadget", StringComparison.InvariantCultureIgnoreCase)
                    && SolutionValidatorHelpers.GetAttributeByInvariantName(element, "TypeId")?.Value == "dp_analogOutput"
                ).ToArray();
            foreach (var element in gadgetAnalogOutputsWithPlusMinus)
            {
                // True when the gadget has no AnalogOutputType element at all, or has one whose
                // text is PlusMinusInit in any letter case. A gadget whose AnalogOutputType holds
                // only some other value is left alone.
                var hasAnalogOutputTypeOrPlusMinus =
                    !element.Descendants().Any(child => child.Name.LocalName.Equals("AnalogOutputType", StringComparison.InvariantCultureIgnoreCase)) ||
                    element.Descendants().Any(child => child.Name.LocalName.Equals("AnalogOutputType", StringComparison.InvariantCultureIgnoreCase)
                                             && string.Equals(child.Value, "PlusMinusInit", StringComparison.InvariantCultureIgnoreCase));
                if (hasAnalogOutputTypeOrPlusMinus)
                {
                    // Descendants searches the whole gadget subtree, so a limit element nested at
                    // any depth counts as present.
                    var hasCheckLowLimit = element.Descendants().Any(child => child.Name.LocalName.Equals("CheckLowLimit", StringComparison.InvariantCultureIgnoreCase));
                    if (!hasCheckLowLimit)
                    {
                        // 'CheckLowLimit' is missing!
                        return true;
                    }
                    var hasCheckHighLimit = element.Descendants().Any(child => child.Name.LocalName.Equals("CheckHiLimit", StringComparison.InvariantCultureIgnoreCase));
                    if (!hasCheckHighLimit)
                    {
                        // 'CheckHiLimit' is missing!
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same selection as CheckDpTableTemplate, adds each missing element with the
        /// value false as a direct child, and returns whether anything was added so that the caller
        /// knows to save. The added elements carry a fixed namespace, but detection compares local
        /// names only, so they satisfy the checks on any later run.
        /// </summary>
        public static bool FixDpTableTemplate(XDocument dpTableTemplateDocument)
        {
            bool solutionChanged = false;

            var gadgetAnalogOutputsWithPlusMinus = dpTableTemplateDocument.Descendants().Where(element =>
                element.Name.LocalName.Equals("Gadget", StringComparison.InvariantCultureIgnoreCase)
                && SolutionValidatorHelpers.GetAttributeByInvariantName(element, "TypeId")?.Value == "dp_analogOutput"
            ).ToArray();
            foreach (var element in gadgetAnalogOutputsWithPlusMinus)
            {
                var hasAnalogOutputTypeOrPlusMinus =
                    !element.Descendants().Any(child => child.Name.LocalName.Equals("AnalogOutputType", StringComparison.InvariantCultureIgnoreCase)) ||
                    element.Descendants().Any(child => child.Name.LocalName.Equals("AnalogOutputType", StringComparison.InvariantCultureIgnoreCase)
                                             && string.Equals(child.Value, "PlusMinusInit", StringComparison.InvariantCultureIgnoreCase));
                if (hasAnalogOutputTypeOrPlusMinus)
                {
                    var hasCheckLowLimit = element.Descendants().Any(child => child.Name.LocalName.Equals("CheckLowLimit", StringComparison.InvariantCultureIgnoreCase));
                    if (!hasCheckLowLimit)
                    {
                        // 'CheckLowLimit' is missing!
                        element.Add(
                           new XElement(XNamespace.Get("http://dev.jalmedor.eu/shark-ide-2") + "CheckLowLimit", "false")
                        );
                        solutionChanged = true;
                    }
                    // A gadget missing both elements gets both in the same pass.
                    var hasCheckHighLimit = element.Descendants().Any(child => child.Name.LocalName.Equals("CheckHiLimit", StringComparison.InvariantCultureIgnoreCase));
                    if (!hasCheckHighLimit)
                    {
                        // 'CheckHiLimit' is missing!
                        element.Add(
                          new XElement(XNamespace.Get("http://dev.jalmedor.eu/shark-ide-2") + "CheckHiLimit", "false")
                       );
                        solutionChanged = true;
                    }
                }
            }

            return solutionChanged;
        }
    }
}
