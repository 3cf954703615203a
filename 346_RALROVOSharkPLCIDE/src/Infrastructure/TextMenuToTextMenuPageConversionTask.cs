/*
 * Migrates an IDE solution so that terminals able to show text menus on a graphical display stop
 * referencing text-menu device templates directly and instead reference a graphical template whose
 * pages link those text templates. DetectIssue only inspects the solution XML: it reads
 * configuration ids, checks each terminal's hardware capabilities and looks for leftover text-menu
 * template elements. FixIssue loads every referenced HMI project and its template documents and
 * indexes the templates by id. For each matching terminal it finds or creates a wrapper graphical
 * template, adds a page for the text template, and rewrites the terminal's graphic template
 * element. It collects the changed template and project documents and writes them back only after
 * all terminals have been processed.
 */
using System.Xml.Linq;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// The two XML namespaces and the URL regex are static and read-only, so every instance works
    /// with the same element names and link format.
    /// </summary>
    public class TextMenuToTextMenuPageConversionTask : SolutionValidatorTask
    {
        public static TextMenuToTextMenuPageConversionTask Create()
        {
            return new TextMenuToTextMenuPageConversionTask();
        }

        /// <summary>
        /// Issue state is reset first, so a previous run's result never carries over. The
        /// capability check is done with local platform capabilities enabled. The search stops at
        /// the first capable terminal that still has either the plain TextMenuDeviceTemplate
        /// element or one suffixed with a configuration id.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;
            // Deploy items are materialized once, because they are enumerated twice: once for
            // configurations and once for terminals.
            var deployItems = GetDeployItems(solutionDocument).ToArray();
            // Configurations whose internalid attribute is missing or empty are dropped, so the
            // suffixed element names built from these ids are never just
            // "TextMenuDeviceTemplate_".
            var configs = FindConfigurations(deployItems)
                .Select(c => FindAttribute(c, "internalid", StringComparison.InvariantCultureIgnoreCase))
                .OfType<XAttribute>()
                .Select(a => a.Value)
                .Where(v => !string.IsNullOrEmpty(v))
                .ToArray();
            foreach (var term in FindElements(deployItems, "terminal", StringComparison.InvariantCultureIgnoreCase))
            {
                if (CheckTerminalByCaps(term, configs, true))
                {
                    if (FindElement(term, "TextMenuDeviceTemplate", StringComparison.InvariantCultureIgnoreCase) != null)
                    {
                        IssueDetected = true;
                        break;
                    }
                    else
                    {
                        foreach (var conf in configs)
                        {
                            if (FindElement(term, "TextMenuDeviceTemplate_" + conf, StringComparison.InvariantCultureIgnoreCase) != null)
                            {
                                IssueDetected = true;
                                break;
                            }
                        }
                        // The inner break only leaves the configuration loop, so this second check
                        // is needed to also leave the terminal loop.
                        if (IssueDetected)
                        {
                            break;
                        }
                    }
                }
            }
            if (IssueDetected)
            {
                Message = global::RALROVO.Core.Gettext.GT.@_("Addition of TextTemplates changed, existing text templates will be added to graphical ones.");
            }
        }

        /// <summary>
        /// Runs in three phases: index templates from all HMI projects, rewrite each capable
        /// terminal in memory, then save every touched document. The capability check here passes
        /// false, so only the capabilities stored on the terminal are used, without the platform
        /// lookup.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            var deployItems = GetDeployItems(solutionDocument).ToArray();
            var defGroupId = GetDefaultGroupId(solutionDocument);
            var configs = FindConfigurations(deployItems)
                .Select(c => FindAttribute(c, "internalid", StringComparison.InvariantCultureIgnoreCase))
                .OfType<XAttribute>()
                .Select(a => a.Value)
                .Where(v => !string.IsNullOrEmpty(v))
                .ToArray();

            // Despite the names, entries whose Item1 flag is true (hmi_graphic_template elements)
            // go into textTemplates, and hmi_text_template entries go into graphicTemplates. When
            // an id appears more than once, the first occurrence wins.
            var textTemplates = new Dictionary<Guid, TemplateInfo>();
            var graphicTemplates = new Dictionary<Guid, TemplateInfo>();
            foreach (var prj in ExtractHmiProjects(solutionDocument, fileName))
            {
                foreach (var tempInfo in ExtractTemplates(prj.Item1, prj.Item2,
                    HmiTemplateType.TextTemplateTextMenu))
                {
                    var container = tempInfo.Item1 ? textTemplates : graphicTemplates;
                    var templ = tempInfo.Item2;
                    if (!container.ContainsKey(templ.Id))
                    {
                        container.Add(templ.Id, templ);
                    }
                }
            }
            // Tuple equality compares its items with their own Equals, and FileInfo and XDocument
            // compare by reference. Adding the same project FileInfo and document again, for
            // example after creating several wrappers in one project, therefore produces a single
            // save.
            var savedFiles = new HashSet<Tuple<FileInfo, XDocument>>();
            foreach (var term in FindElements(deployItems, "terminal", StringComparison.InvariantCultureIgnoreCase))
            {
                if (CheckTerminalByCaps(term, configs, false))
                {
                    // Each entry's Config is string.Empty for the unsuffixed element, or the
                    // configuration id for a suffixed one.
                    var textDeviceTemplates = new List<TemplateInfo>();
                    var graphDeviceTemplates = new List<TemplateInfo>();
                    var textDevTempl = FindElement(term, "TextMenuDeviceTemplate", StringComparison.InvariantCultureIgnoreCase);
                    if (textDevTempl != null)
                    {
                        textDeviceTemplates.Add(new TemplateInfo { Config = string.Empty, Id = GetTemplateGuid(textDevTempl)});
                        // Text device template elements are removed as they are read. Graphic ones
                        // stay in place here and are replaced further down, once the target
                        // template is known.
                        textDevTempl.Remove();
                    }
                    var graphDevTempl = FindElement(term, "GraphicDeviceTemplate", StringComparison.InvariantCultureIgnoreCase);
                    if (graphDevTempl != null)
                    {
                        graphDeviceTemplates.Add(new TemplateInfo { Config = string.Empty, Id = GetTemplateGuid(graphDevTempl) });
                    }
                    foreach (var conf in configs)
                    {
                        textDevTempl = FindElement(term, "TextMenuDeviceTemplate_" + conf, StringComparison.InvariantCultureIgnoreCase);
                        if (textDevTempl != null)
                        {
                            textDeviceTemplates.Add(new TemplateInfo {Config = conf, Id = GetTemplateGuid(textDevTempl)});
                            textDevTempl.Remove();
                        }
                        graphDevTempl = FindElement(term, "GraphicDeviceTemplate_" + conf, StringComparison.InvariantCultureIgnoreCase);
                        if (graphDevTempl != null)
                        {
                            graphDeviceTemplates.Add(new TemplateInfo { Config = conf, Id = GetTemplateGuid(graphDevTempl) });
                        }
                    }
                    var elem = FindElement(term, "TextMenuDefinitionPath", StringComparison.InvariantCultureIgnoreCase);
                    if (elem != null)
                    {
                        elem.Remove();
                    }
                    // Pairs each text template with the graphic template of the same
                    // configuration. A configuration-specific text template with no graphic
                    // template of its own falls back to the default one. For example, text for "A"
                    // with only an unsuffixed graphic element uses that element. A default text
                    // template never falls back.
                    foreach (var textTemplate in textDeviceTemplates)
                    {
                        var graphTempl = graphDeviceTemplates.FirstOrDefault(gr => gr.Config == textTemplate.Config);
                        if (graphTempl == null && textTemplate.Config != string.Empty)
                        {
                            graphTempl = graphDeviceTemplates.FirstOrDefault(gr => gr.Config == string.Empty);
                        }
                        bool savedProject = false;
                        bool savedGraph = false;
                        TemplateInfo graphicalTemplateInfo = null;
                        if (graphTempl != null)
                        {
                            // Reuses the graphical template document that the terminal already
                            // points at, if that template was loaded from a project.
                            textTemplates.TryGetValue(graphTempl.Id, out graphicalTemplateInfo);
                        }
                        // The second lookup uses the text template id as the key. This succeeds
                        // for wrappers created earlier in this run, because they are stored under
                        // that id, so terminals sharing a text template share a single wrapper.
                        if (graphicalTemplateInfo == null && !textTemplates.TryGetValue(textTemplate.Id, out graphicalTemplateInfo))
                        {
                            TemplateInfo origTemplateInfo;
                            if (!graphicTemplates.TryGetValue(textTemplate.Id, out origTemplateInfo))
                            {
                                // With no text template entry for this id, any loaded template of
                                // either kind is taken. Only its project, name and association are
                                // used, to decide where the wrapper is placed.
                                origTemplateInfo = graphicTemplates.Select(kvp => kvp.Value).Concat(textTemplates.Select(kvp => kvp.Value)).FirstOrDefault();
                            }
                            if (origTemplateInfo == null)
                            {
                                // Without any loaded template there is no project to host a
                                // wrapper, so this text template is skipped.
                                continue;
                            }
                            var guid = Guid.NewGuid();
                            var dir = origTemplateInfo.ProjectFile;
                            var prjDoc = origTemplateInfo.ProjectDocument;
                            // The new document starts with empty pages and templatePages elements.
                            // EnsureTemplatePages then finds templatePages already present and
                            // does not renumber.
                            var sref = new XElement(DefaultNamespace + "hmiGraphicTemplate",
                                new XAttribute(XNamespace.Xmlns + "r", ReferencesNamespace),
                                new XElement(DefaultNamespace + "pages"), new XElement(DefaultNamespace + "templatePages")
                                );
                            // The wrapper file is named after its fresh GUID with the .ghmi
                            // extension, in the same directory as the project file it is
                            // registered in.
                            graphicalTemplateInfo = new TemplateInfo()
                            {
                                Id = guid,
                                Name = origTemplateInfo.Name + "_Wrapper",
                                Associated = origTemplateInfo.Associated,
                                TemplateFile = dir.Directory.GetFileInfo(guid + ".ghmi"),
                                ProjectDocument = prjDoc,
                                ProjectFile = dir
                            };

                            // Registers the wrapper as a project item whose stream path is
                            // relative to the project directory. This matches how ExtractTemplates
                            // resolves template documents on a later run.
                            FindElement(prjDoc.Root, "items", StringComparison.InvariantCultureIgnoreCase).Add(
                                new XElement(DefaultNamespace + "hmi_graphic_template",
                                new XAttribute("type", "hmi_graphic_template"),
                                new XElement(DefaultNamespace + ItemProperties.NameProperty.ShortName, graphicalTemplateInfo.Name),
                                new XElement(DefaultNamespace + HmiGraphicTemplateItemProperties.TypeProperty.ShortName, HmiTemplateType.TextTemplateTextMenu.ToString()),
                                new XElement(DefaultNamespace + HmiGraphicTemplateItemProperties.AssociatedTerminalProperty.ShortName, graphicalTemplateInfo.Associated != null ? new XAttribute("id", graphicalTemplateInfo.Associated) : null),
                                new XElement(DefaultNamespace + ItemProperties.IdProperty.ShortName, graphicalTemplateInfo.Id.ToString()),
                                new XElement(DefaultNamespace + ItemProperties.DocumentStreamPathProperty.ShortName, graphicalTemplateInfo.Id.ToString() + ".ghmi"))
                                );
                            // The project document changed, so it must be queued for saving below.
                            savedProject = true;
                            var graphicTemplate = new XDocument(sref);
                            graphicalTemplateInfo.TemplateDocument = graphicTemplate;
                            // Keyed by the text template id, not the wrapper's own id, so the
                            // lookup at the second TryGetValue above finds it for later terminals.
                            textTemplates.Add(textTemplate.Id, graphicalTemplateInfo);
                        }

                        var graphTempDoc = graphicalTemplateInfo.TemplateDocument;
                        bool addPage = false;
                        // The flag is passed by reference because creating templatePages also
                        // changes the graphical document and must trigger its save.
                        var gPages = EnsureTemplatePages(graphTempDoc, ref savedGraph);
                        // Despite its name, addPage becomes true when a page already links this
                        // text template. A new page is appended only when it stays false, which
                        // keeps repeated runs from adding duplicate pages.
                        foreach (var gPage in gPages.Elements(DefaultNamespace + "TextMenuGraphicEditorPage"))
                        {
                            var textTempl = FindElement(gPage, "TextTemplate", StringComparison.InvariantCultureIgnoreCase);
                            if (textTempl != null)
                            {
                                // Page links hold Url directly under TextTemplate, without the
                                // TargetTemplateLink wrapper used on terminals, hence wrapped is
                                // false.
                                var templGuid = GetTemplateGuid(textTempl, false);
                                if (templGuid == textTemplate.Id)
                                {
                                    addPage = true;
                                    break;
                                }
                            }
                        }
                        if (!addPage)
                        {
                            string name = null;
                            TemplateInfo templInfo;
                            // The page title comes from the hmi_text_template entry's name. When
                            // that text template was not loaded, the GUID text is used instead.
                            if (graphicTemplates.TryGetValue(textTemplate.Id, out templInfo))
                            {
                                name = templInfo.Name;
                            }
                            name = name ?? textTemplate.Id.ToString();
                            savedGraph = true;
                            gPages.Add(new XElement(DefaultNamespace + "TextMenuGraphicEditorPage",
                                new XAttribute(ReferencesNamespace + "type",
                                    "17dfd002-bb97-45d4-b021-9f1ec9757b83"),
                                new XElement(DefaultNamespace + "TextTemplate",
                                    new XAttribute("type", "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TemplateLink"),
                                    new XAttribute("asm", "RALROVO.SharkPLC.IDE.HmiEditor"),
                                    new XElement(DefaultNamespace + "Url",
                                        $"template://{textTemplate.Id}")),
                                new XElement(DefaultNamespace + "Id", Guid.NewGuid()),
                                new XElement(DefaultNamespace + "Title", name),
                                new XElement(DefaultNamespace + "UserGroup", XmlConvert.ToString(defGroupId))));
                        }
                        if (savedGraph)
                        {
                            savedFiles.Add(new Tuple<FileInfo, XDocument>(graphicalTemplateInfo.TemplateFile, graphicalTemplateInfo.TemplateDocument));
                        }
                        if (savedProject)
                        {
                            savedFiles.Add(new Tuple<FileInfo, XDocument>(graphicalTemplateInfo.ProjectFile,
                                graphicalTemplateInfo.ProjectDocument));
                        }

                        // The rewritten element keeps the configuration suffix of the text
                        // template it replaces. For example, Config "A" yields
                        // GraphicDeviceTemplate_A, and an empty Config yields the plain name.
                        var newName = DefaultNamespace + (string.IsNullOrEmpty(textTemplate.Config)
                                          ? "GraphicDeviceTemplate"
                                          : "GraphicDeviceTemplate_" + textTemplate.Config);
                        // Any previous element of that name is removed first, so the terminal ends
                        // up with exactly one element per configuration pointing at the chosen
                        // graphical template.
                        var existingElement = term.Element(newName);
                        existingElement?.Remove();
                        term.Add(new XElement(newName,
                                    new XAttribute("type",
                                        "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.HmiGraphicTemplateExportInfo"),
                                    new XAttribute("asm", "RALROVO.SharkPLC.IDE.HmiGraphicEditor"),
                                    new XElement(DefaultNamespace + "TargetTemplateLink",
                                        new XAttribute("type",
                                            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateLink"),
                                        new XAttribute("asm", "RALROVO.SharkPLC.IDE.HmiGraphicEditor"),
                                        new XElement(DefaultNamespace + "Url", $"template://{graphicalTemplateInfo.Id}")
                                    )
                                )
                            );
                    }
                }
            }
            // FileMode.Create truncates each target, so the whole in-memory document replaces the
            // file content. A file whose stream comes back null is left untouched.
            foreach (var savedFile in savedFiles)
            {
                savedFile.Item1.PerformActionSafe(fs =>
                {
                    if (fs != null)
                    {
                        savedFile.Item2.Save(fs);
                    }
                }, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            }
        }

        /// <summary>
        /// Walks items/deploy/GroupsDefinitions in the solution. It returns the ID of the first
        /// item whose IsDefault is "true" and whose ID parses, whatever its sign. Otherwise it
        /// returns the first positive ID seen. Example: items (ID 0), (ID 4), (ID 2, IsDefault
        /// true) return 2. Without that flag the result is 4.
        /// </summary>
        private int GetDefaultGroupId(XDocument document)
        {
            int? defaultGroupId = null;
            var root = FindElement(document.Root, "items", StringComparison.InvariantCultureIgnoreCase);
            if (root != null)
            {
                var deploy = FindElement(root, "deploy", StringComparison.InvariantCultureIgnoreCase);
                if (deploy != null)
                {
                    var groupsDef = FindElement(deploy, "GroupsDefinitions", StringComparison.InvariantCultureIgnoreCase);
                    if (groupsDef != null)
                    {
                        foreach (var item in FindElements(groupsDef, "item", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var elem = FindElement(item, "IsDefault", StringComparison.InvariantCultureIgnoreCase);
                            if (elem != null && string.Equals(elem.Value, "true", StringComparison.InvariantCultureIgnoreCase))
                            {
                                elem = FindElement(item, "ID", StringComparison.InvariantCultureIgnoreCase);
                                if (elem != null && Int32.TryParse(elem.Value, out var groupId))
                                {
                                    return groupId;
                                }
                            }
                            // Only positive IDs become the fallback, and once one is recorded
                            // later items are only checked for the IsDefault flag.
                            if (!defaultGroupId.HasValue)
                            {
                                elem = FindElement(item, "ID", StringComparison.InvariantCultureIgnoreCase);
                                if (elem != null && Int32.TryParse(elem.Value, out var groupId))
                                {
                                    if (groupId > 0)
                                    {
                                        defaultGroupId = groupId;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // When the solution lists no usable group, a default group is created through the
            // groups manager and its ID is used.
            return defaultGroupId ?? GroupsParametersManager.Current.CreateDefaultGroup().ID;
        }

        /// <summary>
        /// Returns true for the first configuration whose capability element reports both the
        /// graphical display and its text menu as 1. A missing value counts as 0. No
        /// configurations, or no capability elements under the terminal, give false.
        /// </summary>
        private bool CheckTerminalByCaps(XElement terminal, string[] configurations, bool checkLocalCaps)
        {
            foreach (var caps in configurations.Select(conf => string.Format("{0}_{1}",
                                                TerminalProperties.HwCapabilities.ShortName,
                                                conf)).Select(propName => terminal.Element(DefaultNamespace + propName)).Where(propElement => propElement != null).ToArray())
            {
                // The capability element is processed against the solution root before it is
                // deserialized on its own as a standalone document.
                RecreateFlattened(caps, terminal.Document.Root);
                ControllerHwCapabilities cap = new RalrovoXmlSerializer(new XDocument(caps), null)
                    .ReadRoot<ControllerHwCapabilities>("http://dev.vendor.example/shark-ide-2", caps.Name.LocalName);
                // When a platform matching these capabilities is found, its capabilities replace
                // the terminal's stored ones. A platform without capabilities keeps the stored
                // set.
                if (checkLocalCaps)
                {
                    var platform = TerminalCapabilitiesUpdateFix.FindPlatformFromCaps(cap);
                    if (platform != null)
                    {
                        cap = platform.HwCapabilities ?? cap;
                    }
                }
                if (cap.TryGetValue("capabilities.hmi.graphicaldisplay.available", 0) == 1 &&
                    cap.TryGetValue("capabilities.hmi.graphicaldisplay.textmenu.available", 0) == 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the templatePages element, creating it when absent. Each existing
        /// GraphicEditorPage is given a new r:def number above the document's current maximum and
        /// gets a matching r:ref entry. Example: existing defs 3 and 7 and two pages give defs 8
        /// and 9, with templatePages entries referencing 8 and 9.
        /// </summary>
        private static XElement EnsureTemplatePages(XDocument graphicalTemplate, ref bool saveGraphics)
        {
            var pagesElem = FindElement(graphicalTemplate.Root, "pages", StringComparison.InvariantCultureIgnoreCase);
            var result = FindElement(graphicalTemplate.Root, "templatePages", StringComparison.InvariantCultureIgnoreCase);
            if (result == null)
            {
                var refVal = 0;
                var nameRef = ReferencesNamespace + "def";
                // Scans every element's attributes for the highest numeric r:def, so the new
                // numbers cannot collide with references already in the document. Non-numeric
                // values are ignored.
                foreach (var node in graphicalTemplate.DescendantNodes().OfType<XElement>())
                {
                    foreach (var att in node.Attributes())
                    {
                        if (att.Name == nameRef)
                        {
                            if (Int32.TryParse(att.Value, out var defNumber) && defNumber > refVal)
                            {
                                refVal = defNumber;
                            }
                        }
                    }
                }
                result = new XElement(DefaultNamespace + "templatePages");
                foreach (var page in pagesElem.Elements(DefaultNamespace + "GraphicEditorPage"))
                {
                    page.Add(new XAttribute(nameRef, ++refVal));
                    result.Add(new XElement(DefaultNamespace + "GraphicEditorPage", 
                        new XAttribute(ReferencesNamespace + "ref", refVal),
                        new XAttribute(ReferencesNamespace + "type", "ffb78631-b8d2-4f9c-a903-e5558feaa44a")));
                }
                graphicalTemplate.Root.Add(result);
                saveGraphics = true;
            }
            return result;
        }

        /// <summary>
        /// Terminal elements wrap the link in TargetTemplateLink; pass wrapped as false when the
        /// element holds Url directly. An empty Url or one that does not match the pattern yields
        /// Guid.Empty.
        /// </summary>
        private Guid GetTemplateGuid(XElement deviceTemplate, bool wrapped = true)
        {
            if (wrapped)
            {
                deviceTemplate = FindElement(deviceTemplate, "TargetTemplateLink",
                    StringComparison.InvariantCultureIgnoreCase);
            }
            var elem = FindElement(deviceTemplate, "Url", StringComparison.InvariantCultureIgnoreCase);
            if (elem != null && !string.IsNullOrEmpty(elem.Value))
            {
                var match = m_UrlRegex.Match(elem.Value);
                if (match.Success)
                {
                    return Guid.Parse(match.Groups[1].Value);
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Yields lazily, so files are opened only as the caller iterates. Nothing is yielded when
        /// the solution's directory does not exist.
        /// </summary>
        private IEnumerable<Tuple<FileInfo, XDocument>> ExtractHmiProjects(XDocument solutionDocument,
            string fileName)
        {
            var solution = new FileInfo(fileName);
            if (!solution.Directory.Exists)
            {
                yield break;
            }
            var subProjects = FindElement(solutionDocument.Root, "SubItemsPathsProperty",
                StringComparison.InvariantCultureIgnoreCase);
            if (subProjects != null)
            {
                // Project paths come from the value attributes of SubItemsPathsProperty items.
                // Only paths ending in "hmiproj" are kept, and the comparison is case-sensitive.
                var items =
                    FindElements(subProjects, "item", StringComparison.InvariantCultureIgnoreCase)
                        .Select(el => FindAttribute(el, "value", StringComparison.InvariantCultureIgnoreCase))
                        .OfType<XAttribute>()
                        .Select(attr => attr.Value)
                        .Where(path => path.EndsWith("hmiproj"))
                        .ToArray();
                foreach (var projectPath in items)
                {
                    // Paths are resolved relative to the solution file's directory. Missing files
                    // and files whose stream cannot be obtained are skipped silently.
                    var fi = new FileInfo(Path.Combine(solution.Directory.FullName, projectPath));
                    if (fi.Exists)
                    {
                        XDocument hmiProjDocument = null;
                        fi.PerformActionSafe(fs =>
                        {
                            if (fs != null)
                            {
                                hmiProjDocument = XDocument.Load(fs);
                            }
                        }, FileMode.Open, FileAccess.Read, FileShare.Read);
                        if (hmiProjDocument != null)
                        {
                            yield return Tuple.Create(fi, hmiProjDocument);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields one entry per hmi_graphic_template or hmi_text_template element whose type parses
        /// to the requested value, whose id is a GUID and whose document file exists. Item1 is true
        /// for graphic elements. Name defaults to an empty string.
        /// </summary>
        private IEnumerable<Tuple<bool, TemplateInfo>> ExtractTemplates(FileInfo projectFile,
            XDocument projectDocument, HmiTemplateType type)
        {
            foreach (var element in projectDocument.Descendants())
            {
                var isGraphic = string.Equals(element.Name.LocalName, "hmi_graphic_template",
                    StringComparison.InvariantCultureIgnoreCase);
                var isText = !isGraphic && string.Equals(element.Name.LocalName, "hmi_text_template",
                         StringComparison.InvariantCultureIgnoreCase);
                if (isGraphic || isText)
                {
                    var typeElem = FindElement(element, HmiTemplateItemProperties.TypeProperty.ShortName,
                        StringComparison.InvariantCultureIgnoreCase);
                    // Enum.TryParse here is case-sensitive, so a type string differing only in
                    // case is skipped.
                    if (typeElem != null && Enum.TryParse(typeElem.Value, out HmiTemplateType tType) && tType == type)
                    {
                        var idElem = FindElement(element, ItemProperties.IdProperty.ShortName,
                            StringComparison.InvariantCultureIgnoreCase);
                        if (idElem != null && Guid.TryParse(idElem.Value, out Guid id))
                        {
                            var name = string.Empty;
                            var nameElem = FindElement(element, ItemProperties.NameProperty.ShortName,
                                StringComparison.InvariantCultureIgnoreCase);
                            if (nameElem != null)
                            {
                                name = nameElem.Value;
                            }
                            string assocId = null;
                            // The association is read from the associated-terminal property for
                            // TextTemplateTextMenu and from the associated-PLC property for
                            // GraphicalTextMenu. Because enumeration is lazy, any other type
                            // throws only once a matching element is reached.
                            switch (type)
                            {
                                case HmiTemplateType.TextTemplateTextMenu:
                                    {
                                        var atElem = FindElement(element,
                                            HmiTemplateItemProperties.AssociatedTerminalProperty.ShortName,
                                            StringComparison.InvariantCultureIgnoreCase);
                                        var assocAttr = atElem != null ? FindAttribute(atElem, "id", StringComparison.InvariantCultureIgnoreCase) : null;
                                        if (assocAttr != null)
                                        {
                                            assocId = assocAttr.Value;
                                        }
                                    }
                                    break;
                                case HmiTemplateType.GraphicalTextMenu:
                                    {
                                        var apElem = FindElement(element,
                                            HmiTemplateItemProperties.AssociatedPlcProperty.ShortName,
                                            StringComparison.InvariantCultureIgnoreCase);
                                        var assocAttr = apElem != null ? FindAttribute(apElem, "id", StringComparison.InvariantCultureIgnoreCase) : null;
                                        if (assocAttr != null)
                                        {
                                            assocId = assocAttr.Value;
                                        }
                                    }
                                    break;
                                default:
                                    throw new InvalidDataException(type.ToString());
                            }

                            var docName = FindElement(element,
                                ItemProperties.DocumentStreamPathProperty.ShortName,
                                StringComparison.InvariantCultureIgnoreCase);
                            if (docName != null)
                            {
                                // The document stream path is resolved relative to the project
                                // file's directory, the same rule used when FixIssue registers a
                                // wrapper.
                                var fi = new FileInfo(Path.Combine(projectFile.Directory.FullName, docName.Value));
                                if (fi.Exists)
                                {
                                    XDocument templateDocument = null;
                                    fi.PerformActionSafe(fs =>
                                    {
                                        if (fs != null)
                                        {
                                            templateDocument = XDocument.Load(fs);
                                        }
                                    }, FileMode.Open, FileAccess.Read, FileShare.Read);
                                    if (templateDocument != null)
                                    {
                                        yield return Tuple.Create(isGraphic, new TemplateInfo
                                        {
                                            Id = id,
                                            Associated = assocId,
                                            Name = name,
                                            TemplateFile = fi,
                                            TemplateDocument = templateDocument,
                                            ProjectFile = projectFile,
                                            ProjectDocument = projectDocument
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carries a template's identity together with its loaded documents and file locations, so
        /// FixIssue can edit the XML and later save the document to the right file. Device-template
        /// entries built from terminal elements fill in only Id and Config.
        /// </summary>
        private class TemplateInfo
        {
            public Guid Id;
            /// <summary>
            /// Empty for the unsuffixed terminal element; otherwise the configuration id taken from
            /// the element name suffix.
            /// </summary>
            public string Config;
            public XDocument TemplateDocument;
            public FileInfo TemplateFile;
            public XDocument ProjectDocument;
            public FileInfo ProjectFile;

            public string Associated { get; internal set; }
            public string Name { get; internal set; }
        }

        /// <summary>
        /// DefaultNamespace qualifies every element this class creates or looks up with Element.
        /// ReferencesNamespace qualifies the r:def, r:ref and r:type attributes.
        /// </summary>
        private static readonly XNamespace DefaultNamespace = "http://dev.vendor.example/shark-ide-2";
        private static readonly XNamespace ReferencesNamespace = "http://dev.vendor.example/serialization/references";

        /// <summary>
        /// Only lowercase hex digits match, so a link containing an uppercase GUID is treated like
        /// a missing link.
        /// </summary>
        private static readonly Regex m_UrlRegex = new Regex("template://((?:[0-9]|[a-f]){8}-(?:[0-9]|[a-f]){4}-(?:[0-9]|[a-f]){4}-(?:[0-9]|[a-f]){4}-(?:[0-9]|[a-f]){12})");
    }
}
