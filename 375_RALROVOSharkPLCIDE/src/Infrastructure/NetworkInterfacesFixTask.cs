/*
 * Repairs the network interface lists in a solution XML document so that they match the fixed
 * interfaces of each controller configuration's hardware platform. DetectIssue walks each
 * controller's config_ elements and resolves the platform and device ids through the configuration
 * parent chain. It then compares the platform's fixed interfaces with the item nodes under Nics
 * and queues add, attribute-update or routing changes in m_ChangesNeeded. FixIssue replays that
 * queue against the elements captured during detection, so it must follow a DetectIssue call on
 * the same document. Detection itself already inserts AdvancedNetwork and Nics nodes where a
 * configuration lacks them.
 */
namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Views.SolutionTree;
    using RALROVO.Drivers.SscpParser;
    using RALROVO.Core.Gettext;
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.Collections.Generic;

    public class NetworkInterfacesFixTask : SolutionValidatorTask
    {
        /// <summary>
        /// Lookups built with XName.Get match only elements in this namespace, while the
        /// controller, config_ and Nics searches compare local names only and ignore namespaces.
        /// </summary>
        private const string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";
        /// <summary>
        /// Local names of the children of a Nics item: FixIssue writes all of them, and DetectIssue
        /// compares only Identification, Fixed and IsDefault.
        /// </summary>
        private const string ST_NIC_IDENTIFICATION = "Identification";
        private const string ST_NIC_FIXED = "Fixed";
        private const string ST_NIC_DEFAULT = "IsDefault";
        private const string ST_NIC_ENABLED = "Enabled";
        private const string ST_NIC_IPMODE = "nicipmode";
        private const string ST_NIC_IPADDRESS = "address";
        private const string ST_NIC_NETMASK = "netmask";
        private const string ST_NIC_REFINT = "ReferencedInterfaces";

        /// <summary>
        /// Work queue filled by DetectIssue and consumed by FixIssue. Each entry holds the element
        /// to modify (a Nics node, an existing item, or an Interface node that may be null), the
        /// interface parameters that supply the values, and the action. Entries are applied in the
        /// order they were queued.
        /// </summary>
        private List<Tuple<XElement, NetworkInterfaceParameters, FixAction>> m_ChangesNeeded = new List<Tuple<XElement, NetworkInterfaceParameters, FixAction>>();


        private NetworkInterfacesFixTask()
        {
        }

        /// <summary>
        /// Replaces the private constructor; each call returns a new task with an empty queue.
        /// </summary>
        public static SolutionValidatorTask Create()
        {
            return new NetworkInterfacesFixTask();
        }

        /// <summary>
        /// Looks for an element named nodeType_configurationId under the controller and walks up
        /// the parent chain from GetConfigurationTree until one is found or the current id has no
        /// entry. Example: with the tree {B→A, A→""}, a PlatformId search from B tries
        /// PlatformId_B, then PlatformId_A, then PlatformId_, and then returns null.
        /// </summary>
        private XElement FindConfigurationTypeForElement(Dictionary<string, string> configTree, XElement controller, string configurationId, string nodeType)
        {
            string cid = configurationId;
            while (true)
            {
                // The match is on the exact, case-sensitive local name in any namespace, and the
                // first element in document order wins.
                var el = controller.Descendants().Where(d => d.Name.LocalName == nodeType + "_" + cid).FirstOrDefault();
                if (el != null) return el;
                if (configTree.ContainsKey(cid)) cid = configTree[cid];
                else break;
            }

            return null;
        }

        /// <summary>
        /// Maps the internal id of each nested configuration to its parent's internal id, comparing
        /// element and attribute names case-insensitively. An entry is made only when the
        /// configuration sits in an items element. The value is the grandparent's internalid, or
        /// the empty string when the grandparent is not a configuration. Configurations directly
        /// under anything else, or without an internalid attribute, get no entry.
        /// </summary>
        private Dictionary<string, string> GetConfigurationTree(XDocument solutionDocument)
        {
            Dictionary<string, string> configTree = new Dictionary<string, string>();

            var configurationElements = solutionDocument.Descendants().Where(d => d.Name.LocalName.ToLowerInvariant() == "configuration").ToArray();
            for (int i = 0; i < configurationElements.Length; i++)
            {
                foreach (var at in configurationElements[i].Attributes())
                {
                    if (at.Name.LocalName.ToLowerInvariant() == "internalid")
                    {
                        var e1 = configurationElements[i].Parent;
                        if (e1 != null && e1.Name.LocalName.ToLowerInvariant() == "items")
                        {
                            var e2 = e1.Parent;
                            if (e2 != null && e2.Name.LocalName.ToLowerInvariant() == "configuration")
                            {
                                foreach (XAttribute a in e2.Attributes())
                                {
                                    if (a.Name.LocalName.ToLowerInvariant() == "internalid")
                                    {
                                        // Dictionary.Add throws when the same internal id is added
                                        // twice, so ids must be unique across the document.
                                        configTree.Add(at.Value, a.Value);
                                        break;
                                    }

                                }
                            }
                            else configTree.Add(at.Value, "");
                        }
                        // Stops after the first internalid attribute of this configuration,
                        // whether or not an entry was added.
                        break;
                    }
                }
            }

            return configTree;
        }

        /// <summary>
        /// Copies the addressing from the config's Interface child into nic and returns that
        /// Interface element. When there is no Interface child it returns null and leaves nic
        /// unchanged. FixIssue later appends the default gateway setting to the returned element.
        /// </summary>
        public XElement ProceedWithInterfaceNode(XElement config, NetworkInterfaceParameters nic)
        {
            var interfaceElement = (XElement)config.Element(XName.Get("Interface", XML_NAMESPACE_SHARKIDE2));
            if (interfaceElement != null)
            {
                var addr = interfaceElement.Element(XName.Get("address", XML_NAMESPACE_SHARKIDE2));
                if (addr != null)
                {
                    NetworkInterfaceParameters.IpAddressProperty.Set(nic, addr.Value);
                }
                var mask = interfaceElement.Element(XName.Get("netmask", XML_NAMESPACE_SHARKIDE2));
                if (mask != null)
                {
                    NetworkInterfaceParameters.NetmaskProperty.Set(nic, mask.Value);
                }
                var dchp = interfaceElement.Element(XName.Get("usedhcp", XML_NAMESPACE_SHARKIDE2));
                if (dchp != null)
                {
                    // Only the text true, in any case, selects DHCP; any other text selects
                    // static.
                    NetworkInterfaceParameters.IpModeProperty.Set(nic, (dchp.Value.ToLowerInvariant() == "true") ? NicIpMode.Dhcp : NicIpMode.Static);
                }
                // mode is read after usedhcp, so a recognized mode overrides it. Values other than
                // the exact lowercase dhcp or static keep the earlier setting.
                var modei = interfaceElement.Element(XName.Get("mode", XML_NAMESPACE_SHARKIDE2));
                if (modei != null)
                {
                    if (modei.Value == "dhcp") NetworkInterfaceParameters.IpModeProperty.Set(nic, NicIpMode.Dhcp);
                    else if (modei.Value == "static") NetworkInterfaceParameters.IpModeProperty.Set(nic, NicIpMode.Static);
                }
                return interfaceElement;
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the change queue and sets IssueDetected when a fixed interface is missing from
        /// a configuration's Nics list, when its stored Fixed or IsDefault value disagrees with the
        /// platform parameters, or when a required legacy default interface is missing.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;

            // Clearing drops changes from an earlier detection, so FixIssue applies only the
            // latest result.
            m_ChangesNeeded.Clear();

            var configTree = GetConfigurationTree(solutionDocument);

            // Controllers are matched by local name in any case, at any depth and in any
            // namespace.
            var controllers = solutionDocument.Descendants().Where(d => d.Name.LocalName.ToLowerInvariant() == "controller").ToArray();
            StringBuilder nics = new StringBuilder();
            for (int x = 0; x < controllers.Length; x++)
            {
                var controller = controllers[x];
                // The prefix test is case-sensitive and reaches config_ elements at any depth
                // below the controller.
                var configs = controller.Descendants().Where(d => d.Name.LocalName.StartsWith("config_")).ToArray();
                for (int i = 0; i < configs.Length; i++)
                {
                    var cfg = configs[i];

                    // Any descendant named Nics counts, whatever its depth or namespace.
                    var nicsNode = cfg.Descendants().Where(d => d.Name.LocalName == "Nics").FirstOrDefault();
                    // Without a Nics list the document is changed during detection, so the queued
                    // Add entries below have a target element.
                    if (nicsNode == null)
                    {
                        var anode = cfg.Element(XName.Get("AdvancedNetwork", XML_NAMESPACE_SHARKIDE2));
                        if (anode == null)
                        {
                            anode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + "AdvancedNetwork");
                            cfg.Add(anode);
                        }
                        nicsNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + "Nics");
                        anode.Add(nicsNode);

                        // This empty item has no Identification child, so the searches below skip
                        // it and every fixed interface counts as missing.
                        var nicNodeSample = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + "item");
                        nicsNode.Add(nicNodeSample);
                    }

                    var cid = cfg.Name.LocalName;
                    // The configuration id is the text after the first underscore, e.g. config_12
                    // gives 12.
                    cid = cid.Substring(cid.IndexOf("_") + 1);

                    // Both ids can be inherited from an ancestor configuration through the parent
                    // chain.
                    var platformIdNode = FindConfigurationTypeForElement(configTree, controller, cid, "PlatformId");
                    var deviceTypeIdNode = FindConfigurationTypeForElement(configTree, controller, cid, "DeviceId");

                    var platformId = platformIdNode?.Value;
                    if (!String.IsNullOrEmpty(platformId))
                    {
                        // The parse ignores case, and Enum.Parse throws for text that names no
                        // PlatformId member, which ends the whole detection.
                        var clientPlatformId = (PlatformId)Enum.Parse(typeof(PlatformId), platformId, true);
                        var deviceTypeId = deviceTypeIdNode?.Value;
                        if (!String.IsNullOrEmpty(deviceTypeId))
                        {
                            // Configurations whose platform id, device id or platform lookup is
                            // missing are skipped without being reported.
                            var platform = PlatformsManager.Current.Get(clientPlatformId, deviceTypeId);
                            if (platform != null)
                            {
                                // The reference interface list comes from a new
                                // ControllerConfigurationParameters built for the platform's
                                // configuration type, not from the document.
                                var configParams = new ControllerConfigurationParameters(platform.ConfigurationTypeId);
                                AdvancedNetworkParameters advnetwork = ControllerConfigurationProperties.AdvancedNetworkProperty.Get(configParams);

                                // The solution file's version decides later whether a legacy
                                // default interface is generated.
                                var compatibility = IdeVersion.GetVersion_SsnFileXDocument(solutionDocument);

                                IEnumerable<NetworkInterfaceParameters> originalNics = AdvancedNetworkParameters.Nics.Get(advnetwork);
                                bool defaultNicFound = false;
                                foreach (NetworkInterfaceParameters nic in originalNics)
                                {
                                    // Only fixed interfaces are checked; other interfaces are
                                    // never added or updated here.
                                    if (nic.IsFixedNetworkInterface)
                                    {
                                        string nicIdentification = NetworkInterfaceParameters.IdentificationProperty.Get(nic);

                                        // search for nic
                                        XElement? found = null;
                                        // An item matches on the exact text of its Identification,
                                        // and the loop stops at the first match.
                                        foreach (XElement nicNode in nicsNode.Nodes())
                                        {
                                            var nicIdNode = nicNode.Element(XName.Get(ST_NIC_IDENTIFICATION, XML_NAMESPACE_SHARKIDE2));
                                            if (!String.IsNullOrEmpty(nicIdNode?.Value))
                                            {
                                                if (nicIdNode.Value == nicIdentification) found = nicNode;
                                            }
                                            if (found != null)
                                            {
                                                break;
                                            }
                                        }
                                        if (found == null)
                                        {
                                            // A missing default interface also takes its
                                            // addressing from the config's Interface element and
                                            // queues UpdateRouting before Add. Setting
                                            // defaultNicFound stops the legacy default interface
                                            // from being generated below.
                                            if (NetworkInterfaceParameters.IsDefaultProperty.Get(nic))
                                            {
                                                defaultNicFound = true;


                                                var ifcn = ProceedWithInterfaceNode(cfg, nic);
                                                m_ChangesNeeded.Add(Tuple.Create(ifcn, nic, FixAction.UpdateRouting));
                                            }
                                            m_ChangesNeeded.Add(Tuple.Create(nicsNode, nic, FixAction.Add));
                                            IssueDetected = true;
                                            // Collects the missing identifications as a
                                            // comma-separated list, e.g. A, B.
                                            if (nics.Length > 0) nics.Append(", ");
                                            nics.Append(NetworkInterfaceParameters.IdentificationProperty.Get(nic));
                                        }
                                        else
                                        {
                                            var nicFixed = found.Element(XName.Get(ST_NIC_FIXED, XML_NAMESPACE_SHARKIDE2));
                                            var nicDefault = found.Element(XName.Get(ST_NIC_DEFAULT, XML_NAMESPACE_SHARKIDE2));

                                            // XElement.Value is never null, so these flags only
                                            // say whether the element exists.
                                            var nicFixedDefined = nicFixed?.Value != null;
                                            var nicFixedHasDefault = NetworkInterfaceParameters.FixedProperty.HasDefaultValue(nic);
                                            var nicDefaultDefined = nicDefault?.Value != null;
                                            var nicDefaultHasDefault = NetworkInterfaceParameters.IsDefaultProperty.HasDefaultValue(nic);

                                            // An update is needed when the stored text differs
                                            // from XmlConvert's true/false form of the property,
                                            // or when the element is absent and the property has
                                            // no default value. Example: the stored text True
                                            // against the value true differs by case and triggers
                                            // an update. The else-if queues at most one
                                            // UpdateAttributes per item, and FixIssue rewrites
                                            // both values anyway.
                                            if (
                                                    (nicFixedDefined && nicFixed.Value != XmlConvert.ToString(NetworkInterfaceParameters.FixedProperty.Get(nic)))
                                                    || ((!nicFixedDefined) && (!nicFixedHasDefault))
                                               )
                                            {
                                                m_ChangesNeeded.Add(Tuple.Create(found, nic, FixAction.UpdateAttributes));
                                                IssueDetected = true;
                                            }
                                            else if (
                                                        (nicDefaultDefined && nicDefault.Value != XmlConvert.ToString(NetworkInterfaceParameters.IsDefaultProperty.Get(nic)))
                                                        || ((!nicDefaultDefined) && (!nicDefaultHasDefault))
                                                    )
                                            {
                                                m_ChangesNeeded.Add(Tuple.Create(found, nic, FixAction.UpdateAttributes));
                                                IssueDetected = true;
                                            }
                                        }
                                    }
                                }

                                // A 2.x product version generates the legacy default only for
                                // minor versions up to 5 (2.4 yes, 2.7 no). Without a 2.x product
                                // version, the revision number decides, and revisions up to 163960
                                // skip it.
                                bool skipDefaultNic = true;
                                if (compatibility.GetProductVersionParts(out int[] parts) && parts.Length >= 2 && parts[0] == 2)
                                {
                                    if (parts[1] <= 5) skipDefaultNic = false;
                                }
                                else
                                {
                                    skipDefaultNic = compatibility.RevisionNumberAsInt <= 163960;
                                }

                                // This also runs when the fixed default interface is already
                                // present, because defaultNicFound is set only when one was queued
                                // as missing.
                                if (!defaultNicFound && !skipDefaultNic)
                                {
                                    // generate default nic
                                    NetworkInterfaceParameters? defaultNic = platform.GetDefaultInterfaceLegacy(advnetwork);
                                    if (defaultNic != null)
                                    {
                                        // search for nic
                                        XElement found = null;
                                        // Same identification search as for the fixed interfaces
                                        // above.
                                        foreach (XElement nicNode in nicsNode.Nodes())
                                        {
                                            var nicIdNode = nicNode.Element(XName.Get(ST_NIC_IDENTIFICATION, XML_NAMESPACE_SHARKIDE2));
                                            if (!String.IsNullOrEmpty(nicIdNode?.Value))
                                            {
                                                if (nicIdNode.Value == NetworkInterfaceParameters.IdentificationProperty.Get(defaultNic)) found = nicNode;
                                            }
                                            if (found != null)
                                            {
                                                break;
                                            }
                                        }
                                        if (found == null)
                                        {
                                            // Same order as for a missing fixed default: routing
                                            // on the Interface element first, then the Add to
                                            // Nics.
                                            var ifcn = ProceedWithInterfaceNode(cfg, defaultNic);
                                            m_ChangesNeeded.Add(Tuple.Create(ifcn, defaultNic, FixAction.UpdateRouting));
                                            m_ChangesNeeded.Add(Tuple.Create(nicsNode, defaultNic, FixAction.Add));
                                            IssueDetected = true;
                                            if (nics.Length > 0) nics.Append(", ");
                                            nics.Append(NetworkInterfaceParameters.IdentificationProperty.Get(defaultNic));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // One message covers all controllers and configurations.
            if (IssueDetected)
            {
                Message = GT.@_("Missing interface(s) detected. Please check ENABLE property for all network interfaces !");
            }
        }

        /// <summary>
        /// Add appends a new item to a Nics node, UpdateAttributes rewrites Fixed and IsDefault on
        /// an existing item, and UpdateRouting appends a default gateway element to an Interface
        /// node.
        /// </summary>
        enum FixAction
        {
            Add,
            UpdateAttributes,
            UpdateRouting
        }

        /// <summary>
        /// Applies the queue in order to the elements captured by DetectIssue; the solutionDocument
        /// argument is not read. The queue is not cleared here, so each call applies it again until
        /// DetectIssue rebuilds it.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            foreach (var x in m_ChangesNeeded)
            {
                var target = x.Item1;
                var nic = x.Item2;
                switch (x.Item3)
                {
                    case FixAction.Add:
                        XElement innerNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + "item");
                        if (innerNode != null)
                        {
                            // The type attribute has no namespace, unlike the child elements.
                            var nicTypeAttr = new XAttribute("type", nic.TypeId);
                            innerNode.Add(nicTypeAttr);

                            var isDefault = NetworkInterfaceParameters.IsDefaultProperty.Get(nic);

                            var nicIdNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + ST_NIC_IDENTIFICATION, NetworkInterfaceParameters.IdentificationProperty.Get(nic));
                            innerNode.Add(nicIdNode);

                            // LINQ to XML writes boolean content in XmlConvert form (true/false),
                            // the same form DetectIssue compares against.
                            var nicFixedNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + ST_NIC_FIXED, NetworkInterfaceParameters.FixedProperty.Get(nic));
                            innerNode.Add(nicFixedNode);

                            var nicDefaultNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + ST_NIC_DEFAULT, isDefault);
                            innerNode.Add(nicDefaultNode);

                            var nicEnabledNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + ST_NIC_ENABLED, NetworkInterfaceParameters.EnabledProperty.Get(nic));
                            innerNode.Add(nicEnabledNode);

                            // Optional values are written only when defined for this interface,
                            // and the IP mode is written as its enum name.
                            if (NetworkInterfaceParameters.IpModeProperty.IsDefinedFor(nic))
                            {
                                var nicIpModeNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + ST_NIC_IPMODE, NetworkInterfaceParameters.IpModeProperty.Get(nic).ToString());
                                innerNode.Add(nicIpModeNode);
                            }

                            if (NetworkInterfaceParameters.IpAddressProperty.IsDefinedFor(nic))
                            {
                                var nicIpAddrNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + ST_NIC_IPADDRESS, NetworkInterfaceParameters.IpAddressProperty.Get(nic));
                                innerNode.Add(nicIpAddrNode);
                            }

                            if (NetworkInterfaceParameters.NetmaskProperty.IsDefinedFor(nic))
                            {
                                var nicNetmaskNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + ST_NIC_NETMASK, NetworkInterfaceParameters.NetmaskProperty.Get(nic));
                                innerNode.Add(nicNetmaskNode);
                            }

                            if (NetworkInterfaceParameters.ReferencedInterfaces.IsDefinedFor(nic))
                            {
                                // The list gets one empty item first, then one item per referenced
                                // interface with the reference in a value attribute.
                                var riNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + ST_NIC_REFINT);
                                if (riNode != null)
                                {
                                    var riItemNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + "item");
                                    riNode.Add(riItemNode);

                                    var refInt = NetworkInterfaceParameters.ReferencedInterfaces.Get(nic);
                                    foreach (var r in refInt)
                                    {
                                        riItemNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + "item");
                                        var itemNode = new XAttribute("value", r);
                                        riItemNode.Add(itemNode);
                                        riNode.Add(riItemNode);
                                    }
                                }
                                innerNode.Add(riNode);
                            }

                            // target is the Nics node, so the new item is placed after any
                            // existing items.
                            target.Add(innerNode);
                        }
                        break;
                    case FixAction.UpdateAttributes:
                        // Both Fixed and IsDefault are overwritten or created, even when only one
                        // of them differed.
                        var nicFixedValueNode = target.Element(XName.Get(ST_NIC_FIXED, XML_NAMESPACE_SHARKIDE2));
                        if (nicFixedValueNode != null)
                        {
                            nicFixedValueNode.Value = XmlConvert.ToString(NetworkInterfaceParameters.FixedProperty.Get(nic));
                        }
                        else
                        {
                            nicFixedValueNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + ST_NIC_FIXED, NetworkInterfaceParameters.FixedProperty.Get(nic));
                            target.Add(nicFixedValueNode);
                        }
                        var nicDefaultValueNode = target.Element(XName.Get(ST_NIC_DEFAULT, XML_NAMESPACE_SHARKIDE2));
                        if (nicDefaultValueNode != null)
                        {
                            nicDefaultValueNode.Value = XmlConvert.ToString(NetworkInterfaceParameters.IsDefaultProperty.Get(nic));
                        }
                        else
                        {
                            nicDefaultValueNode = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + ST_NIC_DEFAULT, NetworkInterfaceParameters.IsDefaultProperty.Get(nic));
                            target.Add(nicDefaultValueNode);
                        }

                        break;
                    case FixAction.UpdateRouting:
                        // target is the config's Interface element and is null when the config had
                        // none; in that case no routing is written.
                        if (target != null)
                        {
                            // Static maps to static, while Dhcp and any other mode map to Dhcp.
                            NspIpMode nextHop = NspIpMode.Dhcp;
                            switch (NetworkInterfaceParameters.IpModeProperty.Get(nic))
                            {
                                case NicIpMode.Static: nextHop = NspIpMode.Static; break;
                                case NicIpMode.Dhcp:
                                default:
                                    nextHop = NspIpMode.Dhcp;
                                    break;
                            }
                            // Add appends, so any existing defaultGatewayConfiguration stays in
                            // place next to the new one.
                            var routingInsert = new XElement(XNamespace.Get(XML_NAMESPACE_SHARKIDE2) + "defaultGatewayConfiguration", nextHop.ToString());
                            target.Add(routingInsert);
                        }
                        break;

                }
            }
        }
    }
}
