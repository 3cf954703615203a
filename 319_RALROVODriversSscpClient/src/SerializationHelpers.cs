/*
 * Builds a WBXML document object whose token tables map the element and field names of a
 * hardware-configuration XML to one-byte codes, so that the configuration can be converted to or
 * from the compact binary form. The single factory method creates the document and clears its
 * token tables. It then registers 59 element tokens on page 0, 7 on page 1 and 43 field tokens on
 * page 0, and returns the document. Each call builds a fresh instance, so callers never share
 * table state.
 */
using System.Xml;

namespace RALROVO.Drivers.SscpClient
{
    /// <summary>
    /// Stateless holder for the factory method below; being static, it cannot be instantiated.
    /// </summary>
    public static class SerializationHelpers
    {
        /// <summary>
        /// The codes registered here have to match the ones used by whatever produces or reads the
        /// binary data, because a tokenized WBXML tag carries only its page and code, not its name.
        /// </summary>
        public static WBXmlDocument CreateAndInitializeWbXmlParserForHwConfiguration()
        {
            WBXmlDocument xmlDocument = new WBXmlDocument(false, true);
            // Runs before any token is added, so the registrations that follow are not undone by
            // it.
            xmlDocument.ClearTokens(WBXmlDocument.TokenKind.ALL, 0);
            // Element codes on each page start at 5 because WBXML reserves codes 0 to 4 for global
            // tokens (switch page, end, entity, inline string, literal).
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)5, "hwconfiguration");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)6, "runtime");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)7, "lwip");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)8, "ipv4");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)9, "ipv6");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)10, "ip");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)11, "mask");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)12, "gateway");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)13, "dns");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)14, "configservice");
            // A name can appear as both an element and a field: "port" is element code 15 here but
            // field code 19 below, so the token kind, not the name, selects the code.
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)15, "port");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)16, "sscp");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)17, "tcp");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)18, "serial");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)19, "baudrate");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)20, "slaveaddress");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)21, "users");
            // The table itself is flat, so "users" (21) and "user" (22) are independent entries;
            // any nesting exists only in the XML being encoded.
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)22, "user");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)23, "level");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)24, "password");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)25, "httpservice");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)26, "hmi");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)27, "ssl");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)28, "timetransformation");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)29, "daylights");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)30, "daylight");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)31, "groupscount");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)32, "groupvariablecount");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)33, "myio");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)34, "server");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)35, "pagename");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)36, "updateperiod");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)37, "torsarix");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)38, "enablenetdrivers");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)39, "usedhcp");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)40, "proxy");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)41, "proxyid");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)42, "url_proto");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)43, "url_host");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)44, "url_path");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)45, "keepalive");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)46, "memorylayout");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)47, "sdcard");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)48, "ntp");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)49, "advanced");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)50, "nic");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)51, "parent");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)52, "vlantag");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)53, "network");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)54, "sshservice");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)55, "telnetservice");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)56, "urls");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)57, "url");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)58, "sscprouting");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)59, "routerresources");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)60, "sscproutes");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)61, "sscproute");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)62, "ssid");
            // 63 is the last element code on page 0, because a WBXML tag keeps its identity in the
            // low six bits and uses the upper two bits to flag attributes and content.
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 0, (byte)63, "httpsservice");
            // Further elements continue on code page 1, again from code 5. Encoding "wifisecurity"
            // therefore needs a switch to page 1 before its code 5, the same number that
            // "hwconfiguration" has on page 0.
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 1, (byte)5, "wifisecurity");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 1, (byte)6, "apn");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 1, (byte)7, "phonenumber");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 1, (byte)8, "pincode");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 1, (byte)9, "items");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 1, (byte)10, "item");
            // Page 1 ends at code 11, which leaves codes 12 to 63 on that page unassigned.
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.TKN, 1, (byte)11, "syslog");
            // Field tokens form a separate table, also on page 0 and also starting at code 5, so
            // field code 5 ("version") and element code 5 ("hwconfiguration") do not collide.
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)5, "version");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)6, "enabled");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)7, "name");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)8, "utcoffset");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)9, "daylightoffset");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)10, "count");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)11, "start");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)12, "end");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)13, "year");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)14, "useforhistory");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)15, "historysize");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)16, "type");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)17, "niccount");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)18, "id");
            // As a field, "port" gets code 19, distinct from its element code 15. The same split
            // applies to baudrate, mask, gateway, ssl, password, updateperiod, keepalive,
            // groupscount and groupvariablecount.
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)19, "port");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)20, "baudrate");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)21, "databits");
            // The serial settings databits (21), parity (22) and stopbits (23) have field codes
            // only, with no matching element token.
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)22, "parity");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)23, "stopbits");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)24, "flowcontrol");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)25, "ssl");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)26, "ipaddress");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)27, "mask");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)28, "mode");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)29, "protocol");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)30, "host");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)31, "path");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)32, "priority");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)33, "slaveid");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)34, "slavemask");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)35, "resourceid");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)36, "source");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)37, "password");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)38, "username");
            // Within each kind and page every name appears only once, so each name maps to exactly
            // one code when encoding.
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)39, "certificatevalidation");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)40, "gateway");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)41, "nameserver");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)42, "updateperiod");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)43, "keepalive");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)44, "groupscount");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)45, "groupvariablecount");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)46, "redirect");
            xmlDocument.AddNewToken(WBXmlDocument.TokenKind.FIELD, 0, (byte)47, "historyinram");
            // Only the token tables are set up here; reading or building the configuration content
            // is left to the caller.
            return xmlDocument;
        }
    }
}
