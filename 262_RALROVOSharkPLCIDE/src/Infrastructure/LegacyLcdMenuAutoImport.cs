/*
 * Finds legacy LCD menu files referenced from a solution's controller elements and migrates them
 * into HMI text templates. DetectIssue looks in each controller's lcd child for
 * lcdmenupath_<configuration guid> entries whose file exists beside the solution file, then sets
 * IssueDetected and a message. FixIssue walks the same entries and creates one hmi_text_template
 * item per distinct menu path. It imports the old menu into that item, appends registration
 * elements to the controller and removes the lcd element. Finally it adds a new hmi project to the
 * solution's sub-items list and saves it. Configuration guids come from internalid attributes on
 * configuration elements anywhere in the document.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class LegacyLcdMenuAutoImport : SolutionValidatorTask
    {
        /// <summary>
        /// Every element this class adds to the solution XML is created in this namespace, so the
        /// new nodes match the solution's own elements.
        /// </summary>
        private static readonly XNamespace DefaultNamespace = "http://dev.jalmedor.eu/shark-ide-2";
        /// <summary>
        /// Held while each controller is processed, because m_ProgramNames is set and then cleared
        /// inside that span.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Holds the program names assigned to the controller currently being migrated. It is
        /// replaced per controller in FixIssue and set to null afterwards; ParseLinkFromString
        /// treats null as an empty list.
        /// </summary>
        List<string> m_ProgramNames = new List<string>();

        /// <summary>
        /// The constructor is private, so instances come only from Create.
        /// </summary>
        private LegacyLcdMenuAutoImport()
        {
        }

        public static SolutionValidatorTask Create()
        {
            return new LegacyLcdMenuAutoImport();
        }

        /// <summary>
        /// Resets IssueDetected and Message first, so a result from an earlier call never carries
        /// over. The method exits with no issue when the solution's directory is missing or the
        /// document has no valid configuration guid.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;

            var file = new FileInfo(fileName);

            if (!file.Directory.Exists)
            {
                return;
            }

            var configurations = GetConfigurationsFromSolution(solutionDocument).ToArray();

            if (!configurations.Any())
            {
                return;
            }

            var controllers = solutionDocument.Descendants().Where(d => d.Name.LocalName.Equals("controller", StringComparison.InvariantCultureIgnoreCase)).ToArray();

            foreach (var controller in controllers)
            {
                var lcd = controller.Elements().FirstOrDefault(element => element.Name.LocalName.Equals("lcd", StringComparison.InvariantCultureIgnoreCase));

                if (lcd != null)
                {
                    foreach (var config in configurations)
                    {
                        // The element name uses the guid's default hyphenated text. The comparison
                        // ignores case, so an upper-case guid in the XML still matches.
                        var path = lcd.Elements().FirstOrDefault(element => element.Name.LocalName.Equals($"lcdmenupath_{config.ToString()}", StringComparison.InvariantCultureIgnoreCase));

                        if (path != null)
                        {
                            // The menu path is resolved relative to the solution file's directory,
                            // not the working directory.
                            var menuDefinitionPath = Path.Combine(file.DirectoryName, path.Value);

                            if (File.Exists(menuDefinitionPath))
                            {
                                // The loop does not stop at the first hit; one existing menu file
                                // in any controller or configuration is enough to flag the issue.
                                IssueDetected = true;
                            }
                        }
                    }
                }
            }

            if (IssueDetected)
            {
                Message = GT._("Legacy LcdMenu definition was detected, IDE will try to import it as new HmiTemplate");
            }
        }

        /// <summary>
        /// Does not rely on DetectIssue's result. It repeats the same scan and acts on every
        /// existing menu file it finds.
        /// </summary>
        public override async void FixIssue(XDocument solutionDocument, string fileName)
        {
            var importer = new HmiTextTemplateImporterLcdMenu();
            var configurations = GetConfigurationsFromSolution(solutionDocument).ToArray();

            var controllers = solutionDocument.Descendants().Where(d => d.Name.LocalName.Equals("controller", StringComparison.InvariantCultureIgnoreCase)).ToArray();

            var file = new FileInfo(fileName);

            if (!file.Directory.Exists)
            {
                return;
            }

            // The cache is keyed by the raw lcdmenupath text. Controllers or configurations that
            // share the same text reuse one template and only get another registration. templates
            // holds the template names already used in this run.
            var importedTemplatesCache = new Dictionary<string, HmiTextTemplate>();
            var templates = new HashSet<string>();

            // The project is created lazily, only when the first template item is added. If
            // AutoImported.hmiproj already exists in the folder, the loop tries AutoImported_1,
            // then AutoImported_2, and so on, using exact file-name comparison.
            var projectItemLazy = new Lazy<Item>(() =>
            {
                var projects = file.Directory.EnumerateFiles().Where(dirFile => dirFile.Extension == ".hmiproj").ToList();
                var hmiProjectName = "AutoImported";
                var counter = 1;

                while (projects.Any(projFile => projFile.Name == $"{hmiProjectName}.hmiproj"))
                {
                    hmiProjectName = $"AutoImported_{counter++}";
                }

                return (Item)Factory.Current.Create(
                    "hmi_project",
                    HmiProjectProperties.HmiProjectKindProperty, HmiProjectKind.Project,
                    HmiProjectProperties.NameProperty, hmiProjectName,
                    HmiProjectProperties.DefinitionStreamPathProperty, Path.Combine(file.Directory.FullName, $"{hmiProjectName}.{"hmiproj"}")
                    );
            });

            foreach (var controller in controllers)
            {
                lock (locker)
                {
                    // Program names are gathered before the lcd element is handled, so they
                    // reflect this controller's task definitions.
                    m_ProgramNames = GetAssignedProgramsFromController(controller).ToList();

                    var id = controller.Elements().FirstOrDefault(element => element.Name.LocalName.Equals("id", StringComparison.InvariantCultureIgnoreCase));
                    var lcd = controller.Elements().FirstOrDefault(element => element.Name.LocalName.Equals("lcd", StringComparison.InvariantCultureIgnoreCase));

                    // Both id and lcd are required; a controller missing either keeps its lcd
                    // element untouched.
                    if (lcd != null && id != null)
                    {
                        foreach (var config in configurations)
                        {
                            var currentPath = lcd.Elements().FirstOrDefault(element => element.Name.LocalName.Equals($"lcdmenupath_{config.ToString()}", StringComparison.InvariantCultureIgnoreCase));
                            if (currentPath != null)
                            {
                                var menuDefinitionPath = currentPath.Value;
                                var menuFileInfo = new FileInfo(Path.Combine(file.DirectoryName, menuDefinitionPath));

                                if (menuFileInfo.Exists)
                                {
                                    var templateName = Path.GetFileNameWithoutExtension(menuFileInfo.Name);
                                    // A path already imported for another controller or
                                    // configuration reuses its template, registered under this
                                    // configuration's lower-case guid.
                                    if (importedTemplatesCache.TryGetValue(menuDefinitionPath, out var template))
                                    {
                                        controller.Add(CreateTemplateRegistrations(id.Value, config.ToString().ToLowerInvariant(), template));
                                    }
                                    else
                                    {
                                        // The name is made unique within this run. For example, if
                                        // "Menu" and "Menu_1" are already taken, the counter
                                        // reaches 2 and the template becomes "Menu_2".
                                        if (templates.Contains(templateName))
                                        {
                                            var counter = 1;
                                            while (templates.Contains($"{templateName}_{counter}"))
                                            {
                                                counter++;
                                            }

                                            templateName = $"{templateName}_{counter}";
                                            templates.Add(templateName);
                                        }
                                        else
                                        {
                                            templates.Add(templateName);
                                        }

                                        // The id element was already checked above, so the
                                        // reference is built here; Guid.Parse throws if the id
                                        // text is not a guid.
                                        var refPlc = GetPLCRef(controller);

                                        // The template document is stored as <templateName>.hmi in
                                        // the solution's directory and is typed as a five-key
                                        // Shark template linked to this controller's PLC.
                                        var item = FactoryPrototype.Create(
                                            "hmi_text_template",
                                            ItemProperties.NameProperty, templateName,
                                            HmiTextTemplateItemProperties.TypeProperty, HmiTemplateType.Shark5KeysTemplate,
                                            HmiTextTemplateItemProperties.AssociatedPlcProperty, refPlc,
                                            ItemProperties.DocumentStreamPathProperty, Path.Combine(file.DirectoryName, templateName) + ".hmi"
                                            ).Instantiate<Item>(null, null);

                                        template = item.GetDocument() as HmiTextTemplate;

                                        if (template != null)
                                        {
                                            // The PLC image is read from <lower-case PLC guid>.exs
                                            // beside the solution. Any exception leaves plcImage
                                            // null, and the import still runs.
                                            Image plcImage = null;
                                            var imagePath = Path.Combine(file.Directory.FullName, $"{refPlc.ItemId.ToString().ToLowerInvariant()}.exs");
                                            try
                                            {
                                                plcImage = RALROVO.SharkPLC.IDE.Infrastructure.Service.ExternalImageCache.GetLoadImage(imagePath, false).VmImageSection.ParsedImage;
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            importer.ImportPlcTemplate(menuFileInfo.FullName, template, plcImage);

                                            importedTemplatesCache[menuDefinitionPath] = template;

                                            controller.Add(CreateTemplateRegistrations(id.Value, config.ToString().ToLowerInvariant(), template));
                                        }
                                        // The item joins the project even when its document is not
                                        // an HmiTextTemplate; in that case nothing is cached or
                                        // registered for it.
                                        projectItemLazy.Value.Children.Add(item);
                                    }
                                }
                            }
                        }
                        // remove found definitions from controller
                        lcd.Remove();
                    }

                    // Cleared after each controller, so no later controller sees this one's
                    // program list.
                    m_ProgramNames = null;
                }
            }

            // Runs only if at least one template item was created, so no empty project is written.
            if (projectItemLazy.IsValueCreated)
            {
                // The match uses a lower-cased local name, so any casing of SubItemsPathsProperty
                // in any namespace is found.
                var subItemsPath = solutionDocument.Descendants().FirstOrDefault(el => el.Name.LocalName.ToLowerInvariant() == "subitemspathsproperty");
                if (subItemsPath != null)
                {
                    // The project is registered by a path relative to the solution folder, for
                    // example .\AutoImported.hmiproj.
                    subItemsPath.Add(new XElement(DefaultNamespace + "item",
                        new XAttribute("value", $@".\{projectItemLazy.Value.GetName()}.{"hmiproj"}")));

                    // Collects the project and every descendant item, including the new templates,
                    // so they are saved in one call.
                    var documents = projectItemLazy.Value.DescendantsAndSelf().OfType<Item>().ToArray();

                    await SaveTask.InvokeSaveMany(documents).AsActivity();
                }
            }
        }


        private IEnumerable<XElement> CreateTemplateRegistrations(string controllerGuid, string configGuid, HmiTextTemplate template)
        {
            var registrationPath = new XElement(DefaultNamespace + "TextMenuDefinitionPath");
            registrationPath.Add(new XText($"{controllerGuid}_{template.TemplateName}.{"lcdmenu"}"));

            var registration = new XElement(DefaultNamespace + $"TextMenuDeviceTemplate_{configGuid}");
            registration.Add(new XAttribute("type", "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTemplateExportInfo"));
            registration.Add(new XAttribute("asm", "RALROVO.SharkPLC.IDE.HmiEditor"));

            var node = new XElement(DefaultNamespace + "TargetTemplateLink");
            node.Add(new XAttribute("type", "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TemplateLink"));
            node.Add(new XAttribute("asm", "RALROVO.SharkPLC.IDE.HmiEditor"));

            var link = new XElement(DefaultNamespace + $"Url", new XText($"template://{template.ParentGuid}"));

            node.Add(link);

            registration.Add(node);
            registration.Add(node);

            yield return registrationPath;
            yield return registration;
        }


        /// <summary>
        /// Each configuration element whose internalid attribute parses as a non-empty guid gives
        /// one guid. Elements with no attribute, unparsable text or the empty guid are dropped. The
        /// query is lazy and re-scans the whole document on each enumeration, which is why callers
        /// materialise it with ToArray.
        /// </summary>
        IEnumerable<Guid> GetConfigurationsFromSolution(XDocument solution)
        {
            return solution.Descendants()
                .Where(d => d.Name.LocalName.Equals("configuration", StringComparison.InvariantCultureIgnoreCase))
                .Select(config =>
                {
                    var id = config.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals("internalid", StringComparison.InvariantCultureIgnoreCase));

                    if (id != null && Guid.TryParse(id.Value, out Guid guid))
                    {
                        return guid;
                    }

                    return Guid.Empty;
                })
                .Where(guid => guid != Guid.Empty);
        }

        /// <summary>
        /// Uses the controller's owning document, so configurations come from the whole solution,
        /// not only from this controller.
        /// </summary>
        private IEnumerable<Guid> GetConfigurationsFromSolution(XElement controller) => GetConfigurationsFromSolution(controller.Document);
        /// <summary>
        /// Follows TaskDefinition_&lt;guid&gt;, item, ptr, parameters down to the fullname
        /// attribute for each configuration. The TaskDefinition_ match is case-sensitive, while the
        /// later steps ignore case. Names are lower-cased and de-duplicated before unescaping, so
        /// "Main" and "MAIN" give one entry.
        /// </summary>
        IEnumerable<string> GetAssignedProgramsFromController(XElement controller)
        {
            return GetConfigurationsFromSolution(controller)
               .Select(config => controller.Elements().FirstOrDefault(el => el.Name.LocalName.Equals($"TaskDefinition_{config.ToString()}")))
               .OfType<XElement>()
               .SelectMany(taskDefinitions => taskDefinitions.Elements().Where(el => el.Name.LocalName.Equals("item", StringComparison.InvariantCultureIgnoreCase)))
               .SelectMany(taskDefinition => taskDefinition.Elements().Where(el => el.Name.LocalName.Equals("ptr", StringComparison.InvariantCultureIgnoreCase)))
               .SelectMany(taskContent => taskContent.Elements().Where(el => el.Name.LocalName.Equals("parameters", StringComparison.InvariantCultureIgnoreCase)))
               .Select(taskParam => taskParam.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals("fullname", StringComparison.InvariantCultureIgnoreCase)))
               .Where(attr => attr != null)
               .Select(attr => attr.Value).Where(programName => !string.IsNullOrEmpty(programName))
               .Select(programName => programName.ToLowerInvariant())
               .Distinct()
               .Select(programName => programName.GetUnescaped(false));
        }

        private VariableModelLink ParseLinkFromString(XElement controller, string sId)
        {
            IEnumerable<string> programs;
            if (string.IsNullOrEmpty(sId))
            {
                return null;
            }

            // A null program list, which is its state outside FixIssue's per-controller block,
            // counts as no programs.
            var programNames = this.m_ProgramNames ?? Enumerable.Empty<string>();
            programs = programNames;

            var id = controller.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("id", StringComparison.InvariantCultureIgnoreCase));

            if (id == null)
            {
                return null;
            }
            else
            {
                if (!programs.Any(name => sId.StartsWith(name)))
                {
                    var variableAddress = $"plc://{id.Value}/globvar://{sId}";
                    return null;
                }
                else
                {
                    var variableAddress = $"plc://{id.Value}/prog://{sId}";
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads the sId attribute in its own XML namespace. A missing attribute leaves the empty
        /// string, for which ParseLinkFromString returns null at once.
        /// </summary>
        private HmiLinkBase ParseLinkFromXml(XElement controller, XElement element)
        {
            var sId = string.Empty;
            var xsID = element.Attribute(XName.Get("sId", "http://dev.jalmedor.net/xml/esgid"));
            if (xsID != null)
            {
                sId = xsID.Value;
            }

            return ParseLinkFromString(controller, sId);
        }

        /// <summary>
        /// Returns null when the controller has no id element; Guid.Parse throws if the id text is
        /// not a valid guid.
        /// </summary>
        private ItemReference GetPLCRef(XElement controller)
        {
            var id = controller.Elements().FirstOrDefault(element => element.Name.LocalName.ToLowerInvariant() == "id");
            if (id != null)
            {
                return ItemReference.Create(Guid.Parse(id.Value));
            }

            return null;
        }
    }
}
