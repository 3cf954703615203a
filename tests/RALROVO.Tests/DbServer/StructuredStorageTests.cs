using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.StructuredStorage.Client;
using RALROVO.StructuredStorage.Shared;
using Xunit;

namespace RALROVO.Tests.DbServer
{
    /// <summary>
    /// The structured-storage client 412 as the SCADA server's services call it (a facade over a schema, an
    /// operation, inserter/selector/deleter), on its all-in-one backend: a "file:" address runs the SQLite
    /// engine 254 (SqliteStorage) in process on a temp database file.
    /// </summary>
    public class StructuredStorageTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "ss-" + Guid.NewGuid().ToString("N"));

        public StructuredStorageTests()
        {
            Directory.CreateDirectory(m_Dir);
            var id = new StructuredStorageIdentification("central", new Uri(Path.Combine(m_Dir, "central.db")).AbsoluteUri);
            StructuredStorageClientFacade.RegisterStructureStorage(() => id, projectId => id);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_Dir, true); } catch (IOException) { }
        }

        static SSSchemaDef Schema(uint version, bool withNote) =>
            Schema("favorites", new Guid("5a1d7b0e-3f64-4c0a-9b1e-2f0b7c4d9e11"), version, withNote ? new[] { "note" } : new string[0]);

        static SSSchemaDef Schema(string name, Guid token, uint version, params string[] notes)
        {
            var table = new SSTableDef("Favorite")
                .AddColumnAutoIncrementedPK("id")
                .AddColumn("user_name", SSColumnType.ShortString, null, 64)
                .AddColumn("rank", SSColumnType.Int32)
                .AddColumn("created", SSColumnType.DateTime)
                .AddIndex(true, "user_name", "rank");
            foreach (var note in notes)
                table.AddColumn(note, SSColumnType.LongString);
            return new SSSchemaDef(name, token, version, table);
        }

        static IStructuredStorageClientFacade Facade(SSSchemaDef schema) =>
            StructuredStorageClientFacade.CreateInstance(schema, SSErrorHandling.HandledByClient, null, TimeSpan.FromSeconds(30), null, null);

        static async Task InsertAsync(IStructuredStorageClientFacade facade, string user)
        {
            var operation = (await facade.BeginOperationForCentralStorageAsync(null, new[] { "Favorite" })).DataOrThrow("Begin");
            try
            {
                var inserter = facade.Tables["Favorite"].InsertCreator("user_name", "rank", "created");
                inserter.AddRowAllValues(user, 1, new DateTime(2026, 1, 5, 0, 0, 0, DateTimeKind.Utc));
                (await inserter.InsertAsync(operation)).DataOrThrow("Insert");
            }
            finally
            {
                (await operation.EndOperation()).ThrowIfNotOK("End");
            }
        }

        static async Task<List<string>> ReadAsync(IStructuredStorageClientFacade facade, SSFilter filter)
        {
            var operation = (await facade.BeginOperationForCentralStorageAsync(new[] { "Favorite" })).DataOrThrow("Begin");
            var found = new List<string>();
            try
            {
                var reader = facade.Tables["Favorite"].SelectCreator().Projection("id", "user_name", "rank", "created")
                    .SetFilter(filter).SetSort(SSSort.New("rank", SSOrder.Descending)).GetReader(operation);
                while (await reader.ReadAsync())
                    foreach (var row in reader.Rows)
                        found.Add($"{row.GetString("user_name")}:{row.GetInt32("rank")}:{row.GetDateTime("created"):yyyy-MM-dd}");
                reader.ThrowIfNotOK("Select");
            }
            finally
            {
                (await operation.EndOperation()).ThrowIfNotOK("End");
            }
            return found;
        }

        [Fact]
        public async Task Rows_written_through_the_client_are_read_back_filtered_and_sorted_from_sqlite()
        {
            using (var facade = StructuredStorageClientFacade.CreateInstance(Schema(1, false), SSErrorHandling.HandledByClient, null, TimeSpan.FromSeconds(30), null, null))
            {
                var operation = (await facade.BeginOperationForCentralStorageAsync(null, new[] { "Favorite" })).DataOrThrow("Begin");
                try
                {
                    var inserter = facade.Tables["Favorite"].InsertCreator("user_name", "rank", "created");
                    inserter.AddRowAllValues("alice", 1, new DateTime(2026, 1, 5, 0, 0, 0, DateTimeKind.Utc));
                    inserter.AddRowAllValues("alice", 7, new DateTime(2026, 2, 6, 0, 0, 0, DateTimeKind.Utc));
                    inserter.AddRowAllValues("bob", 3, new DateTime(2026, 3, 7, 0, 0, 0, DateTimeKind.Utc));
                    var inserted = (await inserter.InsertAsync(operation)).DataOrThrow("Insert");
                    Assert.Equal(3, inserted.AutoincrementedRowCount);

                    // the unique index refuses the same user and rank again, as a result, not an exception
                    var again = facade.Tables["Favorite"].InsertCreator("user_name", "rank", "created");
                    again.AddRowAllValues("bob", 3, DateTime.UtcNow);
                    var refused = await again.InsertAsync(operation);
                    Assert.False(refused.IsOK);
                    Assert.Equal(StructuredStorageResultCode.DuplicateEntry, refused.Result.StructuredStorageCode);
                }
                finally
                {
                    (await operation.EndOperation()).ThrowIfNotOK("End");
                }
                Assert.Equal(new[] { "alice:7:2026-02-06", "alice:1:2026-01-05" }, await ReadAsync(facade, SSFilter.EQ("user_name", "alice")));
            }

            // a new client on the same file with a newer schema version (one more column) keeps the rows
            using (var facade = StructuredStorageClientFacade.CreateInstance(Schema(2, true), SSErrorHandling.HandledByClient, null, TimeSpan.FromSeconds(30), null, null))
            {
                Assert.Equal(new[] { "alice:7:2026-02-06", "bob:3:2026-03-07", "alice:1:2026-01-05" }, await ReadAsync(facade, null));
            }
        }

        // A multi-row insert gives the ids of its rows from the first one on; a sort whose orders are all
        // None reads the rows unsorted.
        [Fact]
        public async Task A_multi_row_insert_gives_its_rows_ids_and_a_sort_of_only_None_orders_reads()
        {
            using (var facade = Facade(Schema(1, false)))
            {
                var operation = (await facade.BeginOperationForCentralStorageAsync(null, new[] { "Favorite" })).DataOrThrow("Begin");
                try
                {
                    var inserter = facade.Tables["Favorite"].InsertCreator("user_name", "rank", "created");
                    inserter.AddRowAllValues("alice", 1, new DateTime(2026, 1, 5, 0, 0, 0, DateTimeKind.Utc));
                    inserter.AddRowAllValues("bob", 2, new DateTime(2026, 1, 5, 0, 0, 0, DateTimeKind.Utc));
                    inserter.AddRowAllValues("carol", 3, new DateTime(2026, 1, 5, 0, 0, 0, DateTimeKind.Utc));
                    var inserted = (await inserter.InsertAsync(operation)).DataOrThrow("Insert");
                    Assert.Equal(new long[] { 1, 2, 3 }, new[] { 0, 1, 2 }.Select(i => inserted.GetAutoincrementedRowValueAsInt64(i)));
                }
                finally
                {
                    (await operation.EndOperation()).ThrowIfNotOK("End");
                }

                operation = (await facade.BeginOperationForCentralStorageAsync(new[] { "Favorite" })).DataOrThrow("Begin");
                var found = new List<string>();
                try
                {
                    var reader = facade.Tables["Favorite"].SelectCreator().Projection("user_name")
                        .SetSort(SSSort.New("rank", SSOrder.None)).GetReader(operation);
                    while (await reader.ReadAsync())
                        foreach (var row in reader.Rows)
                            found.Add(row.GetString("user_name"));
                    reader.ThrowIfNotOK("Select");
                }
                finally
                {
                    (await operation.EndOperation()).ThrowIfNotOK("End");
                }
                Assert.Equal(new[] { "alice", "bob", "carol" }, found.OrderBy(n => n));
            }
        }

        [Fact]
        public async Task A_schema_upgrade_adding_two_columns_keeps_the_rows()
        {
            using (var facade = Facade(Schema(1, false)))
                await InsertAsync(facade, "alice");
            using (var facade = Facade(Schema("favorites", new Guid("5a1d7b0e-3f64-4c0a-9b1e-2f0b7c4d9e11"), 2, "note", "tag")))
                Assert.Equal(new[] { "alice:1:2026-01-05" }, await ReadAsync(facade, null));
        }

        [Fact]
        public async Task Two_schemas_with_the_same_table_keep_their_own_rows_in_one_storage()
        {
            var bookmarks = Schema("bookmarks", new Guid("0c8e2a51-7d3b-4f19-a6e4-93b1d5f07c22"), 1);
            using (var facade = Facade(Schema(1, false)))
                await InsertAsync(facade, "alice");
            using (var facade = Facade(bookmarks))
                await InsertAsync(facade, "bob");
            using (var facade = Facade(Schema(1, false)))
                Assert.Equal(new[] { "alice:1:2026-01-05" }, await ReadAsync(facade, null));
            using (var facade = Facade(bookmarks))
                Assert.Equal(new[] { "bob:1:2026-01-05" }, await ReadAsync(facade, null));
        }

        [Fact]
        public void Lock_ids_handed_out_on_several_threads_at_once_are_all_different()
        {
            var locks = new RALROVO.StructuredStorage.Engine.KeyLocks(null, null);
            var ids = new System.Collections.Concurrent.ConcurrentBag<string>();
            Parallel.For(0, 200000, i => ids.Add(locks.GenerateNextIdStr()));
            Assert.Equal(ids.Count, ids.Distinct().Count());
        }

        [Fact]
        public void Transaction_ids_handed_out_on_several_threads_at_once_are_all_different()
        {
            var transactions = new RALROVO.StructuredStorage.Engine.Transactions<System.Data.IDbTransaction>(null, null);
            var ids = new System.Collections.Concurrent.ConcurrentBag<string>();
            Parallel.For(0, 200000, i => ids.Add(transactions.GenerateNextIdStr()));
            Assert.Equal(ids.Count, ids.Distinct().Count());
        }
    }
}
