/*
 * Keeps, for each principal and project, a fingerprint of the principal's effective schema
 * permissions and a time-based version token that changes only when that fingerprint changes or a
 * change is forced. A recount hashes each requested project, then merges the results into the
 * shared cache under a write lock. The merge keeps the old token when the fingerprint is unchanged
 * and drops projects absent from the recount. Readers fetch the token and its time under a read
 * lock, and the force method restamps tokens without recomputing. One lazily created instance and
 * one static lock serve all callers.
 */
using RALROVO.Core.Access.Server;
using RALROVO.Core.Collections.Groups;
using RALROVO.SCADA.Modules.Schemas.Shared;
using RALROVO.SCADA.Modules.Schemas.Shared.Rights;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Access.Control;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Modules.Schemas.Cache
{
    internal class UserRightsChangesCache
    {
        /// <summary>
        /// May be null when the trace source has no logger factory, which is why the error path
        /// checks it before logging.
        /// </summary>
        private static Microsoft.Extensions.Logging.ILogger m_Logger = RALROVO.SCADA.Shared.ScadaServerTraceSource.LoggerFactory?.CreateLogger<UserRightsChangesCache>();
        /// <summary>
        /// Set on every recount and read later by the per-project computation to build its project
        /// getter, so a recount must assign it before hashing.
        /// </summary>
        private IServerEnvironment m_ServerEnvironment;
        private static UserRightsChangesCache m_Instance;
        /// <summary>
        /// One static lock guards both creation of the instance and the cache dictionary, so
        /// readers never see the dictionary mid-merge.
        /// </summary>
        private static ReaderWriterLockSlim m_Lock = new ReaderWriterLockSlim();

        /// <summary>
        /// Outer key is the principal id and inner key is the project id; each inner dictionary is
        /// owned by the cache once merged in.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, UserProjectSchemaRightsChangesCacheData>> m_UserProjectSchemasRightsChanges = new Dictionary<Guid, Dictionary<Guid, UserProjectSchemaRightsChangesCacheData>>();
        /// <summary>
        /// Shared answer for a missing user or project; the empty string makes the public wrapper
        /// return null.
        /// </summary>
        private Tuple<string, DateTime> emptyResult = new Tuple<string, DateTime>(string.Empty, DateTime.MinValue);

        private class UserProjectSchemaRightsChangesCacheData
        {
            /// <summary>
            /// Version token handed to callers: the UTC tick count of the recount or forced change
            /// that last replaced it, not the permission hash.
            /// </summary>
            public string OutputSchemasRigtsHash;
            /// <summary>
            /// Base64 SHA-256 of the permission string, used only to decide in the merge whether
            /// the token must change.
            /// </summary>
            public string SchemasRigtsHash;
            public DateTime ComputationTime;
        }
        private UserRightsChangesCache()
        {
        }

        public static UserRightsChangesCache GetInstance
        {
            get
            {
                // Only one thread at a time can hold the upgradeable read lock, so the null check
                // and creation cannot race and at most one instance is built.
                m_Lock.EnterUpgradeableReadLock();
                try
                {
                    if (null == m_Instance)
                    {
                        m_Lock.EnterWriteLock();
                        try
                        {
                            m_Instance = new UserRightsChangesCache();
                        }
                        finally
                        {
                            m_Lock.ExitWriteLock();
                        }
                    }
                    return m_Instance;
                }
                finally
                {
                    m_Lock.ExitUpgradeableReadLock();
                }
            }
        }

        public void RecountUserRightsChangesHash_SchemasOnly(IServerEnvironment serverEnvironment, ScadaConnectedPrincipalState principalState, IEnumerable<Guid> projectIds,
            Func<Guid, ProjectSchemas> projectSchemasGetter)
        {
            try
            {
                // Stored before validation so the per-project step can use it through the instance
                // field.
                m_ServerEnvironment = serverEnvironment;

                if (null == principalState || null == principalState.Principal)
                {
                    // Caught by this method's own handler, so a missing principal is logged as
                    // critical and the method returns without touching the cache.
                    throw new ArgumentNullException("RecountUserRightsChangesHash - Schema: principal or principal.Principal is NULL");
                }

                // One timestamp for the whole recount, so every project that gets a new token in
                // this pass gets the same ticks and computation time.
                DateTime utcNow = DateTime.UtcNow;

                using (var sha2 = System.Security.Cryptography.SHA256.Create())
                {
                    var projectSchemasRightsHashes = new Dictionary<Guid, UserProjectSchemaRightsChangesCacheData>();

                    foreach (var projId in projectIds)
                    {
                        var projRightsHash = RecountUserRightsChangesHash_SchemaForProject_Internal(principalState, projId, utcNow, sha2, projectSchemasGetter);

                        // A project whose schemas getter returned null is left out, so the merge
                        // below removes any cached entry for it.
                        if (projRightsHash != null)
                        {
                            projectSchemasRightsHashes.Add(projId, projRightsHash);
                        }
                    }

                    // Merging only after all projects are hashed keeps the write lock short; any
                    // exception before this point leaves the cache unchanged.
                    MergeRecountResultToCacheInternal_Schemas(principalState, utcNow, projectSchemasRightsHashes);
                }
            }
            catch (Exception ex)
            {
                ILogger logger = m_Logger;
                if (logger != null)
                {
                    LoggerExtensions.LogCritical(logger, "Error while computing hash in RecountUserRightsChangesHash - Schema. User: {0}. Exception: {1}", new object[] { principalState == null || principalState.Principal == null ? "UNKNOWN" : principalState.Principal.Id.ToString(), ex.ToString() });
                }
            }
        }

        private UserProjectSchemaRightsChangesCacheData RecountUserRightsChangesHash_SchemaForProject_Internal(
            ScadaConnectedPrincipalState principalState,
            Guid projectId,
            DateTime utcNow,
            System.Security.Cryptography.SHA256 sha2Instance,
            Func<Guid, ProjectSchemas> projectSchemasGetter)
        {
            // Collects one granted-or-not value per schema and permission prototype; the order of
            // Schemas and of the prototypes fixes the string, so reordering either changes the
            // hash even with equal rights.
            var sb = new StringBuilder();

            var projectItemsInfo = projectSchemasGetter(projectId);
            if (projectItemsInfo != null)
            {
                //SCHEMAS
                var schemasTransformedPermissions = principalState.Principal.TransformExternalPermissions<SchemaPermission, SchemaPermissionItem>(SchemaExternalPermissions.SchemaMapping);

                var schemaRightsTable = new GenericEffectiveRightsTable(
                    TaggableGroupPermissionCalculation<TaggableSchemaItem>.CalculateRightsWithExternalDomainRights(
                        principalState.Principal,
                        projectItemsInfo.Schemas,
                        projectItemsInfo.SchemaGroups,
                        true,
                        false,
                        schemasTransformedPermissions,
                        m_ServerEnvironment.CreateProjectGetter(p => p.Domain)));

                foreach (var schema in projectItemsInfo.Schemas)
                {
                    foreach (var p in SchemaPermissionItem.AllAvailablePermissionItemPrototypes)
                    {
                        sb.Append(schemaRightsTable.PermissionGranted(schema, p));
                    }
                }

                // The string is encoded as ASCII and hashed with the instance shared across the
                // recount, then Base64-encoded for comparison.
                string rHash = Convert.ToBase64String(
                    sha2Instance.ComputeHash(
                    Encoding.ASCII.GetBytes(sb.ToString())));

                // A fresh token from utcNow is set here, but the merge keeps the cached one when
                // the rights hash matches.
                return new UserProjectSchemaRightsChangesCacheData() { SchemasRigtsHash = rHash, OutputSchemasRigtsHash = utcNow.Ticks.ToString(), ComputationTime = utcNow };
            }
            return null;
        }

        private void MergeRecountResultToCacheInternal_Schemas(ScadaConnectedPrincipalState principalState,
            DateTime utcNow,
            Dictionary<Guid, UserProjectSchemaRightsChangesCacheData> projectSchemasRightsHashes)
        {
            m_Lock.EnterWriteLock();
            try
            {
                Dictionary<Guid, UserProjectSchemaRightsChangesCacheData> userProjectSchemasRightsChanges = null;
                m_UserProjectSchemasRightsChanges.TryGetValue(principalState.Principal.Id, out userProjectSchemasRightsChanges);

                if (null == userProjectSchemasRightsChanges)
                {
                    // A first recount for this principal adopts the whole new dictionary as is,
                    // including an empty one.
                    m_UserProjectSchemasRightsChanges.Add(principalState.Principal.Id, projectSchemasRightsHashes);
                    return;
                }

                foreach (var prId in projectSchemasRightsHashes)
                {
                    if (!userProjectSchemasRightsChanges.ContainsKey(prId.Key))
                    {
                        userProjectSchemasRightsChanges.Add(prId.Key, prId.Value);
                    }
                    else if (userProjectSchemasRightsChanges[prId.Key].SchemasRigtsHash != prId.Value.SchemasRigtsHash)
                    {
                        userProjectSchemasRightsChanges[prId.Key] = prId.Value;
                    }
                }

                // Ids are collected first because removing entries while enumerating the same
                // dictionary would throw.
                List<Guid> projectsToDelete = new List<Guid>();
                foreach (var prIdem in userProjectSchemasRightsChanges)
                {
                    // Any cached project not in this recount is dropped, so an empty project list
                    // clears the principal's entries.
                    if (!projectSchemasRightsHashes.ContainsKey(prIdem.Key))
                    {
                        projectsToDelete.Add(prIdem.Key);
                    }
                }

                foreach (Guid idToDelete in projectsToDelete)
                {
                    userProjectSchemasRightsChanges.Remove(idToDelete);
                }
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

        /// <summary>The version-check item type of a principal's schema rights (the change type of schema data).</summary>
        public const string SCHEMA_DATA_TYPE = "schemaData";

        /// <summary>A rights hash as the version check answers it.</summary>
        public sealed class RightsChangesHash
        {
            public string HexData;
        }

        /// <summary>
        /// The principal's schema rights hash of the project as last counted (null before it is counted
        /// or without a project).
        /// </summary>
        public RightsChangesHash GetSchemaRightsChangesHashForPrincipal(IServerEnvironment serverEnvironment, ScadaConnectedPrincipalState principalState, Guid? projectId)
        {
            // A missing principal or project id yields null rather than the empty result.
            if (principalState?.Principal == null || !projectId.HasValue)
                return null;
            string hash = GetUserSchemasRightsChangesHash(principalState.Principal.Id, projectId.Value).Item1;
            // HexData carries the stored token, the tick string, and is null when nothing has been
            // counted.
            return string.IsNullOrEmpty(hash) ? null : new RightsChangesHash { HexData = hash };
        }

        public Tuple<string, DateTime> GetUserSchemasRightsChangesHash(Guid userId, Guid projId)
        {
            m_Lock.EnterReadLock();
            try
            {
                Dictionary<Guid, UserProjectSchemaRightsChangesCacheData> userData = null;
                if (m_UserProjectSchemasRightsChanges.TryGetValue(userId, out userData))
                {
                    UserProjectSchemaRightsChangesCacheData data = null;
                    if (userData.TryGetValue(projId, out data))
                    {
                        // Returns the token and its time, not the rights hash; the tuple is built
                        // under the read lock.
                        return new Tuple<string, DateTime>(data.OutputSchemasRigtsHash, data.ComputationTime);
                    }
                }
                return this.emptyResult;
            }
            finally
            {
                m_Lock.ExitReadLock();
            }
        }

        public void EnforceChangeSchemasRightsChangesHash(Guid? projId)
        {
            // Taken before the lock so every restamped entry gets the same ticks.
            DateTime utc = DateTime.UtcNow;
            m_Lock.EnterWriteLock();

            try
            {
                foreach (var userDictionary in m_UserProjectSchemasRightsChanges)
                {
                    foreach (var projDictionary in userDictionary.Value)
                    {
                        // A null project id restamps every project of every principal; otherwise
                        // only entries for that project id across all principals.
                        if (projId != null)
                        {
                            if (!(projDictionary.Key == projId))
                            {
                                continue;
                            }
                        }

                        // Only the values' fields change, not the dictionary's keys, so this is
                        // allowed during enumeration; the rights hash stays, so the next recount
                        // with equal rights keeps this forced token.
                        projDictionary.Value.OutputSchemasRigtsHash = utc.Ticks.ToString();
                        projDictionary.Value.ComputationTime = utc;
                    }
                }
            }
            finally
            {
                m_Lock.ExitWriteLock();
            }
        }

    }
}
