/*
 * Public notification-gate module settings. Each module has a record type and a list of named
 * groups, and each group holds string key/value items. Every list starts empty.
 */
using System.Collections.Generic;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class PublicConfigResponse
    {
        public List<PublicConfigResponseNotiGateModule> NotiGateModules { get; set; }

        public PublicConfigResponse()
        {
            this.NotiGateModules = new List<PublicConfigResponseNotiGateModule>();
        }
    }

    public class PublicConfigResponseNotiGateModule
    {
        public string RecordType { get; set; }
        /// <summary>
        /// Lists of pairs rather than dictionaries keep the given order and allow duplicate names.
        /// </summary>
        public List<KeyValuePair<string, List<PublicConfigResponseNotiGateModuleConfiguration>>> PublicConfiguration { get; set; }

        public PublicConfigResponseNotiGateModule()
        {
            this.PublicConfiguration = new List<KeyValuePair<string, List<PublicConfigResponseNotiGateModuleConfiguration>>>();
        }
    }

    public class PublicConfigResponseNotiGateModuleConfiguration
    {
        public KeyValuePair<string, string> Item { get; set; }
    }
}
