/*
 * Holds an alarm server's configuration (its alarm points, the permission trees that arrange them,
 * and the domain server identity) and converts it to and from XML under a root element named
 * alarmServer. Load and Save wrap a stream in the XML serializer. ReadFrom and WriteTo lay out the
 * domainServer, alarmPoints and alarmTrees elements in that order. When writing, serialization
 * parameters decide how much is written: an administrator gets everything, while anyone else gets
 * no domain server and only the alarm points that a supplied rights table lets them view. Static
 * helpers read the same admin, impersonator and rights-table flags from a client connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Access.Tree;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Connections;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Access.Server;

namespace RALROVO.AlarmServer.Shared.Configuration
{
    /// <summary>
    /// Represents the configuration of an alarm server.
    /// </summary>
    [SerializationGuid("656B0C8E-0C9A-4a54-8667-7929266F2E13")]
    public class ServerConfiguration
        : IRalrovoSerializable
    {
        /// <summary>
        /// Same string as MetadataKeys.METADATAKEY_SYSTEM_CLIENT_ACTIVITY_CHECK_NAME, so either
        /// constant names the same metadata entry.
        /// </summary>
        public const string ClientActivityCheckNameMetadataKey = "system.client.activity.check.name";

        /// <summary>
        /// XML namespace for the configuration file's own elements; MetadataItem, MetadataSet and
        /// AlarmPointTreeItem write their elements under it too.
        /// </summary>
        public const string AlarmServerFileXmlNamespace = "http://alarms.example/server/alarms-events1.0";

        /// <summary>
        /// Used as the WCF service namespace of IServer.
        /// </summary>
        public const string AlarmServerServiceNamespace = "http://alarms.example/server/alarms-events-service";

        private AlarmPointCollection m_AlarmPoints;

        private AlarmTreeCollection m_AlarmTrees;

        /// <summary>
        /// Storage location of the persisted configuration, given as a relative path under cfg.
        /// </summary>
        public static readonly DataId AlarmServerConfigurationDataId =
            DataId.FromPath(@"cfg\alarm points and trees.config");

        public AlarmPointCollection AlarmPoints
        {
            get
            {
                return m_AlarmPoints;
            }
        }

        public AlarmTreeCollection AlarmTrees
        {
            get
            {
                return m_AlarmTrees;
            }
        }

        private ServerIdentity m_DomainServer;

        public ServerIdentity DomainServer
        {
            get
            {
                return m_DomainServer;
            }
            set
            {
                m_DomainServer = value;
            }
        }


        /// <summary>
        /// Starts with empty collections, so AlarmPoints and AlarmTrees are never null even before
        /// ReadFrom runs.
        /// </summary>
        public ServerConfiguration()
        {
            m_AlarmPoints = new AlarmPointCollection();
            m_AlarmTrees = new AlarmTreeCollection();
            m_DomainServer = default(ServerIdentity);
        }

        /// <summary>
        /// Reads with no serialization parameters and expects the root element alarmServer in the
        /// file namespace.
        /// </summary>
        public static ServerConfiguration Load(Stream stream)
        {
            RalrovoXmlSerializer ralrovoXmlSerializer = new RalrovoXmlSerializer(stream, null);

            return ralrovoXmlSerializer.ReadRoot<ServerConfiguration>(
                AlarmServerFileXmlNamespace,
                "alarmServer");
        }

        /// <summary>
        /// The parameters reach WriteTo through writer.SerializationParameters; null parameters
        /// give a full, administrator-style write.
        /// </summary>
        public void Save(Stream stream, SerializationParameters serializationParameters)
        {
            RalrovoXmlSerializer ralrovoXmlSerializer = new RalrovoXmlSerializer(stream, serializationParameters);

            ralrovoXmlSerializer.WriteRoot(AlarmServerFileXmlNamespace, "alarmServer", this);
        }

        /// <summary>
        /// Looked up from the runtime type, so a subclass is resolved by its own type rather than
        /// by this class.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Reads elements in the same order WriteTo writes them. Both collections are cleared
        /// before filling, so reading into an existing instance replaces its points and trees
        /// instead of appending to them.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_DomainServer = reader.ReadObject<ServerIdentity>("http://alarms.example/server/description",
                                                               "domainServer");

            m_AlarmPoints.Clear();
            IList<AlarmPoint> alarmPoints = reader.ReadListOfObjects<AlarmPoint>(AlarmServerFileXmlNamespace, "alarmPoints", "a");
            m_AlarmPoints.AddRange(alarmPoints);

            m_AlarmTrees.Clear();
            IList<PermissionItemTree<AlarmPointTreeItem>> physicalTrees = reader.ReadListOfObjects<PermissionItemTree<AlarmPointTreeItem>>(AlarmServerFileXmlNamespace, "alarmTrees", "tree");
            m_AlarmTrees.AddRange(physicalTrees);
        }

        /// <summary>
        /// Without parameters the writer acts as administrator. Example: a non-admin whose rights
        /// table grants view on 2 of 5 points gets no domainServer element and 2 a elements. A
        /// non-admin with no table still gets all 5. The trees are written as held, whatever the
        /// rights.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            bool isAlarmServerAdmin = true;
            
            EffectiveRightsTable clientEffectiveRightsTable = null;
            
            if (writer.SerializationParameters != null)
            {
                isAlarmServerAdmin = writer.SerializationParameters.GetData<bool>(Specific_IsAlarmServerAdmin, true);

                clientEffectiveRightsTable = writer.SerializationParameters.GetData<EffectiveRightsTable>(Specific_RightsTable, null);
            }

            // An administrator's write drops any rights table, so every alarm point passes the
            // filter below.
            if (isAlarmServerAdmin)
            {
                writer.WriteObject(
                    "http://alarms.example/server/description",
                    "domainServer",
                    m_DomainServer);
                // ignoring also rights table because it is only for serialization porpoises
                clientEffectiveRightsTable = null;
            }

            List<AlarmPoint> alarmPointsToSave = new List<AlarmPoint>();
            // A null table lets every point through; otherwise only points for which the view
            // permission is granted are collected.
            foreach (AlarmPoint alarmPoint in m_AlarmPoints.GetAllAlarmPoints())
            {
                if (clientEffectiveRightsTable == null ||
                    clientEffectiveRightsTable.PermissionGranted(alarmPoint, AlarmPointPermissionItem.ViewAlarmItem))
                {
                    alarmPointsToSave.Add(alarmPoint);
                }
            }

            writer.WriteListOfObjects<AlarmPoint>(AlarmServerFileXmlNamespace, "alarmPoints", "a", alarmPointsToSave);
            

            writer.WriteListOfObjects<PermissionItemTree<AlarmPointTreeItem>>(AlarmServerFileXmlNamespace, "alarmTrees", "tree", m_AlarmTrees.Items);
        }

        /// <summary>
        /// Returns null; the root name is supplied by Load and Save instead.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return null;
            }
        }


        /// <summary>
        /// Key used both in serialization parameter data and in a client's specific information.
        /// </summary>
        [Obsolete]
        public const string Specific_IsAlarmServerAdmin = "IsAlarmServerAdmin";

        [Obsolete]
        public const string Specific_IsAlarmServerImpersonator = "IsAlarmServerImpersonator";

        [Obsolete]
        public const string Specific_RightsTable = "RightsTable";


        /// <summary>
        /// A null client counts as administrator. A connection without specific information, a
        /// missing entry, or a value that is not a bool counts as not one, because the exception is
        /// swallowed.
        /// </summary>
        [Obsolete]
        public static bool IsAlarmServerAdmin(ClientConnection client)
        {
            SpecificInformationDictionary specificInformation;
            if (client == null)
            {
                return true;
            }

            if ((specificInformation = client.SpecificInformation) == null)
            {
                return false;
            }

            try
            {
                return (bool)specificInformation[Specific_IsAlarmServerAdmin];
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Unlike IsAlarmServerAdmin, a null client gives false here; any failure reading the entry
        /// also gives false.
        /// </summary>
        [Obsolete]
        public static bool IsAlarmServerImpersonator(ClientConnection client)
        {
            SpecificInformationDictionary specificInformation;
            if (client == null 
                    || (specificInformation = client.SpecificInformation) == null)
            {
                return false;
            }

            try
            {
                return (bool)specificInformation[Specific_IsAlarmServerImpersonator];
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Returns null for a null client, for missing information, for a value of another type, or
        /// for any exception from the lookup.
        /// </summary>
        [Obsolete]
        public static EffectiveRightsTable GetClientsRightsTable(ClientConnection client)
        {
            SpecificInformationDictionary specificInformation;

            if (client == null 
                    || (specificInformation = client.SpecificInformation) == null)
            {
                return null;
            }

            try
            {
                return specificInformation[Specific_RightsTable] as EffectiveRightsTable;
            }
            catch
            {
                return null;
            }
        }
    }
}
