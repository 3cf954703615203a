/*
 * Finds image resources that still carry a Source child in the hmiproj projects listed by a
 * solution document, then replaces each one with a relative-source element and rewrites the
 * project file. DetectIssue and FixIssue each repeat the same discovery on their own: take the
 * first SubItemsPathsProperty, keep its item values ending in "hmiproj", resolve them against the
 * solution file's folder and load each existing project. DetectIssue only sets IssueDetected and
 * Message. FixIssue neither reads nor resets them, so it can run without a prior detection.
 */
namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

    public class SourceToRelativeSourceFix : SolutionValidatorTask
    {
        /// <summary>
        /// Namespace given to the new relative-source elements; all lookups elsewhere compare local
        /// names only, so incoming namespaces are ignored.
        /// </summary>
        private static readonly XNamespace DefaultNamespace = "http://dev.vendor.example/shark-ide-2";

        public static SourceToRelativeSourceFix Create()
        {
            return new SourceToRelativeSourceFix();
        }

        /// <summary>
        /// Clears IssueDetected and Message first so an earlier run's result cannot carry over,
        /// then stops at the first project that has any Source element.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            this.IssueDetected = false;
            this.Message = null;

            FileInfo solutionFile = new FileInfo(fileName);

            // With no solution folder there is nothing to resolve against, so the method returns
            // with IssueDetected false.
            if (solutionFile.Directory.Exists == false)
            {
                return;
            }

            // Only the first SubItemsPathsProperty anywhere in the document is used, matched by
            // local name ignoring case.
            XElement subItemPathsProperty =
                solutionDocument.Descendants().FirstOrDefault(
                    d => d.Name.LocalName.Equals("SubItemsPathsProperty", StringComparison.InvariantCultureIgnoreCase));

            if (subItemPathsProperty != null)
            {
                // Items with no value attribute give null, and OfType drops those nulls. The
                // suffix test is case-sensitive, so "Panels/Main.hmiproj" is kept and
                // "Main.HMIPROJ" is not.
                string[] subItemsPath =
                    subItemPathsProperty.Elements()
                        .Where(el => el.Name.LocalName.Equals("item", StringComparison.InvariantCultureIgnoreCase))
                        .Select(
                            el =>
                            el.Attributes()
                                .FirstOrDefault(
                                    attr => attr.Name.LocalName.Equals("value", StringComparison.InvariantCultureIgnoreCase)))
                        .OfType<XAttribute>()
                        .Select(attr => attr.Value)
                        .Where(path => path.EndsWith("hmiproj")).ToArray();

                foreach (string subItemPath in subItemsPath)
                {
                    // If subItemPath is rooted, Path.Combine returns it unchanged and the solution
                    // folder is ignored.
                    FileInfo hmiProjFile = new FileInfo(Path.Combine(solutionFile.Directory.FullName, subItemPath));
                    XDocument hmiProjDocument = null;
                    Exception loadException = null;
                    // Missing projects and failed loads are skipped quietly; loadException is
                    // never read.
                    if (hmiProjFile.Exists && TryLoadDocument(hmiProjFile, out hmiProjDocument, out loadException))
                    {
                        foreach (var resource in hmiProjDocument.Descendants().Where(
                            el =>
                                {
                                    string elName = el.Name.LocalName;

                                    return
                                        elName.Equals(
                                            "hmi_resources_default_image",
                                            StringComparison.InvariantCultureIgnoreCase)
                                        || elName.Equals(
                                            "hmi_resources_image",
                                            StringComparison.InvariantCultureIgnoreCase);
                                }))
                        {
                            // Only direct children of the resource count, and one Source is enough
                            // to report the issue.
                            if (
                                resource.Elements().FirstOrDefault(
                                    el =>
                                    el.Name.LocalName.Equals(
                                        "Source",
                                        StringComparison.InvariantCultureIgnoreCase)) != null)
                            {
                                this.IssueDetected = true;
                                // Leaves the resource loop; the check below then leaves the
                                // project loop, so later projects are not loaded.
                                break;
                            }
                        }

                        if (this.IssueDetected)
                        {
                            break;
                        }
                    }
                }
            }

            if (this.IssueDetected)
            {
                // The message is only set when an issue was found, so it stays null otherwise and
                // is passed through GT._ for translation.
                this.Message = GT._("Source property was detected, IDE will change those to relative sources");
            }
        }

        /// <summary>
        /// Repeats DetectIssue's discovery so it works on the current files, whatever an earlier
        /// detection reported.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            FileInfo solutionFile = new FileInfo(fileName);

            if (solutionFile.Directory.Exists == false)
            {
                return;
            }

            XElement subItemPathsProperty =
                solutionDocument.Descendants().FirstOrDefault(
                    d => d.Name.LocalName.Equals("SubItemsPathsProperty", StringComparison.InvariantCultureIgnoreCase));

            if (subItemPathsProperty != null)
            {
                string[] subItemsPath =
                    subItemPathsProperty.Elements()
                        .Where(el => el.Name.LocalName.Equals("item", StringComparison.InvariantCultureIgnoreCase))
                        .Select(
                            el =>
                            el.Attributes()
                                .FirstOrDefault(
                                    attr => attr.Name.LocalName.Equals("value", StringComparison.InvariantCultureIgnoreCase)))
                        .OfType<XAttribute>()
                        .Select(attr => attr.Value)
                        .Where(path => path.EndsWith("hmiproj")).ToArray();

                foreach (string subItemPath in subItemsPath)
                {
                    FileInfo hmiProjFile = new FileInfo(Path.Combine(solutionFile.Directory.FullName, subItemPath));
                    XDocument hmiProjDocument = null;
                    Exception loadException = null;
                    if (hmiProjFile.Exists && TryLoadDocument(hmiProjFile, out hmiProjDocument, out loadException))
                    {
                        bool docChanged = false;
                        foreach (var resource in hmiProjDocument.Descendants().Where(
                            el =>
                                {
                                    string elName = el.Name.LocalName;

                                    return
                                        elName.Equals(
                                            "hmi_resources_default_image",
                                            StringComparison.InvariantCultureIgnoreCase)
                                        || elName.Equals(
                                            "hmi_resources_image",
                                            StringComparison.InvariantCultureIgnoreCase);
                                }))
                        {
                            // Takes the first Source child only, so any further Source children of
                            // the same resource are left in place this run.
                            var sourceElement =
                                resource.Elements().FirstOrDefault(
                                    el =>
                                    el.Name.LocalName.Equals(
                                        "Source",
                                        StringComparison.InvariantCultureIgnoreCase));

                            if (sourceElement != null)
                            {
                                var valueAttribute =
                                    sourceElement.Attributes()
                                        .FirstOrDefault(
                                            attr =>
                                            attr.Name.LocalName.Equals(
                                                "value",
                                                StringComparison.InvariantCultureIgnoreCase));

                                if (valueAttribute != null)
                                {
                                    string currentValue = valueAttribute.Value;
                                    // For a missing or empty value no relative source is added,
                                    // but the Source element is still removed below.
                                    if (string.IsNullOrEmpty(currentValue) == false)
                                    {
                                        // The path is made relative to the hmiproj file's own
                                        // folder, not the solution's, because the project file is
                                        // where it is stored.
                                        var relativeSource = currentValue.CreateRelativeUri(hmiProjFile.Directory.FullName);

                                        // The element name comes from
                                        // RelativeSourceProperty.ShortName in DefaultNamespace,
                                        // while its value attribute has no namespace. It is
                                        // appended as the resource's last child.
                                        var relativeSourceElem = new XElement(DefaultNamespace + HmiResourceItemProperties.RelativeSourceProperty.ShortName);
                                        relativeSourceElem.Add(new XAttribute("value", relativeSource));

                                        resource.Add(relativeSourceElem);
                                    }
                                }

                                // Removal happens whether or not a replacement was added, so every
                                // Source that was found is gone afterwards.
                                sourceElement.Remove();

                                // Any removal marks the document for saving, even if no
                                // replacement was written.
                                docChanged = true;
                            }
                        }

                        if (docChanged)
                        {
                            // Only changed projects are rewritten. FileMode.Create truncates the
                            // existing file, so a shorter document leaves no old bytes at its end.
                            hmiProjFile.PerformActionSafe(
                                fs =>
                                    {
                                        // A null stream means nothing is written and the project
                                        // on disk stays as it was.
                                        if (fs != null)
                                        {
                                            hmiProjDocument.Save(fs);
                                        }
                                    }, FileMode.Create, FileAccess.ReadWrite, FileShare.Inheritable);
                        }
                    }
                }
            }
        }
    }
}
