/*
 * Root of the serialized vision proxy model: it holds an instance name, four settings objects and
 * a list of station domains, and moves them to and from a reader or writer. ReadFrom and WriteTo
 * handle the same names in the same order, all under RwGlobalXmlNamespace, which the other model
 * classes reuse for their own elements. The parameterless constructor leaves every reference null,
 * so ReadFrom must follow it. The named constructor creates only the empty domain list and leaves
 * the settings and users null.
 */
namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisionSettings;
    using System;
    using System.Collections.Generic;

    [SerializationGuid("CB50BCF9-34AD-4326-854B-DA6376FC309F")]
    public class RwGlobal : IRalrovoSerializable, IVisionModelVisitorAcceptor
    {
        /// <summary>
        /// Shared namespace for the elements and attributes written by Station, StationsDomain,
        /// Scripting, User, Users and AlarmServerSettings as well as this class.
        /// </summary>
        public const string RwGlobalXmlNamespace = "http://dev.jalmedor.eu/vision-proxy";

        private string m_RwInstanceName;
        private List<StationsDomain> m_Domains;
        private AlarmServerSettings m_AlarmServerSettings;
        private TorsaRixSettings m_TorsaRixSettings;
        private StartupSettings m_StartupSettings;
        private Users m_Users;

        public string RwInstanceName
        {
            get
            {
                return m_RwInstanceName;
            }
            set
            {
                m_RwInstanceName = value;
            }
        }
        public List<StationsDomain> Domains
        {
            get
            {
                return m_Domains;
            }
        }
        public AlarmServerSettings AlarmServerSettings
        {
            get
            {
                return m_AlarmServerSettings;
            }
        }
        public TorsaRixSettings TorsaRixSettings
        {
            get
            {
                return m_TorsaRixSettings;
            }
        }
        public StartupSettings StartupSettings
        {
            get
            {
                return m_StartupSettings;
            }
        }
        public Users Users
        {
            get
            {
                return m_Users;
            }
        }

        public RwGlobal()
        {
        }

        public RwGlobal(string instanceName)
        {
            m_RwInstanceName = instanceName;
            m_Domains = new List<StationsDomain>();
        }

        /// <summary>
        /// Matches names with ordinal string equality and returns the first domain found, or null
        /// when none matches; throws if the domain list was never created.
        /// </summary>
        public StationsDomain GetDomain(string name)
        {
            return m_Domains.Find(n => n.Name == name);
        }

        public string DefaultName
        {
            get { return "rwGlobal"; }
        }

        public void ReadFrom(IReader reader)
        {
            m_RwInstanceName = reader.ReadValueAsAttribute(RwGlobalXmlNamespace, "instanceName", String.Empty);

            m_AlarmServerSettings = reader.ReadObject<AlarmServerSettings>(RwGlobalXmlNamespace, "alarmServerSettings");
            m_TorsaRixSettings = reader.ReadObject<TorsaRixSettings>(RwGlobalXmlNamespace, "torsaRixSettings");
            m_StartupSettings = reader.ReadObject<StartupSettings>(RwGlobalXmlNamespace, "startupSettings");
            m_Users = reader.ReadObject<Users>(RwGlobalXmlNamespace, "users");

            // A fresh list replaces any previous domains, so reading twice does not accumulate
            // entries.
            m_Domains = new List<StationsDomain>();
            m_Domains.AddRange(reader.ReadListOfObjects<StationsDomain>(RwGlobalXmlNamespace, "domains"));
        }

        public Guid TypeId
        {
            get
            {
                // TypeId comes from the SerializationGuid attribute looked up on the runtime type,
                // so it stays fixed whatever the instance holds.
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(RwGlobalXmlNamespace, "instanceName", m_RwInstanceName);

            writer.WriteObject(RwGlobalXmlNamespace, "alarmServerSettings", m_AlarmServerSettings);
            writer.WriteObject(RwGlobalXmlNamespace, "torsaRixSettings", m_TorsaRixSettings);
            writer.WriteObject(RwGlobalXmlNamespace, "startupSettings", m_StartupSettings);
            writer.WriteObject(RwGlobalXmlNamespace, "users", m_Users);

            writer.WriteListOfObjects(RwGlobalXmlNamespace, "domains", m_Domains);
        }

        /// <summary>
        /// Only hands this object to the visitor; walking into the domains is up to the visitor's
        /// Visit overload.
        /// </summary>
        public void Accept(IVisionModelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
