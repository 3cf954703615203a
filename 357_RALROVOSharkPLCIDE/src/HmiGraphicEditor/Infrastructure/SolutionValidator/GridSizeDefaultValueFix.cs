/*
 * Finds the graphic template files that belong to the solution's .hmiproj sub-items and looks for
 * GraphicEditorPage elements with no direct GridSize child. DetectIssue only reports through
 * IssueDetected and Message, and stops at the first template that needs work. FixIssue visits
 * every template, adds a GridSize of 10 where one is missing, and rewrites only the files it
 * changed. Both methods find files the same way, so every template that detection flags is one the
 * fix visits. Element names match on local name only, ignoring case and namespace.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Infrastructure;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Infrastructure.SolutionValidator
{
    public class GridSizeDefaultValueFix : SolutionValidatorTask
    {
        private GridSizeDefaultValueFix()
        {
        }

        public static GridSizeDefaultValueFix Create()
        {
            return new GridSizeDefaultValueFix();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Reset first so a result from an earlier run never carries over; a solution whose
            // revision is above 161372 returns here with no issue.
            IssueDetected = false;

            if (SolutionValidatorHelpers.GetRevision(solutionDocument) > 161372)
            {
                return;
            }

            var templateFiles = SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
                .Where(fileInfo => fileInfo.Extension == ".hmiproj")
                .SelectMany(hmiProjFileInfo => SolutionValidatorHelpers.GetTemplateFiles(hmiProjFileInfo, "hmi_graphic_template"))
                .ToArray();

            foreach (var templateFile in templateFiles)
            {
                // A file that fails to load is skipped quietly and does not stop detection.
                if (!XDocumentHelpers.TryLoad(templateFile.FullName, out var graphicTemplateDocument))
                {
                    continue;
                }

                if (!CheckGraphicTemplate(graphicTemplateDocument))
                {
                    continue;
                }

                IssueDetected = true;
                Message = GT._("Solution contains Graphic Templates with obsolete Grid Size default value and needs to be converted.");
                // One matching template is enough to flag the solution, so the remaining templates
                // are never loaded.
                break;
            }
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            var templateFiles = SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
                .Where(fileInfo => fileInfo.Extension == ".hmiproj")
                .SelectMany(hmiProjFileInfo => SolutionValidatorHelpers.GetTemplateFiles(hmiProjFileInfo, "hmi_graphic_template"))
                .ToArray();

            foreach (var templateFile in templateFiles)
            {
                if (!XDocumentHelpers.TryLoad(templateFile.FullName, out var graphicTemplateDocument))
                {
                    continue;
                }

                // A template that needed no change is not written, so its file stays untouched.
                if (!FixGraphicTemplate(graphicTemplateDocument))
                {
                    continue;
                }
                
                templateFile.PerformActionSafe(fileStream =>
                {
                    // Rewinds before saving so the document overwrites from the start. If the new
                    // XML is shorter than the old file, the SetLength step cuts off the leftover
                    // tail bytes. For example, if the old file is 500 bytes and the save ends at
                    // 480, the length is cut to 480.
                    fileStream.Position = 0;
                    graphicTemplateDocument.Save(fileStream);
                    fileStream.Flush();
                    if (fileStream.Length > fileStream.Position)
                    {
                        fileStream.SetLength(fileStream.Position);
                    }
                }, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Inheritable);
            }
        }

        /// <summary>
        /// Returns true as soon as one page lacks GridSize; a document with no pages returns false.
        /// </summary>
        public static bool CheckGraphicTemplate(XDocument graphicTemplateDocument)
        {
            var graphicEditorPageElements = graphicTemplateDocument.Descendants()
                .Where(element => element.Name.LocalName.Equals("GraphicEditorPage", StringComparison.InvariantCultureIgnoreCase))
                .ToArray();

            foreach (var graphicEditorPageElement in graphicEditorPageElements)
            {
                if (!graphicEditorPageElement.Elements().Any(child => child.Name.LocalName.Equals("GridSize", StringComparison.InvariantCultureIgnoreCase)))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool FixGraphicTemplate(XDocument graphicTemplateDocument)
        {
            bool templateChanged = false;
            
            // ToArray takes a snapshot of the pages so that adding children inside the loop does
            // not disturb the enumeration.
            foreach (var graphicEditorPageElement in graphicTemplateDocument.Descendants()
                         .Where(element => element.Name.LocalName.Equals("GraphicEditorPage", StringComparison.InvariantCultureIgnoreCase))
                         .ToArray())
            {
                if (!graphicEditorPageElement.Elements().Any(child => child.Name.LocalName.Equals("GridSize", StringComparison.InvariantCultureIgnoreCase)))
                {
                    // The new element always goes into one fixed namespace, whatever the page's
                    // own namespace is, and is appended as the page's last child.
                    graphicEditorPageElement.Add(new XElement(XNamespace.Get("http://dev.vendor.example/shark-ide-2") + "GridSize", 10));
                    templateChanged = true;
                }
            }

            return templateChanged;
        }
    }
}
