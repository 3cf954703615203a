/*
 * Checks and repairs the type identifiers stored for each controller configuration in a solution
 * XML document. For every deploy item, FindConfigurations first walks the nested configuration
 * elements and builds a map from each configuration id to its parent id. For each controller,
 * ResolveConfigurationAndPlatform turns that map into nodes. Each node carries the platform id and
 * device key read from suffixed controller child elements, takes missing values from its ancestors
 * or from defaults, and has its controller platform resolved. DetectIssue and FixIssue run the
 * same traversal over these nodes: detection stops at the first type id that differs from the
 * platform's defaults, while the fix rewrites each differing value in place. Both passes rebuild
 * their maps from the document, so no state is carried from DetectIssue to FixIssue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// Holds no fields of its own, so each DetectIssue or FixIssue call works only from the
    /// document passed in.
    /// </summary>
    public class ControllerConfigurationTypeIdsFix : SolutionValidatorTask
    {
        #region Class ConfigurationNode

        /// <summary>
        /// Per-controller view of one configuration: its id, its parent in the configuration tree,
        /// the platform id and device key after inheritance, the platform they resolve to, and the
        /// controller child elements that hold this configuration's data and type id.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private class ConfigurationNode
        {
            #region .Properties

            /// <summary>
            /// Value of the configuration's internalid attribute, also used as the suffix when
            /// looking up this configuration's elements under the controller.
            /// </summary>
            public Guid Id { get; set; }

            /// <summary>
            /// Null for top-level configurations, whose parent id in the map is Guid.Empty.
            /// </summary>
            public ConfigurationNode Parent { get; set; }

            /// <summary>
            /// Null until read or inherited; ResolveConfigurationAndPlatform fills in the property
            /// default so it always has a value before the platform lookup.
            /// </summary>
            public PlatformId? PlatformId { get; set; }

            public String UniqueDeviceKey { get; set; }

            /// <summary>
            /// Both passes skip the node when this is null.
            /// </summary>
            public IControllerPlatform Platform { get; set; }

            /// <summary>
            /// Controller child named after the configuration property plus the id suffix; null
            /// when the controller has no such child.
            /// </summary>
            public XElement ConfigurationElement { get; set; }

            /// <summary>
            /// Controller child named after the configuration type property plus the id suffix; its
            /// text is compared with the expected configuration type id.
            /// </summary>
            public XElement ConfigurationTypeElement { get; set; }

            #endregion
        }

        #endregion


        #region .Methods

        /// <summary>
        /// Sets IssueDetected and a translated message from DetectIssueImpl; when nothing
        /// mismatches, the message is reset to null so an earlier result does not linger.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            if (DetectIssueImpl(solutionDocument))
            {
                IssueDetected = true;
                Message = GT._("Mismatched controller configuration detected, controller configuration will be updated.");
            }
            else
            {
                IssueDetected = false;
                Message = null;
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static Boolean DetectIssueImpl(XDocument solutionDocument)
        {
            // A document whose root has no items element reports no issue.
            XElement itemsElement = FindElement(solutionDocument.Root, "items");

            if (itemsElement != null)
            {
                foreach (XElement deployElement in FindElements(itemsElement, "deploy"))
                {
                    XElement deployItemsElement = FindElement(deployElement, "items");

                    // The map is rebuilt for each deploy element, so configuration ids are only
                    // resolved against configurations of the same deploy item.
                    Dictionary<Guid, Guid> configurationMap = new Dictionary<Guid, Guid>();
                    // Guid.Empty marks top-level configurations as having no parent.
                    FindConfigurations(FindElements(deployItemsElement, "configuration"), configurationMap, Guid.Empty);

                    foreach (var controller in FindElements(deployItemsElement, "controller"))
                    {
                        // Every configuration in the deploy item gets a node for every controller,
                        // whether or not the controller has elements for it.
                        foreach (ConfigurationNode node in ResolveConfigurationAndPlatform(controller, configurationMap).Values)
                        {
                            IControllerPlatform platform = node.Platform;
                            if (platform != null)
                            {
                                // Default parameters for the platform's configuration type supply
                                // the expected type ids for the configuration and its runtime and
                                // advanced network parts.
                                ControllerConfigurationParameters configurationParameters = new ControllerConfigurationParameters(platform.ConfigurationTypeId);

                                XElement configurationTypeElement = node.ConfigurationTypeElement;
                                String configurationTypeId = configurationParameters.TypeId;
                                // A missing type element is not a mismatch; only an existing
                                // element with different text counts.
                                if (configurationTypeElement != null && configurationTypeElement.Value != configurationTypeId)
                                {
                                    return true;
                                }

                                XElement configurationElement = node.ConfigurationElement;
                                
                                if (configurationElement != null)
                                {
                                    // A missing type attribute yields null through ?. and so
                                    // counts as a mismatch whenever the expected id is not null.
                                    if (configurationElement.Attribute("type")?.Value != platform.ConfigurationTypeId)
                                    {
                                        return true;
                                    }

                                    XElement runtimeElement = FindElement(configurationElement, ControllerConfigurationProperties.RuntimeProperty.ShortName);
                                    // The runtime part is only checked when the configuration
                                    // element contains it and the configuration type defines that
                                    // property.
                                    if (runtimeElement != null && ControllerConfigurationProperties.RuntimeProperty.IsDefinedFor(configurationParameters))
                                    {
                                        RuntimePartParameters defaultRuntimeParameters = ControllerConfigurationProperties.RuntimeProperty.Get(configurationParameters);

                                        if (runtimeElement.Attribute("type")?.Value != defaultRuntimeParameters.TypeId)
                                        {
                                            return true;
                                        }

                                        // Nested sscp, proxy and torsaRix parts are checked only
                                        // after the runtime type itself matches.
                                        if (DetectIssueImpl_RuntimeElementConent(runtimeElement, defaultRuntimeParameters))
                                        {
                                            return true;
                                        }
                                    }


                                    // For the advanced network part only its own type attribute is
                                    // compared; its children are not examined.
                                    XElement advancedElement = FindElement(configurationElement, ControllerConfigurationProperties.AdvancedNetworkProperty.ShortName);
                                    if (advancedElement != null && ControllerConfigurationProperties.AdvancedNetworkProperty.IsDefinedFor(configurationParameters))
                                    {
                                        AdvancedNetworkParameters defaultRuntimeParameters = ControllerConfigurationProperties.AdvancedNetworkProperty.Get(configurationParameters);
                                        if (advancedElement.Attribute("type")?.Value != defaultRuntimeParameters.TypeId)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when every node of every controller matched, which includes the case of no
            // deploy elements or no controllers.
            return false;
        }

        /// <summary>
        /// Walks the same deploy, controller and node structure as DetectIssueImpl, but writes the
        /// expected values instead of returning at the first difference. Deploy elements without an
        /// items child are skipped here. Values that already match are left untouched, so a second
        /// run changes nothing further.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            XElement itemsElement = FindElement(solutionDocument.Root, "items");

            if (itemsElement != null)
            {
                foreach (XElement deployElement in FindElements(itemsElement, "deploy"))
                {
                    XElement deployItemsElement = FindElement(deployElement, "items");

                    if (deployItemsElement != null)
                    {
                        Dictionary<Guid, Guid> configurationMap = new Dictionary<Guid, Guid>();
                        FindConfigurations(FindElements(deployItemsElement, "configuration"), configurationMap, Guid.Empty);

                        foreach (var controller in FindElements(deployItemsElement, "controller"))
                        {
                            foreach (ConfigurationNode node in ResolveConfigurationAndPlatform(controller, configurationMap).Values)
                            {
                                IControllerPlatform platform = node.Platform;
                                if (platform != null)
                                {
                                    ControllerConfigurationParameters configurationParameters = new ControllerConfigurationParameters(platform.ConfigurationTypeId);

                                    XElement configurationTypeElement = node.ConfigurationTypeElement;
                                    String configurationTypeId = configurationParameters.TypeId;
                                    if (configurationTypeElement != null)
                                    {
                                        if (configurationTypeElement.Value != configurationTypeId)
                                        {
                                            // SetValue replaces the element's text with the
                                            // configuration parameters' type id.
                                            configurationTypeElement.SetValue(configurationTypeId);
                                        }
                                    }


                                    XElement configurationElement = node.ConfigurationElement;
                                    if (configurationElement != null)
                                    {
                                        // The configuration's type attribute is set to the
                                        // parameters' TypeId, the same value written to the type
                                        // element above.
                                        if (configurationElement.Attribute("type")?.Value != configurationTypeId)
                                        {
                                            // SetAttributeValue creates the attribute if it is
                                            // absent.
                                            configurationElement.SetAttributeValue("type", configurationTypeId);
                                        }

                                        XElement runtimeElement = FindElement(configurationElement, ControllerConfigurationProperties.RuntimeProperty.ShortName);
                                        if (runtimeElement != null && ControllerConfigurationProperties.RuntimeProperty.IsDefinedFor(configurationParameters))
                                        {
                                            RuntimePartParameters defaultRuntimeParameters = ControllerConfigurationProperties.RuntimeProperty.Get(configurationParameters);
                                            if (runtimeElement.Attribute("type")?.Value != defaultRuntimeParameters.TypeId)
                                            {
                                                runtimeElement.SetAttributeValue("type", defaultRuntimeParameters.TypeId);
                                            }

                                            // Nested parts are updated after the runtime type
                                            // attribute, using the same runtime defaults.
                                            FixIssue_RuntimeElementContent(runtimeElement, defaultRuntimeParameters);
                                        }

                                        XElement advancedElement = FindElement(configurationElement, ControllerConfigurationProperties.AdvancedNetworkProperty.ShortName);
                                        // As in detection, only the advanced network element's own
                                        // type attribute is rewritten.
                                        if (advancedElement != null && ControllerConfigurationProperties.AdvancedNetworkProperty.IsDefinedFor(configurationParameters))
                                        {
                                            AdvancedNetworkParameters defaultRuntimeParameters = ControllerConfigurationProperties.AdvancedNetworkProperty.Get(configurationParameters);
                                            if (advancedElement.Attribute("type")?.Value != defaultRuntimeParameters.TypeId)
                                            {
                                                advancedElement.SetAttributeValue("type", defaultRuntimeParameters.TypeId);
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
        /// Reports true when the sscp, proxy or torsaRix child carries a type different from the
        /// runtime defaults; a missing child or an undefined property is ignored.
        /// </summary>
        private static Boolean DetectIssueImpl_RuntimeElementConent(XElement runtimeElement, RuntimePartParameters defaultRuntimeParameters)
        {
            // Checks run in the order sscp, proxy, torsaRix and stop at the first mismatch.
            XElement sscpElement = FindElement(runtimeElement, RuntimePartParameters.SscpProperty.ShortName);
            if (sscpElement != null && RuntimePartParameters.SscpProperty.IsDefinedFor(defaultRuntimeParameters))
            {
                SscpParameters sscpParameters = RuntimePartParameters.SscpProperty.Get(defaultRuntimeParameters);
                if (sscpElement.Attribute("type")?.Value != sscpParameters.TypeId)
                {
                    return true;
                }
            }

            XElement proxyElement = FindElement(runtimeElement, RuntimePartParameters.ProxyProperty.ShortName);
            if (proxyElement != null && RuntimePartParameters.ProxyProperty.IsDefinedFor(defaultRuntimeParameters))
            {
                ProxyParameters sscpParameters = RuntimePartParameters.ProxyProperty.Get(defaultRuntimeParameters);
                if (proxyElement.Attribute("type")?.Value != sscpParameters.TypeId)
                {
                    return true;
                }
            }

            XElement torsaRixElement = FindElement(runtimeElement, RuntimePartParameters.TorsaRixProperty.ShortName);
            if (torsaRixElement != null && RuntimePartParameters.TorsaRixProperty.IsDefinedFor(defaultRuntimeParameters))
            {
                TorsaRixParameters sscpParameters = RuntimePartParameters.TorsaRixProperty.Get(defaultRuntimeParameters);
                if (torsaRixElement.Attribute("type")?.Value != sscpParameters.TypeId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the runtime defaults' type id onto each existing sscp, proxy and torsaRix child
        /// whose type attribute differs. A child is left as it is when it is missing or when its
        /// property is not defined for these defaults, and no child is ever created.
        /// </summary>
        private static void FixIssue_RuntimeElementContent(XElement runtimeElement, RuntimePartParameters defaultRuntimeParameters)
        {
            XElement sscpElement = FindElement(runtimeElement, RuntimePartParameters.SscpProperty.ShortName);
            if (sscpElement != null && RuntimePartParameters.SscpProperty.IsDefinedFor(defaultRuntimeParameters))
            {
                SscpParameters sscpParameters = RuntimePartParameters.SscpProperty.Get(defaultRuntimeParameters);
                if (sscpElement.Attribute("type")?.Value != sscpParameters.TypeId)
                {
                    sscpElement.SetAttributeValue("type", sscpParameters.TypeId);
                }
            }

            XElement proxyElement = FindElement(runtimeElement, RuntimePartParameters.ProxyProperty.ShortName);
            if (proxyElement != null && RuntimePartParameters.ProxyProperty.IsDefinedFor(defaultRuntimeParameters))
            {
                ProxyParameters sscpParameters = RuntimePartParameters.ProxyProperty.Get(defaultRuntimeParameters);
                if (proxyElement.Attribute("type")?.Value != sscpParameters.TypeId)
                {
                    proxyElement.SetAttributeValue("type", sscpParameters.TypeId);
                }
            }

            XElement torsaRixElement = FindElement(runtimeElement, RuntimePartParameters.TorsaRixProperty.ShortName);
            if (torsaRixElement != null && RuntimePartParameters.TorsaRixProperty.IsDefinedFor(defaultRuntimeParameters))
            {
                TorsaRixParameters sscpParameters = RuntimePartParameters.TorsaRixProperty.Get(defaultRuntimeParameters);
                if (torsaRixElement.Attribute("type")?.Value != sscpParameters.TypeId)
                {
                    torsaRixElement.SetAttributeValue("type", sscpParameters.TypeId);
                }
            }
        }

        /// <summary>
        /// Builds one node per configuration id for a single controller in three passes: read the
        /// controller's own values, link each node to its parent, then inherit and resolve. Linking
        /// must wait until all nodes exist because nodes[parentId] needs the parent's node.
        /// Example: with configuration A at top level and B as its child, if the controller stores
        /// a platform id only for A, then B inherits A's id; if neither stores one, both get the
        /// property default.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static Dictionary<Guid, ConfigurationNode> ResolveConfigurationAndPlatform(XElement controller, Dictionary<Guid, Guid> configurationMap)
        {
            Dictionary<Guid, ConfigurationNode> nodes = new Dictionary<Guid, ConfigurationNode>();

            foreach (var kvp in configurationMap)
            {
                ConfigurationNode node = new ConfigurationNode { Id = kvp.Key };
                nodes.Add(node.Id, node);

                String platformIdString;
                // A property that is present but cannot be parsed as a PlatformId leaves the id
                // null, so it is inherited or defaulted later.
                if (TryGetStringPropertyValue(controller, ControllerProperties_Configuration.PlatformId, node.Id, out platformIdString))
                {
                    PlatformId platformId;
                    if (Enum.TryParse(platformIdString, out platformId))
                    {
                        node.PlatformId = platformId;
                    }
                }
                String uniqueDeviceKey;
                // Any existing element, whatever its text, counts as set and stops inheritance
                // from ancestors.
                if (TryGetStringPropertyValue(controller, ControllerProperties_Configuration.DeviceId, node.Id, out uniqueDeviceKey))
                {
                    node.UniqueDeviceKey = uniqueDeviceKey;
                }

                node.ConfigurationElement = GetConfigElement(controller, ControllerProperties_Configuration.Configuration, node.Id);
                node.ConfigurationTypeElement = GetConfigElement(controller, ControllerProperties_Configuration.ConfigurationType, node.Id);
            }
            foreach (var kvp in nodes)
            {
                // Every key in nodes came from configurationMap, so this indexer lookup always
                // finds an entry.
                Guid parentId = configurationMap[kvp.Key];
                if (parentId == Guid.Empty)
                {
                    kvp.Value.Parent = null;
                }
                else
                {
                    // Each parent id was recorded for a configuration that FindConfigurations had
                    // already added, so its node exists.
                    kvp.Value.Parent = nodes[parentId];
                }
            }
            foreach (ConfigurationNode node in nodes.Values)
            {
                if (node.PlatformId == null)
                {
                    // Takes the nearest ancestor that has a platform id. The result is the same
                    // whether or not that ancestor was already resolved in this loop, since a
                    // resolved ancestor holds exactly what it would itself have inherited or
                    // defaulted.
                    for (ConfigurationNode pNode = node.Parent; pNode != null; pNode = pNode.Parent)
                    {
                        if (pNode.PlatformId != null)
                        {
                            node.PlatformId = pNode.PlatformId;
                            break;
                        }
                    }
                }
                if (node.PlatformId == null)
                {
                    node.PlatformId = ControllerProperties_Configuration.PlatformId.DefaultValue;
                }

                if (node.UniqueDeviceKey == null)
                {
                    // The device key is inherited by the same nearest-ancestor walk as the
                    // platform id.
                    for (ConfigurationNode pNode = node.Parent; pNode != null; pNode = pNode.Parent)
                    {
                        if (pNode.UniqueDeviceKey != null)
                        {
                            node.UniqueDeviceKey = pNode.UniqueDeviceKey;
                            break;
                        }
                    }
                }
                if (node.UniqueDeviceKey == null)
                {
                    node.UniqueDeviceKey = ControllerProperties_Configuration.DeviceId.DefaultValue;
                }


                // node.PlatformId.Value cannot throw here because a default was applied above when
                // neither the controller nor any ancestor supplied one.
                IControllerPlatform platform = PlatformsManager.Current.Get(node.PlatformId.Value, node.UniqueDeviceKey);
                node.Platform = platform;
            }
            return nodes;
        }

        /// <summary>
        /// Per-configuration properties are stored as controller children whose name is the
        /// property short name, an underscore, and the configuration id in Guid's default
        /// hyphenated form; for example short name X and id 3f2504e0-4f89-11d3-9a0c-0305e82c3301
        /// give X_3f2504e0-4f89-11d3-9a0c-0305e82c3301.
        /// </summary>
        private static XElement GetConfigElement(XElement ownerElement, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase property, Guid configurationId)
        {
            String propName = String.Format("{0}_{1}", property.ShortName, configurationId);
            XElement element = FindElement(ownerElement, propName);
            return element;
        }

        /// <summary>
        /// Returns true with the element's text when the suffixed element exists, otherwise false
        /// with null, which callers treat as not set.
        /// </summary>
        private static Boolean TryGetStringPropertyValue(XElement ownerElement, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase property, Guid configurationId, out String propertyValue)
        {
            XElement element = GetConfigElement(ownerElement, property, configurationId);
            if (element != null)
            {
                propertyValue = element.Value;
                return true;
            }
            propertyValue = null;
            return false;
        }

        /// <summary>
        /// Records each configuration's id with its parent's id and recurses into the configuration
        /// children of its items element. Elements without a parsable internalid attribute are
        /// skipped together with their whole subtree. An id already in the map is neither
        /// overwritten nor descended into again, so the first occurrence in document order wins and
        /// a repeated id cannot cause endless recursion.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        private static void FindConfigurations(IEnumerable<XElement> configurationElements, Dictionary<Guid, Guid> parentMap, Guid parentGuid)
        {
            foreach (XElement element in configurationElements)
            {
                XAttribute idAttr = element.Attribute("internalid");
                if (idAttr != null)
                {
                    Guid id;
                    if (Guid.TryParse(idAttr.Value, out id))
                    {
                        if (!parentMap.ContainsKey(id))
                        {
                            parentMap.Add(id, parentGuid);
                            XElement itemsElement = FindElement(element, "items");
                            if (itemsElement != null)
                            {
                                IEnumerable<XElement> childElements = FindElements(itemsElement, "configuration");
                                FindConfigurations(childElements, parentMap, id);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Hides the base Create with new, so calls made through this type return an instance of
        /// this task.
        /// </summary>
        public new static SolutionValidatorTask Create() => new ControllerConfigurationTypeIdsFix();
    }
}
