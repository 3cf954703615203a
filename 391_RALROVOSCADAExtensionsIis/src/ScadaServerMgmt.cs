using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Xml.XPath;
using System.Web;
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.RemoteAccess.Client;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.ServerAccess;

namespace RALROVO.SCADA.Extensions.Iis
{
    /// <summary>
    /// What a caller needs to query one server: a client, a forwarder, and the projects it may
    /// serve.
    /// </summary>
    public struct ScadaServerAccess
    {
        public ScadaClient Client;

        public ScadaRequestForwarder Forwarder;

        /// <summary>
        /// Projects that are both available at this client and allowed by the current filter.
        /// </summary>
        public HashSet<Guid> AvailableFilteredProjectsAtThisClient;
    }

    /// <summary>
    /// Per-server cache entry that is refreshed when NextProjectListRefresh passes.
    /// </summary>
    internal struct ScadaServerItem
    {
        /// <summary>
        /// Position of this server within the cluster configuration.
        /// </summary>
        public int ClusterIndex;

        /// <summary>
        /// UTC time after which CachedClient and the project list should be rebuilt.
        /// </summary>
        public DateTime NextProjectListRefresh;

        /// <summary>
        /// Projects assigned to this server and local-to-this-app access to that server. NULL when not assigned
        /// projects yet. When a project is unclaimed and the application somehow determines that the project is being
        /// requested to be used, the project can be assigned to a server. Scan rate will have to be determined and the
        /// project may have to be transferred from another server.
        /// </summary>
        public ScadaServer Server;

        /// <summary>
        /// Reusable access to the project list of Server. Always valid. When UTC-now transitions past
        /// NextProjectListRefresh, this client is to be discarded and a new one constructed. This will also advance
        /// NextProjectListRefresh forward.
        /// </summary>
        public ScadaClient CachedClient;

        /// <summary>
        /// Used to dispatch requests to (to select projects from) Server. Always valid.
        /// </summary>
        public ScadaRequestForwarder CachedForwarder;

        /// <summary>
        /// Projects currently assigned to Server, as last refreshed.
        /// </summary>
        public ProjectList AssignedProjects;

        /// <summary>
        /// Set to TRUE every time check for refresh is done, and could not refresh. Set to FALSE every time a refresh
        /// is done, including the usual NON-refresh case, where only the expiration of these objects is updated.
        /// </summary>
        public bool ServerCommunicationError;
    }
}
