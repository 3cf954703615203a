/*
 * Stores controller hardware capabilities as a flat list of HwCapability entries whose names are
 * lowercase dotted paths such as "capabilities.communication.portmap.serial.port.id=1.value".
 * WalkCapabilitiesXml flattens a capabilities XML tree into these paths, inserting "id=<value>"
 * segments and turning repeated values into typed lists through SetValueWithSimpleConvert.
 * ReadFrom loads the entries, runs UpdateFromOldStructure to rewrite older parallel-list data into
 * per-id keys, then runs ProcessSerialPortMapping to build the serial port table that the port and
 * profile queries read. Each add, removal or Value change of an entry raises
 * HwCapabilitiesChangedEvent, and Update replaces the whole set from another instance and
 * publishes a hardware event.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class ControllerHwCapabilities : Parameters, IUpdatable<Tuple<ControllerHwCapabilities, Item>>
    {
        /// <summary>
        /// XML namespace for the HwCapabilities and Verified elements that WriteTo writes and
        /// ReadFrom reads back.
        /// </summary>
        private const string NSP = "http://dev.shark-ide.example/shark-ide-2";

        /// <summary>
        /// Lookups compare Name exactly against a lowercased key, so stored names must be lower
        /// case. The methods that lock use this list as their lock object.
        /// </summary>
        private IObservableList<HwCapability> m_Caps;
        /// <summary>
        /// Built from the capability entries by ProcessSerialPortMapping and never persisted; that
        /// method clears and rebuilds it each time it runs.
        /// </summary>
        private List<SerialPortMapping> m_SerialMapping;

        /// <summary>
        /// Holds the subscription handle returned when the collection-changed handlers are attached
        /// to m_Caps.
        /// </summary>
        private IDisposable m_Events;
        private bool m_Verified;

        public event HwCapabilitiesChanged HwCapabilitiesChangedEvent;

        public bool Loaded
        {
            // True as soon as there is at least one entry, whatever its name.
            get { return m_Caps.Count > 0; }
        }

        public IReadOnlyList<SerialPortMapping> SerialMapping
        {
            // Callers get a read-only view, so the table changes only through
            // ProcessSerialPortMapping.
            get { return m_SerialMapping.AsReadOnly(); }
        }

        public bool Verified
        {
            get { return m_Verified; }
            set { DoPropertyChange(ref m_Verified, "Verified", value); }
        }

        public int Version
        {
            get
            {
                // Unverified or empty sets report version 1, as does a "capabilities.version"
                // entry that is missing or not an int, through the default of TryGetValue.
                if (!Verified || !Loaded)
                    return 1;
                return TryGetValue("capabilities.version", 1);
            }
        }

        public ControllerHwCapabilities()
        {
            // Handlers are attached at once, so entries that WalkCapabilitiesXml adds later raise
            // HwCapabilitiesChangedEvent.
            m_Caps = new List<HwCapability>().AsObservableList();
            m_SerialMapping = new List<SerialPortMapping>();
            m_Events = m_Caps.AddCollectionChangedHandler(OnCapabilityAdded, OnCapabilityRemoved, null);
        }

        public object SimpleConvertFromString(string value)
        {
            // Booleans are tried first and case-insensitively, so "TRUE" becomes true and never
            // reaches the integer parse.
            if (string.Equals(value, "false", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(value, "true", StringComparison.InvariantCultureIgnoreCase))
                return string.Equals(value, "true", StringComparison.InvariantCultureIgnoreCase);

            try
            {
                int i;
                // Integers are parsed with the invariant culture and NumberStyles.Integer, so "
                // 42" and "-7" become ints while "1,000" or "3.5" stay strings.
                if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i))
                    return i;

                // Text that is neither boolean nor integer comes back unchanged as a string.
                return value;
            }
            catch (Exception)
            {
                return value;
            }
        }

        public T TryGetValue<T>(string key, T defaultValue = default(T))
        {
            // The key is lowered before comparing, so "Capabilities.Version" finds
            // "capabilities.version".
            key = key.ToLowerInvariant();
            var tmp = m_Caps.Where(x => x.Name == key).FirstOrDefault();
            // The stored value must be assignable to T, or the default comes back. An entry
            // holding int 5 read as string returns defaultValue, and so does a List<int> read as
            // List<string>.
            if (tmp != null && tmp.Value != null && typeof(T).IsAssignableFrom(tmp.Value.GetType()))
            {
                return (T)tmp.Value;
            }
            return defaultValue;
        }

        private void SetValue(string key, object value)
        {
            key = key.ToLowerInvariant();
            // If an entry with that name exists, its Value is updated in place, which raises a
            // Value change. Otherwise a new entry is appended, which raises an add.
            var tmp = m_Caps.Where(x => x.Name == key).FirstOrDefault();
            if (tmp != null)
            {
                tmp.Value = value;
            }
            else
            {
                var cap = new HwCapability(key, value);
                m_Caps.Add(cap);
            }
        }

        /// <summary>
        /// Writing a key that already exists appends instead of overwriting. A scalar turns into a
        /// two-item list, typed by the new value, so repeated XML elements build up lists; values of
        /// mixed types make a list of texts. With forceAsList, even the first value is wrapped in a list.
        /// </summary>
        public void SetValueWithSimpleConvert(string key, string value, bool forceAsList = false)
        {
            // The check for an existing key and the write that follows run under the lock on
            // m_Caps, together for any callers that also lock.
            lock (m_Caps)
            {
                key = key.ToLowerInvariant();
                // Example: "9600" on a new key stores int 9600. A second "19200" finds a scalar
                // int and stores List<int>{9600, 19200}. A third "auto" then takes the list path
                // below.
                if (Exists(key))
                {
                    var tmp = m_Caps.Where(x => x.Name == key).FirstOrDefault().Value;
                    if (tmp is IList)
                    {
                        // The text is converted first so that an int goes into a List<int> and a
                        // bool into a List<bool>.
                        var lv = SimpleConvertFromString(value);
                        try
                        {
                            (tmp as IList).Add(lv);
                        }
                        catch (ArgumentException)
                        {
                            // Reached when the list's element type rejects the new value, such as
                            // "auto" into List<int>. Every old item is turned into invariant text
                            // and the raw text is appended, giving
                            // List<string>{"9600","19200","auto"}. A List<string> that receives
                            // "5" also lands here and stays a string list.
                            var mixed = (tmp as IList).Cast<object>().Select(x => Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture)).ToList();
                            mixed.Add(value);
                            SetValue(key, mixed);
                        }
                    }
                    else
                    {
                        var nv = SimpleConvertFromString(value);
                        IList newList = null;
                        if (nv.GetType() == typeof(string))
                            newList = new List<string>();
                        if (nv.GetType() == typeof(int))
                            newList = new List<int>();
                        if (nv.GetType() == typeof(bool))
                            newList = new List<bool>();
                        // When the stored scalar and the new value differ in type, both become
                        // text. An int 1 followed by "true" gives List<string>{"1","true"}, and
                        // the new item keeps the raw text as written rather than its converted
                        // form.
                        if (newList != null && tmp != null && tmp.GetType() != nv.GetType())
                        {
                            newList = new List<string>();
                            tmp = Convert.ToString(tmp, System.Globalization.CultureInfo.InvariantCulture);
                            nv = value;
                        }

                        if (newList != null)
                        {
                            newList.Add(tmp);
                            newList.Add(nv);
                            SetValue(key, newList);
                        }
                    }
                }
                else
                {
                    // With forceAsList, a single value already becomes a one-item typed list, so
                    // later values append to it. WalkCapabilitiesXml uses this for id attributes,
                    // so that even a single id reads as a list.
                    if (forceAsList)
                    {
                        var nv = SimpleConvertFromString(value);
                        IList newList = null;
                        if (nv.GetType() == typeof(string))
                            newList = new List<string>();
                        if (nv.GetType() == typeof(int))
                            newList = new List<int>();
                        if (nv.GetType() == typeof(bool))
                            newList = new List<bool>();

                        if (newList != null)
                        {
                            newList.Add(nv);
                            SetValue(key, newList);
                        }
                    }
                    else
                        SetValue(key, SimpleConvertFromString(value));
                }
            }
        }

        public bool Exists(string key)
        {
            // Lowers the key like the other lookups but takes no lock.
            key = key.ToLowerInvariant();
            var tmp = m_Caps.Where(x => x.Name == key).FirstOrDefault();
            return tmp != null;
        }

        public void ClearAll()
        {
            lock (m_Caps)
            {
                m_Caps.Clear();
            }
        }

        public string ConvertPortIdToName(int id)
        {
            string res = string.Empty;
            // Reads the text stored under the port's id. An unknown id, or a name that parsed as a
            // number or boolean, gives an empty string.
            res = TryGetValue<string>($"capabilities.communication.portmap.serial.port.id={id}.value", string.Empty);
            return res;
        }

        public int ConvertPortNameToId(string name)
        {
            lock (m_Caps)
            {
                //Get Num of ports
                var tmp = TryGetValue<List<int>>($"capabilities.communication.portmap.serial.port.id", null);
                // Several port elements leave a List<int> of ids, while a single port leaves a
                // plain int, so both shapes are searched.
                if( tmp != null)
                {
                    for(int i=0; i<tmp.Count; i++)
                    {
                        if(TryGetValue<string>($"capabilities.communication.portmap.serial.port.id={tmp[i]}.value", "") == name)
                        {
                            return tmp[i];
                        }
                    }
                }
                else
                {
                    // Without a list, the id is read as a single int and defaults to 0 when
                    // absent.
                    int t = TryGetValue<int>($"capabilities.communication.portmap.serial.port.id", 0);
                    if(TryGetValue<string>($"capabilities.communication.portmap.serial.port.id={t}.value", "") == name)
                    {
                        return t;
                    }
                }
            }
            // Reached whenever no port carries the given name, including when no port ids are
            // stored at all.
            return 1; //COM1
        }

        public bool CheckPortSupportedForDriver(string driver, int portId, bool serverDriver, string portType)
        {
            // Server and client drivers are looked up in separate protocol collections.
            string collectionName = serverDriver ? "server" : "client";
            string tmp = TryGetValue($"capabilities.communication.{collectionName}.protocols.protocol.id={driver}.port", "");
            if (tmp != "")
            {
                var supportedPorts = new List<string>(tmp.Split('|'));
                // The port entry is a "|" separated list. With portType "Serial" and portId 2, the
                // port is accepted if the list holds "All", "SerialAll" or "Serial2". These
                // comparisons are exact and case-sensitive.
                return supportedPorts.Contains("All") || supportedPorts.Contains($"{portType}All") || supportedPorts.Contains($"{portType}{portId}");
            }
            // Also reached when the entry is missing or is not a string, for example when repeated
            // port values for that driver were turned into a list.
            return false;
        }

        public IDeviceExtension[] GetExtensionsForProtocol(Protocol protocol)
        {
            string tmp = TryGetValue($"capabilities.communication.client.protocols.protocol.id={protocol.Name}.extensions", "");
            if (tmp != "")
            {
                string[] temp = tmp.Split('|');
                // An extension is kept when the short name of its runtime type, without namespace,
                // equals one of the "|" separated names exactly.
                var res = DeviceExtensionsManager.Current.DeviceExtensions.Where(y => temp.Any(yy => yy == y.GetType().Name)).ToArray();
                return res;
            }
            return new IDeviceExtension[] { };
        }

        public Protocol GetFirstAvailableLinkProtocolForCommunication(Item channel)
        {
            Protocol p = null;
            //Get communication protocol
            if (channel.IsItem("channel") || channel.IsItem("hw.server.channel"))
            {
                // The channel's kind decides where the protocol comes from. Any other kind leaves
                // p null, and the method returns null.
                p = ChannelProperties.CommunicationProtocol.Get(channel);
            }
            else if (channel.IsItem("terminalChannel"))
            {
                p = TerminalChannelProperties.CommunicationProtocol.Get(channel);
            }

            if (m_Caps != null && p != null)
            {
                //Get default link protocol
                string collectionName = "unknown";
                // Client and terminal channels both read the client collection, while server
                // channels read the server collection.
                if (channel.IsItem("channel") || channel.IsItem("terminalChannel"))
                {
                    collectionName = "client";
                }
                else if (channel.IsItem("hw.server.channel"))
                {
                    collectionName = "server";
                }
                else
                {
                    collectionName = "unknown";
                }

                string tmp = TryGetValue($"capabilities.communication.{collectionName}.protocols.protocol.id={p.Name}.linkprotocol", "");
                if (tmp != "")
                {
                    List<string> temp = new List<string>(tmp.Split('|'));
                    // Picks the first supported co-protocol of kind "link" whose name occurs
                    // anywhere inside one of the listed entries, ignoring case. A listed "XLinkB"
                    // therefore matches a co-protocol named "LinkB".
                    var linkProtocol = p.SupportedCoProtocols
                        .Where(y => y.Kind == "link" && temp != null && temp.Any(s => s.IndexOf(y.Name, StringComparison.OrdinalIgnoreCase) >= 0))
                        .FirstOrDefault();
                    // The match is returned through CloneTyped. With no match, the method falls
                    // through to null.
                    if(linkProtocol != null)
                        return linkProtocol.CloneTyped();
                }
            }
            return null;
        }

        public SerialPortCapabilities GetSerialPortCapabilities(int comPortNumber)
        {
            // Null when no port has that number or when the port has no profile.
            return m_SerialMapping.Where(serial => serial.Number == comPortNumber).Select(x => x.Profile).FirstOrDefault();
        }

        public IEnumerable<SerialPortMapping> GetSerialPortsForTarget(string targetKey)
        {
            // Ports without a profile, or whose profile lists no targets, are offered for every
            // target. Otherwise the key must match a listed target, ignoring case.
            return m_SerialMapping.Where(x => x.Profile == null || x.Profile.Targets == null || x.Profile.Targets.Any(target => target.Equals(targetKey, StringComparison.InvariantCultureIgnoreCase)));
        }

        protected override void ReadFrom(IReader reader)
        {
            // Entries with a null Value are dropped while loading, so every loaded entry has a
            // value.
            m_Caps = reader.ReadListOfObjects<HwCapability>(NSP, "HwCapabilities").Where(cap => cap.Value != null).ToList().AsObservableList();
            m_Verified = reader.ReadValueAsElement<bool>(NSP, "Verified", true);
            // Handlers are attached before the migration below, so entries that
            // UpdateFromOldStructure adds or changes raise HwCapabilitiesChangedEvent.
            m_Events = m_Caps.AddCollectionChangedHandler(OnReadCapabilityAdded, OnReadCapabilityRemoved, null);
            // Migration has to come before ProcessSerialPortMapping, which reads port names from
            // the per-id "value" keys that the migration creates from old data.
            UpdateFromOldStructure();
            ProcessSerialPortMapping();
        }

        protected override void WriteTo(IWriter writer)
        {
            // Only the flat entries and the Verified flag are written. The serial table is rebuilt
            // from the entries when they are read back.
            writer.WriteListOfObjects(NSP, "HwCapabilities", m_Caps);
            writer.WriteValueAsElement(NSP, "Verified", m_Verified);
        }

        public bool Update(Tuple<ControllerHwCapabilities, Item> tuple)
        {
            var newCaps = tuple.Item1;
            m_Caps.Clear();
            // Replaces the entries with those of the incoming instance and leaves Verified as it
            // was.
            m_Caps.AddRange(newCaps.m_Caps);
            // The serial table is rebuilt before listeners are told, so they see port data that
            // matches the new entries.
            ProcessSerialPortMapping();
            // After the whole set is swapped, the event is raised with a null capability instead
            // of a single entry.
            if (HwCapabilitiesChangedEvent != null)
                HwCapabilitiesChangedEvent(this, null);

            // The item from the tuple is published with the hardware capability change event.
            HwEvents.HWCapabilitiesChanged.Publish(tuple.Item2);

            return true;
        }

        /// <summary>
        /// Recursive; the first call passes the root node and an empty path. For &lt;port id="1"
        /// profile="p1"&gt;COM1&lt;/port&gt; under capabilities/communication/portmap/serial, it
        /// stores "...serial.port.id" = List&lt;int&gt;{1}, "...serial.port.id=1.profile" = "p1"
        /// and "...serial.port.id=1.value" = "COM1". A second port with id 2 appends 2 to the id
        /// list.
        /// </summary>
        public void WalkCapabilitiesXml(XmlNode node, string path)
        {
            //node name to path
            string tmppath = path != "" ? path + "." + node.Name : node.Name;

            //id values
            if (node.ParentNode != null && node.ParentNode.Attributes != null)
            {
                // If the parent element has an id attribute, "id=<value>" is inserted before the
                // last path segment. The child "baudrates" of <profile id="A"> thus gets
                // "...profile.id=A.baudrates", and because children inherit this path, the ids of
                // all ancestors stay in it.
                foreach (XmlAttribute at in node.ParentNode.Attributes)
                {
                    if (string.Equals(at.Name, "id", StringComparison.InvariantCultureIgnoreCase))
                    {
                        int ind = tmppath.LastIndexOf(".");
                        if (ind > 0)
                        {
                            tmppath = tmppath.Substring(0, ind) + ".id=" + at.Value + tmppath.Substring(ind);
                            break;
                        }
                        else
                        {
                            // When the path has no dot, the id becomes a leading segment instead.
                            tmppath = "id=" + at.Value + "." + tmppath;
                            break;
                        }
                    }
                }
            }

            //children
            foreach (XmlNode n in node.ChildNodes)
            {
                // Child elements are walked before this node's attributes and text, so their
                // entries are stored first. Comments and other non-element children are skipped.
                if (n.NodeType == XmlNodeType.Element)
                    WalkCapabilitiesXml(n, tmppath);
            }

            //attributes
            string id = "";
            // Attributes are handled in document order. The id is stored under "<path>.id" as a
            // list, and the attributes after it go under "<path>.id=<id>.<name>". Attributes
            // placed before the id are stored without the id segment.
            foreach (XmlAttribute at in node.Attributes)
            {
                if (string.Equals(at.Name, "id", StringComparison.InvariantCultureIgnoreCase))
                {
                    id = at.Value;
                }

                if (string.Equals(at.Name, "id", StringComparison.InvariantCultureIgnoreCase) || id == "")
                {
                    SetValueWithSimpleConvert(tmppath + "." + at.Name, at.Value, id != "");
                }
                else
                {
                    SetValueWithSimpleConvert(tmppath + ".id=" + id + "." + at.Name, at.Value);
                }

            }

            // Element text is stored only when the first child is a text node. With an id it goes
            // under "<path>.id=<id>.value", otherwise under the path itself.
            if (node.FirstChild != null && node.FirstChild.NodeType == XmlNodeType.Text)
            {
                var value = node.FirstChild.Value;
                if (id == "")
                {
                    SetValueWithSimpleConvert(tmppath, value);
                }
                else
                {
                    SetValueWithSimpleConvert(tmppath + ".id=" + id + ".value", value);
                }
            }
        }

        public void ProcessSerialPortMapping()
        {
            // Starts from an empty table every time, so calling it again does not duplicate ports.
            m_SerialMapping.Clear();
            // Port ids must be a List<int>. A single id is already a list thanks to forceAsList,
            // but one non-numeric id turns the list into strings, and then no ports are mapped.
            var serialPorts = TryGetValue<List<int>>("capabilities.communication.portmap.serial.port.id", null);


            if (serialPorts != null)
            {
                for (int i = 0; i < serialPorts.Count; i++)
                {
                    var snm = new SerialPortMapping();
                    snm.Number = serialPorts[i];
                    snm.Name = TryGetValue<string>($"capabilities.communication.portmap.serial.port.id={serialPorts[i]}.value", string.Empty);
                    // The profile id is read as text, so a numeric profile id, which is stored as
                    // an int, yields no profile for the port.
                    string profile = TryGetValue<string>($"capabilities.communication.portmap.serial.port.id={serialPorts[i]}.profile", string.Empty);
                    if (!string.IsNullOrEmpty(profile))
                    {
                        snm.Profile = new SerialPortCapabilities();

                        List<int> temp = TryGetValue<List<int>>(SH.Format("capabilities.communication.portmap.serialprofiles.profile.id={0}.baudrates.item.id", profile), null);
                        if (temp != null)
                        {
                            // Only baud rates that are values of SerialPortBaudRates are kept, and
                            // Intersect also drops duplicates.
                            var tmpBR = Enum.GetValues(typeof(SerialPortBaudRates)).OfType<object>().Select(x => (SerialPortBaudRates)x).ToArray();
                            snm.Profile.BaudRates = temp.Select(x => (SerialPortBaudRates)x).Intersect(tmpBR).ToArray();
                        }

                        List<int> temp2 = TryGetValue<List<int>>(SH.Format("capabilities.communication.portmap.serialprofiles.profile.id={0}.databits.item.id", profile), null);
                        if (temp2 != null)
                        {
                            // Data bit counts outside 5 to 9 are discarded.
                            snm.Profile.Databits = temp2.Where(x => x >= 5 && x <= 9).Select(x => (uint)x).ToArray();
                        }

                        List<string> temp3 = TryGetValue<List<string>>(SH.Format("capabilities.communication.portmap.serialprofiles.profile.id={0}.parity.item.id", profile), null);
                        if (temp3 != null)
                        {
                            // Names must match Parity members exactly, because Enum.IsDefined with
                            // a string is case-sensitive, and unknown names are dropped. Items
                            // that are all numeric are stored as a List<int> and are not read
                            // here.
                            snm.Profile.Parity = temp3.Where(x => Enum.IsDefined(typeof(Parity), x)).Select(x => (Parity)Enum.Parse(typeof(Parity), x)).ToArray();
                        }

                        List<string> temp4 = TryGetValue<List<string>>(SH.Format("capabilities.communication.portmap.serialprofiles.profile.id={0}.stopbits.item.id", profile), null);
                        if (temp4 != null)
                        {
                            // The same exact-name filtering applies to StopBits, and below to flow
                            // control and modes.
                            snm.Profile.StopBits = temp4.Where(x => Enum.IsDefined(typeof(StopBits), x)).Select(x => (StopBits)Enum.Parse(typeof(StopBits), x)).ToArray();
                        }

                        List<string> temp5 = TryGetValue<List<string>>(SH.Format("capabilities.communication.portmap.serialprofiles.profile.id={0}.flowcontrol.item.id", profile), null);
                        if (temp5 != null)
                        {
                            snm.Profile.FlowControl = temp5.Where(x => Enum.IsDefined(typeof(SerialPortFlowControl), x)).Select(x => (SerialPortFlowControl)Enum.Parse(typeof(SerialPortFlowControl), x)).ToArray();
                        }

                        List<string> temp6 = TryGetValue<List<string>>(SH.Format("capabilities.communication.portmap.serialprofiles.profile.id={0}.modes.item.id", profile), null);
                        if (temp6 != null)
                        {
                            snm.Profile.Modes = temp6.Where(x => Enum.IsDefined(typeof(SerialPortMode), x)).Select(x => (SerialPortMode)Enum.Parse(typeof(SerialPortMode), x)).ToArray();
                        }

                        List<string> temp7 = TryGetValue<List<string>>(SH.Format("capabilities.communication.portmap.serialprofiles.profile.id={0}.targets.item.id", profile), null);
                        if (temp7 != null)
                        {
                            // Target keys are kept as written; GetSerialPortsForTarget compares
                            // them ignoring case.
                            snm.Profile.Targets = temp7.ToArray();
                        }
                    }
                    // A port is added even without a profile, and its Profile is then null.
                    m_SerialMapping.Add(snm);
                }
            }
        }

        public override object Clone()
        {
            // The clone gets its own handlers from the constructor. Subscribers to this instance's
            // HwCapabilitiesChangedEvent are not carried over.
            var n = new ControllerHwCapabilities();
            n.m_Caps.AddRange(this.m_Caps);
            n.m_SerialMapping.AddRange(this.m_SerialMapping);
            n.m_Verified = this.m_Verified;
            return n;
        }

        /// <summary>
        /// Rewrites older data in which protocol ids, ports and link protocols were stored as
        /// parallel lists. The i-th port and link protocol are paired with the i-th id and stored
        /// under "...protocol.id=&lt;id&gt;.port" and ".linkprotocol", and the list entries are
        /// then removed.
        /// </summary>
        public void UpdateFromOldStructure()
        {
            lock (m_Caps)
            {
                //Client protocol and link protocol direct settings
                {
                    var cl1 = TryGetValue<List<string>>($"capabilities.communication.client.protocols.protocol.id", null);
                    var cl2 = TryGetValue<List<string>>($"capabilities.communication.client.protocols.protocol.port", null);
                    var cl3 = TryGetValue<List<string>>($"capabilities.communication.client.protocols.protocol.linkprotocol", null);

                    // All three must be string lists. cl2 and cl3 are indexed by position, so each
                    // needs at least as many items as cl1.
                    if (cl1 != null && cl2 != null && cl3 != null)
                    {
                        for (int i = 0; i < cl1.Count; i++)
                        {
                            SetValue($"capabilities.communication.client.protocols.protocol.id={cl1[i]}.linkprotocol", cl3[i]);
                            SetValue($"capabilities.communication.client.protocols.protocol.id={cl1[i]}.port", cl2[i]);
                        }
                        // Removal matches the exact lowercase names, the same form in which
                        // SetValue stores them.
                        m_Caps.Remove(m_Caps.Where(x => x.Name == $"capabilities.communication.client.protocols.protocol.port").FirstOrDefault());
                        m_Caps.Remove(m_Caps.Where(x => x.Name == $"capabilities.communication.client.protocols.protocol.linkprotocol").FirstOrDefault());
                    }

                    var cl4 = TryGetValue<List<string>>($"capabilities.communication.server.protocols.protocol.id", null);
                    var cl5 = TryGetValue<List<string>>($"capabilities.communication.server.protocols.protocol.port", null);
                    var cl6 = TryGetValue<List<string>>($"capabilities.communication.server.protocols.protocol.linkprotocol", null);

                    if (cl4 != null && cl5 != null && cl6 != null)
                    {
                        for (int i = 0; i < cl4.Count; i++)
                        {
                            SetValue($"capabilities.communication.server.protocols.protocol.id={cl4[i]}.linkprotocol", cl6[i]);
                            SetValue($"capabilities.communication.server.protocols.protocol.id={cl4[i]}.port", cl5[i]);
                        }
                        m_Caps.Remove(m_Caps.Where(x => x.Name == $"capabilities.communication.server.protocols.protocol.port").FirstOrDefault());
                        m_Caps.Remove(m_Caps.Where(x => x.Name == $"capabilities.communication.server.protocols.protocol.linkprotocol").FirstOrDefault());
                    }
                }

                //Serial port name
                {
                    // Old serial data kept port names as a list parallel to the numeric ids. Each
                    // name moves to "...port.id=<n>.value", the key that ConvertPortIdToName and
                    // ProcessSerialPortMapping read.
                    var cl1 = TryGetValue<List<int>>($"capabilities.communication.portmap.serial.port.id", null);
                    var cl2 = TryGetValue<List<string>>($"capabilities.communication.portmap.serial.port", null);
                    if (cl1 != null && cl2 != null)
                    {
                        for (int i = 0; i < cl1.Count; i++)
                        {
                            SetValue($"capabilities.communication.portmap.serial.port.id={cl1[i]}.value", cl2[i]);
                        }
                        m_Caps.Remove(m_Caps.Where(x => x.Name == "capabilities.communication.portmap.serial.port").FirstOrDefault());
                    }
                }
            }
        }

        internal HwCapability[] Snapshot()
        {
            // Returns a separate array of the current entries, so later additions or removals do
            // not change it.
            return m_Caps.ToArray();
        }

        private void OnCapabilityAdded(HwCapability x)
        {
            // Raises the event for the new entry, then listens to its Value, so later in-place
            // updates by SetValue raise the event too.
            if (HwCapabilitiesChangedEvent != null)
                HwCapabilitiesChangedEvent(this, x);

            x.AddPropertyChangedHandler(y =>
            {
                if (HwCapabilitiesChangedEvent != null)
                    HwCapabilitiesChangedEvent(this, y);
            }, "Value");
        }

        private void OnCapabilityRemoved(HwCapability x)
        {
            // A removal reports the entry that was removed.
            if (HwCapabilitiesChangedEvent != null)
                HwCapabilitiesChangedEvent(this, x);
        }

        /// <summary>
        /// Behaves like OnCapabilityAdded, but for the list that ReadFrom loads.
        /// </summary>
        private void OnReadCapabilityAdded(HwCapability x)
        {
            if (HwCapabilitiesChangedEvent != null)
                HwCapabilitiesChangedEvent(this, x);

            x.AddPropertyChangedHandler(y =>
             {
                 if (HwCapabilitiesChangedEvent != null)
                     HwCapabilitiesChangedEvent(this, y);
             }, "Value");
        }

        /// <summary>
        /// Behaves like OnCapabilityRemoved, but for the list that ReadFrom loads.
        /// </summary>
        private void OnReadCapabilityRemoved(HwCapability x)
        {
            if (HwCapabilitiesChangedEvent != null)
                HwCapabilitiesChangedEvent(this, x);
        }
    }
}
