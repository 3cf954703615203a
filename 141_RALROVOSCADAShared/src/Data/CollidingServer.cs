/*
 * Two serializable value types pair a project id with a list of server records, each record
 * holding a server id and a server URI. Both types read and write their fields under
 * ProjectCollection.ProjectsFileXmlNamespace. CollisionItem hands each element of its list to
 * CollidingServer's ReadFrom and WriteTo.
 */
namespace RALROVO.SCADA.Shared.Data
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Utility;
    using System;
    using System.Collections.Generic;

    [SerializationGuid("55952FB4-A73C-4887-9CC3-67F48C927DB4")]
    public struct CollidingServer : IRalrovoSerializable
    {
        public string ServerId;
        public string ServerUri;

        #region IRalrovoSerializable Members

        public System.Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(base.GetType());
            }
        }

        public string DefaultName
        {
            get
            {
                return "sci";
            }
        }

        public void ReadFrom(IReader reader)
        {
            // Both values are read as attributes. A missing attribute gives an empty string rather
            // than null, and the result is passed through StringHelper.InternSafe before it is
            // stored.
            ServerId = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(ProjectCollection.ProjectsFileXmlNamespace, "sId", string.Empty));
            ServerUri = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(ProjectCollection.ProjectsFileXmlNamespace, "sUri", string.Empty));
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ProjectCollection.ProjectsFileXmlNamespace, "sId", ServerId);
            writer.WriteValueAsAttribute(ProjectCollection.ProjectsFileXmlNamespace, "sUri", ServerUri);
        }

        #endregion
    }

    [SerializationGuid("61A4E2D4-2539-445C-B9DB-E1D2AECC6957")]
    public struct CollisionItem : IRalrovoSerializable
    {
        public Guid ProjectId;
        public System.Collections.Generic.List<CollidingServer> CollidingServers;

        public System.Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(base.GetType());
            }
        }

        public string DefaultName
        {
            get
            {
                return "ci";
            }
        }

        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute<Guid>(ProjectCollection.ProjectsFileXmlNamespace, "projId", Guid.Empty);

            // The list comes from a 'servers' element with one 's' child per server, and
            // CollidingServer.ReadFrom fills each child.
            IList<CollidingServer> servers = reader.ReadListOfObjects<CollidingServer>(ProjectCollection.ProjectsFileXmlNamespace, "servers", "s");
            // CollidingServers is assigned only when the list has items. On a null or empty list
            // the field keeps its earlier value, which is null in a fresh struct, so callers must
            // expect null rather than an empty list.
            if (servers != null && servers.Count > 0)
            {
                CollidingServers = new List<CollidingServer>(servers);
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ProjectCollection.ProjectsFileXmlNamespace, "projId", ProjectId);
            // A null list writes no 'servers' element at all, while the project id is always
            // written.
            if (CollidingServers != null)
            {
                writer.WriteListOfObjects<CollidingServer>(ProjectCollection.ProjectsFileXmlNamespace, "servers", "s", CollidingServers);
            }
        }

        public override string ToString()
        {
            // Only the project id is shown, formatted with the invariant culture; the server list
            // is left out.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "ProjId: {0}", ProjectId);
        }
    }
}
