/*
 * Describes the API protection settings under <apiGuardian>: a request counter, two protection
 * rules (one by IP address and one for logins) and the access settings for a database endpoint.
 * Every property reads and writes the element's attribute bag by name. Attributes marked
 * IsRequired must be present whenever the element is present, otherwise configuration loading
 * fails. TimeSpan values use the standard TimeSpan text form, for example "00:05:00" for five
 * minutes. The handler passes the whole element to Guardian and passes the ralrovoDbAccess part to
 * MonitoringStatusCallback.
 */
using System.Configuration;

namespace RALROVO.WebServer {
    public class ProtectionConfigElement : ConfigurationElement {

        /// <summary>
        /// Every property of this element is a child element, and all four are required.
        /// </summary>
        [ConfigurationProperty("requestCounter", IsRequired=true)]
        public CounterElement RequestCounter {
            get { return (CounterElement)this["requestCounter"]; }
            set { this["requestCounter"] = value; }
        }

        /// <summary>
        /// IP address protection of calls regardless on request path.
        /// </summary>
        [ConfigurationProperty("ipAddressProtection", IsRequired = true)]
        public ProtectionElement IpAddressProtection {
            get { return (ProtectionElement)this["ipAddressProtection"]; }
            set { this["ipAddressProtection"] = value; }
        }

        /// <summary>
        /// Has the same shape as the IP rule but is configured separately, so logins can have their
        /// own interval, limit and block time.
        /// </summary>
        [ConfigurationProperty("loginProtection", IsRequired = true)]
        public ProtectionElement LoginProtection {
            get { return (ProtectionElement)this["loginProtection"]; }
            set { this["loginProtection"] = value; }
        }

        [ConfigurationProperty("ralrovoDbAccess", IsRequired = true)]
        public RalrovoDbAccessElement RalrovoDbAccess {
            get { return (RalrovoDbAccessElement)this["ralrovoDbAccess"]; }
            set { this["ralrovoDbAccess"] = value; }
        }
    }

    public class CounterElement : ConfigurationElement {
        /// <summary>
        /// Turns request counting on or off. It is required, so it has no implicit default.
        /// </summary>
        [ConfigurationProperty("active", IsRequired = true)]
        public bool Active {
            get { return (bool)this["active"]; }
            set { this["active"] = value; }
        }

        /// <summary>
        /// Length of one counting period.
        /// </summary>
        [ConfigurationProperty("period", IsRequired=true)]
        public System.TimeSpan Period {
            get { return (System.TimeSpan)this["period"]; }
            set { this["period"] = value; }
        }
    }

    /// <summary>
    /// Common shape for both protection rules, with an on/off switch, a time window, a request
    /// limit, a blocking duration and a check period. How these values combine is decided by the
    /// code that reads them.
    /// </summary>
    public class ProtectionElement : ConfigurationElement {
        [ConfigurationProperty("active", IsRequired=true)]
        public bool Active {
            get { return (bool)this["active"]; }
            set { this["active"] = value; }
        }

        [ConfigurationProperty("interval", IsRequired = true)]
        public System.TimeSpan Interval {
            get { return (System.TimeSpan)this["interval"]; }
            set { this["interval"] = value; }
        }

        /// <summary>
        /// Read as a plain int, so the configuration system enforces no range.
        /// </summary>
        [ConfigurationProperty("maxLimit", IsRequired = true)]
        public int MaxLimit {
            get { return (int)this["maxLimit"]; }
            set { this["maxLimit"] = value; }
        }

        /// <summary>
        /// Length of time for which a blocked source stays blocked.
        /// </summary>
        [ConfigurationProperty("blockTime", IsRequired = true)]
        public System.TimeSpan BlockTime {
            get { return (System.TimeSpan)this["blockTime"]; }
            set { this["blockTime"] = value; }
        }

        /// <summary>
        /// Period between checks of the collected state, kept apart from the counting interval.
        /// </summary>
        [ConfigurationProperty("checkoutPeriod", IsRequired=true)]
        public System.TimeSpan CheckoutPeriod {
            get { return (System.TimeSpan)this["checkoutPeriod"]; }
            set { this["checkoutPeriod"] = value; }
        }
    }

    /// <summary>
    /// Connection settings handed to MonitoringStatusCallback. Url, userName and password are
    /// required, while endpoint, gzip and ssl may be left out.
    /// </summary>
    public class RalrovoDbAccessElement : ConfigurationElement {
        [ConfigurationProperty("active", IsRequired = true)]
        public bool Active {
            get { return (bool)this["active"]; }
            set { this["active"] = value; }
        }

        [ConfigurationProperty("period", IsRequired = true)]
        public System.TimeSpan Period {
            get { return (System.TimeSpan)this["period"]; }
            set { this["period"] = value; }
        }

        [ConfigurationProperty("url", IsRequired = true)]
        public string Url {
            get { return (string)this["url"]; }
            set { this["url"] = value; }
        }

        [ConfigurationProperty("endpoint", IsRequired=false)]
        public string Endpoint {
            get { return (string)this["endpoint"]; }
            set { this["endpoint"] = value; }
        }

        /// <summary>
        /// Optional bool with no declared default, so an omitted attribute reads as false.
        /// </summary>
        [ConfigurationProperty("gzip", IsRequired=false)]
        public bool Gzip {
            get { return (bool)this["gzip"]; }
            set { this["gzip"] = value; }
        }

        /// <summary>
        /// Optional in the same way as gzip, so it is off unless set.
        /// </summary>
        [ConfigurationProperty("ssl", IsRequired=false)]
        public bool Ssl {
            get { return (bool)this["ssl"]; }
            set { this["ssl"] = value; }
        }

        [ConfigurationProperty("userName", IsRequired=true)]
        public string UserName {
            get { return (string)this["userName"]; }
            set { this["userName"] = value; }
        }

        [ConfigurationProperty("password", IsRequired=true)]
        public string Password {
            get { return (string)this["password"]; }
            set { this["password"] = value; }
        }
    }
}
