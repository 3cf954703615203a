/*
 * Routes front-end requests for SCADA projects to the servers of a cluster. A server table built
 * from the cluster config and a map from project id to server index are both guarded by one
 * reader-writer lock. ReconfigureTables refreshes each server's project list when it falls due and
 * rebuilds the map. Access lookups first ask ProjectAccess for the caller's available projects,
 * passing it a token-to-user-name callback and an all-server fan-out callback, and then pick
 * cached clients and forwarders under the read lock. Fan-outs create one task per server while
 * holding the read lock and await those tasks after releasing it.
 */
namespace RALROVO.SCADA.Extensions.Iis
{
    using RALROVO.Core.Access;
    using RALROVO.Core.Access.Client;
    using RALROVO.JalmeDor.Domain.Client;
    using RALROVO.SCADA.Shared;
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.RemoteAccess.Client;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;

    internal class RoutingTables
    {
        /// <summary>
        /// Holds 0 when idle and 1 while a ReconfigureTables run owns the refresh. It is only read
        /// or written through Interlocked.
        /// </summary>
        private int m_ReconfigIsRunning;
        /// <summary>
        /// Guards both fields whose names end in _ReqTableLock. Lookups take the read lock;
        /// replacing the table or changing the map or server items takes the write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim m_TableLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Maps a project id to the ClusterIndex of the server that hosts it, which is also that
        /// server's position in m_AllServers_ReqTableLock. If two servers list the same project,
        /// the server written last wins.
        /// </summary>
        private readonly Dictionary<Guid, int> m_ProjectGuidToScadaServerMapping_ReqTableLock = new Dictionary<Guid, int>();
        /// <summary>
        /// Array position equals ClusterIndex. It starts empty rather than null, so the loops over
        /// it work before any config is applied.
        /// </summary>
        private ScadaServerItem[] m_AllServers_ReqTableLock = new ScadaServerItem[0];
        private readonly ProjectAccess m_ProjectAccess;

        public RoutingTables(ClusterConfig config)
        {
            m_ProjectAccess = new ProjectAccess();

            ReinitializeClusterConfig(config);
        }

        /// <summary>
        /// Replaces the whole server table under the write lock and clears the project map. Every
        /// new item is flagged ServerCommunicationError with NextProjectListRefresh at MinValue, so
        /// the next ReconfigureTables fetches every server and the other fan-outs skip each server
        /// until then. A config with null Servers leaves an empty table.
        /// </summary>
        private void ReinitializeClusterConfig(ClusterConfig config)
        {
            this.m_TableLock.EnterWriteLock();
            try
            {
                this.m_ProjectGuidToScadaServerMapping_ReqTableLock.Clear();

                var allServers = new List<ScadaServerItem>();
                if (config.Servers != null)
                {
                    var i = 0;
                    foreach (var s in config.Servers)
                    {
                        // ClusterIndex counts up from 0 in config order, so it matches the item's
                        // position in the final array. The forwarder's URI is the base plus
                        // "/api"; for example, base "X" gives "X/api".
                        ScadaServerItem current = new ScadaServerItem
                        {
                            ClusterIndex = i++,
                            Server = s,
                            CachedClient = new Shared.RemoteAccess.Client.ScadaClient(new Uri(s.AccessUriBase), null),
                            CachedForwarder = new ScadaRequestForwarder(new Uri(s.AccessUriBase + "/api")),
                            NextProjectListRefresh = DateTime.MinValue,
                            ServerCommunicationError = true
                        };
                        allServers.Add(current);
                    }
                }

                this.m_AllServers_ReqTableLock = allServers.ToArray();
            }
            finally
            {
                this.m_TableLock.ExitWriteLock();
            }
        }

