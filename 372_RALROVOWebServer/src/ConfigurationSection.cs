/*
 * Maps the "transparentBumper" configuration section onto typed elements and turns the forwarding
 * rules into a form that can be searched quickly at request time. Each forwarding rule (FwdItem)
 * pairs a port list and a path prefix with one target path, or with a load-balanced set of target
 * paths. The section also holds the server monitoring and API protection settings. The section is
 * loaded once into the static Data property. The HTTP handler converts every FwdItem into a
 * FwdItemFast, which holds the parsed ports and a TransparentBumperLoadBalancer that picks the
 * target path.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Text;

namespace RALROVO.WebServer {
    /// <summary>
    /// Entries are written as &lt;item&gt; elements. Each entry is keyed by its ports together with
    /// its path prefix, so two items with the same ports and prefix get the same key.
    /// </summary>
    [ConfigurationCollection(typeof(FwdItem), AddItemName = "item")]
    public class FwdItems : ConfigurationElementCollection {

        protected override ConfigurationElement CreateNewElement() {
            return new FwdItem();
        }

        protected override object GetElementKey(ConfigurationElement element) {
            FwdItem fwdItem = element as FwdItem;
            if (fwdItem != null) {
                // Example: ports "80,443" and prefix "/api/" give the key ":80,443//api/". Null
                // ports format as empty text, which gives "://api/".
                return string.Format(CultureInfo.InvariantCulture, ":{0}/{1}", fwdItem.Ports, fwdItem.PathPrefix);
            } else {
                return null;
            }
        }
    }

    /// <summary>
    /// Item to configure load balancing for forwarding.
    /// </summary>
    public class ForwardingItemForLoadBalancing : ConfigurationElement {
        public ForwardingItemForLoadBalancing() {
        }

        /// <summary>
        /// One target path in a load-balanced set, written as an &lt;i fwdPath="..."/&gt; element
        /// inside &lt;forwarding&gt;.
        /// </summary>
        [ConfigurationProperty("fwdPath", DefaultValue = null, IsKey = false, IsRequired = true)]
        public string FwdPath {
            get { return (string)this["fwdPath"]; }
            set { this["fwdPath"] = value; }
        }
    }

    /// <summary>
    /// Configure forwadings for this <see cref="LoadBalancing"/> section.
    /// </summary>
    [ConfigurationCollection(typeof(ForwardingItemForLoadBalancing), AddItemName = "i")]
    public class Forwarding : ConfigurationElementCollection {
        public Forwarding() {
        }

        /// <summary>
        /// RoundRobin is the default when the attribute is omitted. CreateUrlMapping rejects any
        /// other value with an ArgumentException.
        /// </summary>
        [ConfigurationProperty("algorithm", DefaultValue = LoadBalancingAlgorithm.RoundRobin, IsKey = false, IsRequired = false)]
        public LoadBalancingAlgorithm Algorithm {
            get { return (LoadBalancingAlgorithm)this["algorithm"]; }
            set { this["algorithm"] = value; }
        }

        protected override ConfigurationElement CreateNewElement() {
            return new ForwardingItemForLoadBalancing();
        }

        protected override object GetElementKey(ConfigurationElement element) {
            ForwardingItemForLoadBalancing fwdItem = element as ForwardingItemForLoadBalancing;
            // The key is the path itself, so two <i> entries with the same fwdPath share one key.
            if (fwdItem != null)
                return fwdItem.FwdPath;
            return null;
        }
    }

    /// <summary>
    /// Wraps the &lt;forwarding&gt; list. CreateUrlMapping reads it only when the owning item sets
    /// useLoadBalancing to true.
    /// </summary>
    public class LoadBalancing : ConfigurationElement {
        public LoadBalancing() {
        }

        [ConfigurationProperty("forwarding", DefaultValue = null, IsKey = false, IsRequired = false)]
        public Forwarding Forwarding {
            get { return (Forwarding)this["forwarding"]; }
            set { this["forwarding"] = value; }
        }
    }

    /// <summary>
    /// A single forwarding rule. Requests whose port and path prefix match are sent to fwdPath, or
    /// to the load-balanced paths, with the prefix replaced.
    /// </summary>
    public class FwdItem : ConfigurationElement {
        public FwdItem() {
        }

        /// <summary>
        /// Comma-separated port numbers. An empty value or "*" matches every port, and FwdItemFast
        /// does the parsing.
        /// </summary>
        [ConfigurationProperty("ports", DefaultValue = null, IsKey = false)]
        public string Ports {
            get { return (string)this["ports"]; }
            set { this["ports"] = value; }
        }

        /// <summary>
        /// Checked with StartsWith against the request's absolute path. The matched part is cut off
        /// and the rest is appended to the target path.
        /// </summary>
        [ConfigurationProperty("pathPrefix", DefaultValue = null, IsKey = false, IsRequired = true)]
        public string PathPrefix {
            get { return (string)this["pathPrefix"]; }
            set { this["pathPrefix"] = value; }
        }

        [ConfigurationProperty("useLoadBalancing", DefaultValue = false, IsKey = false, IsRequired = false)]
        public bool UseLoadBalancing {
            get { return (bool)this["useLoadBalancing"]; }
            set { this["useLoadBalancing"] = value; }
        }

        /// <summary>
        /// Target base that receives the rest of the path. The attribute is required even when
        /// useLoadBalancing takes over the choice of target.
        /// </summary>
        [ConfigurationProperty("fwdPath", DefaultValue = null, IsKey = false, IsRequired = true)]
        public string FwdPath {
            get { return (string)this["fwdPath"]; }
            set { this["fwdPath"] = value; }
        }

        [ConfigurationProperty("loadBalancing", DefaultValue = null, IsKey = false, IsRequired = false)]
        public LoadBalancing LoadBalancing {
            get { return (LoadBalancing)this["loadBalancing"]; }
            set { this["loadBalancing"] = value; }
        }

        public override string ToString() {
            // Example: ports "80", prefix "/api/" and fwdPath "B/" give ":80/api/ => B/".
            return string.Format(CultureInfo.InvariantCulture, ":{0}{1} => {2}", Ports, PathPrefix, FwdPath);
        }
    }

    /// <summary>
    /// To make a fast access to configured forwardings.
    /// </summary>
    internal class FwdItemFast {
        /// <summary>
        /// A null array means the rule accepts any port.
        /// </summary>
        public int[] Ports;
        public string PathPrefix;
        /// <summary>
        /// Asked once per matched request for the target base path.
        /// </summary>
        public TransparentBumperLoadBalancer FwdPathProvider;

        /// <summary>
        /// The constructor parses ports, for example "80,8080" into {80, 8080}. Any parse failure,
        /// such as "80,,8080" or "x", is rethrown as an ArgumentException. Null arguments are
        /// rejected only after the ports have been parsed.
        /// </summary>
        public FwdItemFast(string ports, string pathPrefix, TransparentBumperLoadBalancer fwdPathProvider) {
            // parse ports
            try {
                if (string.IsNullOrEmpty(ports) || ports == "*") {
                    Ports = null;
                } else {
                    var portText = ports.Split(',');
                    Ports = new int[portText.Length];
                    for (int i = 0; i < portText.Length; i++) {
                        Ports[i] = int.Parse(portText[i], CultureInfo.InvariantCulture);
                    }
                }
            } catch (Exception ex) {
                throw new ArgumentException("Invalid port specification: " + ex.ToString());
            }
            if (pathPrefix == null)
                throw new ArgumentNullException("pathPrefix");
            PathPrefix = pathPrefix;
            if (fwdPathProvider == null) {
                throw new ArgumentNullException("fwdPathProvider");
            }
            FwdPathProvider = fwdPathProvider;
        }

        /// <summary>
        /// Tests for port match with given port. If ports are not specified, then every input port get a match.
        /// </summary>
        /// <param name="origPort"></param>
        /// <returns></returns>
        internal bool PortMatch(int origPort) {
            // The ports are scanned linearly, which is enough because a rule lists only a few
            // ports.
            if (Ports == null)
                return true;
            for (int i = 0; i < Ports.Length; i++) {
                if (Ports[i] == origPort)
                    return true;
            }
            return false;
        }

        public override string ToString() {
            StringBuilder ports = new StringBuilder();
            // A null port array is written back as "*", so the output mirrors the config syntax
            // rather than FwdItem's raw text.
            if (Ports == null) {
                ports.Append("*");
            } else {
                for (int i = 0; i < Ports.Length; i++) {
                    if (i > 0)
                        ports.Append(",");
                    ports.Append(Ports[i].ToString(CultureInfo.InvariantCulture));
                }
            }
            return string.Format(CultureInfo.InvariantCulture, ":{0}{1} => {2}", ports.ToString(), PathPrefix, FwdPathProvider.ToString());
        }
    }

    /// <summary>
    /// Root element of the "transparentBumper" section. It holds the forwarding items, server
    /// monitoring settings and API protection settings.
    /// </summary>
    public class TransparentBumperConfigSection : ConfigurationSection {

        public static TransparentBumperConfigSection Data {
            get {
                return m_Data;
            }
        }

        public TransparentBumperConfigSection() {
        }

        /// <summary>
        /// Configure forwarding of request.
        /// </summary>
        [ConfigurationProperty("fwdItems", IsRequired = false)]
        public FwdItems FwdItems {
            get { return this["fwdItems"] as FwdItems; }
        }

        [ConfigurationProperty("serverMonitoring", IsRequired = true)]
        public RALROVO.Core.ServerMonitor.ServerMonitorConfigElement ServerMonitoring {
            get { return (RALROVO.Core.ServerMonitor.ServerMonitorConfigElement)this["serverMonitoring"]; }
            set { this["serverMonitoring"] = value; }
        }

        /// <summary>
        /// Configure protection of APIs.
        /// </summary>
        [ConfigurationProperty("apiGuardian", IsRequired = false)]
        public ProtectionConfigElement ApiGuardian {
            get { return (ProtectionConfigElement)this["apiGuardian"]; }
            set { this["apiGuardian"] = value; }
        }


        /// <summary>
        /// Runs before the first use of Data. The "as" cast leaves the value null when the section
        /// is missing or has a different type.
        /// </summary>
        static TransparentBumperConfigSection m_Data = System.Configuration.ConfigurationManager.GetSection("transparentBumper") as TransparentBumperConfigSection;
    }
}
