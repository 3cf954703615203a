/*
 * Detects and updates terminal hardware capability blocks in a solution XML document. For each
 * terminal under each deploy/items element, it builds a per-configuration tag and rebuilds the
 * matching element as a standalone document. It deserializes that element and finds the installed
 * terminal platform with the same device id. When the platform's revision compares greater than
 * the stored one, DetectIssue reports the issue. FixIssue then replaces each such element with the
 * platform's serialized capabilities. Both passes walk the same element path, so they agree on
 * which elements are outdated.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using System.IO;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class TerminalCapabilitiesUpdateFix : SolutionValidatorTask
    {
        /// <summary>
        /// Every element lookup in both passes is qualified with this namespace, so elements
        /// written in any other namespace are not found.
        /// </summary>
        private static readonly XNamespace UsedSchemaNamespaceIDE = "http://dev.jalmedor.eu/shark-ide-2";

        public static SolutionValidatorTask Create()
        {
            return new TerminalCapabilitiesUpdateFix();
        }

        /// <summary>
        /// Clears the result first so a reused instance does not keep an earlier finding, then
        /// stops at the first outdated capabilities block found.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;
            var itemsElement = solutionDocument.Root.Element(UsedSchemaNamespaceIDE + "items");
            if(itemsElement != null)
            {
                var deployElements = itemsElement.Elements(UsedSchemaNamespaceIDE + "deploy");

                foreach (var deployElement in deployElements)
                {
                    var deployItemsElement = deployElement.Element(UsedSchemaNamespaceIDE + "items");

                    if (deployItemsElement != null)
                    {
                        // Configuration ids are collected once per deploy element and applied to
                        // every terminal under it.
                        string[] confIds = GetConfigurationIds(deployItemsElement);

                        var terminalsElements = deployItemsElement.Elements(UsedSchemaNamespaceIDE + "terminal");

                        foreach (var terminalElement in terminalsElements)
                        {
                            foreach (var conf in confIds)
                            {
                                // The property tag combines the short name and the configuration
                                // id, e.g. for id "3" it becomes "<ShortName>_3", giving one
                                // capabilities element per configuration.
                                var capsPropTag = string.Format("{0}_{1}", TerminalProperties.HwCapabilities.ShortName, conf);
                                var capsPropElement = terminalElement.Element(UsedSchemaNamespaceIDE + capsPropTag);

                                if (capsPropElement != null)
                                {
                                    // The element is rebuilt against the document root so it can
                                    // be wrapped in its own XDocument for the serializer below.
                                    var detachedCapsPropElement = RecreateFlattened(capsPropElement, solutionDocument.Root);

                                    var ideTerminalCaps = new RalrovoXmlSerializer(new XDocument(detachedCapsPropElement)).ReadRoot<ControllerHwCapabilities>(UsedSchemaNamespaceIDE.NamespaceName, capsPropTag);

                                    // Blocks without a device id, or with no installed platform
                                    // matching it, are skipped.
                                    var platform = TerminalCapabilitiesUpdateFix.FindPlatformFromCaps(ideTerminalCaps);

                                    if (platform != null)
                                    {
                                        var platformTerminalCaps = platform.HwCapabilities;
                                        
                                        if (platformTerminalCaps != null)
                                        {
                                            if(IdeVersionHigher(ideTerminalCaps, platformTerminalCaps))
                                            {
                                                IssueDetected = true;

                                                Message = GT._("Terminal capabilities are different from internal version and will be updated.");

                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the detection walk, but instead of stopping it rewrites every outdated
        /// capabilities block. It does not touch IssueDetected or Message.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            var itemsElement = solutionDocument.Root.Element(UsedSchemaNamespaceIDE + "items");
            if (itemsElement != null)
            {
                var deployElements = itemsElement.Elements(UsedSchemaNamespaceIDE + "deploy");

                foreach (var deployElement in deployElements)
                {
                    var deployItemsElement = deployElement.Element(UsedSchemaNamespaceIDE + "items");

                    if (deployItemsElement != null)
                    {
                        string[] confIds = GetConfigurationIds(deployItemsElement);

                        var terminalsElements = deployItemsElement.Elements(UsedSchemaNamespaceIDE + "terminal");

                        foreach (var terminalElement in terminalsElements)
                        {
                            var capsPropTags = confIds.Select(conf => string.Format("{0}_{1}", TerminalProperties.HwCapabilities.ShortName, conf)).ToArray();

                            // Materialized with ToArray before the loop because the loop removes
                            // and adds child elements of terminalElement, which would disturb a
                            // lazy enumeration.
                            var capsPropElements = capsPropTags.Select(propName => terminalElement.Element(UsedSchemaNamespaceIDE + propName)).Where(propElement => propElement != null).ToArray();

                            foreach (var capsPropElement in capsPropElements)
                            {
                                var detachedCapsPropElement = RecreateFlattened(capsPropElement, solutionDocument.Root);

                                var ideTerminalCaps = new RalrovoXmlSerializer(new XDocument(detachedCapsPropElement)).ReadRoot<ControllerHwCapabilities>(UsedSchemaNamespaceIDE.NamespaceName, capsPropElement.Name.LocalName);

                                var platform = TerminalCapabilitiesUpdateFix.FindPlatformFromCaps(ideTerminalCaps);

                                if (platform != null)
                                {
                                    var platformTerminalCaps = platform.HwCapabilities;
                                        
                                    if (platformTerminalCaps != null)
                                    {
                                        if (IdeVersionHigher(ideTerminalCaps, platformTerminalCaps))
                                        {
                                            XElement newTerminalCapsPropElement;

                                            using (var stream = new MemoryStream())
                                            {
                                                // Serializes the platform capabilities under the
                                                // same namespace and local name as the old element,
                                                // then rewinds the stream so XDocument.Load reads
                                                // from the start.
                                                new RalrovoXmlSerializer(stream, null).WriteRoot(UsedSchemaNamespaceIDE.NamespaceName, capsPropElement.Name.LocalName, (IRalrovoSerializable)platformTerminalCaps);
                                                stream.Flush();
                                                stream.Position = 0;
                                                newTerminalCapsPropElement = XDocument.Load(stream).Root;
                                            }

                                            // Carries the old element's attributes over to the new
                                            // one, replacing any the serializer wrote.
                                            newTerminalCapsPropElement.ReplaceAttributes(capsPropElement.Attributes().ToArray());
                                            
                                            // The old element is removed before the new one is
                                            // added. The new element is appended at the end of the
                                            // terminal element, so its position among siblings can
                                            // change.
                                            RemoveAndRestoreTree(capsPropElement, solutionDocument, false);
                                            terminalElement.Add(newTerminalCapsPropElement);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Despite its name, this returns true when the platform revision sorts after the revision
        /// stored in the file. A missing revision on either side counts as "1.0", so a file without
        /// one is updated whenever the comparer ranks the platform revision above "1.0".
        /// </summary>
        private bool IdeVersionHigher(ControllerHwCapabilities caps, ControllerHwCapabilities platformCaps)
        {
            var currentRev = caps.TryGetValue<string>("capabilities.terminalplatform.revision", "1.0");
            var platformRev = platformCaps.TryGetValue<string>("capabilities.terminalplatform.revision", "1.0");
            return NameStringSortComparer.Compare(platformRev, currentRev) > 0;
        }

        /// <summary>
        /// Returns the first installed platform whose DeviceId equals the caps device id, using
        /// case-sensitive ordinal comparison. It returns null when the id is missing or empty, or
        /// when nothing matches.
        /// </summary>
        public static ITerminalPlatform FindPlatformFromCaps(ControllerHwCapabilities caps)
        {
            var id = caps.TryGetValue<string>("capabilities.terminalplatform.deviceid", null);
            if(string.IsNullOrEmpty(id))
            {
                return null;
            }
            foreach (var platform in TerminalPlatformsManager.Current.TerminalPlatforms)
            {
                if ((string.Equals(platform.DeviceId, id)))
                { 
                    return platform;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches XML document hierarchy for configuration identifiers. Configurations are searched in all child "items" sparse element recursively.
        /// Note: Every "configuration" element is expected to have an "internalid" attribute specified.
        /// </summary>
        private static string[] GetConfigurationIds(XElement deployItems)
        {
            var configXElms = deployItems.Elements(UsedSchemaNamespaceIDE + "configuration");

            List<XElement> configElements = new List<XElement>();
            configElements.AddRange(configXElms);

            // The list grows while it is iterated. Configurations found under a configuration's
            // own "items" child are appended and then visited in turn, so nesting of any depth is
            // covered breadth-first. Count is re-read on each pass for this reason.
            for(int i = 0; i < configElements.Count; i++)
            {
                var sparseConf = configElements[i];
                var deep = sparseConf.Element(UsedSchemaNamespaceIDE + "items");
                if(deep != null)
                {
                    configXElms = deep.Elements(UsedSchemaNamespaceIDE + "configuration");
                    configElements.AddRange(configXElms);
                }
            }

            string[] configIds = new string[configElements.Count];

            for(int i=0; i < configIds.Length; i++)
            {
                // The attribute is looked up without a namespace. Ids come out in visiting order,
                // top-level configurations first.
                configIds[i] = configElements[i].Attribute("internalid").Value;
            }

            return configIds;
        }
    }
}