        internal async Task ReconfigureTables()
        {
            // CompareExchange returns the previous value, so a result above 0 means another call
            // already owns the refresh and this call does not take the flag.
            bool con = (Interlocked.CompareExchange(ref this.m_ReconfigIsRunning, 1, 0) > 0);
            bool wasAlreadyRunning = con;
            // Blocks this thread in 100 ms steps until the owner clears the flag, logging a
            // warning each time. Interlocked.Add with 0 serves as an atomic read.
            while (con)
            {
                Thread.Sleep(100);
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Performance warning - waiting for reconfig.");
                con = (Interlocked.Add(ref this.m_ReconfigIsRunning, 0) > 0);
            }

            // A waiter returns here, before the try, so its finally never clears a flag that a
            // later run may have set.
            if (wasAlreadyRunning)
                return;

            try
            {
                // Captured once, so every server is tested against the same instant. A server is
                // due when its NextProjectListRefresh is at or before now.
                var now = DateTime.UtcNow;
                Task<ProjectList>[] getProjectListTasks = null;
                List<ScadaServerItem> expiredServers = null;
                this.m_TableLock.EnterReadLock();
                try
                {
                    if (this.m_AllServers_ReqTableLock != null)
                    {
                        // First consolidate all server schedules into one long list
                        for (int i = 0; i < this.m_AllServers_ReqTableLock.Length; i++)
                        {
                            if (this.m_AllServers_ReqTableLock[i].NextProjectListRefresh <= now)
                            {
                                if (expiredServers == null)
                                    expiredServers = new List<ScadaServerItem>();

                                expiredServers.Add(this.m_AllServers_ReqTableLock[i]);
                            }
                        }

                        // Call service requests in parallel
                        if (expiredServers != null)
                        {
                            // Only task creation happens under the read lock; the tasks are
                            // awaited after the lock is released. getProjectListTasks[i] always
                            // belongs to expiredServers[i].
                            getProjectListTasks = new Task<ProjectList>[expiredServers.Count];
                            for (int i = 0; i < getProjectListTasks.Length; i++)
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 1000,
                                    "Retrieving project list of {0}", expiredServers[i].Server.AccessUriBase);

                                getProjectListTasks[i] = expiredServers[i].CachedClient.DownloadProjectListAsync(
                                    new ServerCredentials("iis_frontend")
                                );
                            }
                        }
                    }
                }
                finally
                {
                    this.m_TableLock.ExitReadLock();
                }

