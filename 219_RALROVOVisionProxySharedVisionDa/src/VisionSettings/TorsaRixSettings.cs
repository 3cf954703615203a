/*
 * Holds an address, a user name, a password, an HTTP proxy and a read-only flag, and stores them
 * as attributes under one namespace string through the reader and writer interfaces. ReadFrom and
 * WriteTo handle the same five attributes in the same order. Each attribute has a default that
 * ReadFrom returns when it is absent: an empty string for the text values and false for the flag.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisionSettings
{
    [SerializationGuid("7784C2A1-3851-447A-8255-D2C38C73F249")]
    public class TorsaRixSettings : IRalrovoSerializable
    {
        private string m_Url;
        private string m_UserName;
        private string m_Password;
        private string m_HttpProxy;
        private bool m_ReadOnly;
        private int m_MaxValueRecordsQueueLength;
        private bool m_FileOverflowBuffersEnabled;
        private string m_OverflowBuffersPath;
        private int m_OverflowBuffersMaxSize;

        public string Url
        {
            get { return m_Url; }
            set { m_Url = value; }
        }

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        public string HttpProxy
        {
            get { return m_HttpProxy; }
            set { m_HttpProxy = value; }
        }

        public bool ReadOnly
        {
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        public string DefaultName => "torsaRixSettings";

        public void ReadFrom(IReader reader)
        {
            m_Url = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "url", "");
            // The stored attribute is named "user", not "userName", and ReadFrom and WriteTo must
            // keep the same spelling, or values saved by one will not be found by the other.
            m_UserName = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "user", "");
            m_Password = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "password", "");
            m_HttpProxy = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "httpProxy", "");
            // Passing false as the default makes the value a bool, and a missing readOnly
            // attribute reads as false, so the settings count as writable.
            m_ReadOnly = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "readOnly", false);
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// Each value is written with the same attribute name and default that ReadFrom uses for
        /// it, so any change to a name or default has to be made in both methods.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "url", m_Url, "");
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "user", m_UserName, "");
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "password", m_Password, "");
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "httpProxy", m_HttpProxy, "");
            // The flag is written with the bool default false, matching the default used when it
            // is read back.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "readOnly", m_ReadOnly, false);
        }
    }
}
