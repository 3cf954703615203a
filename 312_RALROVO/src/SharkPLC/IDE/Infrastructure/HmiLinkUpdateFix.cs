using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// The base of the HMI editors' old-link fixes (262's text, 357's graphic templates). A gadget
    /// property stored the linked variable as an address in a Url element: "plc://{device id}/globvar://{variable[.field]}"
    /// or ".../prog://{program.variable[.field]}" for a controller's variable (the form 262's legacy LCD import builds),
    /// "ds://..." for a data source's variable. The derived fixes find such properties; this base finds the templates
    /// (the hmi project's items of the given kinds), builds the link that replaces an address and writes it as the
    /// property serializer writes a link property.
    /// </summary>
    public abstract class HmiLinkUpdateFix : SolutionValidatorTask
    {
        private const string SerializationNamespace = "http://dev.vendor.example/shark-ide-2";

        /// <summary>A data source's variable address (the device is the data source).</summary>
        protected static readonly Regex m_ExternalVariableLink = new Regex(@"^ds://(?<device>[^/]+)/(?<kind>globvar|prog)://(?<path>.+)$", RegexOptions.IgnoreCase);

        /// <summary>Any variable address, a controller's or a data source's.</summary>
        protected static readonly Regex m_VariableLink = new Regex(@"^(?:plc|ds)://(?<device>[^/]+)/(?<kind>globvar|prog)://(?<path>.+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Derived fixes hide it with their own Create.
        /// </summary>
        public static HmiLinkUpdateFix Create()
        {
            return null;
        }

        protected abstract bool CheckForIssue(XDocument solutionDocument, string fileName);

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = CheckForIssue(solutionDocument, fileName);
            Message = IssueDetected ? GT._("The solution contains HMI templates with old variable addresses; they are converted to links.") : null;
        }

        /// <summary>
        /// The templates of the given kinds in the solution's hmi projects: each template's document, its file and its
        /// element in the hmi project (which holds its Type). Templates that can't be read are skipped.
        /// </summary>
        protected IEnumerable<Tuple<XDocument, FileInfo, XElement>> ExtractHmiTemplates(XDocument solutionDocument, string fileName, string[] itemKinds)
        {
            var hmiProjects = SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
                .Where(file => file.Extension.Equals(".hmiproj", StringComparison.InvariantCultureIgnoreCase) && file.Exists)
                .ToArray();

            foreach (var hmiProject in hmiProjects)
            {
                if (!TryLoadDocument(hmiProject, out var projectDocument, out _))
                    continue;

                var templateElements = projectDocument.Descendants()
                    .Where(el => itemKinds.Any(kind => kind.Equals(el.Name.LocalName, StringComparison.InvariantCultureIgnoreCase)))
                    .ToArray();

                foreach (var templateElement in templateElements)
                {
                    var pathElement = SolutionValidatorHelpers.GetElementByInvariantName(templateElement, "DocumentStreamPath");
                    if (pathElement == null)
                        continue;

                    var templateFile = new FileInfo(Path.Combine(hmiProject.Directory.FullName, pathElement.Value));
                    if (templateFile.Exists && TryLoadDocument(templateFile, out var templateDocument, out _))
                        yield return Tuple.Create(templateDocument, templateFile, templateElement);
                }
            }
        }

        /// <summary>
        /// The link an old address stands for in a template of the given type: a terminal's link goes through the
        /// device, a function block's only to a global variable, the others to the controller's variable. Null when
        /// the address has no known form.
        /// </summary>
        protected HmiLinkBase TryCreateNewLink(string url, string moduleName, HmiTemplateType templateType)
        {
            if (!TryParseAddress(m_VariableLink, url, moduleName, out var externalLink, out var deviceId))
                return null;

            VariableModelLink link = externalLink.ToInternal();
            switch (templateType)
            {
                case HmiTemplateType.Terminal:
                    return deviceId != Guid.Empty && LinkHelpers.TryAdaptForTerminalTemplate(link, ItemReference.Create(deviceId), out var deviceLink) ? deviceLink : null;
                case HmiTemplateType.FunctionBlock:
                    return link.IsGlobalVariable ? link : null;
                default:
                    return link;
            }
        }

        /// <summary>
        /// The data-source link of a terminal's old external-variable address; the property may name the variable's
        /// type in a Type element.
        /// </summary>
        protected HmiLinkBase TryCreateNewDsLink(string url, string moduleName, XElement propertyElement)
        {
            if (!TryParseAddress(m_ExternalVariableLink, url, moduleName, out var externalLink, out var deviceId) || deviceId == Guid.Empty)
                return null;

            var typeElement = propertyElement == null ? null : SolutionValidatorHelpers.GetElementByInvariantName(propertyElement, "Type");
            if (typeElement != null && !string.IsNullOrWhiteSpace(typeElement.Value))
                externalLink = new ExternalVariableLink(externalLink.SharkVarId, externalLink.FieldPath, externalLink.ModuleName,
                    IdentifierHelpers.Parse(typeElement.Value, true), externalLink.ProgramName);

            return new DataSourceVariableLink(ItemReference.Create(deviceId), externalLink);
        }

        /// <summary>
        /// The property element holding the link as the property serializer writes it (the link's type and assembly,
        /// then its own content), in the gadget element's namespace. With replaceExisting an element of that name
        /// left in the gadget is removed first.
        /// </summary>
        protected XElement CreateLinkElement(XElement gadgetElement, string propertyName, HmiLinkBase link, bool replaceExisting)
        {
            if (link == null)
                return null;

            if (replaceExisting)
                SolutionValidatorHelpers.GetElementByInvariantName(gadgetElement, propertyName)?.Remove();

            var xml = RalrovoXmlSerializer.ToXml(SerializationNamespace, "gadget", new LinkPropertyWriter(propertyName, link), null);
            var propertyElement = XDocument.Parse(xml).Root.Elements().FirstOrDefault();
            if (propertyElement == null)
                return null;

            propertyElement.Remove();
            propertyElement.Name = gadgetElement.Name.Namespace + propertyName;
            return propertyElement;
        }

        private static bool TryParseAddress(Regex pattern, string url, string moduleName, out ExternalVariableLink link, out Guid deviceId)
        {
            link = null;
            deviceId = Guid.Empty;
            var match = url == null ? Match.Empty : pattern.Match(url.Trim());
            if (!match.Success)
                return false;

            Guid.TryParse(match.Groups["device"].Value, out deviceId);
            var parts = match.Groups["path"].Value.Split('.');
            bool isProgramVariable = match.Groups["kind"].Value.Equals("prog", StringComparison.InvariantCultureIgnoreCase);
            int variableIndex = isProgramVariable ? 1 : 0;
            if (parts.Length <= variableIndex || parts.Take(variableIndex + 1).Any(string.IsNullOrWhiteSpace))
                return false;

            IIdentifier programName = isProgramVariable ? IdentifierHelpers.Parse(parts[0], true) : null;
            IIdentifier variable = IdentifierHelpers.Parse(parts[variableIndex], true);
            IIdentifier fieldPath = parts.Length > variableIndex + 1 ? IdentifierHelpers.Parse(string.Join(".", parts.Skip(variableIndex + 1)), true) : null;
            link = new ExternalVariableLink(variable, fieldPath, moduleName, null, programName);
            return true;
        }

        /// <summary>
        /// Writes one link property through the property serializer, so the element matches a saved gadget's.
        /// </summary>
        private sealed class LinkPropertyWriter : IRalrovoSerializable
        {
            private readonly string m_PropertyName;
            private readonly HmiLinkBase m_Link;

            public LinkPropertyWriter(string propertyName, HmiLinkBase link)
            {
                m_PropertyName = propertyName;
                m_Link = link;
            }

            public string DefaultName => m_PropertyName;

            public Guid TypeId => Guid.Empty;

            public void ReadFrom(IReader reader) { }

            public void WriteTo(IWriter writer)
            {
                PropertySerializer.WriteObject<HmiLinkBase>(writer, m_Link, m_PropertyName);
            }
        }
    }
}
