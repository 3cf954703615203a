/*
 * Reports controllers whose name clashes with a project name or with another controller in the
 * solution; it only warns and changes nothing. Project names come from the Name element of each
 * .spr file listed under SubItemsPathsProperty, with paths resolved against the solution file's
 * folder, and are collected case-insensitively. Each controller name is then added to the same
 * set, and any name already present is recorded as a duplicate for the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// This solution validator task detects if there is duplicity in module origins.
    /// </summary>
    public class ModuleOriginDuplicityWarning : SolutionValidatorTask
    {
        private ModuleOriginDuplicityWarning()
            : base()
        { }

        public static SolutionValidatorTask Create()
        {
            return new ModuleOriginDuplicityWarning();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            this.IssueDetected = false;
            this.Message = null;

            var solutionFileInfo = new FileInfo(fileName);
            var solutionDirectory = solutionFileInfo.Directory;

            var subitems = solutionDocument.Descendants(XName.Get("SubItemsPathsProperty", XML_NAMESPACE_SHARKIDE2)).FirstOrDefault();
            // This stays null when the solution has no SubItemsPathsProperty element, and the loop
            // below replaces that with an empty sequence. The .spr extension test is
            // case-sensitive.
            var sprFilesPaths = subitems?.Descendants(XName.Get("item", XML_NAMESPACE_SHARKIDE2)).Attributes(XName.Get("value")).Select(a => new FileInfo(Path.Combine(solutionDirectory.FullName, a.Value))).Where(f => f.Extension == ".spr");

            var projectNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var duplicitNames = new HashSet<string>();

            foreach (FileInfo sprFilePath in sprFilesPaths ?? Enumerable.Empty<FileInfo>())
            {
                // Files that fail to load are skipped and do not affect the result.
                if (TryLoadDocument(sprFilePath, out XDocument xdoc, out var _))
                {
                    var name = xdoc.Root.Element(XName.Get("Name", XML_NAMESPACE_SHARKIDE2))?.Value;
                    if (!string.IsNullOrEmpty(name))
                    {
                        // Project names are added without checking the result, so two projects
                        // sharing a name are not themselves reported.
                        projectNames.Add(name);
                    }
                }
            }

            var modules = solutionDocument.Descendants(XName.Get("controller", XML_NAMESPACE_SHARKIDE2));
            foreach (var module in modules)
            {
                var name = module.Element(XName.Get("Name", XML_NAMESPACE_SHARKIDE2))?.Value;
                if (!string.IsNullOrEmpty(name))
                {
                    // Add returns false when the name is already in the set, ignoring case; for
                    // example a project named "Main" and a controller named "main" put "main" in
                    // the duplicate list.
                    if (!projectNames.Add(name))
                    {
                        duplicitNames.Add(name);
                    }
                }
            }

            // With no duplicates, IssueDetected stays false and Message stays null.
            if (duplicitNames.Count > 0)
            {
                this.IssueDetected = true;
                this.Message = SH.Format(GT._("Controllers cannot share name as projects or other controllers, rename the following: {0}"), string.Join(", ", duplicitNames));
            }
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            // nothing to be done, message to be shown to the user only
        }

        private static string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";
    }
}
