/*
 * Rewrites AlarmStatesMapping elements that still name the old alarm-specific mapping type so that
 * they name HmiGraphicStateMappings and its assembly instead. DetectIssue and FixIssue both
 * enumerate the .hmiproj entries of the solution and, through them, visit first all
 * hmi_graphic_template files and then all hmi_graphic_gadget_styles files. Detection stops at the
 * first document that CheckDpTableTemplate flags, setting IssueDetected and Message. The fix runs
 * FixDpTableTemplate on every loadable document and writes back only the ones it changed. A file
 * that fails to load, or that throws while being processed, is skipped.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.Core.Text.RegularExpressions;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// Updates the Hmi Graphic Alarm State Mappings definitions from the separated HmiGraphic-specific HmiGraphicAlarmStateMappings definition
    /// to the common HmiGraphicStateMappings definition. 
    /// </summary>
    public class HmiGraphicAlarmStateMappingsDefinitionFix : SolutionValidatorTask
    {
        #region Fields

        public const string BasicPropsNamespace = "http://dev.vendor.example/scada/basic-props";

        /// <summary>
        /// The old type and assembly names are compared verbatim, with ordinal string equality,
        /// against the type and asm attributes.
        /// </summary>
        public static string HmiGraphicAlarmStateMappingsAssemblyName = @"RALROVO.SharkPLC.IDE.HmiGraphicEditor";

        public static string HmiGraphicAlarmStateMappingsFullName = @"RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.HmiGraphicAlarmStateMappings";

        /// <summary>
        /// Computed on first use from the loaded HmiGraphicStateMappings type, giving the simple
        /// assembly name without version, culture or key.
        /// </summary>
        public static readonly Lazy<string> HmiGraphicStateMappingsAssemblyName = new Lazy<string>(() =>
            new AssemblyName(typeof(HmiGraphicStateMappings).Assembly.FullName).Name);

        /// <summary>
        /// The full type name is passed through RemoveTypeNameOptionalParameters before being
        /// written into migrated attributes.
        /// </summary>
        public static readonly Lazy<string> HmiGraphicStateMappingsFullName = new Lazy<string>(() =>
            TypeNameRegularExpressions.RemoveTypeNameOptionalParameters(typeof(HmiGraphicStateMappings).FullName));

        #endregion Fields

        #region Construction

        public static HmiGraphicAlarmStateMappingsDefinitionFix Create()
        {
            return new HmiGraphicAlarmStateMappingsDefinitionFix();
        }

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private HmiGraphicAlarmStateMappingsDefinitionFix()
        {
        }

        #endregion Construction

        #region Check and Fix

        /// <summary>
        /// Performs the issue detection on the passed solution.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Reset first so that a run which finds nothing reports no issue, even if an earlier
            // run did.
            IssueDetected = false;
            // The extension comparison is case-sensitive, so only entries ending exactly in
            // .hmiproj are used.
            var solutionSubItems = SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
                .Where(fileInfo => fileInfo.Extension == ".hmiproj");

            // Templates are checked before gadget styles, so when both contain old mappings the
            // message names the templates.
            foreach (var hmiGraphicTemplateFile in solutionSubItems
                .SelectMany(hmiProjFileInfo => SolutionValidatorHelpers.GetTemplateFiles(hmiProjFileInfo, "hmi_graphic_template"))
                .ToArray())
            {
                XDocument hmiGraphicTemplateDocument = null;
                Exception ex = null;

                // Unloadable files are skipped; the exception returned is not used.
                if (!TryLoadDocument(hmiGraphicTemplateFile, out hmiGraphicTemplateDocument, out ex))
                {
                    continue;
                }

                // Any exception while checking a document is swallowed and the loop moves on to
                // the next file.
                try
                {
                    var issueDetected = CheckDpTableTemplate(hmiGraphicTemplateDocument);

                    if (issueDetected)
                    {
                        IssueDetected = true;
                        Message = RALROVO.Core.Gettext.GT._("Solution contains Hmi Graphic Templates with obsolete Hmi Graphic Alarm State Mappings definitions and needs to be converted.");
                        // Returns at the first hit, so later files are never opened.
                        return;
                    }
                }
                catch
                {
                    //ignore
                }
            }

            // Gadget styles are checked only when no template had an issue.
            foreach (var hmiGraphicGadgetStylesFile in solutionSubItems
                .SelectMany(hmiProjFileInfo => SolutionValidatorHelpers.GetTemplateFiles(hmiProjFileInfo, "hmi_graphic_gadget_styles"))
                .ToArray())
            {
                XDocument hmiGraphicGadgetDocument = null;
                Exception ex = null;

                if (!TryLoadDocument(hmiGraphicGadgetStylesFile, out hmiGraphicGadgetDocument, out ex))
                {
                    continue;
                }

                try
                {
                    var issueDetected = CheckDpTableTemplate(hmiGraphicGadgetDocument);

                    if (issueDetected)
                    {
                        IssueDetected = true;
                        Message = RALROVO.Core.Gettext.GT._("Solution contains Hmi Gadget Styles with obsolete Hmi Graphic Alarm State Mappings definitions and needs to be converted.");
                        return;
                    }

               
                }
                catch
                {
                    //ignore
                }
            }
        }
        
        /// <summary>
        /// Performs the issue fixing on the passed solution.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            // Unlike DetectIssue, this does not stop at the first hit; every template and gadget
            // styles file gets fixed.
            var solutionSubItems = SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
                .Where(fileInfo => fileInfo.Extension == ".hmiproj");

            foreach (var hmiGraphicTemplateFile in solutionSubItems
                .SelectMany(hmiProjFileInfo => SolutionValidatorHelpers.GetTemplateFiles(hmiProjFileInfo, "hmi_graphic_template"))
                .ToArray())
            {
                XDocument hmiGraphicTemplateDocument = null;
                Exception ex = null;

                if (!TryLoadDocument(hmiGraphicTemplateFile, out hmiGraphicTemplateDocument, out ex))
                {
                    continue;
                }

                try
                {
                    if (FixDpTableTemplate(hmiGraphicTemplateDocument))
                    {
                        // OpenOrCreate does not truncate, so after saving from position 0 any
                        // leftover tail is cut off. Example: if a 1200-byte file is saved as 1100
                        // bytes, Position ends at 1100 and SetLength(1100) drops the last 100
                        // stale bytes.
                        FileAccessLock.PerformActionSafe(hmiGraphicTemplateFile, fileStream =>
                        {
                            fileStream.Position = 0;
                            hmiGraphicTemplateDocument.Save(fileStream);
                            fileStream.Flush();
                            if (fileStream.Length > fileStream.Position)
                            {
                                fileStream.SetLength(fileStream.Position);
                            }
                        }, FileMode.OpenOrCreate);
                    };
                }
                catch
                {
                    //ignore
                }
            }

            foreach (var hmiGraphicGadgetStylesFile in solutionSubItems
                .SelectMany(hmiProjFileInfo => SolutionValidatorHelpers.GetTemplateFiles(hmiProjFileInfo, "hmi_graphic_gadget_styles"))
                .ToArray())
            {
                XDocument hmiGadgetStyleDocument = null;
                Exception ex = null;

                if (!TryLoadDocument(hmiGraphicGadgetStylesFile, out hmiGadgetStyleDocument, out ex))
                {
                    continue;
                }

                try
                {
                    if (FixDpTableTemplate(hmiGadgetStyleDocument))
                    {
                        FileAccessLock.PerformActionSafe(hmiGraphicGadgetStylesFile, fileStream =>
                        {
                            fileStream.Position = 0;
                            hmiGadgetStyleDocument.Save(fileStream);
                            fileStream.Flush();
                            if (fileStream.Length > fileStream.Position)
                            {
                                fileStream.SetLength(fileStream.Position);
                            }
                        }, FileMode.OpenOrCreate);
                    };
                }
                catch
                {
                    // Same effect as the empty catch above: processing goes on with the next
                    // styles file.
                    continue;
                }
            }
        }

        #endregion Check and Fix

        #region Processing

        /// <summary>
        /// Checks whether the passed document contains obsolete Hmi Graphic Alarm State Mappings definitions.
        /// </summary>
        public static bool CheckDpTableTemplate(XDocument dpTableTemplateDocument)
        {
            // Element local names are matched ignoring case, but the type and asm values must
            // match exactly, and both the old type and the old assembly are required.
            return dpTableTemplateDocument.Descendants()
                .Any(element => element.Name.LocalName.Equals(@"AlarmStatesMapping", StringComparison.InvariantCultureIgnoreCase) &&
                    SolutionValidatorHelpers.GetAttributeByInvariantName(element, @"type").Value == HmiGraphicAlarmStateMappingsFullName &&
                    SolutionValidatorHelpers.GetAttributeByInvariantName(element, @"asm").Value == HmiGraphicAlarmStateMappingsAssemblyName);
        }

        /// <summary>
        /// Rewrites type and asm on every matching AlarmStatesMapping and returns true if at least
        /// one was changed; reading the Lazy values here triggers their computation.
        /// </summary>
        public static bool FixDpTableTemplate(XDocument dpTableTemplateDocument)
        {
            bool isFixed = false;

            // Uses the same predicate as CheckDpTableTemplate; ToArray collects the matches before
            // their attributes are changed.
            foreach (var mappingElement in dpTableTemplateDocument.Descendants()
                .Where(element => element.Name.LocalName.Equals(@"AlarmStatesMapping", StringComparison.InvariantCultureIgnoreCase) &&
                    SolutionValidatorHelpers.GetAttributeByInvariantName(element, @"type").Value == HmiGraphicAlarmStateMappingsFullName &&
                    SolutionValidatorHelpers.GetAttributeByInvariantName(element, @"asm").Value == HmiGraphicAlarmStateMappingsAssemblyName)
                .ToArray())
            {
                isFixed = true;
                SolutionValidatorHelpers.GetAttributeByInvariantName(mappingElement, @"type").Value = HmiGraphicStateMappingsFullName.Value;
                SolutionValidatorHelpers.GetAttributeByInvariantName(mappingElement, @"asm").Value = HmiGraphicStateMappingsAssemblyName.Value;
            }

            return isFixed;
        }

        #endregion Processing
    }
}
