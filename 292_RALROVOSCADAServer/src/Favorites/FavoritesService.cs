/*
 * Stores per-user favorites in StructuredStorage tables, one table per registered module, keyed by
 * the module's EntityType. Modules are validated and registered under a lock. The first read or
 * write builds a schema from all registered modules and creates the storage client, and a later
 * registration discards that client so the next call rebuilds it. Reads and writes each run inside
 * a central storage operation that is ended in a finally block. Queries and deletes are limited to
 * the caller's user_domain and user_name, inserts set those columns from the identity, and
 * module.HasAccess filters both returned rows and requested changes.
 */
namespace RALROVO.SCADA.Server.Favorites
{
    using RALROVO.Core.Access.Authentication;
    using RALROVO.Core.Rest.RemoteData;
    using RALROVO.Core2.Rest.RemoteData;
    using Microsoft.Extensions.Logging;
    using StatServer.Shared;
    using global::RALROVO.StructuredStorage.Client;
    using global::RALROVO.StructuredStorage.Shared;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class FavoritesService
    {
        /// <summary>
        /// Guards m_Modules_ReqLock and m_Client_RegLock; RegisterModule and GetInterfaces touch
        /// them only while holding it.
        /// </summary>
        readonly object m_Lock;

        readonly ILogger m_Logger;
        readonly ILoggerFactory m_LoggerFactory;
        readonly IStatisticsService m_StatisticsService;
        readonly CancellationToken m_ApplicationStoppingToken;

        /// <summary>
        /// Storage client built from the schema of the modules registered so far. It is null until
        /// the first GetInterfaces call and is set back to null by each successful RegisterModule,
        /// which forces a rebuild.
        /// </summary>
        IStructuredStorageClientFacade m_Client_RegLock;

        /// <summary>
        /// Registered modules keyed by EntityType with the default case-sensitive string comparer,
        /// so keys that differ only by case are distinct.
        /// </summary>
        readonly Dictionary<string, IFavoriteModule> m_Modules_ReqLock;

        public FavoritesService(IStatisticsService statisticsService, ILoggerFactory loggerFactory, CancellationToken applicationStoppingToken)
        {
            m_StatisticsService = statisticsService;

            m_LoggerFactory = loggerFactory;
            // loggerFactory may be null; m_Logger then stays null and is only used through ?.
            // calls.
            m_Logger = loggerFactory?.CreateLogger<FavoritesService>();
            m_ApplicationStoppingToken = applicationStoppingToken;

            m_Modules_ReqLock = new Dictionary<string, IFavoriteModule>();

            m_Lock = new object();
        }

        /// <summary>
        /// Validates a module and adds it under its EntityType. It rejects a null module, an
        /// EntityType that is already registered or blank, and column names that are missing,
        /// repeated or blank. It also rejects an undefined ColumnType, an empty or duplicated
        /// UniqueIndex, and any UniqueIndex or non-empty OtherIndices set that names a column not
        /// in Columns. Null or empty OtherIndices sets are skipped.
        /// </summary>
        public void RegisterModule(IFavoriteModule module)
        {
            // Stays empty if the module is null, so that error message carries an empty module
            // name.
            string moduleName = string.Empty;
            try
            {
                lock (m_Lock)
                {
                    if (module == null)
                    {
                        throw new FavoriteException("Cannot register null favorite module.");
                    }
                    var type = module.GetType();
                    moduleName = type.Name;

                    if (m_Modules_ReqLock.ContainsKey(module.EntityType))
                    {
                        throw new FavoriteException("Already registered.");
                    }
                    if (string.IsNullOrWhiteSpace(module.EntityType))
                    {
                        throw new FavoriteException("EntityType cannot be empty.");
                    }
                    if (m_Modules_ReqLock.TryGetValue(module.EntityType, out var m))
                    {
                        throw new FavoriteException($"EntityType '{module.EntityType}' cannot be the same as in module '{m.GetType().Name}'.");
                    }
                    if (module.Columns == null || module.Columns.Length == 0)
                    {
                        throw new FavoriteException("Columns cannot be empty.");
                    }
                    // Collects accepted column names for the index checks below; a name is added
                    // only after all its checks pass, so a second occurrence of the same name hits
                    // the duplicate check.
                    var columnNames = new HashSet<string>();
                    foreach (var column in module.Columns)
                    {
                        if (columnNames.Contains(column.ColumnName))
                        {
                            throw new FavoriteException("Columns cannot contains duplicated ColumnName.");
                        }
                        if (string.IsNullOrWhiteSpace(column.ColumnName))
                        {
                            throw new FavoriteException("ColumnName cannot be empty.");
                        }
                        if (Enum.IsDefined(typeof(FavoriteColumnType), column.ColumnType) == false)
                        {
                            throw new FavoriteException($"Undefined ColumnType '{column.ColumnType}'.");
                        }
                        columnNames.Add(column.ColumnName);
                    }

                    if (module.UniqueIndex == null || module.UniqueIndex.Length == 0)
                    {
                        throw new FavoriteException("UniqueIndex cannot be empty.");
                    }
                    if (module.UniqueIndex.Length != module.UniqueIndex.Distinct().Count())
                    {
                        throw new FavoriteException($"UniqueIndex cannot contains duplicates.");
                    }
                    // Example: with Columns [pId], a UniqueIndex of [pId] passes, while [pId,
                    // name] fails because name is not a column.
                    if (module.UniqueIndex.All(o => columnNames.Contains(o)) == false)
                    {
                        throw new FavoriteException("UniqueIndex must be a subset of Columns.");
                    }

                    if (module.OtherIndices != null)
                    {
                        foreach (var set in module.OtherIndices)
                        {
                            if (set != null && set.Length > 0)
                            {
                                if (set.All(o => columnNames.Contains(o)) == false)
                                {
                                    throw new FavoriteException("Each set of OtherIndices must be a subset of Columns.");
                                }
                            }
                        }
                    }

                    // Nothing is added before this point, so a rejected module leaves the registry
                    // unchanged.
                    m_Modules_ReqLock.Add(module.EntityType, module);

                    // A client already exists, meaning a read or write ran before this
                    // registration and its schema lacks the new module.
                    if (m_Client_RegLock != null)
                    {
                        m_Logger?.LogError("Late registration of FavoriteModule '{0}' detected. It will work, but in StructuredStorage will be more versions of database schema.", type.Name);
                    }
                    // Dropping the client makes the next GetInterfaces build a schema that
                    // includes this module.
                    m_Client_RegLock = null;
                }
            }
            catch (FavoriteException ex)
            {
                // Prefixes the module's type name to the message; exceptions of other types pass
                // through unchanged.
                throw new FavoriteException($"Favorite module '{moduleName}' problem. {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the shared storage client and the module for entityType. The client is created
        /// on first use from the schema of every registered module. It is created even when
        /// entityType turns out to be unknown, which then raises an InputError ResponseExceptionV3.
        /// Both steps run under m_Lock, so they cannot interleave with RegisterModule.
        /// </summary>
        void GetInterfaces(string entityType, out IFavoriteModule module, out IStructuredStorageClientFacade client)
        {
            lock (m_Lock)
            {
                if (m_Client_RegLock == null)
                {
                    var schema = FavoritesSchema.BuildSchema(m_Modules_ReqLock.Values.ToArray());
                    m_Client_RegLock = StructuredStorageClientFacade.CreateInstance(schema, SSErrorHandling.HandledByClient, m_ApplicationStoppingToken, null, m_LoggerFactory, m_StatisticsService, false);
                }
                client = m_Client_RegLock;

                if (m_Modules_ReqLock.TryGetValue(entityType, out module) == false)
                {
                    throw new ResponseExceptionV3((int)V3BaseResultCode.InputError, V3BaseResultCode.InputError.ToString(), "Unknown entity type '{0}'.", entityType);
                }
            }
        }

        /// <summary>
        /// Builds an OR of equality filters over one column. For example, column pId with values a
        /// and b gives Or(EQ(pId, a), EQ(pId, b)). Returns null for a null or empty list.
        /// </summary>
        SSFilter BuildColumnInFilter(string column, List<string> values)
        {
            if (values == null || values.Any() == false)
            {
                return null;
            }
            return SSFilter.Or(values.Select(v => SSFilter.EQ(column, v)).ToArray());
        }
        /// <summary>
        /// Same as the string overload, for numeric values such as row ids.
        /// </summary>
        SSFilter BuildColumnInFilter(string column, List<long> values)
        {
            if (values == null || values.Any() == false)
            {
                return null;
            }
            return SSFilter.Or(values.Select(v => SSFilter.EQ(column, v)).ToArray());
        }

        /// <summary>
        /// ANDs one OR filter per dictionary entry, e.g. {pId: [a, b]} yields And(Or(EQ(pId, a),
        /// EQ(pId, b))). An entry with a null or empty list contributes a null filter to the And; a
        /// null or empty dictionary returns null.
        /// </summary>
        SSFilter BuildColumnsInFilter(Dictionary<string, List<string>> columnsAndInValues)
        {
            if (columnsAndInValues == null || columnsAndInValues.Count == 0)
            {
                return null;
            }
            var filters = new List<SSFilter>();
            foreach (var item in columnsAndInValues)
            {
                filters.Add(BuildColumnInFilter(item.Key, item.Value));
            }
            return SSFilter.And(filters.ToArray());
        }
        /// <summary>
        /// Turns each record into an AND of its column equalities and ORs those, so a row matches
        /// if it equals any one record on all of that record's keys. For example, [{pId: a}, {pId:
        /// b}] gives Or(And(EQ(pId, a)), And(EQ(pId, b))). Returns null for no records.
        /// </summary>
        SSFilter BuildRecordsFilter(List<FavoriteRecord> records)
        {
            if (records == null || records.Count == 0)
            {
                return null;
            }

            var filters = new List<SSFilter>();
            foreach (var record in records)
            {
                var looseKeys = new List<SSFilter>();
                foreach (var kvp in record)
                {
                    looseKeys.Add(SSFilter.EQ(kvp.Key, kvp.Value));
                }
                filters.Add(SSFilter.And(looseKeys.ToArray()));
            }

            return SSFilter.Or(filters.ToArray());
        }

        /// <summary>
        /// True when the record has a key for every UniqueIndex column; values are not checked and
        /// extra keys are allowed.
        /// </summary>
        private bool RecordContainsUniqueKey(Dictionary<string, string> record, IFavoriteModule module)
        {
            for (int i = 0; i < module.UniqueIndex.Length; i++)
            {
                if (record.ContainsKey(module.UniqueIndex[i]) == false)
                {
                    return false;
                }
            }
            return true;
        }

        // filter == null || filter.Count == 0 - increases speed and source clarity; filter equally fast as no filter if filtering for all registered columns
        public async Task<GetFavoritesOutput> GetFavoritesAsync(string entityType, GetFavoritesInput input)
        {
            // Reads the caller's favorites of one entity type inside an operation that reads only
            // that table, then copies each record into a plain Dictionary for the response.
            IFavoriteModule module;
            IStructuredStorageClientFacade client;
            GetInterfaces(entityType, out module, out client);

            // StructuredStorage does not support nested snapshots (for central), but it supports concurrent running operations (more operations can be started without ending, but the results are undefined - similar to transactions)
            // essentially similar to transactions with different isolation levels
            var operation = (await client.BeginOperationForCentralStorageAsync(new string[] { module.EntityType }, null, input.CancellationToken)).DataOrThrow("Begin read operation");
            Dictionary<FavoriteRecord, long> records;
            try
            {
                // Reads all module columns (getOnlyUniqueColumns false), restricted to the caller
                // and to input.Filter; only the keys of the result are used below.
                records = await GetRecordsAsync(client, operation, module, input.Identity, input.Filter, false, input.CancellationToken, input.LogScope);
            }
            finally
            {
                (await operation.EndOperation()).ThrowIfNotOK("End operation");
            }

            var response = new List<Dictionary<string, string>>(records.Count);
            foreach (var item in records)
            {
                var projectKey = item.Key.ToDictionary(k => k.Key, v => v.Value); // std serialization and deserialization of IDictionary<string, string> and IDictionary are incompatible with ISerializable
                response.Add(projectKey);
            }
            return new GetFavoritesOutput() { Items = response };
        }

        /// <summary>
        /// Selects id plus either the unique-index columns or all module columns from the module's
        /// table. Rows are limited to the identity's domain and name and to the optional column
        /// filter. Each row becomes a FavoriteRecord mapped to its row id, and rows whose record
        /// HasAccess rejects are left out.
        /// </summary>
        private async Task<Dictionary<FavoriteRecord, long>> GetRecordsAsync(IStructuredStorageClientFacade client, ISSContext context, IFavoriteModule module, IRalrovoIdentity identity, Dictionary<string, List<string>> filter, bool getOnlyUniqueColumns, CancellationToken cancellationToken, Core.Logging.LogScope logScope)
        {
            // Example: with getOnlyUniqueColumns true and UniqueIndex [pId], the projection is
            // [id, pId]. id is always prepended so each record can be tied to its row for deletion
            // by id.
            var columns = (getOnlyUniqueColumns ? module.UniqueIndex.AsEnumerable() : module.Columns.Select(o => o.ColumnName)).Prepend("id").ToArray();
            var reader = client.Tables[module.EntityType].SelectCreator().Projection(columns).SetFilter(SSFilter.And(SSFilter.EQ("user_domain", identity.Domain), SSFilter.EQ("user_name", identity.Name), BuildColumnsInFilter(filter))).GetReader(context);

            var records = new Dictionary<FavoriteRecord, long>();
            // Each successful ReadAsync exposes a batch in reader.Rows, and the whole batch is
            // processed before the next read.
            while (await reader.ReadAsync())
            {
                foreach (var row in reader.Rows)
                {
                    var record = new FavoriteRecord();
                    long id = row.GetInt64("id");
                    foreach (var column in module.Columns)
                    {
                        record.Add(column.ColumnName, row.GetString(column.ColumnName));
                    }
                    if (module.HasAccess(identity, record))
                    {
                        records.Add(record, id);
                    }
                }
            }

            return records;
        }

        /// <summary>
        /// Applies unset and then set requests for the caller inside an operation that writes the
        /// module's table. Items that lack a unique-key column, and then items that HasAccess
        /// rejects, are removed in place from input.ItemsToSet and input.ItemsToUnset and only
        /// counted. The remaining items go to one of two strategies.
        /// </summary>
        public async Task<ModifyFavoritesOutput> ModifyFavoritesAsync(string entityType, ModifyFavoritesInput input)
        {
            IFavoriteModule module;
            IStructuredStorageClientFacade client;
            GetInterfaces(entityType, out module, out client);

            // Null read list and the module's table as write list, the counterpart of the
            // read-only call in GetFavoritesAsync.
            var operation = (await client.BeginOperationForCentralStorageAsync(null, new string[] { module.EntityType }, input.CancellationToken)).DataOrThrow("Begin write operation");
            //Snapshot is not causing dead locks because time from BeginOperation to EndOperation is short
            //--------------------------------------------------
            ModifyFavoritesOutput output;
            try
            {
                int notAddedAmbiguousCount = 0;
                int notRemovedAmbiguousCount = 0;
                int notAddedInsufficientRightsCount = 0;
                int notRemovedInsufficientRightsCount = 0;
                if (input.ItemsToSet?.Count > 0)
                {
                    // Ambiguous items are removed before the rights check, so each dropped item is
                    // counted in only one of the two counters.
                    notAddedAmbiguousCount = input.ItemsToSet.RemoveAll((o) => RecordContainsUniqueKey(o, module) == false);
                    notAddedInsufficientRightsCount = input.ItemsToSet.RemoveAll((o) => module.HasAccess(input.Identity, o) == false);
                }
                if (input.ItemsToUnset?.Count > 0)
                {
                    notRemovedAmbiguousCount = input.ItemsToUnset.RemoveAll((o) => RecordContainsUniqueKey(o, module) == false);
                    notRemovedInsufficientRightsCount = input.ItemsToUnset.RemoveAll((o) => module.HasAccess(input.Identity, o) == false);
                }

                // At most one item to set and fewer than 50 to unset use per-item work; anything
                // larger reads the user's existing rows once. For example, 1 to set with 10 to
                // unset takes the few path, while 2 to set, or 50 to unset, takes the lot path.
                if (input.ItemsToSet == null || input.ItemsToSet.Count < 2)
                {
                    if (input.ItemsToUnset == null || input.ItemsToUnset.Count < 50)
                    {
                        output = await ModifyAFewRecordsAsync(client, operation, module, input);
                    }
                    else
                    {
                        output = await ModifyALotOfRecordsAsync(client, operation, module, input);
                    }
                }
                else
                {
                    output = await ModifyALotOfRecordsAsync(client, operation, module, input);
                }

                // The strategy's counters start at zero, so += merges them with the prefilter
                // counts gathered above.
                output.NotAddedAmbiguousCount += notAddedAmbiguousCount;
                output.NotRemovedAmbiguousCount += notRemovedAmbiguousCount;
                output.NotAddedInsufficientRightsCount += notAddedInsufficientRightsCount;
                output.NotRemovedInsufficientRightsCount += notRemovedInsufficientRightsCount;
            }
            finally
            {
                (await operation.EndOperation()).ThrowIfNotOK("End operation");
            }
            //--------------------------------------------------
            return output;
        }

        // less readable source code, not one-method, most effective implementation especially for removal, execution in case of mixed presence for set and remove another... + tries
        private async Task<ModifyFavoritesOutput> ModifyAFewRecordsAsync(IStructuredStorageClientFacade client, ISSContext context, IFavoriteModule module, ModifyFavoritesInput input)
        {
            // Few path: all unsets are removed in one delete filtered by key. Each set item is
            // then inserted on its own, and a duplicate result from storage decides whether it
            // counts as added.
            var output = new ModifyFavoritesOutput();
            if (input.ItemsToUnset?.Count > 0)
            {
                // order of columns does not matter
                var recordsToUnset = new List<FavoriteRecord>(input.ItemsToUnset.Select(o => new FavoriteRecord(o, true)));
                if (recordsToUnset.Count > 0)
                {
                    // Deletes every caller row that equals any of the unset records on all of that
                    // record's keys.
                    var removed = await DeleteByKeysAsync(client, context, module, input.Identity, recordsToUnset, input.CancellationToken, input.LogScope);
                    // Example: 3 unset records of which 2 match rows give RemovedCount 2 and one
                    // item counted as not existing.
                    output.RemovedCount += removed.DeletedRowCount;
                    output.NotRemovedNotExistsCount += recordsToUnset.Count - removed.DeletedRowCount; // if unset multiple identical records in one call (deleted only once - the rest is not exists)
                }
            }
            // Sets run after unsets, so an item that is both unset and set in one call ends up
            // present.
            if (input.ItemsToSet?.Count > 0)
            {
                foreach (var item in input.ItemsToSet)
                {
                    // order of columns in favorite key does not matter
                    var favoriteKey = new FavoriteRecord(item, true);
                    // InsertSingleRecordAsync returns false only for a DuplicateEntry result;
                    // other failures throw out of this method and through the caller's finally.
                    if (await InsertSingleRecordAsync(client, context, module, input.Identity, favoriteKey, input.CancellationToken, input.LogScope))
                    {
                        output.AddedCount++;
                    }
                    else
                    {
                        output.NotAddedDuplicatesCount++;
                    }
                }
            }
            return output;
        }

        // more readable source code, but less optimal execution time in case of a few records to insert (time is close to the few-method for each records separately )
        private async Task<ModifyFavoritesOutput> ModifyALotOfRecordsAsync(IStructuredStorageClientFacade client, ISSContext context, IFavoriteModule module, ModifyFavoritesInput input)
        {
            // Lot path: reads the caller's existing rows once and resolves unsets to row ids and
            // sets to new keys against that snapshot in memory.
            var output = new ModifyFavoritesOutput();
            var existingRecords = await GetRecordsAsync(client, context, module, input.Identity, null, true, input.CancellationToken, input.LogScope);

            if (input.ItemsToUnset?.Count > 0)
            {
                var rowIdsToDelete = new List<long>();
                foreach (var item in input.ItemsToUnset)
                {
                    var unsetItem = new FavoriteRecord(item, true); // bypass for GetHashCode, the same for input.ItemsToSet
                    if (existingRecords.TryGetValue(unsetItem, out long rowId)) // order of columns in item does not matter
                    {
                        rowIdsToDelete.Add(rowId);
                    }
                    else
                    {
                        output.NotRemovedNotExistsCount++; // if unset multiple identical records in one call (deleted only once - the rest is not exists)
                    }
                }

                if (rowIdsToDelete.Count > 0)
                {
                    // Deletes by row id, still limited to the caller's domain and name.
                    var removed = await DeleteByRowIdsAsync(client, context, module, input.Identity, rowIdsToDelete, input.CancellationToken, input.LogScope);
                    // Example: two identical unset items both map to row 7, so rowIdsToDelete is
                    // [7, 7]. One row is deleted, and the difference of 1 is counted as not
                    // existing.
                    output.RemovedCount += removed.DeletedRowCount;
                    output.NotRemovedNotExistsCount += rowIdsToDelete.Count - removed.DeletedRowCount; // if unset the same record in another call (another user in multiple calls)
                }
            }

            if (input.ItemsToSet?.Count > 0)
            {
                var itemsToAdd = new List<FavoriteRecord>();
                foreach (var item in input.ItemsToSet)
                {
                    var setItem = new FavoriteRecord(item, true);
                    // Items are checked against existing rows and against items already queued
                    // from the same input, so the batch insert gets each key once.
                    if (existingRecords.ContainsKey(setItem) == false && itemsToAdd.Contains(setItem) == false)
                    {
                        itemsToAdd.Add(setItem);
                    }
                    else
                    {
                        output.NotAddedDuplicatesCount++;
                    }
                }
                // All queued items go in one batch insert and are all counted as added; a failed
                // batch throws instead of being counted.
                if (itemsToAdd?.Count > 0)
                {
                    await InsertMultipleRecordsAsync(client, context, module, input.Identity, itemsToAdd, input.CancellationToken, input.LogScope);
                    output.AddedCount += itemsToAdd.Count;
                }
            }
            return output;
        }

        // for a few ids
        private async Task<DeleteResult> DeleteByRowIdsAsync(IStructuredStorageClientFacade client, ISSContext context, IFavoriteModule module, IRalrovoIdentity identity, List<long> rowIds, CancellationToken cancellationToken, Core.Logging.LogScope logScope)
        {
            // The filter is the caller's domain and name ANDed with an OR over the ids. For
            // example, ids [3, 9] give And(EQ(user_domain), EQ(user_name), Or(EQ(id, 3), EQ(id,
            // 9))). The id condition is added only for a non-empty list, and the only caller
            // passes a non-empty one.
            var filters = new List<SSFilter>();
            filters.Add(SSFilter.EQ("user_domain", identity.Domain));
            filters.Add(SSFilter.EQ("user_name", identity.Name));
            if (rowIds?.Any()==true)
            {
                filters.Add(BuildColumnInFilter("id", rowIds));
            }
            var filter = SSFilter.And(filters.ToArray());
            return (await client.Tables[module.EntityType].DeleteCreator().SetFilter(filter).DeleteAsync(context)).DataOrThrow("Failed to delete favorite projects (by ids).");
        }

        // when user_domain is in pk
        private async Task<DeleteResult> DeleteByKeysAsync(IStructuredStorageClientFacade client, ISSContext context, IFavoriteModule module, IRalrovoIdentity identity, List<FavoriteRecord> records, CancellationToken cancellationToken, Core.Logging.LogScope logScope)
        {
            // The filter is the caller's domain and name ANDed with the OR-of-ANDs from
            // BuildRecordsFilter. The caller passes only a non-empty list, since an empty one
            // yields a null record filter.
            var filters = new List<SSFilter>();
            filters.Add(SSFilter.EQ("user_domain", identity.Domain));
            filters.Add(SSFilter.EQ("user_name", identity.Name));
            filters.Add(BuildRecordsFilter(records));
            var filter = SSFilter.And(filters.ToArray());

            return (await client.Tables[module.EntityType].DeleteCreator().SetFilter(filter).DeleteAsync(context)).DataOrThrow("Failed to delete favorite projects (by keys).");
        }

        /// <summary>
        /// Inserts one row with user_domain and user_name taken from identity and every key of the
        /// record as a column. Returns true on success and false when storage reports
        /// DuplicateEntry; any other failure throws with this message.
        /// </summary>
        private async Task<bool> InsertSingleRecordAsync(IStructuredStorageClientFacade client, ISSContext context, IFavoriteModule module, IRalrovoIdentity identity, FavoriteRecord record, CancellationToken cancellationToken, Core.Logging.LogScope logScope)
        {
            // A HashSet keeps a record key named user_domain or user_name from listing that column
            // twice. The row loop skips those names, so the identity values are always the ones
            // written.
            var columns = new HashSet<string>() { "user_domain", "user_name" };
            foreach (var entry in record)
            {
                columns.Add(entry.Key);
            }

            var inserter = client.Tables[module.EntityType].InsertCreator(columns.ToArray());
            inserter.AddRow(r =>
            {
                r.Set("user_domain", identity.Domain);
                r.Set("user_name", identity.Name);
                foreach (var columnName in columns)
                {
                    if (columnName != "user_domain" && columnName != "user_name" && record.TryGetValue(columnName, out var oldValue))
                    {
                        r.Set(columnName, oldValue);
                    }
                }
            });
            var result = await inserter.InsertAsync(context);
            if (result.IsOK)
            {
                return true;
            }
            if (result.Result.StructuredStorageCode != StructuredStorageResultCode.DuplicateEntry)
            {
                result.ThrowIfNotOK("Failed to insert favorite item.");
            }
            return false;
        }

        /// <summary>
        /// Inserts all records in one call. The column list is the union of keys across all
        /// records, so a record that lacks a column gets no value set for it in its row. The result
        /// is passed through DataOrThrow with a failure message.
        /// </summary>
        private async Task<InsertResult> InsertMultipleRecordsAsync(IStructuredStorageClientFacade client, ISSContext context, IFavoriteModule module, IRalrovoIdentity identity, List<FavoriteRecord> records, CancellationToken cancellationToken, Core.Logging.LogScope logScope)
        {
            var columns = new HashSet<string>() { "user_domain", "user_name" };
            foreach (var record in records)
            {
                foreach (var entry in record)
                {
                    columns.Add(entry.Key);
                }
            }

            var inserter = client.Tables[module.EntityType].InsertCreator(columns.ToArray());
            foreach (var record in records)
            {
                // Each lambda captures its own loop record, since C# foreach variables are scoped
                // per iteration, so every row receives its own values.
                inserter.AddRow(r =>
                {
                    r.Set("user_domain", identity.Domain);
                    r.Set("user_name", identity.Name);
                    foreach (var columnName in columns)
                    {
                        if (columnName != "user_domain" && columnName != "user_name" && record.TryGetValue(columnName, out var oldValue))
                        {
                            r.Set(columnName, oldValue);
                        }
                    }
                });
            }
            return (await inserter.InsertAsync(context)).DataOrThrow("Failed to insert favorite projects.");
        }
    }
}