                if (getProjectListTasks != null)
                {
                    try
                    {
                        // Task.WhenAll rethrows the first failure. It is swallowed here because
                        // the loop below checks each task's Exception on its own.
                        await Task.WhenAll(getProjectListTasks);
                    }
                    catch
                    {
                    }

                    // Takes the write lock because the map and the server items are changed below.
                    this.m_TableLock.EnterWriteLock();
                    try
                    {
                        for (int i = 0; i < getProjectListTasks.Length; i++)
                        {
                            // A failed download is treated as a new ProjectList whose Projects is
                            // not filled here, so the server's old mappings are removed and none
                            // are added back for it.
                            var success = (getProjectListTasks[i].Exception == null);
                            var projectListResult = (getProjectListTasks[i].Exception != null) ?
                                new ProjectList() : getProjectListTasks[i].Result;

                            var currentItem = expiredServers[i];

                            // First remove all previous project-server mapping for this server
                            if (currentItem.AssignedProjects.Projects != null)
                            {
                                foreach (var prj in currentItem.AssignedProjects.Projects)
                                {
                                    this.m_ProjectGuidToScadaServerMapping_ReqTableLock.Remove(prj.ProjectId);
                                }
                            }

                            // Second reinsert complete list
                            currentItem.AssignedProjects = projectListResult;
                            if (currentItem.AssignedProjects.Projects != null)
                            {
                                foreach (var prj in currentItem.AssignedProjects.Projects)
                                {
                                    // Possible replacements due to collision, keep this as is
                                    this.m_ProjectGuidToScadaServerMapping_ReqTableLock[prj.ProjectId] = currentItem.ClusterIndex;                                    
                                }
                            }

                            // The flag set here makes GetScadaServerAccess's sibling fan-outs and
                            // FillServerStats skip this server. A success is refreshed again in 10
                            // minutes; a failure is retried after 30 seconds.
                            currentItem.ServerCommunicationError = !success;
                            if (success)
                            {
                                // Further resolving depends on revocation mechanism as well
                                currentItem.NextProjectListRefresh = DateTime.UtcNow.AddMinutes(10);
                            }
                            else
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 1000,
                                    "Project list of {0} CANNOT be retrieved, Exc: {1}", currentItem.Server.AccessUriBase, getProjectListTasks[i].Exception.ToString());
                                currentItem.NextProjectListRefresh = DateTime.UtcNow.AddSeconds(30);
                            }

                            // Stores the updated item back into the table slot at its
                            // ClusterIndex.
                            this.m_AllServers_ReqTableLock[currentItem.ClusterIndex] = currentItem;
                        }
                    }
                    finally
                    {
                        this.m_TableLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                // Clearing the flag in finally means an exception cannot leave it set, which would
                // leave every later caller spinning in the wait loop.
                Interlocked.Exchange(ref this.m_ReconfigIsRunning, 0);
            }
        }

        /// <summary>
        /// Passed to ProjectAccess as a callback. It resolves a token id to a user name through the
        /// domain server, using the negotiation account from ServerEnvironment.
        /// </summary>
        private async Task<string> RetrieveUserNameFromTokenAsync(string tokenId)
        {
            var res = await DomainServerClient.GetTokenInfoAsync(
                ServerEnvironment.AuthenticationServerUri, 
                ServerEnvironment.DomainServerNegotiationUserName, 
                ServerEnvironment.DomainServerNegotiationPassword, 
                tokenId);

            return res.UserName;
        }

        /// <summary>
        /// Passed to ProjectAccess as a callback. It returns the union of project ids the
        /// credentials may see on any server, with duplicates collapsed by the set. Every server
        /// slot gets a task, so task index equals server index; a server flagged with a
        /// communication error gets a task that has already failed, so it is logged and adds
        /// nothing.
        /// </summary>
        private async Task<HashSet<Guid>> RetrieveAvailableProjectsFromAllServers(ServerCredentials credentials)
        {
            Task<ProjectCollection>[] topAvailableProjectsTasks = null;
            this.m_TableLock.EnterReadLock();
            try
            {
                topAvailableProjectsTasks = new Task<ProjectCollection>[this.m_AllServers_ReqTableLock.Length];
                for (int i = 0; i < this.m_AllServers_ReqTableLock.Length; i++)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 1001,
                        "Retrieving available projects of {0} from {1}", credentials.Name, this.m_AllServers_ReqTableLock[i].Server.AccessUriBase);

                    if (this.m_AllServers_ReqTableLock[i].ServerCommunicationError == false)
                    {
                        topAvailableProjectsTasks[i] = this.m_AllServers_ReqTableLock[i].CachedClient.DownloadProjectsAsync(credentials);
                    }
                    else
                    {
                        // Insert a failed task - it will be caught down there automatically
                        var tcs = new TaskCompletionSource<ProjectCollection>();
                        tcs.SetException(
                            new Exception(string.Format("Server at #{0} not correctly registered", this.m_AllServers_ReqTableLock[i].ClusterIndex))
                        );
                        topAvailableProjectsTasks[i] = tcs.Task;
                    }
                }
            }
            finally
            {
                this.m_TableLock.ExitReadLock();
            }

            try
            {
                // Failures are swallowed so that results from the servers that answered are still
                // collected below.
                await Task.WhenAll(topAvailableProjectsTasks);
            }
            catch
            {
            }

            var availableProjects = new HashSet<Guid>();
            for (int i = 0; i < topAvailableProjectsTasks.Length; i++)
            {
                if (topAvailableProjectsTasks[i].Exception == null)
                {
                    var result = topAvailableProjectsTasks[i].Result;
                    if (result != null && result.Projects != null)
                    {
                        foreach (var prj in result.Projects)
                        {
                            availableProjects.Add(prj.Id);
                        }
                    }
                }
                else
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 1001,
                        "Available projects of {0} from {1} CANNOT be retrieved. Exc: {2}",
                        credentials.Name,
                        this.m_AllServers_ReqTableLock[i].Server.AccessUriBase,
                        topAvailableProjectsTasks[i].Exception.ToString()
                    );
                }
            }

            return availableProjects;
        }

        /// <summary>
        /// Throws ArgumentException when the project is not in the caller's available set, or when
        /// no server is mapped for it, for example before the first refresh or after the owning
        /// server's refresh failed and removed its mappings.
        /// </summary>
        internal async Task<ScadaServerAccess> GetScadaServerAccess(ServerCredentials credentials, Guid projId)
        {
            var availableProjects = await this.m_ProjectAccess.EnsureAccessTablesAndGetAvailableProjects(
                    credentials,
                    RetrieveUserNameFromTokenAsync,
                    RetrieveAvailableProjectsFromAllServers);

            // No projects for user - no access
            if (!availableProjects.Contains(projId))
                throw new ArgumentException("projId");

            this.m_TableLock.EnterReadLock();
            try
            {
                ScadaServerAccess result = new ScadaServerAccess();
                // Get the server by using the cache
                int idx;
                if (this.m_ProjectGuidToScadaServerMapping_ReqTableLock.TryGetValue(projId, out idx))
                {
                    result.Client = this.m_AllServers_ReqTableLock[idx].CachedClient;
                    result.Forwarder = this.m_AllServers_ReqTableLock[idx].CachedForwarder;
                }

                if (result.Client == null || result.Forwarder == null)
                    throw new ArgumentException("No cache client for project " + projId.ToString());

                return result;
            }
            finally
            {
                this.m_TableLock.ExitReadLock();
            }
        }

        /// <summary>
        /// A null projIds selects every available project; otherwise, ids the caller may not see
        /// are dropped. An empty selection throws, but an empty result does not.
        /// </summary>
        internal async Task<ScadaServerAccess[]> GetScadaServerAccesses(ServerCredentials credentials, int minIndex, Guid[] projIds, bool fillProjects)
        {
            var availableProjects = await this.m_ProjectAccess.EnsureAccessTablesAndGetAvailableProjects(
                    credentials,
                    RetrieveUserNameFromTokenAsync,
                    RetrieveAvailableProjectsFromAllServers);

            var selectedProjectIds = availableProjects;
            if (projIds != null)
            {
                selectedProjectIds = new HashSet<Guid>();
                for (int i = 0; i < projIds.Length; i++)
                {
                    // Filter out projects the client is not allowed to access
                    if (availableProjects.Contains(projIds[i]))
                        selectedProjectIds.Add(projIds[i]);
                }
            }                

            if (selectedProjectIds.Count == 0)
                throw new ArgumentException("No available projects");

            var accesses = new List<ScadaServerAccess>();
            this.m_TableLock.EnterReadLock();
            try
            {
                // Scans servers from minIndex on and yields one access per server that hosts at
                // least one selected project. A minIndex at or beyond the server count returns an
                // empty array. For example, with selected {P, Q}, server 1 listing P and Q, and
                // server 2 listing Q, the result holds two accesses; with fillProjects their sets
                // are {P, Q} and {Q}.
                for (int i = minIndex; i < this.m_AllServers_ReqTableLock.Length; i++)
                {
                    bool addedAccess = false;
                    ScadaServerAccess acc = new ScadaServerAccess();
                    var currList = this.m_AllServers_ReqTableLock[i].AssignedProjects.Projects;
                    if (currList != null)
                    {
                        for (int ii = 0; ii < currList.Count; ii++)
                        {
                            if (selectedProjectIds.Contains(currList[ii].ProjectId))
                            {
                                // We have access to that project, let's say we have access to this client
                                if (!addedAccess)
                                {
                                    addedAccess = true;
                                    acc.Client = this.m_AllServers_ReqTableLock[i].CachedClient;
                                    acc.Forwarder = this.m_AllServers_ReqTableLock[i].CachedForwarder;

                                    if (fillProjects)
                                        acc.AvailableFilteredProjectsAtThisClient = new HashSet<Guid>();

                                    accesses.Add(acc);
                                }

                                if (fillProjects)
                                {
                                    // Add project the client can access
                                    acc.AvailableFilteredProjectsAtThisClient.Add(currList[ii].ProjectId);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                this.m_TableLock.ExitReadLock();
            }

            return accesses.ToArray();
        }

        /// <summary>
        /// Calls action for every server, including those flagged with errors, under the read lock,
        /// then awaits outside it. Unlike the other fan-outs, a failed task makes the await rethrow
        /// to the caller; otherwise, results come back in server order.
        /// </summary>
        private async Task<T[]> ExecuteTaskForAllServersAndWaitForCompletion<T>(Func<ScadaServerItem, Task<T>> action)
        {
            Task<T>[] topTasks = null;

            this.m_TableLock.EnterReadLock();
            try
            {
                topTasks = new Task<T>[this.m_AllServers_ReqTableLock.Length];
                for (int i = 0; i < topTasks.Length; i++)
                {
                    topTasks[i] = action(this.m_AllServers_ReqTableLock[i]);
                }
            }
            finally
            {
                this.m_TableLock.ExitReadLock();
            }

            return await Task.WhenAll(topTasks);
        }

        /// <summary>
        /// Does not touch the tables. Null or empty input returns an empty array without calling
        /// action. If any task fails, the await rethrows and no summaries are returned; otherwise,
        /// summary i wraps the task for serverAccesses[i].
        /// </summary>
        public static async Task<TaskExecutionSummary<T>[]> ExecuteTaskForSpecifiedServersAndWaitForCompletion<T>(
            ScadaServerAccess[] serverAccesses, Func<ScadaServerAccess, Task<T>> action)
        {
            if (serverAccesses == null || serverAccesses.Length == 0)
                return new TaskExecutionSummary<T>[0];

            Task<T>[] topTasks = null;

            topTasks = new Task<T>[serverAccesses.Length];
            for (int i = 0; i < topTasks.Length; i++)
            {
                topTasks[i] = action(serverAccesses[i]);
            }

            await Task.WhenAll(topTasks);

            TaskExecutionSummary<T>[] topTaskSummary = new TaskExecutionSummary<T>[topTasks.Length];
            for (int i = 0; i < topTasks.Length; i++)
            {
                topTaskSummary[i] = new TaskExecutionSummary<T>(topTasks[i]);
            }

            return topTaskSummary;
        }

        /// <summary>
        /// Drops the ProjectAccess entry for the credential name first, then asks every server to
        /// invalidate the credentials. A failing server makes this call throw after all of the
        /// server tasks finish.
        /// </summary>
        internal async Task InvalidateCredentials(ServerCredentials credentials)
        {
            this.m_ProjectAccess.InvalidateProjectAccess(credentials.Name);
            await this.ExecuteTaskForAllServersAndWaitForCompletion<bool>(si => si.CachedClient.InvalidateCredentialsAsync(credentials));
        }

        /// <summary>
        /// Returns stats in server order. A server with a communication error or a failed request
        /// gets a blank item carrying only its ServerId. A reply that does not hold exactly one
        /// item is logged and skipped. For example, with three servers where #1 is flagged and #2
        /// returns two items, the list holds #0's full item and #1's blank one.
        /// </summary>
        internal async Task<ServerStats> FillServerStats(ServerCredentials credentials, bool includeServerMonitoring)
        {
            Task<ServerStats>[] topTasks = null;
            this.m_TableLock.EnterReadLock();
            try
            {
                topTasks = new Task<ServerStats>[this.m_AllServers_ReqTableLock.Length];
                for (int i = 0; i < this.m_AllServers_ReqTableLock.Length; i++)
                {
                    if (this.m_AllServers_ReqTableLock[i].ServerCommunicationError == false)
                    {
                        topTasks[i] = this.m_AllServers_ReqTableLock[i].CachedClient.DownloadServerStatsAsync(credentials, includeServerMonitoring);
                    }
                    else
                    {
                        // Insert a failed task - it will be caught down there automatically
                        var tcs = new TaskCompletionSource<ServerStats>();
                        tcs.SetException(
                            new Exception(string.Format("Server at #{0} unavailable", this.m_AllServers_ReqTableLock[i].ClusterIndex))
                        );
                        topTasks[i] = tcs.Task;
                    }
                }
            }
            finally
            {
                this.m_TableLock.ExitReadLock();
            }

            try
            {
                await Task.WhenAll(topTasks);
            }
            catch
            {
            }

            var finalList = new List<ServerStatsItem>();
            for (int i = 0; i < topTasks.Length; i++)
            {
                var s = this.m_AllServers_ReqTableLock[i];
                // topTasks[i] matches server slot i because both were filled in the same loop.
                if (topTasks[i].Exception == null)
                {
                    var result = topTasks[i].Result;
                    if (result.Stats.Count == 1)
                    {
                        var item = result.Stats[0];
                        item.ServerId = s.Server.Id;

                        finalList.Add(item);
                    }
                    else
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
                            "Unexpected server stats response from server {0}", s.Server.Id);
                    }
                }
                else
                {
                    finalList.Add(new ServerStatsItem
                    {
                        ServerId = s.Server.Id
                    });
                }
            }

            return new ServerStats
            {
                Stats = finalList
            };
        }

        /// <summary>
        /// Merges the project lists of all servers into one list and reports every project id that
        /// appears more than once. The first server in index order that lists a project supplies
        /// its list item; each later listing marks a collision. For example, with P on servers 0
        /// and 2, Projects holds server 0's item and Collisions names servers 0 and 2 for P. The
        /// routing map instead points at the server refreshed last, so the two can differ.
        /// </summary>
        internal ProjectList FillProjectList(ServerCredentials credentials)
        {
            var tmpReverseMapping = new Dictionary<Guid, List<int>>();
            var tmpFinalList = new List<ProjectListItem>(100);
            var tmpServersById = new Dictionary<int, ScadaServer>();
            bool collisionSeen = false;

            this.m_TableLock.EnterReadLock();
            try
            {
                for (int i = 0; i < this.m_AllServers_ReqTableLock.Length; i++)
                {
                    // Keyed by array position, which is the same value that is recorded in the
                    // reverse mapping below.
                    tmpServersById[i] = this.m_AllServers_ReqTableLock[i].Server;

                    var currProjects = this.m_AllServers_ReqTableLock[i].AssignedProjects;
                    if (currProjects.Projects != null)
                    {
                        for (int ii = 0; ii < currProjects.Projects.Count; ii++)
                        {
                            var prjItem = currProjects.Projects[ii];
                            List<int> mapping;
                            if (!tmpReverseMapping.TryGetValue(prjItem.ProjectId, out mapping))
                            {
                                mapping = new List<int>();
                                tmpReverseMapping.Add(prjItem.ProjectId, mapping);
                                
                                // First come first serve                               
                                tmpFinalList.Add(prjItem);
                            }
                            else
                            {
                                collisionSeen = true;
                            }

                            // Every listing is recorded, including a repeat from the same server,
                            // so a server that lists a project twice also yields a collision.
                            mapping.Add(i);
                        }
                    }
                }
            }
            finally
            {
                this.m_TableLock.ExitReadLock();
            }

            var result = new ProjectList
            {
                Projects = tmpFinalList,
                ServerHash = "###"  // Not used on frontend for now, only in backend
            };

            // Collisions stays unset when no project id was seen twice.
            if (collisionSeen)
            {
                result.Collisions = new List<CollisionItem>(10);

                foreach (var pair in tmpReverseMapping)
                {
                    if (pair.Value.Count > 1)
                    {
                        var collItem = new CollisionItem()
                        {
                            ProjectId = pair.Key,
                            CollidingServers = new List<CollidingServer>()
                        };

                        foreach (var svrId in pair.Value)
                        {
                            ScadaServer svr;
                            if (tmpServersById.TryGetValue(svrId, out svr))
                            {
                                collItem.CollidingServers.Add(new CollidingServer()
                                {
                                    ServerId = svr.Id,
                                    ServerUri = svr.AccessUriBase
                                });
                            }
                        }

                        result.Collisions.Add(collItem);
                    }
                }
            }

            return result;
        }
    }
}
