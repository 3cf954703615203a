/*
 * Registry of known metadata keys: the static constructor registers the built-in keys,
 * AddMetadataKey lets other code add more, and Collection exposes them all.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.AlarmServer.Shared.Data
{
    public static class MetadataKeys
    {
        public const string METADATAKEY_MSG_SMS_ON = "msg.sms.on";

        public const string METADATAKEY_MSG_SMS_ENABLED = "msg.sms.enabled";


        public const string METADATAKEY_MSG_BLOCKALARM_BLOCK = "msg.blockAlarm.block";

        public const string METADATAKEY_MSG_BLOCKALARM_FROM = "msg.blockAlarm.from";

        public const string METADATAKEY_MSG_BLOCKALARM_TO = "msg.blockAlarm.to";


        public const string METADATAKEY_MSG_DLG_SHOW = "msg.dlg.show";


        public const string METADATAKEY_SYSTEM_CLIENT_ACTIVITY_CHECK_NAME = "system.client.activity.check.name";

        /// <summary>
        /// Key and value are always the same string; the dictionary serves only to detect
        /// duplicates.
        /// </summary>
        private static Dictionary<string, string> m_MetadataKeysDictionary = new Dictionary<string, string>();

        /// <summary>
        /// A live view of the values, so keys added later appear in it; Dictionary does not
        /// guarantee the order of enumeration.
        /// </summary>
        public static IEnumerable<string> Collection
        {
            get
            {
                return m_MetadataKeysDictionary.Values;
            }
        }

        static MetadataKeys()
        {
            AddMetadataKey(METADATAKEY_MSG_SMS_ON);
            AddMetadataKey(METADATAKEY_MSG_SMS_ENABLED);
            AddMetadataKey(METADATAKEY_MSG_BLOCKALARM_BLOCK);
            AddMetadataKey(METADATAKEY_MSG_BLOCKALARM_FROM);
            AddMetadataKey(METADATAKEY_MSG_BLOCKALARM_TO);
            AddMetadataKey(METADATAKEY_MSG_DLG_SHOW);
            AddMetadataKey(METADATAKEY_SYSTEM_CLIENT_ACTIVITY_CHECK_NAME);
        }

        /// <summary>
        /// Adding an existing key does nothing; a null key makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public static void AddMetadataKey(string metadataKey)
        {
            if (!m_MetadataKeysDictionary.ContainsKey(metadataKey))
            {
                m_MetadataKeysDictionary.Add(metadataKey, metadataKey);
            }
        }
    }
}
