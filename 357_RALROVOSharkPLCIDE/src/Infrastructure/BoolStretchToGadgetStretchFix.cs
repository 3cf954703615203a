/*
 * Finds gadget stretch properties in HMI graphical templates and gadget style files that still
 * hold the boolean text "true" or "false", and rewrites them as the enum names
 * GadgetImageStretch.Stretch and GadgetImageStretch.None. DetectIssue and FixIssue both start from
 * the solution XML: ExtractHmiProjects loads the .hmiproj files it lists, and
 * ExtractGraphicalTemplates and ExtractGadgetStyles then load the template and style files each
 * project points to. The Check methods only report whether a boolean value exists, while the Fix
 * methods rewrite values through FixStretchPropertiesOnElement, and only changed files are saved.
 * FixGadgetSerializer applies the same rewrite to a serializer's current element in memory.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class BoolStretchToGadgetStretchFix : SolutionValidatorTask
    {
        /// <summary>
        /// Only FixGadgetSerializer uses this namespace; every other lookup here compares local
        /// names case-insensitively and ignores namespaces.
        /// </summary>
        private static readonly XNamespace DefaultNamespace = "http://dev.jalmedor.eu/shark-ide-2";
        /// <summary>
        /// Local names of the gadget or style child elements whose values are checked and
        /// rewritten; matching is case-insensitive, so "stretch" also counts.
        /// </summary>
        private static readonly string[] stretches = new string[] { "Stretch", "DecreaseButtonStretch", "IncreaseButtonStretch" };

        public static BoolStretchToGadgetStretchFix Create() => new BoolStretchToGadgetStretchFix();

        /// <summary>
        /// Returns true as soon as one gadget stretch property holds "true" or "false" in any
        /// letter case; only the first "pages" element anywhere in the document is searched. Pages
        /// without a Gadgets child and Gadgets without GadgetBase children are skipped. Values that
        /// are already enum names such as "Stretch" or "None" do not count, so a document fixed
        /// once checks as false.
        /// </summary>
        public bool CheckTemplateDocument(XDocument ghmiTemplateDocument)
        {
            var pagesElement = ghmiTemplateDocument.Descendants().FirstOrDefault(el => el.Name.LocalName.Equals("pages", StringComparison.InvariantCultureIgnoreCase));
            if (pagesElement is null)
            {
                return false;
            }

            var graphicalPageElements = pagesElement.Elements().Where(el => el.Name.LocalName.Equals("GraphicEditorPage", StringComparison.InvariantCultureIgnoreCase)).ToList();
            if (graphicalPageElements.Count is 0)
            {
                return false;
            }
            foreach (var pageElement in graphicalPageElements)
            {
                var gadgetsElement = pageElement.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("Gadgets", StringComparison.InvariantCultureIgnoreCase));
                if (gadgetsElement != null)
                {
                    var gadgetElements = gadgetsElement.Elements().Where(el => el.Name.LocalName.Equals("GadgetBase", StringComparison.InvariantCultureIgnoreCase)).ToList();
                    if (gadgetElements.Count is 0)
                    {
                        continue;
                    }
                    foreach (var gadget in gadgetElements)
                    {
                        foreach (var prop in gadget.Elements().Where(el => stretches.Any(stretch => stretch.Equals(el.Name.LocalName, StringComparison.InvariantCultureIgnoreCase))))
                        {
                            if (string.Equals(prop.Value, "true", StringComparison.InvariantCultureIgnoreCase)
                                || string.Equals(prop.Value, "false", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as CheckTemplateDocument, but over the direct Style children of the first
        /// "Styles" element; an empty or missing Styles element gives false.
        /// </summary>
        public bool CheckGadgetStylesDocument(XDocument gadgetStylesDocument)
        {

            var stylesElement = gadgetStylesDocument.Descendants().FirstOrDefault(el => el.Name.LocalName.Equals("Styles", StringComparison.InvariantCultureIgnoreCase));
            if (stylesElement is null)
            {
                return false;
            }

            var styles = stylesElement.Elements().Where(el => el.Name.LocalName.Equals("Style", StringComparison.InvariantCultureIgnoreCase)).ToList();
            if (styles.Count is 0)
            {
                return false;
            }

            foreach (var style in styles)
            {
                foreach (var prop in style.Elements().Where(el => stretches.Any(stretch => stretch.Equals(el.Name.LocalName, StringComparison.InvariantCultureIgnoreCase))))
                {
                    if (string.Equals(prop.Value, "true", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(prop.Value, "false", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Lazily yields each existing .hmiproj file listed in the solution, paired with its loaded
        /// XML; nothing is read until the caller enumerates. If the solution file's directory does
        /// not exist, nothing is yielded.
        /// </summary>
        public IEnumerable<Tuple<FileInfo, XDocument>> ExtractHmiProjects(XDocument solutionDocument, string fileName)
        {
            var file = new FileInfo(fileName);
            if (!file.Directory.Exists)
            {
                yield break;
            }

            // Only the first SubItemsPathsProperty element in the solution is used; any later ones
            // are ignored.
            var subitemsPathElement = solutionDocument.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals("SubItemsPathsProperty", StringComparison.InvariantCultureIgnoreCase));
            if (subitemsPathElement != null)
            {
                // Items without a "value" attribute give null from FirstOrDefault and are dropped
                // by OfType; the "hmiproj" suffix test is case-sensitive, so "X.HMIPROJ" is
                // skipped.
                var paths = subitemsPathElement.Elements().Where(el => el.Name.LocalName.Equals("item", StringComparison.InvariantCultureIgnoreCase))
                    .Select(el => el.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals("value", StringComparison.InvariantCultureIgnoreCase)))
                    .OfType<XAttribute>()
                    .Select(attr => attr.Value)
                    .Where(path => path.EndsWith("hmiproj"))
                    .ToArray();

                foreach (var path in paths)
                {
                    // Paths are taken relative to the solution's directory; for an absolute path,
                    // Path.Combine returns that path unchanged.
                    var document = new FileInfo(Path.Combine(file.Directory.FullName, path));
                    if (document.Exists)
                    {
                        XDocument hmiProjDocument = null;
                        // Opened read-only with read sharing; if the callback receives a null
                        // stream, the document stays null and the project is skipped rather than
                        // yielded.
                        FileAccessLock.PerformActionSafe(document, fs =>
                        {
                            if (fs != null)
                            {
                                hmiProjDocument = XDocument.Load(fs);
                            }
                        }, FileMode.Open, FileAccess.Read, FileShare.Read);

                        if (hmiProjDocument != null)
                        {
                            yield return Tuple.Create(document, hmiProjDocument);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites stretch values on every GadgetBase under the current element's Gadgets child;
        /// unlike the document walkers, the names must match DefaultNamespace exactly. The changed
        /// flags are discarded because the element is edited in place.
        /// </summary>
        internal void FixGadgetSerializer(RalrovoXmlSerializer serializer)
        {
            var gadgetBaseElement = serializer.CurrentElement;
            if (gadgetBaseElement is null)
            {
                return;
            }
            var gadgetsElement = gadgetBaseElement.Element(DefaultNamespace + "Gadgets");
            if (gadgetsElement is null)
            {
                return;
            }
            var gadgets = gadgetsElement.Elements(DefaultNamespace + "GadgetBase");
            foreach (var gadget in gadgets)
            {
                FixStretchPropertiesOnElement(gadget);
            }
        }

        /// <summary>
        /// Shared rewrite step for gadgets and styles. Example: a child
        /// &lt;Stretch&gt;TRUE&lt;/Stretch&gt; becomes "Stretch" and
        /// &lt;IncreaseButtonStretch&gt;false&lt;/IncreaseButtonStretch&gt; becomes "None"; any
        /// other value is left as it is. Returns true if at least one value changed, which decides
        /// whether the caller saves the file.
        /// </summary>
        private bool FixStretchPropertiesOnElement(XElement element)
        {
            bool changeFound = false;
            foreach (var prop in element.Elements().Where(el => stretches.Any(stretch => stretch.Equals(el.Name.LocalName, StringComparison.InvariantCultureIgnoreCase))))
            {
                if (string.Equals(prop.Value, "true", StringComparison.InvariantCultureIgnoreCase))
                {
                    prop.Value = GadgetImageStretch.Stretch.ToString();
                    changeFound = true;
                    // Skips the "false" test, although after the rewrite the new value could not
                    // match it anyway.
                    continue;
                }
                if (string.Equals(prop.Value, "false", StringComparison.InvariantCultureIgnoreCase))
                {
                    prop.Value = GadgetImageStretch.None.ToString();
                    changeFound = true;
                }
            }
            return changeFound;
        }

        /// <summary>
        /// For each project, yields every template file named by the DocumentStreamPath child of an
        /// hmi_graphic_template element, resolved against that project file's directory. Missing
        /// files and files that yield a null stream are skipped. Because this is lazy, FixIssue
        /// loads, fixes and saves one template before the next is loaded.
        /// </summary>
        public IEnumerable<Tuple<FileInfo, XDocument>> ExtractGraphicalTemplates(IEnumerable<Tuple<FileInfo, XDocument>> projects)
        {
            foreach (var project in projects)
            {
                var templates = project.Item2.Descendants().Where(el => el.Name.LocalName.Equals("hmi_graphic_template", StringComparison.InvariantCultureIgnoreCase));
                foreach (var template in templates)
                {
                    var pathElement = template.Elements().FirstOrDefault(el => el.Name.LocalName.Equals(ItemProperties.DocumentStreamPathProperty.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (pathElement != null)
                    {
                        var ghmiTemplate = new FileInfo(Path.Combine(project.Item1.Directory.FullName, pathElement.Value));
                        if (!ghmiTemplate.Exists)
                        {
                            continue;
                        }
                        XDocument ghmiTemplateDocument = null;
                        FileAccessLock.PerformActionSafe(ghmiTemplate, fs =>
                        {
                            if (fs != null)
                            {
                                ghmiTemplateDocument = XDocument.Load(fs);
                            }
                        }, FileMode.Open, FileAccess.Read, FileShare.Read);

                        if (ghmiTemplateDocument != null)
                        {
                            yield return Tuple.Create(ghmiTemplate, ghmiTemplateDocument);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ExtractGraphicalTemplates for hmi_graphic_gadget_styles entries, yielding each
        /// existing style file with its XML.
        /// </summary>
        public IEnumerable<Tuple<FileInfo, XDocument>> ExtractGadgetStyles(IEnumerable<Tuple<FileInfo, XDocument>> projects)
        {
            foreach (var project in projects)
            {
                var gadgetStyles = project.Item2.Descendants().Where(el => el.Name.LocalName.Equals("hmi_graphic_gadget_styles", StringComparison.InvariantCultureIgnoreCase));
                foreach (var gadgetStyle in gadgetStyles)
                {
                    var pathElement = gadgetStyle.Elements().FirstOrDefault(el => el.Name.LocalName.Equals(ItemProperties.DocumentStreamPathProperty.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (pathElement != null)
                    {
                        var gadgetStylesFile = new FileInfo(Path.Combine(project.Item1.Directory.FullName, pathElement.Value));
                        if (!gadgetStylesFile.Exists)
                        {
                            continue;
                        }
                        XDocument gadgetStylesDocment = null;
                        FileAccessLock.PerformActionSafe(gadgetStylesFile, fs =>
                        {
                            if (fs != null)
                            {
                                gadgetStylesDocment = XDocument.Load(fs);
                            }
                        }, FileMode.Open, FileAccess.Read, FileShare.Read);

                        if (gadgetStylesDocment != null)
                        {
                            yield return Tuple.Create(gadgetStylesFile, gadgetStylesDocment);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets both outputs first, so the result reflects only this call. Templates are checked
        /// before styles, and the search stops at the first document with a boolean value; the
        /// style files are opened only if no template matched.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;

            var gHmiProjData = ExtractHmiProjects(solutionDocument, fileName);
            // The project list is materialized so both extract passes reuse the already loaded
            // .hmiproj documents instead of rereading them.
            var projectsData = gHmiProjData.ToList();
            if (projectsData.Count > 0)
            {
                foreach (var pageData in ExtractGraphicalTemplates(projectsData))
                {
                    if (CheckTemplateDocument(pageData.Item2))
                    {
                        IssueDetected = true;
                        break;
                    }
                }
                if (!IssueDetected)
                {
                    foreach (var stylesData in ExtractGadgetStyles(projectsData))
                    {
                        if (CheckGadgetStylesDocument(stylesData.Item2))
                        {
                            IssueDetected = true;
                            break;
                        }
                    }
                }
            }

            if (IssueDetected)
            {
                // The message is passed through the gettext lookup, so the English text doubles as
                // the translation key.
                Message = GT._("Old version of Stretch properties was detected in Graphical Templates/Gadget Styles, IDE will change it to new stretch version.");
            }
        }

        /// <summary>
        /// Reads every template and style file from disk again, independently of any earlier
        /// DetectIssue call, and runs whether or not an issue was detected. Files with nothing to
        /// change are left untouched on disk.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            var projectsData = ExtractHmiProjects(solutionDocument, fileName).ToList();
            if (projectsData.Count > 0)
            {
                foreach (var pageData in ExtractGraphicalTemplates(projectsData))
                {
                    // If two projects reference the same template, the second load reads the
                    // already fixed file, finds no boolean values and does not save it again.
                    if (FixGraphicalTemplateDocument(pageData.Item2))
                    {
                        // FileMode.Create truncates the existing file before the fixed XML is
                        // written, and FileShare.None blocks other access during the write;
                        // loading the document has already finished by this point.
                        FileAccessLock.PerformActionSafe(pageData.Item1, fs =>
                        {
                            if (fs != null)
                            {
                                pageData.Item2.Save(fs);
                            }
                        }, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                    }
                }

                // Style files are processed only after every template has been handled.
                foreach (var stylesData in ExtractGadgetStyles(projectsData))
                {
                    if (FixGadgetStylesDocument(stylesData.Item2))
                    {
                        FileAccessLock.PerformActionSafe(stylesData.Item1, fs =>
                        {
                            if (fs != null)
                            {
                                stylesData.Item2.Save(fs);
                            }
                        }, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the stretch rewrite to each direct Style child of the first "Styles" element and
        /// returns true if any value changed. It visits all styles rather than stopping at the
        /// first change, so every boolean value is converted in one pass.
        /// </summary>
        public bool FixGadgetStylesDocument(XDocument gadgetStylesDocument)
        {
            bool changeFound = false;
            var stylesElement = gadgetStylesDocument.Descendants().FirstOrDefault(el => el.Name.LocalName.Equals("Styles", StringComparison.InvariantCultureIgnoreCase));
            if (stylesElement is null)
            {
                return changeFound;
            }

            var styles = stylesElement.Elements().Where(el => el.Name.LocalName.Equals("Style", StringComparison.InvariantCultureIgnoreCase)).ToList();
            if (styles.Count is 0)
            {
                return changeFound;
            }

            foreach (var style in styles)
            {
                if (FixStretchPropertiesOnElement(style))
                {
                    changeFound = true;
                }
            }

            return changeFound;
        }

        /// <summary>
        /// Same page, Gadgets and GadgetBase walk as CheckTemplateDocument, but it rewrites every
        /// match instead of stopping at the first one. A missing "pages" element or a page list
        /// with no GraphicEditorPage returns false without changing anything.
        /// </summary>
        public bool FixGraphicalTemplateDocument(XDocument ghmiTemplateDocument)
        {
            bool changeFound = false;

            var pagesElement = ghmiTemplateDocument.Descendants().FirstOrDefault(el => el.Name.LocalName.Equals("pages", StringComparison.InvariantCultureIgnoreCase));
            if (pagesElement is null)
            {
                return changeFound;
            }

            var graphicalPageElements = pagesElement.Elements().Where(el => el.Name.LocalName.Equals("GraphicEditorPage", StringComparison.InvariantCultureIgnoreCase)).ToList();
            if (graphicalPageElements.Count == 0)
            {
                return changeFound;
            }

            foreach (var pageElement in graphicalPageElements)
            {
                var gadgetsElement = pageElement.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("Gadgets", StringComparison.InvariantCultureIgnoreCase));
                if (gadgetsElement != null)
                {
                    var gadgetElements = gadgetsElement.Elements().Where(el => el.Name.LocalName.Equals("GadgetBase", StringComparison.InvariantCultureIgnoreCase)).ToList();
                    if (gadgetElements.Count == 0)
                    {
                        continue;
                    }
                    foreach (var gadget in gadgetElements)
                    {
                        if (FixStretchPropertiesOnElement(gadget))
                        {
                            changeFound = true;
                        }
                    }
                }
            }
            return changeFound;
        }
    }
}
