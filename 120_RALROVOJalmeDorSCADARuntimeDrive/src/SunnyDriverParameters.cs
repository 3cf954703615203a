/*
 * Holds connection and write settings for one WebBox, along with the enum that tells UpdateValues
 * how to handle empty reply values. The constructor sets defaults, and SunnyDriver.SaveToXML omits
 * several settings whenever they still equal those defaults. Its loader then relies on this
 * constructor to bring them back. XML load and save hand a new SunnyDriver and this object to
 * LegacyXmlSerialization.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SunnyWebBox
{
    /// <summary>
    /// Used when a reply entry has no value. KeepLastValue writes the old value back as good, and
    /// SetZero writes 0. SetEmptyString gives "" to string variables and 0 to double ones.
    /// </summary>
    [Serializable]
    public enum NoValueAction
    {
        KeepLastValue = 0,
        SetZero = 1,
        SetEmptyString = 2
    }

    public class SunnyDriverParameters : IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new SunnyDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new SunnyDriver(), this, writer);
        public string DefaultName => "sunnyDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private string m_Host;
        private int m_Port;
        /// <summary>
        /// Sent as its MD5 hex digest in each GetProcessData request; when empty, the request
        /// carries no passwd field.
        /// </summary>
        private string m_Password;
        /// <summary>
        /// Its whole seconds become the UpdateItem countdown; anything under one second falls back
        /// to 5 calls.
        /// </summary>
        private TimeSpan m_ReadPeriod;
        private int m_GroupCount;
        /// <summary>
        /// Hashed once in InitDriver and sent with each limit write.
        /// </summary>
        private string m_WriteLimitPassword;
        private string m_HWAddress;
        /// <summary>
        /// Only the two listed values are valid; the loader parses it case-sensitively and ignores
        /// bad text.
        /// </summary>
        private WriteLimitReferenceParameter m_WriteLimitReference;
        private bool m_UrlEncoding;

        public string Host
        {
            get
            {
                return m_Host;
            }
            set
            {
                m_Host = value;
            }
        }

        public int Port
        {
            get
            {
                return m_Port;
            }
            set
            {
                m_Port = value;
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

        public TimeSpan ReadPeriod
        {
            get
            {
                return m_ReadPeriod;
            }
            set
            {
                m_ReadPeriod = value;
            }
        }

        public int GroupCount
        {
            get
            {
                return m_GroupCount;
            }
            set
            {
                m_GroupCount = value;
            }
        }

        public string WriteLimitPassword
        {
            get
            {
                return m_WriteLimitPassword;
            }
            set
            {
                m_WriteLimitPassword = value;
            }
        }

        public string HWAddress
        {
            get
            {
                return m_HWAddress;
            }
            set
            {
                m_HWAddress = value;
            }
        }

        public WriteLimitReferenceParameter WriteLimitReference
        {
            get
            {
                return m_WriteLimitReference;
            }
            set
            {
                m_WriteLimitReference = value;
            }
        }

        public bool UrlEncoding
        {
            get
            {
                return m_UrlEncoding;
            }
            set
            {
                m_UrlEncoding = value;
            }
        }

        /// <summary>
        /// These defaults matter for persistence: Port, ReadPeriod, GroupCount, WriteLimitReference
        /// and UrlEncoding are not written while they equal these values, and loading starts from a
        /// fresh instance to restore them.
        /// </summary>
        public SunnyDriverParameters()
        {
            m_Host = "localhost";
            m_Port = 80;
            m_Password = "sma";
            m_ReadPeriod = TimeSpan.FromSeconds(30);
            m_GroupCount = 5;
            m_WriteLimitPassword = "9522";
            m_HWAddress = "0:40:AD:28:8:CC";
            m_WriteLimitReference = WriteLimitReferenceParameter.PLimit;
            m_UrlEncoding = true;
        }
    }
}
