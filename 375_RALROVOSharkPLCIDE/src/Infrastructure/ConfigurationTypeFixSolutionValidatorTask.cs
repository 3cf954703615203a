/*
 * Repairs hardware configuration type names in a solution XML document in two passes. DetectIssue
 * first maps each configuration's internalid to the internalid of the configuration that encloses
 * it through an items element. For each controller's config_ element, it then climbs that map to
 * find the nearest configType and DeviceId elements, and records the rename needed in
 * m_ChangesNeeded. FixIssue must run after DetectIssue on the same document, because it writes the
 * recorded values into the attributes and elements that DetectIssue found. The result is reported
 * through the base class's IssueDetected and Message properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class ConfigurationTypeFixSolutionValidatorTask : SolutionValidatorTask
    {
        /// <summary>
        /// Each entry holds the type attribute to rewrite, the configType element to rewrite, and
        /// the new value both receive in FixIssue; entries are added only in DetectIssue.
        /// </summary>
        private List<Tuple<XAttribute, XElement, string>> m_ChangesNeeded = new List<Tuple<XAttribute, XElement, string>>();
        private ConfigurationTypeFixSolutionValidatorTask(){}

        /// <summary>
        /// The constructor is private, so instances come only from this factory.
        /// </summary>
        public static SolutionValidatorTask Create()
        {
            return new ConfigurationTypeFixSolutionValidatorTask();
        }

        /// <summary>
        /// Looks for an element named nodeType_id, starting at configurationId and moving to the
        /// parent id from configTree while none is found. Example: with config 5 nested in
        /// top-level config 3, the map holds 5 to 3 and 3 to an empty string, so it tries
        /// configType_5, then configType_3, then configType_, and returns null once the empty id is
        /// not a key.
        /// </summary>
        private XElement FindConfigurationTypeForElement(Dictionary<string, string> configTree, XElement controller, string configurationId, string nodeType)
        {
            string currentId = configurationId;
            while (true)
            {
                // This name match is case-sensitive, unlike the lower-cased name matches in
                // DetectIssue.
                var node = controller.Descendants().Where(d => d.Name.LocalName == $"{nodeType}_{currentId}").FirstOrDefault();
                if (node != null)
                    return node;
                else if (configTree.ContainsKey(currentId))
                    currentId = configTree[currentId];
                else
                    break;
            }

            return null;
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            base.IssueDetected = false;
            base.Message = null;
            // Maps a configuration's internalid to the internalid of its enclosing configuration,
            // or to an empty string for a configuration not nested in another.
            Dictionary<string, string> configTree = new Dictionary<string, string>();
            foreach (var configurationNode in solutionDocument.Descendants().Where(d => d.Name.LocalName.ToLowerInvariant() == "configuration").ToArray())
            {
                foreach (var attr in configurationNode.Attributes())
                {
                    if (attr.Name.LocalName.ToLowerInvariant() == "internalid")
                    {
                        var parent = configurationNode.Parent;
                        // Only configurations held directly in an items element are recorded; the
                        // break skips this node's remaining attributes.
                        if (parent == null || parent.Name.LocalName.ToLowerInvariant() != "items")
                            break;
                        parent = parent.Parent;
                        if (parent != null && parent.Name.LocalName.ToLowerInvariant() == "configuration")
                        {
                            foreach (var pattr in parent.Attributes())
                            {
                                if (pattr.Name.LocalName.ToLowerInvariant() == "internalid")
                                {
                                    // Dictionary.Add throws if the same internalid was already
                                    // recorded.
                                    configTree.Add(attr.Value, pattr.Value);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            configTree.Add(attr.Value, string.Empty);
                        }
                        // Only the first internalid attribute of a configuration is used.
                        break;
                    }
                }
            }

            var controllers = solutionDocument.Descendants().Where(d => d.Name.LocalName.ToLowerInvariant() == "controller").ToArray();
            foreach (var controller in controllers)
            {
                var node = controller.Descendants().Where(d => d.Name.LocalName.StartsWith("config_")).ToArray();
                foreach (var configurationMainElements in node)
                {
                    var configurationId = configurationMainElements.Name.LocalName;
                    // Keeps the text after the first underscore, so config_12 yields 12 and
                    // config_a_b yields a_b.
                    configurationId = configurationId.Substring(configurationId.IndexOf("_") + 1);
                    var configTypeElement = FindConfigurationTypeForElement(configTree, controller, configurationId, "configType");
                    var deviceIdElement = FindConfigurationTypeForElement(configTree, controller, configurationId, "DeviceId");
                    // An element is skipped unless both a type element and a device id are found
                    // somewhere up its configuration chain.
                    if (configTypeElement != null && deviceIdElement != null)
                    {
                        try
                        {
                            // Device id text that does not parse as a DeviceId member skips this
                            // element.
                            if(!Enum.TryParse<DeviceId>(deviceIdElement.Value, out DeviceId deviceId))
                                continue;
                            
                            foreach(var attr in configurationMainElements.Attributes())
                            {
                                if (attr.Name.LocalName.ToLowerInvariant() != "type")
                                    continue;

                                // Only the first type attribute is examined; other values, and
                                // Shark on a device outside the three listed Linux ones, need no
                                // change.
                                if (attr.Value != "config.param.Shark" && attr.Value != "config.param.Arm")
                                {
                                    break;
                                }
                                else if(attr.Value == "config.param.Shark" && deviceId != DeviceId.Linux_ralrovo001 && deviceId != DeviceId.Linux_RaspberryPi && deviceId != DeviceId.Linux_UniPi)
                                {
                                    break;
                                }
                                else
                                {
                                    base.IssueDetected = true;
                                    base.Message = SH.Format(_("Hardware configuration type for platform {0} has to be fixed."), deviceId.GetLocalized());

                                    // Shark becomes a device-specific type name, while Arm becomes
                                    // Freertos for any parsed device.
                                    if(attr.Value == "config.param.Shark")
                                    {
                                        switch(deviceId)
                                        {
                                            case DeviceId.Linux_ralrovo001:
                                                m_ChangesNeeded.Add(Tuple.Create<XAttribute, XElement, string>(attr, configTypeElement, "config.param.Ralrovo0001"));
                                                break;

                                            case DeviceId.Linux_RaspberryPi:
                                                m_ChangesNeeded.Add(Tuple.Create<XAttribute, XElement, string>(attr, configTypeElement, "config.param.Rpi"));
                                                break;

                                            case DeviceId.Linux_UniPi:
                                                m_ChangesNeeded.Add(Tuple.Create<XAttribute, XElement, string>(attr, configTypeElement, "config.param.UniPi"));
                                                break;

                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        m_ChangesNeeded.Add(Tuple.Create<XAttribute, XElement, string>(attr, configTypeElement, "config.param.Freertos"));
                                    }
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies every recorded change: the type attribute and the configType element both get
        /// the new string, and setting XElement.Value replaces the element's content with that
        /// text.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            for (int i = 0; i < m_ChangesNeeded.Count; ++i)
            {
                m_ChangesNeeded[i].Item1.Value = m_ChangesNeeded[i].Item3;
                m_ChangesNeeded[i].Item2.Value = m_ChangesNeeded[i].Item3;
            }
        }
    }
}
