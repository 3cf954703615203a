/*
 * Connection settings for an alarm server: URL, user name, password and the root path of its tree,
 * each stored as an attribute under the shared namespace. ReadFrom falls back to empty strings and
 * WriteTo passes empty strings as defaults, so both sides agree on the empty value.
 */
namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisionSettings
{
    using RALROVO.Core.Persistence.Serialization;
    using System;

    [SerializationGuid("8556C47F-B947-4764-8805-73C24A6E0853")]
    public class AlarmServerSettings : IRalrovoSerializable
    {
        private string m_Url;
        private string m_UserName;
        private string m_Password;

        private string m_AlarmServerTreeRootPath;

        private int m_MaxAlarmQueueLength;
        private bool m_FileOverflowBuffersEnabled;
        private string m_OverflowBuffersPath;
        private int m_FileOverflowBuffersMaxSize;
        private TimeSpan m_CommunicationTimeout;

        /// <summary>
        /// Setters accept any value, including null; ReadFrom then overwrites all four with what
        /// the reader returns.
        /// </summary>
        public string Url
        {
            get
            {
                return m_Url;
            }
            set
            {
                m_Url = value;
            }
        }
        public string UserName
        {
            get
            {
                return m_UserName;
            }
            set
            {
                m_UserName = value;
            }
        }
        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = value;
            }
        }

        public string AlarmServerTreeRootPath
        {
            get
            {
                return m_AlarmServerTreeRootPath;
            }
            set
            {
                m_AlarmServerTreeRootPath = value;
            }
        }

        public string DefaultName
        {
            get { return "alarmServerSettings"; }
        }

        /// <summary>
        /// The attribute for UserName is "user", not "userName"; WriteTo must use the same short
        /// name.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_Url = reader.ReadValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "url", "");
            m_UserName = reader.ReadValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "user", "");
            m_Password = reader.ReadValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "password", "");
            m_AlarmServerTreeRootPath = reader.ReadValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "alarmServerTreeRootPath", string.Empty);
        }

        /// <summary>
        /// TypeId comes from the SerializationGuid attribute on the runtime type, as in the other
        /// model classes.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void WriteTo(IWriter writer)
        {
            // Each call gives an empty string as the default value, matching the fallback ReadFrom
            // uses, so an empty field and a missing attribute read back the same.
            writer.WriteValueAsAttribute<string>(RwGlobal.RwGlobalXmlNamespace, "url", m_Url, "");
            writer.WriteValueAsAttribute<string>(RwGlobal.RwGlobalXmlNamespace, "user", m_UserName, "");
            writer.WriteValueAsAttribute<string>(RwGlobal.RwGlobalXmlNamespace, "password", m_Password, "");
            writer.WriteValueAsAttribute<string>(RwGlobal.RwGlobalXmlNamespace, "alarmServerTreeRootPath", m_AlarmServerTreeRootPath, "");
        }
    }
}
