/*
 * Answers client polling requests written in an XML request format by reading variable values from
 * per-connection refreshers, applying writes that clients send as commands, and returning a UTF-8
 * XML response. CreateXMLResponse is the entry point: it streams the request, hands the "values"
 * element to ParseValues and the "commands" element to ParseAndExecuteCommands, then writes
 * values, graph histories and error messages back. Refreshers live in a Hashtable keyed by
 * connection string, and that table is also the lock that guards it. Write commands need a session
 * with Write rights, which a "login" command grants when the PIN matches the configured one.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.IO;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.WebServer {
    /// <summary>
    /// Holds one refresher per connection and the login sessions, and turns each XML request into
    /// one XML response.
    /// </summary>
    public class RefreshersManager {
        public const string XML_REQUEST_NAMESPACE = "http://dev.jalmedor.net/xml/esgxmlrequest1.0";
        public const string XMLNS_NAMESPACE = "http://www.w3.org/2000/xmlns/";
        public const string RALROVO_XML_NAMESPACE = "http://dev.jalmedor.net/xml/ralrovo";
        public const string ESGID_XML_NAMESPACE = "http://dev.jalmedor.net/xml/esgid";
        public const string ESGHMI_XML_NAMESPACE = "http://dev.jalmedor.net/xml/esghmi";

        /// <summary>
        /// Unix epoch used as the zero point for every millisecond timestamp written to the
        /// response.
        /// </summary>
        private static readonly DateTime m_dt_1_1_1970 = new DateTime(1970, 1, 1);
        /// <summary>
        /// PIN a login command must match to get Write rights; it stays "" unless the
        /// client-specific configuration sets it.
        /// </summary>
        private string m_access_pin;
        /// <summary>
        /// Lifetime passed to every session add or update; it stays zero seconds unless the
        /// configuration gives a valid "timeout".
        /// </summary>
        private TimeSpan m_session_ttl;
        /// <summary>
        /// Maps session GUIDs to Read or Write rights; NotLoggedIn and the login command consult
        /// and update it.
        /// </summary>
        private Sessions m_sessions;
        private GadgetSpecificEntries mGadgetSpecificEntries;

        /// <summary>
        /// Null until CreateGadgetSpecificEntries runs, so a "graph" command arriving before that
        /// call throws inside command parsing.
        /// </summary>
        internal GadgetSpecificEntries GadgetSpecificEntries {
            get { return mGadgetSpecificEntries; }
        }

        /// <summary>
        /// The refresher table has to exist before anything else touches it, because AddRefresher
        /// and the lock statements use it directly.
        /// </summary>
        public RefreshersManager(ClientConfig config) {
            m_access_pin = "";
            m_sessions = new Sessions();
            m_session_ttl = TimeSpan.FromSeconds(0);
            m_refreshers = new Hashtable();

            SetWSSpecific(config);
        }

        internal bool SetAlwaysUpdateForGraphVariables(string id) {
            string conn_str;
            Guid guid;

            if (ParseSVC(id, out conn_str, out guid)) {
                lock (m_refreshers) {
                    AlvoTixRefresher refresher = m_refreshers[conn_str] as AlvoTixRefresher;
                    if (refresher != null) {
                        refresher.SetAlwaysUpdate(guid, true);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Keys are connection ids or strings and values are AlvoTixRefresher instances; the same
        /// object serves as the monitor for every lock in this class.
        /// </summary>
        private Hashtable m_refreshers;

        /// <summary>
        /// A second call with a CID that is already present is ignored, so the first refresher
        /// registered for a connection is kept.
        /// </summary>
        public void AddRefresher(ConnectionConfig connection_config) {
            lock (m_refreshers) {
                if (!m_refreshers.Contains(connection_config.CID)) {
                    AlvoTixRefresher refresher = new AlvoTixRefresher(this, connection_config);
                    m_refreshers.Add(connection_config.CID, refresher);
                }
            }
        }

        /// <summary>
        /// Only client-specific nodes in the web-server configuration namespace are read; within
        /// them only "pin" and "timeout" under "generalApplicationWriteAccess" matter, and the last
        /// one seen wins.
        /// </summary>
        private void SetWSSpecific(ClientConfig config) {
            for (int i = 0; i < config.ClientSpecificNodesCount; ++i) {
                XmlNode specific_node = config.GetClientSpecificNode(i);
                if (specific_node != null && specific_node.NamespaceURI == "http://dev.jalmedor.net/xml/config/client/ws") {
                    foreach (XmlNode node in specific_node) {
                        switch (node.Name) {
                        case "generalApplicationWriteAccess":
                            foreach (XmlNode childNode in node.ChildNodes) {
                                switch (childNode.Name) {
                                case "pin":
                                    m_access_pin = childNode.InnerText;
                                    break;
                                case "timeout":
                                    try {
                                        // Timeout is in seconds; a value XmlConvert cannot parse
                                        // is swallowed and the earlier TTL stays in place.
                                        m_session_ttl = TimeSpan.FromSeconds(XmlConvert.ToInt32(childNode.InnerText));
                                    } catch {}
                                    break;
                                }
                            }
                           break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts every registered refresher while holding the table lock, so no refresher can be
        /// added partway through the loop.
        /// </summary>
        public void StartRefresh() {
            lock (m_refreshers) {
                foreach (DictionaryEntry val in m_refreshers) {
                    AlvoTixRefresher r = val.Value as AlvoTixRefresher;
                    if (r != null)
                        r.StartRefresh();
                }
            }
        }
        /// <summary>
        /// Mirrors StartRefresh and stops every refresher under the same lock.
        /// </summary>
        public void StopRefresh() {
            lock (m_refreshers) {
                foreach (DictionaryEntry val in m_refreshers) {
                    AlvoTixRefresher r = val.Value as AlvoTixRefresher;
                    if (r != null)
                        r.StopRefresh();
                }
            }
        }
        /// <summary>
        /// Reads the request, builds the response and reports the session id through
        /// new_session_id: the incoming id if present, a new GUID after a successful login, null
        /// when it ends up empty, and "" when any exception is thrown during processing.
        /// </summary>
        public void CreateXMLResponse(string language_id, string session_id, Stream xml_request, Stream xml_response, ref string new_session_id) {
            // An empty or null incoming session leaves the caller's new_session_id value as it
            // was.
            if (session_id != null && session_id != "")
                new_session_id = session_id;

            ArrayList values = new ArrayList();
            ArrayList graphHistories = new ArrayList();
            ArrayList commands = new ArrayList();
            ExceptionDescription ex = new ExceptionDescription();

            XmlReader xReader = null;
            try {
                // DTD processing is prohibited and no resolver is set, so the request cannot pull
                // in external entities.
                xReader = new XmlTextReader(xml_request) { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit };
                xReader.MoveToContent();

                // Only a non-empty root element named "splcComm" is processed; any other request
                // still gets a response with empty values.
                if (xReader.LocalName == "splcComm" && xReader.NodeType == XmlNodeType.Element && !xReader.IsEmptyElement)
                    while (Auxiliary.ReadAndMoveToContent(xReader)) {
                        if (xReader.NodeType == XmlNodeType.Element && !xReader.IsEmptyElement) {
                            switch (xReader.LocalName) {
                            case "gadgets":
                                break;

                            case "values":
                                ex = ParseValues(values, xReader, new_session_id);
                                break;

                            case "commands":
                                ex = ParseAndExecuteCommands(commands, graphHistories, xReader, ref new_session_id);
                                break;
                            }
                            // The first exception description reported by a child element ends the
                            // read loop, so any later "values" or "commands" elements in the
                            // request are skipped.
                            if (ex.IsException)
                                break;
                        }
                        // Stops at the closing splcComm tag, so anything after the root end is not
                        // read.
                        if (xReader.LocalName == "splcComm" && xReader.NodeType == XmlNodeType.EndElement)
                            break;
                    }

                // The root declares the ralrovo, esgid and esghmi prefixes so that attributes
                // written later in those namespaces reuse them.
                XmlTextWriter writer = new XmlTextWriter(xml_response, Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement("splcComm", XML_REQUEST_NAMESPACE);
                writer.WriteAttributeString("xmlns", "ralrovo", XMLNS_NAMESPACE, RALROVO_XML_NAMESPACE);
                writer.WriteAttributeString("xmlns", "esgid", XMLNS_NAMESPACE, ESGID_XML_NAMESPACE);
                writer.WriteAttributeString("xmlns", "esghmi", XMLNS_NAMESPACE, ESGHMI_XML_NAMESPACE);
                // Any language id that is not exactly two characters, null included, is replaced
                // by "en".
                if (language_id == null || language_id.Length != 2)
                    language_id = "en";
                writer.WriteAttributeString("lang", language_id);
                writer.WriteStartElement("gadgets");
                writer.WriteEndElement();
                SaveValuesToXML(values, graphHistories, writer, new_session_id);
                GenerateMessages(ex, writer);
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();

                // Turns an empty id into null so the caller can tell that there is no session; the
                // "" value is kept only for the failure path below.
                if (new_session_id == "")
                    new_session_id = null;

                return;
            } catch (Exception) {
            } finally {
                if (xReader != null)
                    xReader.Close();
            }

            // Reached only when processing throws, because the success path returns above.
            new_session_id = "";
        }

        /// <summary>
        /// Writes a "messages" element only when there is an exception description or at least one
        /// disconnected refresher.
        /// </summary>
        private void GenerateMessages(ExceptionDescription exception, XmlTextWriter writer) {
            // == Check which refreshers are not connected
            string clients_not_connected = "";
            lock (m_refreshers)
                foreach (AlvoTixRefresher val in m_refreshers.Values)
                    if (!val.Connected)
                        clients_not_connected += val.CId + ";";

            // Disconnected CIds are collected as "a;b;" and the trailing separator is trimmed
            // before writing, giving "a;b".
            if (exception.IsException || clients_not_connected != "") {
                writer.WriteStartElement("messages");
                if (exception.IsException) {
                    writer.WriteStartElement("m");
                    writer.WriteAttributeString("mType", ESGHMI_XML_NAMESPACE, "error");
                    writer.WriteAttributeString("name", ESGHMI_XML_NAMESPACE, exception.ExceptionReason);
                    writer.WriteString(exception.ExceptionText);
                    writer.WriteEndElement();
                }

                if (clients_not_connected != "") {
                    clients_not_connected = clients_not_connected.TrimEnd(';');
                    writer.WriteStartElement("m");
                    writer.WriteAttributeString("mType", ESGHMI_XML_NAMESPACE, "error");
                    writer.WriteAttributeString("name", ESGHMI_XML_NAMESPACE, "comm");
                    writer.WriteString(clients_not_connected);
                    writer.WriteEndElement();
                }

                // The first call closes "messages" and the second closes the root "splcComm"; when
                // no messages are written, WriteEndDocument closes the root instead.
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes one "v" element per parsed value in request order, followed by the history
        /// entries, all inside a single "values" element.
        /// </summary>
        private void SaveValuesToXML(ArrayList values, ArrayList graphHistories, XmlWriter writer, string session_id) {
            writer.WriteStartElement("values");
            if (values != null) {
                for (int i = 0; i < values.Count; i++) {
                    XMLValueDecription xmlvd = values[i] as XMLValueDecription;
                    if (xmlvd != null) {
                        // A null image means the variable was not found, so only its vId is echoed
                        // back, with no time or value.
                        if (xmlvd.Image != null) {
                            // TPG values redeclare the namespace prefixes on their own "v" element
                            // because they carry nested elements from other namespaces.
                            if (xmlvd.Image.VariableType == VariableType.TPGFile) {
                                writer.WriteStartElement("v", XML_REQUEST_NAMESPACE);
                                writer.WriteAttributeString("xmlns", "ralrovo", XMLNS_NAMESPACE, RALROVO_XML_NAMESPACE);
                                writer.WriteAttributeString("xmlns", "esgid", XMLNS_NAMESPACE, ESGID_XML_NAMESPACE);
                                writer.WriteAttributeString("xmlns", "esghmi", XMLNS_NAMESPACE, ESGHMI_XML_NAMESPACE);
                            }
                            else
                                writer.WriteStartElement("v");

                            writer.WriteAttributeString("vId", ESGID_XML_NAMESPACE, xmlvd.ID);

                            // Milliseconds since the epoch; for example, a time of 1970-01-01
                            // 00:00:02 gives 20,000,000 ticks / 10,000 = 2000.
                            Int64 time = (xmlvd.Image.ValueAttrs.RuntimeAttributes.Time - m_dt_1_1_1970).Ticks / TimeSpan.TicksPerMillisecond;

                            writer.WriteAttributeString("time", XmlConvert.ToString(time));
                            switch (xmlvd.Image.VariableType) {
                            case VariableType.Boolean:
                                // Booleans are sent as "1" or "0", not as "true" or "false".
                                writer.WriteString(((bool)xmlvd.Image.Value) ? "1" : "0");
                                break;
                            case VariableType.FloatingPoint:
                                writer.WriteString(XmlConvert.ToString((double)xmlvd.Image.Value));
                                break;
                            case VariableType.Integer:
                                writer.WriteString(XmlConvert.ToString((Int64)xmlvd.Image.Value));
                                break;
                            case VariableType.String:
                                writer.WriteString((string)xmlvd.Image.Value);
                                break;
                            case VariableType.Date:
                                DateTime date = (DateTime)xmlvd.Image.Value;
                                TimeSpan span = date - m_dt_1_1_1970;
                                // Dates use the same millisecond-since-epoch form as the time
                                // attribute, truncated toward zero by the Int64 cast.
                                writer.WriteString(XmlConvert.ToString((Int64)span.TotalMilliseconds));
                                break;
                            case VariableType.TPGFile:
                                // The TPG is marked editable only when the session has Write
                                // rights.
                                WriteTPG(!NotLoggedIn(session_id), writer, xmlvd);
                                break;
                            }
                            writer.WriteEndElement();
                        } else {
                            writer.WriteStartElement("v");
                            writer.WriteAttributeString("vId", ESGID_XML_NAMESPACE, xmlvd.ID);
                            writer.WriteEndElement();
                        }
                    }
                }
            }

            SaveHistoriesToXML(writer, graphHistories);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Each history with at least one item becomes a "v" element flagged isHistory, whose time
        /// is the moment the request was handled, with one "val" child per item.
        /// </summary>
        private void SaveHistoriesToXML(XmlWriter writer, ArrayList graphHistories) {
            if ((writer != null) && (graphHistories != null)) {
                for (int i = 0; i < graphHistories.Count; i++) {
                    XMLHistoryDecription xmlhd = graphHistories[i] as XMLHistoryDecription;
                    if ((xmlhd != null) && (xmlhd.Items != null) && (xmlhd.Items.Length > 0)) {
                        writer.WriteStartElement("v");
                        writer.WriteAttributeString("vId", ESGID_XML_NAMESPACE, xmlhd.ID);
                        writer.WriteAttributeString("isHistory", XmlConvert.ToString(true));

                        long time = (xmlhd.utcTime - m_dt_1_1_1970).Ticks / TimeSpan.TicksPerMillisecond;
                        writer.WriteAttributeString("time", XmlConvert.ToString(time));

                        for (int j = 0; j < xmlhd.Items.Length; j++) {
                            writer.WriteStartElement("val");

                            time = (xmlhd.Items[j].mDateTime - m_dt_1_1_1970).Ticks / TimeSpan.TicksPerMillisecond;
                            writer.WriteAttributeString("time", XmlConvert.ToString(time));

                            try {
                                double val = Convert.ToDouble(xmlhd.Items[j].mImage.Value);
                                writer.WriteString(XmlConvert.ToString(val));
                            } catch { }

                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Reads "c" commands up to the closing "commands" tag, gathers writes per connection in
        /// variables_to_set and sends them to the refreshers once at the end. A login failure or a
        /// write attempted without Write rights returns early, so SetVariables is not called and
        /// writes gathered earlier in the same element are not applied.
        /// </summary>
        private ExceptionDescription ParseAndExecuteCommands(ArrayList commands, ArrayList graphHistories, XmlReader command_node_reader, ref string new_session_id) {
            // Keys are connection strings and values are VariableImageLists, filled by
            // AddNewItemToSet.
            Hashtable variables_to_set = new Hashtable();

            while (Auxiliary.ReadAndMoveToContent(command_node_reader)) {
                if (command_node_reader.NodeType == XmlNodeType.Element && !command_node_reader.IsEmptyElement) {
                    switch (command_node_reader.LocalName) {
                    case "c":
                        string v_id = Auxiliary.StringFromXMLAttribute(command_node_reader, "vId", ESGID_XML_NAMESPACE);
                        string v_gType = Auxiliary.StringFromXMLAttribute(command_node_reader, "gType", ESGHMI_XML_NAMESPACE);
                        switch (v_gType) {
                        case "analogValue":
                            try {
                                // Every write command type checks Write rights before it touches a
                                // variable.
                                if (NotLoggedIn(new_session_id))
                                    return new ExceptionDescription("login", "You are not logged in. Use the \"Login\" button.");

                                string conn_str;
                                VariableImage newImage = GetNewVariableImage(v_id, out conn_str, true);
                                if (newImage != null) {
                                    int set_type;
                                    double val = XmlConvert.ToDouble(GetInnerTextOf(command_node_reader, new string[] { "inc", "set" }, out set_type));
                                    switch (newImage.VariableType) {
                                    case VariableType.FloatingPoint:
                                        if (set_type == 0)
                                            newImage.Value = (double)newImage.Value + val;
                                        else
                                            newImage.Value = val;
                                        break;
                                    case VariableType.Integer:
                                        // For integers the double is truncated first, so current
                                        // 10 with inc 2.7 gives 12.
                                        if (set_type == 0)
                                            newImage.Value = (Int64)newImage.Value + (Int64)val;
                                        else
                                            newImage.Value = (Int64)val;
                                        break;
                                    case VariableType.Boolean:
                                        // In increment mode a true value stays true, and a false
                                        // value becomes val truncated and compared with zero; for
                                        // example, false with inc 0.5 gives (Int64)0.5 = 0, so it
                                        // stays false.
                                        if (set_type == 0)
                                            newImage.Value = !(((bool)newImage.Value ? 1 : (Int64)val) == 0);
                                        else
                                            newImage.Value = !(val == 0);
                                        break;
                                    }
                                    // Each written image is stamped with the current time, good
                                    // quality and manual origin before it is queued.
                                    newImage.ValueAttrs = ValueAttributes.NowAndGoodManual;
                                    AddNewItemToSet(variables_to_set, conn_str, newImage);
                                }
                            } catch {}
                            break;
                        case "tpg":
                            try {
                                if (NotLoggedIn(new_session_id))
                                    return new ExceptionDescription("login", "You are not logged in. Use the \"Login\" button.");

                                string conn_str;
                                VariableImage newImage = GetNewVariableImage(v_id, out conn_str, true);
                                if (newImage != null) {
                                    try {
                                        string tpg_data = string.Empty, tpg_se_data = string.Empty;
                                        // Reads the "set" (schedule) and "se" (special events)
                                        // texts up to the end of this "c" element; a missing child
                                        // leaves its text empty.
                                        while (Auxiliary.ReadAndMoveToContent(command_node_reader)) {
                                            if (command_node_reader.NodeType == XmlNodeType.Element && !command_node_reader.IsEmptyElement) {
                                                switch (command_node_reader.LocalName) {
                                                case "set":
                                                    tpg_data = command_node_reader.ReadString();
                                                    break;
                                                case "se":
                                                    tpg_se_data = command_node_reader.ReadString();
                                                    break;
                                                }
                                            }
                                            if (command_node_reader.LocalName == "c" && command_node_reader.NodeType == XmlNodeType.EndElement)
                                                break;
                                        }
                                        // The special events are parsed first and then attached to
                                        // the new schedule value built from tpg_data.
                                        PrepareNewTPGValue(newImage, tpg_data, PrepareSpecialEvents(tpg_se_data));
                                        newImage.ValueAttrs = ValueAttributes.NowAndGoodManual;
                                        AddNewItemToSet(variables_to_set, conn_str, newImage);
                                    } catch {}
                                }
                            } catch { }
                            break;
                        // Sets "state" now and, if "time" is positive, schedules "defaultValue" on
                        // the same variable for later; a time that does not parse counts as 0,
                        // which means no revert.
                        case "digitalSetter":
                            try {
                                if (NotLoggedIn(new_session_id))
                                    return new ExceptionDescription("login", "You are not logged in. Use the \"Login\" button.");

                                Int32 time = 0;
                                string defaultValue = "";
                                string value = "";
                                // The children are read before the variable is looked up, so the
                                // reader reaches the end of the "c" element even when the variable
                                // is unknown.
                                while (Auxiliary.ReadAndMoveToContent(command_node_reader)) {
                                    if (command_node_reader.NodeType == XmlNodeType.Element && !command_node_reader.IsEmptyElement) {
                                        switch (command_node_reader.LocalName) {
                                        case "time":
                                            try {
                                                time = XmlConvert.ToInt32(command_node_reader.ReadString());
                                            } catch {
                                                time = 0;
                                            }
                                            break;
                                        case "defaultValue":
                                            defaultValue = command_node_reader.ReadString();
                                            break;
                                        case "state":
                                            value = command_node_reader.ReadString();
                                            break;
                                        }
                                    }
                                    if (command_node_reader.LocalName == "c" && command_node_reader.NodeType == XmlNodeType.EndElement)
                                        break;
                                }
                                string conn_str;
                                VariableImage newImage = GetNewVariableImage(v_id, out conn_str, true);
                                if (newImage != null) {
                                    SetImageValueFromString(newImage, value);
                                    newImage.ValueAttrs = ValueAttributes.NowAndGoodManual;
                                    AddNewItemToSet(variables_to_set, conn_str, newImage);

                                    // One second is added to the delay, so time 5 schedules the
                                    // default value for now + 6 seconds.
                                    if (time > 0) {
                                        time++;
                                        // The revert image starts as a copy of the new value and
                                        // then takes defaultValue, so a type
                                        // SetImageValueFromString does not handle keeps the new
                                        // value.
                                        VariableImage defaultImage = new VariableImage(newImage.GUID, newImage.Value, newImage.VariableType, ValueAttributes.NowAndGood);
                                        SetImageValueFromString(defaultImage, defaultValue);
                                        AddNewItemToTimeFunctionItems(defaultImage, conn_str, DateTime.UtcNow + TimeSpan.FromSeconds(time));
                                    }
                                }

                            } catch { }
                            break;
                        // Needs no login; "sendHistory" queues the gadget's graph history, which
                        // SaveHistoriesToXML writes later.
                        case "graph":
                            switch (command_node_reader.ReadString()) {
                            case "sendHistory":
                                GraphHistoryItem[] history = mGadgetSpecificEntries.GetGraphHistory(v_id);
                                if (history != null)
                                    graphHistories.Add(new XMLHistoryDecription(DateTime.UtcNow, v_id, history));
                                break;
                            }
                            break;
                        // A command with no gType carries session actions; only "login" is handled
                        // here.
                        case "":
                            while (Auxiliary.ReadAndMoveToContent(command_node_reader)) {
                                if (command_node_reader.NodeType == XmlNodeType.Element && !command_node_reader.IsEmptyElement) {
                                    switch (command_node_reader.LocalName) {
                                    case "login":
                                        try {
                                            string pin_val = command_node_reader.ReadString();
                                            // A matching PIN creates a session, upgrades it to
                                            // Write and returns its GUID as the new session id;
                                            // the configured PIN defaults to "", so an empty login
                                            // matches until a PIN is configured.
                                            if (pin_val == m_access_pin) {
                                                Guid session_guid;

                                                // CreateNewSession first adds the session with Read
                                                // rights, and the next line overwrites it with
                                                // Write.
                                                CreateNewSession(out session_guid);
                                                m_sessions.AddOrUpdate(session_guid, SessionRights.Write, m_session_ttl);

                                                new_session_id = XmlConvert.ToString(session_guid);
                                            } else {
                                                Guid session_guid;

                                                // On a wrong PIN an existing session that parses is
                                                // downgraded to Read; a missing or invalid id gives
                                                // Guid.Empty and nothing is recorded.
                                                ParseSession(new_session_id, out session_guid, false);
                                                if (session_guid != Guid.Empty)
                                                    m_sessions.AddOrUpdate(session_guid, SessionRights.Read, m_session_ttl);

                                                return new ExceptionDescription("login", "Wrong login.");
                                            }
                                        } catch { }
                                        break;
                                    }
                                }
                                if (command_node_reader.LocalName == "c" && command_node_reader.NodeType == XmlNodeType.EndElement)
                                    break;
                            }
                            break;
                        }
                        break;
                    }
                }
                // Ends at the closing "commands" tag so the outer loop in CreateXMLResponse
                // resumes after it.
                if (command_node_reader.LocalName == "commands" && command_node_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }

            SetVariables(variables_to_set);
            return new ExceptionDescription();
        }

        /// <summary>
        /// Parses the text according to the image type; for Boolean, "1" or any larger integer is
        /// true and "0" or a negative value is false. Other types are left unchanged, and text that
        /// does not parse throws to the caller.
        /// </summary>
        private void SetImageValueFromString(VariableImage image, string val) {
            if (image != null) {
                switch (image.VariableType) {
                case VariableType.Boolean:
                    image.Value = (XmlConvert.ToInt64(val) > 0);
                    break;
                case VariableType.Integer:
                    image.Value = XmlConvert.ToInt64(val);
                    break;
                case VariableType.FloatingPoint:
                    image.Value = XmlConvert.ToDouble(val);
                    break;
                }
            }
        }

        /// <summary>
        /// Groups images by connection so that each refresher gets one SetVariables call; a null
        /// connection string drops the image.
        /// </summary>
        private void AddNewItemToSet(Hashtable variables_to_set, string connection_string, VariableImage new_image) {
            if (connection_string != null) {
                VariableImageList list = variables_to_set[connection_string] as VariableImageList;
                if (list == null) {
                    list = new VariableImageList();
                    variables_to_set.Add(connection_string, list);
                }
                list.AddVariable(new_image);
            }
        }

        /// <summary>
        /// Hands the image to the refresher for this connection as a timed item due at set_time; an
        /// unknown connection is ignored.
        /// </summary>
        private void AddNewItemToTimeFunctionItems(VariableImage image, string connection_string, DateTime set_time) {
            if (connection_string != null) {
                AlvoTixRefresher refresher = m_refreshers[connection_string] as AlvoTixRefresher;
                if (refresher != null) {
                    refresher.AddTimeFunctionItem(new TimeFunctionItem(set_time, image));
                }
            }
        }

        /// <summary>
        /// The lock covers only the lookup, so the refresher's SetVariables runs while the table
        /// lock is not held.
        /// </summary>
        private void SetVariables(Hashtable variables_to_set) {
            if (variables_to_set.Count > 0) {
                foreach (DictionaryEntry entry in variables_to_set) {
                    string conn_str = entry.Key as string;
                    VariableImageList list = entry.Value as VariableImageList;
                    if (conn_str != null && list != null && list.Count > 0) {
                        AlvoTixRefresher refresher = null;
                        lock (m_refreshers)
                            refresher = m_refreshers[conn_str] as AlvoTixRefresher;
                        if (refresher != null)
                            refresher.SetVariables(list);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy of the current image with the same GUID, value and type but fresh
        /// good-manual attributes, or null if the id does not resolve; connection_string is set
        /// only on success.
        /// </summary>
        internal VariableImage GetNewVariableImage(string svc_id, out string connection_string, bool imageForSet) {
            VariableImage ret_val = GetVariableBySVC(svc_id, true, out connection_string, imageForSet);
            if (ret_val != null)
                ret_val = new VariableImage(ret_val.GUID, ret_val.Value, ret_val.VariableType, ValueAttributes.NowAndGoodManual);
            return ret_val;
        }

        /// <summary>
        /// Reads forward to the end tag of the element the reader is on and returns the text of the
        /// last child whose name is in node_names, with its index; returns "" and -1 when none
        /// matches.
        /// </summary>
        private string GetInnerTextOf(XmlReader reader, string[] node_names, out int nodeNameIndex) {
            nodeNameIndex = -1;
            string retVal = "";

            string local_name = reader.LocalName;
            while (Auxiliary.ReadAndMoveToContent(reader)) {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && node_names != null) {
                    for (int i = 0; i < node_names.Length; i++) {
                        string node_name = node_names[i];
                        if (reader.LocalName == node_name) {
                            retVal = reader.ReadString();
                            nodeNameIndex = i;
                            break;
                        }
                    }
                }

                if (reader.LocalName == local_name && reader.NodeType == XmlNodeType.EndElement)
                    break;
            }

            return retVal;
        }

        internal bool ParseSVC(string svc_id, out string connectionString, out Guid guid) {
            connectionString = null;
            guid = Guid.Empty;

            try {
                if (svc_id.StartsWith("svc://")) {
                    // A null id, a missing segment or a GUID that does not parse throws, and the
                    // catch turns it into false.
                    string[] arr = svc_id.Split('/');
                    connectionString = arr[2];
                    guid = XmlConvert.ToGuid(arr[3]);
                    return true;
                }
            } catch {
            }

            return false;
        }

        /// <summary>
        /// Resolves the id to the refresher's current image; a parse failure or an unknown
        /// connection returns null with connection_string reset to null.
        /// </summary>
        private VariableImage GetVariableBySVC(string svc_id, bool update_expiration, out string connection_string, bool imageForSet) {
            Guid guid;

            bool parse_ok = ParseSVC(svc_id, out connection_string, out guid);
            if (parse_ok) {
                AlvoTixRefresher refresher = null;
                lock (m_refreshers)
                    refresher = m_refreshers[connection_string] as AlvoTixRefresher;
                if (refresher != null)
                    return refresher.GetVariableImage(guid, imageForSet);
            }

            connection_string = null;
            return null;
        }

        /// <summary>
        /// Adds one XMLValueDecription per "v" element that has attributes, in request order; a
        /// variable that is not found is still added, with GUID-only validity, so the response
        /// echoes its id.
        /// </summary>
        private ExceptionDescription ParseValues(ArrayList values, XmlReader values_node_reader, string session_id) {
            while (Auxiliary.ReadAndMoveToContent(values_node_reader)) {
                if (values_node_reader.NodeType == XmlNodeType.Element && values_node_reader.HasAttributes) {
                    switch (values_node_reader.LocalName) {
                    case "v":
                        string svc_id = Auxiliary.StringFromXMLAttribute(values_node_reader, "vId", ESGID_XML_NAMESPACE);
                        // A "tpg" gadget also needs its definition variable, named by the tpgDesc
                        // attribute.
                        bool isTPG = Auxiliary.StringFromXMLAttribute(values_node_reader, "gType", ESGHMI_XML_NAMESPACE) == "tpg";

                        VariableImage tpgDefinition = null;
                        string connStr;

                        VariableImage tpgValue = GetVariableBySVC(svc_id, true, out connStr, false);

                        if (isTPG) {
                            string tpgDefSVC = Auxiliary.StringFromXMLAttribute(values_node_reader, "tpgDesc", ESGID_XML_NAMESPACE);

                            // Polls the value and the definition every 500 ms for up to 30 seconds
                            // until both resolve, which blocks the request while they are missing.
                            DateTime till = DateTime.UtcNow + TimeSpan.FromSeconds(30);
                            do {
                                tpgValue = GetVariableBySVC(svc_id, true, out connStr, false);
                                tpgDefinition = GetVariableBySVC(tpgDefSVC, true, out connStr, false);

                                if (tpgDefinition == null || tpgValue == null) {
                                    System.Threading.Thread.Sleep(500);
                                }

                                if ((tpgDefinition != null) && (tpgValue != null))
                                    break;
                            } while (DateTime.UtcNow < till);
                        }

                        // Validity is All when the value resolved and GUID otherwise; for a TPG
                        // the definition may still be null after the wait.
                        values.Add(new XMLValueDecription(svc_id, tpgValue, tpgDefinition, tpgValue != null ? ValueValidity.All : ValueValidity.GUID));

                        break;
                    }
                }

                if (values_node_reader.LocalName == "values" && values_node_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }

            return new ExceptionDescription();
        }

        /// <summary>
        /// New sessions start with Read rights and the configured TTL.
        /// </summary>
        private void CreateNewSession(out Guid session_guid) {
            session_guid = Guid.NewGuid();
            m_sessions.AddOrUpdate(session_guid, SessionRights.Read, m_session_ttl);
        }

        /// <summary>
        /// A null or unparsable id yields Guid.Empty, unless create_new_session is true, in which
        /// case a fresh Read session is created instead.
        /// </summary>
        private void ParseSession(string session_id, out Guid session_guid, bool create_new_session) {
            try {
                if (session_id != null)
                   session_guid = XmlConvert.ToGuid(session_id);
                else if (create_new_session)
                    CreateNewSession(out session_guid);
                else
                    session_guid = Guid.Empty;
            } catch {
                if (create_new_session)
                    CreateNewSession(out session_guid);
                else
                    session_guid = Guid.Empty;
            }
        }

        /// <summary>
        /// Writes nothing when the definition is missing; otherwise the definition text is written
        /// raw and the value is serialized by TPGValue itself.
        /// </summary>
        private void WriteTPG(bool editable, XmlWriter writer, XMLValueDecription desc) {
            if (desc.TPGDefinition != null) {
                writer.WriteStartElement("tpgDesc", "http://dev.jalmedor.net/xml/esghmitpg");
                writer.WriteAttributeString("editable", XmlConvert.ToString(editable));

                writer.WriteStartElement("definition");
                // WriteRaw inserts the definition string unescaped, so it has to already be
                // well-formed XML.
                writer.WriteRaw(desc.TPGDefinition.Value.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                try {
                    ((TPGValue)desc.Image.Value).SaveToXMLInTheNewFormat(writer);
                } catch {}
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Parses special events as newline-separated, tab-separated rows; lines shorter than 10
        /// characters, lines starting with '#', and rows with fewer than 7 fields are skipped.
        /// </summary>
        private TPGItem[] PrepareSpecialEvents(string se_txt_tpg_data) {
            ArrayList converted_arr = new ArrayList();

            string[] elements = se_txt_tpg_data.Split('\n');

            long startHours = 0, startMinutes = 0;
            bool hasPeak = false;
            double value = 0.0;
            long type = 0;
            string text = "";

            for (int i = 0; i < elements.Length; i++) {
                // Columns are 0 start hours, 1 start minutes, 2 peak flag (>0 means true), 3
                // value, 4 type and 6 text; column 5 is not read. A field that does not parse
                // throws to the caller.
                if (elements[i].Length >= 10 && elements[i][0] != '#') {
                    string[] elements2 = elements[i].Split('\t');
                    if (elements2.Length >= 7) {
                        for (int j = 0; j < elements2.Length; j++) {
                            switch (j) {
                            case 0:
                                startHours = XmlConvert.ToInt64(elements2[j]);
                                break;
                            case 1:
                                startMinutes = XmlConvert.ToInt64(elements2[j]);
                                break;
                            case 2:
                                hasPeak = XmlConvert.ToInt32(elements2[j]) > 0;
                                break;
                            case 3:
                                value = XmlConvert.ToDouble(elements2[j]);
                                break;
                            case 4:
                                type = XmlConvert.ToInt64(elements2[j]);
                                break;
                            case 6:
                                text = elements2[j];
                                break;
                            }
                        }
                        // The hour and minute columns are passed to TimeSpan.FromTicks as they
                        // are, and type is passed both as a long and cast to int.
                        converted_arr.Add(new TPGItem(TimeSpan.FromTicks(startHours), TimeSpan.FromTicks(startMinutes), hasPeak, type, value, text, (int) type));
                    }
                }
            }

            return TPGValue.CreateWellDefinedSpecialEvents(converted_arr);
        }

        /// <summary>
        /// Builds a TPGValue from newline-separated, tab-separated rows and attaches the special
        /// events already parsed; a null image is ignored.
        /// </summary>
        private void PrepareNewTPGValue(VariableImage image, string txt_tpg_data, TPGItem[] wellFormedSpecialEvents) {
            if (image == null)
                return;

            ArrayList converted_arr = new ArrayList();

            string[] elements = txt_tpg_data.Split('\n');
            if (elements.Length < 1) {
                image.Value = TPGValue.CreateMinimalWellDefined();
                return;
            }

            int startSec = 0;
            bool isPeak = false;
            double value = 0.0;
            long type = 0;
            string description = "";

            for (int i = 0; i < elements.Length; i++) {
                // Rows need at least 5 characters, no leading '#' and 6 or more fields: 0 start
                // seconds, 1 peak flag, 2 value, 3 type and 5 description; column 4 is not read.
                if (elements[i].Length >= 5 && elements[i][0] != '#') {
                    string[] elements2 = elements[i].Split('\t');
                    if (elements2.Length >= 6) {
                        for (int j = 0; j < elements2.Length; j++) {
                            switch (j) {
                            case 0:
                                startSec = XmlConvert.ToInt32(elements2[j]);
                                break;
                            case 1:
                                isPeak = XmlConvert.ToInt32(elements2[j]) > 0;
                                break;
                            case 2:
                                value = XmlConvert.ToDouble(elements2[j]);
                                break;
                            case 3:
                                type = XmlConvert.ToInt64(elements2[j]);
                                break;
                            case 5:
                                description = elements2[j];
                                break;
                            }
                        }
                        // For example, the row "3600\t1\t21.5\t2\tx\tday" gives an item starting
                        // at 1 hour, peak, value 21.5, type 2, description "day".
                        converted_arr.Add(new TPGItem(TimeSpan.FromSeconds(startSec), TimeSpan.Zero, isPeak, type, value, description, (int) type));
                    }
                }
            }

            TPGItem[] ret_val = new TPGItem[converted_arr.Count];
            converted_arr.CopyTo(ret_val);

            // Fields not reset between rows keep their values, but since each accepted row sets
            // every read column, no value carries over from an earlier row.
            TPGValue tpg_value = TPGValue.CreateWellDefined(ret_val);
            tpg_value.SpecialEvents = wellFormedSpecialEvents;
            image.Value = tpg_value;
        }

        /// <summary>
        /// True unless the id parses as a GUID whose session has Write rights; a null, empty or
        /// malformed id counts as not logged in.
        /// </summary>
        private bool NotLoggedIn(string session_id) {
            try {
                if (session_id != null && session_id != "") {
                    Guid guid = XmlConvert.ToGuid(session_id);
                    return m_sessions.GetSessionRights(guid) != SessionRights.Write;
                }
            } catch {
            }
            return true;
        }

        /// <summary>
        /// Must be called before any "graph" command is processed, because the command handler
        /// reads mGadgetSpecificEntries without a null check.
        /// </summary>
        public void CreateGadgetSpecificEntries(string gadgetsConfigFileName) {
            mGadgetSpecificEntries = new GadgetSpecificEntries(this, gadgetsConfigFileName);
        }
    }
}
