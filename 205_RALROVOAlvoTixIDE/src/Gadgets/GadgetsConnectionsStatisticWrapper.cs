/*
 * Loads a per-node-type connection statistic from an XML file once, in the static constructor, and
 * answers which nodes and ports were recorded as linked to a given node type and terminal. The
 * constructor walks Node elements and fills Inputs and Outputs dictionaries keyed by terminal
 * name. It builds each link entry with LoadConnectionInfo, and GetSuggestedNode then only reads
 * the shared static list. An exception during loading ends the load but keeps the entries added
 * before it, so the list may be empty or partial and lookups still work.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;

using RALROVO.AlvoTix.IDE.Projects;

using RALROVO.EvaluationEngine.FBD;


namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public static class GadgetsConnectionsStatisticWrapper
    {
        /// <summary>
        /// Relative path, so it is resolved against the process's current directory when the class
        /// is first used.
        /// </summary>
        private static readonly string m_FileName = "Gui\\ConnectionsStat.xml";
        /// <summary>
        /// Filled only by the static constructor. Each element is a struct copy of one Node
        /// element, and several elements may share the same Name.
        /// </summary>
        private static List<NodeConnections> m_Connections = new List<NodeConnections>();

        /// <summary>
        /// Runs once before the class is first used, so GetSuggestedNode always sees the finished
        /// load.
        /// </summary>
        static GadgetsConnectionsStatisticWrapper()
        {
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external resources such as a DTD are not fetched while loading.
            xmlDocument.XmlResolver = null;
            if (File.Exists(m_FileName))
            {
                try
                {
                    xmlDocument.Load(m_FileName);
                    // Expects exactly two top-level nodes, the second named ConnectionsStat, such
                    // as an XML declaration followed by the root. A file without the declaration,
                    // or with an extra top-level comment, has one or three nodes and loads
                    // nothing.
                    if (xmlDocument != null && xmlDocument.ChildNodes.Count == 2 && xmlDocument.ChildNodes[1].LocalName == "ConnectionsStat")
                    {
                        foreach (XmlNode nodeNode in xmlDocument.ChildNodes[1].ChildNodes)
                        {
                            if (nodeNode.LocalName == "Node")
                            {
                                NodeConnections nodeInfo = new NodeConnections();
                                // A Node without a Type attribute keeps a null Name, which only a
                                // null node argument to GetSuggestedNode matches.
                                XmlAttribute xmlAttribute = nodeNode.Attributes["Type"];
                                if (xmlAttribute != null)
                                {
                                    nodeInfo.Name = xmlAttribute.InnerText;
                                }
                                foreach (XmlNode termExchangeNode in nodeNode.ChildNodes)
                                {
                                    switch (termExchangeNode.LocalName)
                                    {
                                        case "Inputs":
                                            // A node with no Inputs element keeps a null Inputs
                                            // dictionary, which GetSuggestedNode skips.
                                            nodeInfo.Inputs = new Dictionary<string, List<NodeConnections.ConnectionInfo>>();
                                            foreach (XmlNode termNode in termExchangeNode.ChildNodes)
                                            {
                                                if (termNode.LocalName == "Input")
                                                {
                                                    xmlAttribute = termNode.Attributes["Name"];
                                                    if (xmlAttribute != null)
                                                    {
                                                        List<NodeConnections.ConnectionInfo> connectedToList = new List<NodeConnections.ConnectionInfo>();
                                                        // Add throws on a repeated Input name within one
                                                        // node. The catch below then stops the whole load,
                                                        // keeping earlier nodes and dropping this one.
                                                        nodeInfo.Inputs.Add(xmlAttribute.InnerText, connectedToList);
                                                        // Every child node of an Input becomes one link
                                                        // entry, whatever its element name.
                                                        foreach (XmlNode connectionInfoNode in termNode.ChildNodes)
                                                        {
                                                            connectedToList.Add(LoadConnectionInfo(connectionInfoNode, true));
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case "Outputs":
                                            nodeInfo.Outputs = new Dictionary<string, List<NodeConnections.ConnectionInfo>>();
                                            foreach (XmlNode termNode in termExchangeNode.ChildNodes)
                                            {
                                                if (termNode.LocalName == "Output")
                                                {
                                                    xmlAttribute = termNode.Attributes["Name"];
                                                    if (xmlAttribute != null)
                                                    {
                                                        List<NodeConnections.ConnectionInfo> connectedToList = new List<NodeConnections.ConnectionInfo>();
                                                        nodeInfo.Outputs.Add(xmlAttribute.InnerText, connectedToList);
                                                        foreach (XmlNode connectionInfoNode in termNode.ChildNodes)
                                                        {
                                                            connectedToList.Add(LoadConnectionInfo(connectionInfoNode, false));
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                                // Added only after all of its terminals are parsed, so a node
                                // whose parsing throws never reaches the list.
                                m_Connections.Add(nodeInfo);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads the far end of one recorded link: FromNode and FromPort for an input, ToNode and
        /// ToPort for an output. Attributes are read in the order node, port, Count, and each is
        /// read only if the previous one exists. A missing node attribute therefore leaves all
        /// fields at their defaults (null, null, 0). A Count that is not an integer makes int.Parse
        /// throw, which ends the load in the static constructor.
        /// </summary>
        private static NodeConnections.ConnectionInfo LoadConnectionInfo(XmlNode term, bool input)
        {
            NodeConnections.ConnectionInfo ret = new NodeConnections.ConnectionInfo();
            
            XmlAttribute att = term.Attributes[input ? "FromNode" : "ToNode"];
            if (att != null)
            {
                ret.ConnectedToNode = att.InnerText;
                att = term.Attributes[input ? "FromPort" : "ToPort"];
                if (att != null)
                {
                    ret.ConnectedToPort = att.InnerText;
                    att = term.Attributes["Count"];
                    if (att != null)
                        ret.Count = int.Parse(att.InnerText);
                }
            }

            return ret;
        }
        /// <summary>
        /// Statistic for one node type. Name holds the Type attribute, and Inputs and Outputs map a
        /// terminal name to the links recorded for it. Either map is null when its element was
        /// absent.
        /// </summary>
        public struct NodeConnections
        {
            public string Name;
            public Dictionary<string, List<ConnectionInfo>> Inputs;
            public Dictionary<string, List<ConnectionInfo>> Outputs;
            public struct ConnectionInfo
            {
                public string ConnectedToNode;
                public string ConnectedToPort;
                public int Count;
            }
        }
        /// <summary>
        /// Collects, across every entry whose Name equals node, the links recorded for terminal
        /// port, mapping each connected node to one port. Count is never consulted, and the first
        /// link listed for a node wins. For example, links (A,in1), (B,x), (A,in2) give {A: in1, B:
        /// x}. Returns an empty dictionary when nothing matches.
        /// </summary>
        public static Dictionary<string, string> GetSuggestedNode(string node, string port)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            foreach (var nodeConnection in m_Connections)
            {
                if (nodeConnection.Name == node)
                {
                    List<NodeConnections.ConnectionInfo> connectionsList = null;
                    // Either dictionary can be null if this node entry was loaded without Inputs
                    // or Outputs.
                    if (nodeConnection.Inputs != null && nodeConnection.Inputs.ContainsKey(port))
                        connectionsList = nodeConnection.Inputs[port];
                    // When the same name exists as both an input and an output, this replaces the
                    // input list, so only the output links are used.
                    if (nodeConnection.Outputs != null && nodeConnection.Outputs.ContainsKey(port))
                        connectionsList = nodeConnection.Outputs[port];
                    if (connectionsList != null)
                    {
                        for (int i = 0; i < connectionsList.Count; i++)
                        {
                            if (!ret.ContainsKey(connectionsList[i].ConnectedToNode))
                                ret.Add(connectionsList[i].ConnectedToNode, connectionsList[i].ConnectedToPort);
                        }
                    }

                }
            }
            return ret;
        }
    }
}
