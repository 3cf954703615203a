/*
 * Keeps per-user key/value items in one central storage table and batches writes to it. Set and
 * Unset requests only record pending changes in an in-memory write cache. List reads the user's
 * stored rows and then overlays that user's pending changes. WriteChangesToStorageAsync turns all
 * pending changes into row deletes and inserts inside one exclusive-lock operation, applies a
 * per-user item limit, then empties the cache. Users left over the limit are refused further sets
 * until a later flush recalculates them. One semaphore guards the cache and the over-limit set, so
 * requests wait while a flush runs.
 */
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Modules.UserData.Shared
{
    /// <summary>
    /// Row id and value of one stored item, so a flush can delete that exact row by id and skip a
    /// set whose value has not changed.
    /// </summary>
    internal class StoredItemInfo
    {
        /// <summary>
        /// id of record in a table
        /// </summary>
        public int StoredId;

        /// <summary>
        /// Stored value.
        /// </summary>
        public string Value;
    }

    /// <summary>
    /// Public methods may run concurrently; every access to the fields ending in _ReqLock happens
    /// while m_CacheSemaphore is held.
    /// </summary>
    public class UserDataEngine
    {
        public UserDataEngine(IStructuredStorageClientFacadeCentralOnly facade, ILoggerFactory loggerFactory)
        {
            this.m_Facade = facade;
            // A count of 1 makes the semaphore an async mutex, which can be awaited unlike a lock
            // statement.
            this.m_CacheSemaphore = new SemaphoreSlim(1, 1);
            this.m_Cache_ReqLock = new UserDataWriteCache();
            this.m_Logger = loggerFactory.CreateLogger<UserDataEngine>();
            // A flush lets a user reach this count plus one before refusing more inserts, and that
            // extra item is what flags the user as over quota.
            this.m_MaxUserDataCount = 100;
        }

        /// <summary>
        /// Get credentials as key into dictionary based on data.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request"></param>
        /// <returns></returns>
        private UserData_User GetCheckedCredentials<T>(RequestV3<T> request)
            where T : BaseRequestDataV3
        {
            // Null-conditional access means a null request or null credentials give the same
            // exception as empty names, rather than a NullReferenceException.
            if (string.IsNullOrEmpty(request?.CredentialsV3?.Domain)
                || string.IsNullOrEmpty(request?.CredentialsV3?.Name))
            {
                throw new System.Exception("Missing filled domain and user name in credentials.");
            }

            return new UserData_User(request.CredentialsV3.Domain, request.CredentialsV3.Name);
        }

        /// <summary>
        /// Load all record for specific user from storage.
        /// Dictionary key = user data key, value = user data value
        /// </summary>
        /// <param name="userKey"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<Dictionary<string, string>> LoadUserDataFromStorageAsync(UserData_User userKey, System.Threading.CancellationToken cancellationToken)
        {
            Dictionary<string, string> output = new Dictionary<string, string>();

            // A shared lock is enough here because this only reads; the flush takes an exclusive
            // lock on the same table, so a read never sees a half-applied flush.
            var operation = (await this.m_Facade.BeginOperationForCentralStorageAsync(
                tablesToSharedLock: new[] { UserDataSchema.Table_Data },
                tablesToExclusiveLock: null,
                cancellationToken: cancellationToken)).DataOrThrow("Begin operation to read data");
            try
            {
                // Selects every row of exactly one user, matched on both domain and name, because
                // the same user name may exist in several domains.
                SSFilter userFilter =
                    SSFilter.And(
                        SSFilter.EQ(UserDataSchema.Column_DataDomain, userKey.Domain),
                        SSFilter.EQ(UserDataSchema.Column_DataUser, userKey.UserName));

                var reader = this.m_Facade.Tables[UserDataSchema.Table_Data].SelectCreator()
                     .Projection(
                        UserDataSchema.Column_DataKey,
                        UserDataSchema.Column_DataValue)
                    .SetFilter(userFilter)
                    .GetReader(operation, 0);

                // Cancellation is checked once per batch returned by the reader, not per row.
                while (await reader.ReadAsync(500))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    foreach (var row in reader.Rows)
                    {
                        string key = row.GetString(0);
                        string value = row.GetString(1);

                        // Add would throw on a repeated key, but the schema's unique index on
                        // domain, user and key allows only one row per key for each user.
                        output.Add(key, value);
                    }
                }
            }
            finally
            {
                (await operation.EndOperation()).ThrowIfNotOK("End operation of read data");
            }

            return output;
        }

        public async Task WriteChangesToStorageAsync(CancellationToken cancellationToken)
        {
            // The semaphore is held for the whole storage operation, so Set, Unset and List merges
            // wait until the flush ends. This keeps the cache from changing between reading it and
            // clearing it.
            await this.m_CacheSemaphore.WaitAsync(cancellationToken);
            try
            {
                var usersToChange = this.m_Cache_ReqLock.GetUsersWithAnyPendingChanges();
                if (usersToChange.Count == 0)
                {
                    // Returning inside the try still releases the semaphore in the finally block.
                    return;
                }

                this.m_Logger?.LogDebug("Storing usersdata changes for {0} user(s).", usersToChange.Count);

                // Groups users by domain to build a compact filter. For example, (A,u1), (A,u2)
                // and (B,u3) become (domain=A AND (user=u1 OR user=u2)) OR (domain=B AND user=u3).
                var groupsByDomain = usersToChange
                    .GroupBy(
                        keySelector: o => o.Domain,
                        resultSelector: (domain, users) => (Domain: domain, Users: users.Select(u => u.UserName)));

                List<SSFilter> usersFilterList = new List<SSFilter>();
                foreach (var group in groupsByDomain)
                {
                    usersFilterList.Add(
                        SSFilter.And(
                            SSFilter.EQ(UserDataSchema.Column_DataDomain, group.Domain),
                            SSFilter.Or(
                                group.Users.Select(u => SSFilter.EQ(UserDataSchema.Column_DataUser, u)).ToArray())));
                }

                SSFilter filter = SSFilter.Or(usersFilterList.ToArray());

                // An exclusive lock is needed because the stored counts and row ids read below
                // must stay valid until the deletes and inserts that rely on them are done.
                var operation = (await this.m_Facade.BeginOperationForCentralStorageAsync(
                    tablesToSharedLock: null,
                    tablesToExclusiveLock: new[] { UserDataSchema.Table_Data },
                    cancellationToken: cancellationToken)).DataOrThrow("Update userdata - begin");
                try
                {
                    // Sorting by domain and then user keeps each user's rows together. The
                    // grouping loop below opens a new dictionary only when the user changes, so
                    // unsorted rows would add the same user twice and make Add throw.
                    var reader = this.m_Facade.Tables[UserDataSchema.Table_Data].SelectCreator()
                         .Projection(
                            UserDataSchema.Column_DataId,
                            UserDataSchema.Column_DataDomain,
                            UserDataSchema.Column_DataUser,
                            UserDataSchema.Column_DataKey,
                            UserDataSchema.Column_DataValue)
                        .SetFilter(filter)
                        .SetSort(SSSort.New(UserDataSchema.Column_DataDomain, SSOrder.Ascending)
                            .Add(UserDataSchema.Column_DataUser, SSOrder.Ascending))
                        .GetReader(operation, 0);

                    UserData_User currentUserKey = null;
                    Dictionary<string, StoredItemInfo> currentUserStoredData = null;

                    Dictionary<UserData_User, Dictionary<string, StoredItemInfo>> allUsersStoredData
                        = new Dictionary<UserData_User, Dictionary<string, StoredItemInfo>>();

                    while (await reader.ReadAsync(500))
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        foreach (var row in reader.Rows)
                        {
                            int storedId = row.GetInt32(0);
                            string domain = row.GetString(1);
                            string user = row.GetString(2);
                            string key = row.GetString(3);
                            string value = row.GetString(4);

                            var userKey = new UserData_User(domain, user);
                            // This is true for the first row, where currentUserKey is null, and
                            // whenever the user changes. Equality is Tuple's value equality on
                            // domain and name.
                            if (currentUserKey?.Equals(userKey) != true)
                            {
                                currentUserKey = userKey;
                                currentUserStoredData = new Dictionary<string, StoredItemInfo>();
                                allUsersStoredData.Add(currentUserKey, currentUserStoredData);
                            }

                            currentUserStoredData.Add(key, new StoredItemInfo { StoredId = storedId, Value = value });
                        }
                    }

                    // Count the number for every user for limit check
                    Dictionary<UserData_User, int> limitCountCheck = allUsersStoredData.ToDictionary(k => k.Key, v => v.Value.Count);

                    // Each entry deletes one row by its id. All entries are OR-combined into a
                    // single delete below.
                    List<SSFilter> deleteFilters = new List<SSFilter>();
                    List<Tuple<string, string, string, string>> insertRows = new List<Tuple<string, string, string, string>>();
                    foreach (var dataPair in this.m_Cache_ReqLock.Data)
                    {
                        if (dataPair.Value.PendingChanges)
                        {
                            var userKey = dataPair.Key;

                            // A user with pending changes but no stored rows gets null here. Their
                            // unsets then do nothing and all their sets count as new keys.
                            allUsersStoredData.TryGetValue(userKey, out var currentStored);

                            if (currentStored != null)
                            {
                                // Unsets are counted before sets, so space freed in the same flush
                                // can be used by that flush's new keys. Unsetting a key that is
                                // not stored produces no delete.
                                foreach (string key in dataPair.Value.DataToUnset)
                                {
                                    StoredItemInfo itemInfo;
                                    if (currentStored.TryGetValue(key, out itemInfo))
                                    {
                                        deleteFilters.Add(
                                            SSFilter.EQ(UserDataSchema.Column_DataId, itemInfo.StoredId));
                                        // The user must be in limitCountCheck here, because a
                                        // non-null currentStored means the user had stored rows.
                                        limitCountCheck[userKey]--;
                                    }
                                }
                            }

                            foreach (var kv in dataPair.Value.DataToSet)
                            {
                                StoredItemInfo currentStoredItem = null;
                                bool needToStore = false;
                                if (currentStored?.TryGetValue(kv.Key, out currentStoredItem) == true)
                                {
                                    // An unchanged value costs no write. A changed value becomes a
                                    // delete of the old row plus an insert, not an in-place
                                    // update.
                                    needToStore = currentStoredItem.Value != kv.Value;
                                    if (needToStore)
                                    {
                                        deleteFilters.Add(
                                            SSFilter.EQ(UserDataSchema.Column_DataId, currentStoredItem.StoredId));
                                        limitCountCheck[userKey]--;
                                    }
                                }
                                else
                                {
                                    needToStore = true;

                                    if (!limitCountCheck.ContainsKey(userKey))
                                    {
                                        // A user without stored rows starts counting from zero.
                                        limitCountCheck[userKey] = 0;
                                    }
                                }

                                // Example with the limit 100: a user with 100 stored items adds
                                // key x. Since 100 < 101, x is inserted and the count becomes 101.
                                // A second new key y finds 101 < 101 false and is dropped. For an
                                // existing key, the decrement above means the check always passes.
                                if (needToStore
                                    && limitCountCheck[userKey] < (this.m_MaxUserDataCount + 1))
                                {
                                    insertRows.Add(Tuple.Create(userKey.Domain, userKey.UserName, kv.Key, kv.Value));
                                    limitCountCheck[userKey]++;
                                }
                            }
                        }
                    }

                    // The set is rebuilt from scratch on every flush that has changes. A user
                    // drops out once their count is back to 100 or less, and users without pending
                    // changes in this flush are not listed.
                    this.m_UsersWithExceededCount_ReqLock = new HashSet<UserData_User>(
                        limitCountCheck.Where(o => o.Value > this.m_MaxUserDataCount).Select(o => o.Key));

                    // Deletes run before inserts: a changed key is re-inserted with the same
                    // domain, user and key, and the unique index would clash if the old row were
                    // still there.
                    if (deleteFilters.Count > 0)
                    {
                        await this.m_Facade.Tables[UserDataSchema.Table_Data].DeleteCreator()
                            .SetFilter(
                                SSFilter.Or(deleteFilters.ToArray()))
                            .DeleteAsync(operation);
                    }

                    if (insertRows.Count > 0)
                    {
                        var sqlInserter = this.m_Facade.Tables[UserDataSchema.Table_Data]
                            .InsertCreator(UserDataSchema.Column_DataDomain, UserDataSchema.Column_DataUser, UserDataSchema.Column_DataKey, UserDataSchema.Column_DataValue);
                        foreach (var val in insertRows)
                        {
                            sqlInserter.AddRowAllValues(val.Item1, val.Item2, val.Item3, val.Item4);
                        }

                        await sqlInserter.InsertAsync(operation);
                    }

                    // Clears every user's pending changes, including sets dropped by the limit
                    // check, so those sets are not retried by a later flush.
                    this.m_Cache_ReqLock.Clear();

                    this.m_Logger?.LogDebug("Stored usersdata changes. Inserted items: {0}, Deleted items: {1}.", insertRows.Count, deleteFilters.Count);
                }
                finally
                {
                    (await operation.EndOperation()).ThrowIfNotOK("Update userdata - end");
                }
            }
            finally
            {
                this.m_CacheSemaphore.Release();
            }
        }

        public async Task<ResponseV3<ListUserDataResponseV3>> ListUserDataAsync(
            RequestV3<ListUserDataRequestV3> request,
            CancellationToken cancellationToken)
        {
            // Credentials are checked before any storage access; missing domain or name throws
            // instead of returning an error result.
            var userKey = GetCheckedCredentials(request);

            // The read happens outside the semaphore, so a long storage read does not block Set
            // and Unset calls.
            var data = await LoadUserDataFromStorageAsync(userKey, cancellationToken);

            await this.m_CacheSemaphore.WaitAsync(cancellationToken);
            try
            {
                // Merge overwrites the loaded dictionary in place. Example: stored {a:1, b:2} with
                // pending set a:5 and unset b returns {a:5}, so the caller sees changes not yet
                // flushed.
                this.m_Cache_ReqLock.Merge(userKey, data);
            }
            finally
            {
                this.m_CacheSemaphore.Release();
            }

            ListUserDataResponseV3 response = new ListUserDataResponseV3()
            {
                UserData = data
            };

            return new ResponseV3<ListUserDataResponseV3>(
                new ResultV3(V3BaseResultCode.Ok),
                response);
        }

        public async Task<ResponseV3<SetUserDataResponseV3>> SetUserDataAsync(
            RequestV3<SetUserDataRequestV3> request,
            CancellationToken cancellationToken)
        {
            // Checks of boundaries
            if ((request?.Request?.UserData?.Count ?? 0) == 0)
            {
                // Null and empty input both end here, before credentials are checked.
                return new ResponseV3<SetUserDataResponseV3>(
                    new ResultV3(V3BaseResultCode.InternalError, "Missing data."));
            }
            else
            {
                // The key length is checked before the value length, so when both are too long
                // only the key error is returned. Each error carries an inner result naming the
                // limit in ResultSource and giving its value as text.
                var maxKeyLength = request.Request.UserData.Max(o => o.Key.Length);
                var maxValueLength = request.Request.UserData.Max(o => o.Value.Length);
                if (maxKeyLength > UserDataSchema.MaxDataKeyLength)
                {
                    var customResult = new ResultV3(V3BaseResultCode.InternalError, $"Max key length cannot be greater than {UserDataSchema.MaxDataKeyLength}.");
                    customResult.InnerResults = new List<ResultV3>() { new ResultV3(701, UserDataSchema.MaxDataKeyLength.ToString()) { ResultSource = "MaxDataKeyLength" } };
                    return new ResponseV3<SetUserDataResponseV3>(customResult);
                }
                else if (maxValueLength > UserDataSchema.MaxDataValueLength)
                {
                    var customResult = new ResultV3(V3BaseResultCode.InternalError, $"Max value length cannot be greater than {UserDataSchema.MaxDataValueLength}.");
                    customResult.InnerResults = new List<ResultV3>() { new ResultV3(702, UserDataSchema.MaxDataValueLength.ToString()) { ResultSource = "MaxDataValueLength" } };
                    return new ResponseV3<SetUserDataResponseV3>(customResult);
                }
            }

            var userKey = GetCheckedCredentials(request);

            await this.m_CacheSemaphore.WaitAsync(cancellationToken);
            try
            {
                // The set is null until the first flush with pending changes has run, so the quota
                // check passes until then. The return inside the try still releases the semaphore.
                if (this.m_UsersWithExceededCount_ReqLock?.Contains(userKey) == true)
                {
                    return new ResponseV3<SetUserDataResponseV3>(
                        new ResultV3(V3BaseResultCode.InternalError, "The number of stored items has exceeded the quota. Please unset old items first and wait a while."));
                }

                // The change is only queued in the cache; it reaches storage on the next
                // WriteChangesToStorageAsync.
                this.m_Cache_ReqLock.Set(userKey, request.Request.UserData);
            }
            finally
            {
                this.m_CacheSemaphore.Release();
            }

            return new ResponseV3<SetUserDataResponseV3>();
        }

        public async Task<ResponseV3<UnsetUserDataResponseV3>> UnsetUserDataAsync(
            RequestV3<UnsetUserDataRequestV3> request,
            CancellationToken cancellationToken)
        {
            var userKey = GetCheckedCredentials(request);

            await this.m_CacheSemaphore.WaitAsync(cancellationToken);
            try
            {
                // Building a HashSet collapses repeated names. An empty list adds no cache entry,
                // because the cache's Unset returns early.
                this.m_Cache_ReqLock.Unset(userKey, new HashSet<string>(request.Request.UserData));
            }
            finally
            {
                this.m_CacheSemaphore.Release();
            }

            return new ResponseV3<UnsetUserDataResponseV3>();
        }

        private IStructuredStorageClientFacadeCentralOnly m_Facade;

        /// <summary>
        /// Guards m_Cache_ReqLock and m_UsersWithExceededCount_ReqLock.
        /// </summary>
        private SemaphoreSlim m_CacheSemaphore;

        /// <summary>
        /// Holds pending sets and unsets per user between flushes. It is read by List merges and
        /// emptied by each flush that has changes.
        /// </summary>
        private UserDataWriteCache m_Cache_ReqLock;

        private ILogger m_Logger;

        /// <summary>
        /// Maximum of user data stored for one user.
        /// </summary>
        private int m_MaxUserDataCount;

        /// <summary>
        /// This hashset contains all users which overflow maximum allowed items of user data.
        /// </summary>
        private HashSet<UserData_User> m_UsersWithExceededCount_ReqLock;
    }
}
