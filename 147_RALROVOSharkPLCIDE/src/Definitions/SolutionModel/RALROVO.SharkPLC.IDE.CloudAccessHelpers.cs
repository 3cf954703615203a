using System;
using System.Xml;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel {

    public sealed class CloudAccessHelpers : Parameters {
        /// <summary>
        /// Registers a cloudAccess tag token with the document first, even when rootNode is null.
        /// It then returns the first cloudAccess child of rootNode, appending a new empty one if
        /// none exists, and returns null only when rootNode is null.
        /// </summary>
        private static XmlNode GetOrCreateCloudAccessNodes(WBXmlDocument doc, XmlNode rootNode) {
            doc.AddNewToken(WBXmlDocument.TokenKind.Tag, 10, 5, "cloudAccess");
            if (rootNode != null) {
                XmlNode cloudAccess = rootNode.SelectSingleNode("cloudAccess");
                if (cloudAccess == null) {
                    cloudAccess = ((XmlDocument)doc).CreateElement("cloudAccess");
                    rootNode.AppendChild(cloudAccess);
                }
                return cloudAccess;
            } else
                return null;
        }
        /// <summary>
        /// When node is null the document element is used as the parent. Existing urls and items
        /// children are replaced on each call.
        /// </summary>
        public static void ProcessCloudAccessConfiguration(WBXmlDocument doc, XmlNode node, CloudAccessNetworkingParameters canp, CloudAccessWebParameters wp) {
            // A null node falls back to the document element; if that is null too, nothing is
            // written.
            XmlNode parentNode = node ?? ((XmlDocument)doc).DocumentElement;
            if (parentNode != null) {
                XmlNode rootNode = GetOrCreateCloudAccessNodes(doc, parentNode);
                if (rootNode != null) {
                                            //CloudAccess nodes
                    string nodeValue = XmlConvert.ToString(CloudAccessNetworkingParameters.Enable.Get(canp));
                    // Attributes are updated in place when present and appended otherwise, so
                    // repeated calls do not duplicate enabled or timeout.
                    if (rootNode.Attributes["enabled"] != null)
                        rootNode.Attributes["enabled"].Value = nodeValue;
                    else
                        rootNode.Attributes.Append(doc.CreateAttribute("", "enabled", "", nodeValue));

                    // The timeout is stored as whole milliseconds because the uint cast drops any
                    // fraction: 1.5 s gives 1500, and 30.0004 s gives 30000.
                    nodeValue = XmlConvert.ToString((uint)CloudAccessNetworkingParameters.Timeout.Get(canp).TotalMilliseconds);
                    if (rootNode.Attributes["timeout"] != null)
                        rootNode.Attributes["timeout"].Value = nodeValue;
                    else
                        rootNode.Attributes.Append(doc.CreateAttribute("", "timeout", "", nodeValue));

                    //url node 
                    XmlNode urlsNode = rootNode.SelectSingleNode("urls");
                    if (urlsNode == null) {
                        urlsNode = ((XmlDocument)doc).CreateElement("urls");
                        rootNode.AppendChild(urlsNode);
                    }
                    string s0 = string.Format("{0}://{1}:{2}/",
                        CloudAccessNetworkingParameters.SslEnable.Get(canp) ? "tcps" : "tcp",
                        CloudAccessNetworkingParameters.Server.Get(canp),
                        CloudAccessNetworkingParameters.Port.Get(canp));
                    // If the server value does not form a valid absolute URI, this constructor
                    // throws after enabled and timeout have already been written.
                    Uri url = new Uri(s0);

                    // Any url nodes already held by urlsNode are replaced by the one built here.
                    while (urlsNode.HasChildNodes)
                        urlsNode.RemoveChild(urlsNode.FirstChild);
                    XmlNode urlNode = doc.CreateUrlNode(url, 0, "", "", 0, false);
                    urlsNode.AppendChild(urlNode);

                    // The items element is emptied just like urls, so the channel items are
                    // rebuilt on each call, in the order the Channels sequence yields them.
                    XmlNode itemsNode = rootNode.SelectSingleNode("items");
                    if (itemsNode == null) {
                        itemsNode = ((XmlDocument)doc).CreateElement("items");
                        rootNode.AppendChild(itemsNode);
                    }
                    while (itemsNode.HasChildNodes)
                        itemsNode.RemoveChild(itemsNode.FirstChild);
                    var channelParameters = CloudAccessNetworkingParameters.Channels.Get(canp);
                    // A null Channels value writes no channel items, but the old ones have still
                    // been cleared.
                    if(channelParameters != null) {
                        foreach(CloudAccessChannelParameters chp in channelParameters) {
                            var itemNode=((XmlDocument)doc).CreateElement("item");
                            itemsNode.AppendChild(itemNode);
                            if (itemNode.Attributes != null) {
                                itemNode.Attributes.Append(doc.CreateAttribute("", "enabled", "", XmlConvert.ToString(CloudAccessChannelParameters.Enable.Get(chp))));
                                itemNode.Attributes.Append(doc.CreateAttribute("", "name", "", CloudAccessChannelParameters.Name.Get(chp)));
                                itemNode.Attributes.Append(doc.CreateAttribute("", "id", "", CloudAccessChannelParameters.ChannelId.Get(chp)));
                                itemNode.Attributes.Append(doc.CreateAttribute("", "username", "", CloudAccessChannelParameters.User.Get(chp)));
                                itemNode.Attributes.Append(doc.CreateAttribute("", "password", "", CloudAccessChannelParameters.Password.Get(chp)));
                                itemNode.Attributes.Append(doc.CreateAttribute("", "ipaddress", "", CloudAccessChannelParameters.Address.Get(chp)));
                                itemNode.Attributes.Append(doc.CreateAttribute("", "port", "", XmlConvert.ToString(CloudAccessChannelParameters.Port.Get(chp))));
                                // Unlike the root timeout, this value is not cast to uint, so a
                                // fractional millisecond count is written with its fraction; 2 s
                                // gives 2000.
                                itemNode.Attributes.Append(doc.CreateAttribute("", "timeout", "", XmlConvert.ToString(CloudAccessChannelParameters.Timeout.Get(chp).TotalMilliseconds)));
                            }
                        }
                    }
                    if(null != wp) {
                        var itemNode = ((XmlDocument)doc).CreateElement("item");
                        itemsNode.AppendChild(itemNode);
                        if(itemNode.Attributes != null) {
                            itemNode.Attributes.Append(doc.CreateAttribute("", "enabled", "", XmlConvert.ToString(CloudAccessWebParameters.CloudAccessWebEnabled.Get(wp))));
                            itemNode.Attributes.Append(doc.CreateAttribute("", "id", "", CloudAccessWebParameters.ChannelId.Get(wp)));
                            itemNode.Attributes.Append(doc.CreateAttribute("", "username", "", CloudAccessWebParameters.User.Get(wp)));
                            itemNode.Attributes.Append(doc.CreateAttribute("", "password", "", CloudAccessWebParameters.Password.Get(wp)));
                            itemNode.Attributes.Append(doc.CreateAttribute("", "ipaddress", "", "127.0.0.1"));
                            itemNode.Attributes.Append(doc.CreateAttribute("", "port", "", "80"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// (written from its caller; the controller-parameters task, 375's GetControllerParametersTask, has no
        /// reader of a url element): the node's first url (urls/url, as WBXmlDocument.CreateUrlNode writes it:
        /// protocol, host, port, path, username) as a Uri with its protocol and user name, its timeout attribute (0
        /// without) and whether the protocol is a secured one (ending in "s"); the default uri where the node has no
        /// url that makes one.
        /// </summary>
        private static void ProcessSingleUri(XmlNode rootNode, Uri defaultUri, out Uri uri, out string transportProtocol, out string username, out int networkTimeout, out bool useSsl) {
            XmlNode url = rootNode.SelectSingleNode("urls/url");
            string Value(string name) => url?.Attributes?[name]?.Value;
            if (url == null || !Uri.TryCreate(string.Format("{0}://{1}:{2}{3}", Value("protocol"), Value("host"), Value("port"), Value("path") ?? "/"), UriKind.Absolute, out uri))
                uri = defaultUri;
            transportProtocol = uri.Scheme;
            username = Value("username") ?? string.Empty;
            // An absent or non-integer timeout attribute yields 0.
            networkTimeout = int.TryParse(Value("timeout"), out int timeout) ? timeout : 0;
            // tcps gives true and tcp gives false; any scheme ending in s, in either case, counts
            // as secured.
            useSsl = transportProtocol.EndsWith("s", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the document's cloudAccess element back into canp and wp. It replaces the channel
        /// list and the web settings, and leaves unchanged any value whose attribute is absent,
        /// except enabled, which becomes false. Nothing is changed when the document has no
        /// document element.
        /// </summary>
        public static void UpdateCloudAccessParameters(WBXmlDocument doc, CloudAccessNetworkingParameters canp, CloudAccessWebParameters wp) {
            XmlNode rootNode = GetOrCreateCloudAccessNodes(doc, ((XmlDocument)doc).DocumentElement);
            if (rootNode != null) {
                Uri cloudAccessUri = null;
                string transportProtocol = "", username = "";
                int networkTimeout = 0;
                bool useSsl = false;
                // The fixed URI is used when the stored url is missing or cannot be parsed.
                ProcessSingleUri(rootNode, new Uri("tcps://cloudaccess.relayhost.example:23010"), out cloudAccessUri, out transportProtocol, out username, out networkTimeout, out useSsl);
                // The enabled value is read outside the try blocks, so a value
                // XmlConvert.ToBoolean rejects throws out of this method. A missing attribute sets
                // Enable to false.
                if (rootNode.Attributes?["enabled"] != null)
                    CloudAccessNetworkingParameters.Enable.Set(canp, XmlConvert.ToBoolean(rootNode.Attributes["enabled"].Value));
                else
                    CloudAccessNetworkingParameters.Enable.Set(canp, false);
                // A missing timeout keeps the Timeout canp already has; a value of 30000 gives 30
                // seconds.
                if (rootNode.Attributes?["timeout"] != null)
                    CloudAccessNetworkingParameters.Timeout.Set(canp, TimeSpan.FromMilliseconds(XmlConvert.ToUInt32(rootNode.Attributes["timeout"].Value)));
                // Any exception in this block is swallowed: the server, port or SSL settings not
                // yet applied stay as they were, and reading continues with the channels.
                try {
                    CloudAccessNetworkingParameters.Server.Set(canp, cloudAccessUri.Host);
                    // Uri.Port is -1 when the url gives no port and the scheme has no known
                    // default, as with tcp and tcps, so that case falls back to 23010.
                    if (cloudAccessUri.Port >= 0 && cloudAccessUri.Port <= ushort.MaxValue)
                        CloudAccessNetworkingParameters.Port.Set(canp, (ushort)cloudAccessUri.Port);
                    else
                        CloudAccessNetworkingParameters.Port.Set(canp, 23010);
                    //profile bit assumed from protocol;
                    switch (cloudAccessUri.Scheme.ToLowerInvariant()) {
                        // Only the tcp and tcps schemes change SslEnable; any other scheme leaves
                        // it unchanged.
                        case "tcp":
                            CloudAccessNetworkingParameters.SslEnable.Set(canp, false);
                            break;
                        case "tcps":
                            CloudAccessNetworkingParameters.SslEnable.Set(canp, true);
                            break;
                    }
                }
                catch (Exception) { }
                //channels
                var cloudAccessChannels = new System.Collections.Generic.List<CloudAccessChannelParameters>();
                XmlNode channelItemsNode = rootNode.SelectSingleNode("items");
                bool webConfigFound = false;
                if(null != channelItemsNode) {
                    foreach (XmlNode channelItemNode in channelItemsNode.ChildNodes) {
                        // Each item is parsed inside its own try, so one malformed item is dropped
                        // without stopping the rest; document order gives channel order.
                        try {
                            // Items without ipaddress or port are skipped silently. A port outside
                            // 0 to 65535, such as 70000, makes ToUInt16 throw and drops the item.
                            if (channelItemNode.Attributes?["ipaddress"] != null && channelItemNode.Attributes?["port"] != null) {
                                string ipAddress = channelItemNode.Attributes["ipaddress"].Value;
                                ushort port = XmlConvert.ToUInt16(channelItemNode.Attributes["port"].Value);
                                if (ipAddress == "127.0.0.1" && port == 80) {
                                    CloudAccessWebParameters.CloudAccessWebEnabled.Set(wp, XmlConvert.ToBoolean(channelItemNode.Attributes["enabled"].Value));
                                    CloudAccessWebParameters.ChannelId.Set(wp, channelItemNode.Attributes["id"].Value.ToString());
                                    CloudAccessWebParameters.User.Set(wp, channelItemNode.Attributes["username"].Value.ToString());
                                    CloudAccessWebParameters.Password.Set(wp, channelItemNode.Attributes["password"].Value.ToString());
                                    webConfigFound = true;
                                }
                                else {
                                    CloudAccessChannelParameters chp = new CloudAccessChannelParameters();
                                    CloudAccessChannelParameters.Enable.Set(chp, XmlConvert.ToBoolean(channelItemNode.Attributes["enabled"].Value));
                                    // Name is the only optional attribute and is stored as null
                                    // when absent. A missing enabled, id, username or password
                                    // attribute drops the whole item.
                                    CloudAccessChannelParameters.Name.Set(chp, channelItemNode.Attributes["name"]?.Value.ToString());
                                    CloudAccessChannelParameters.ChannelId.Set(chp, channelItemNode.Attributes["id"].Value.ToString());
                                    CloudAccessChannelParameters.Address.Set(chp, ipAddress);
                                    CloudAccessChannelParameters.Port.Set(chp, port);
                                    CloudAccessChannelParameters.User.Set(chp, channelItemNode.Attributes["username"].Value.ToString());
                                    CloudAccessChannelParameters.Password.Set(chp, channelItemNode.Attributes["password"].Value.ToString());
                                    // Without a timeout attribute the channel keeps the Timeout a
                                    // new CloudAccessChannelParameters starts with.
                                    if (channelItemNode.Attributes?["timeout"] != null)
                                        CloudAccessChannelParameters.Timeout.Set(chp, TimeSpan.FromMilliseconds(XmlConvert.ToUInt32(channelItemNode.Attributes["timeout"].Value)));
                                    cloudAccessChannels.Add(chp);
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }
                // Unless a web item was read to the end, wp is reset to disabled with an empty
                // channel id, user and password, so earlier web settings do not survive a reload.
                if(!webConfigFound) {
                    CloudAccessWebParameters.CloudAccessWebEnabled.Set(wp, false);
                    CloudAccessWebParameters.ChannelId.Set(wp, string.Empty);
                    CloudAccessWebParameters.User.Set(wp, string.Empty);
                    CloudAccessWebParameters.Password.Set(wp, string.Empty);
                }
                // Channels is replaced by an empty array, not null, when the document has no valid
                // channel items.
                CloudAccessNetworkingParameters.Channels.Set(canp, cloudAccessChannels.ToArray());
            }
        }
    }
}
