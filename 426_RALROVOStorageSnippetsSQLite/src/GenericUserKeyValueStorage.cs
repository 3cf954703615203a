/*
 * Stores string key/value pairs per user in a SQLite file named generic.db inside a given
 * directory. The constructor makes sure the directory exists and builds the connection string. It
 * then creates the userkvp table and its unique (user, key) index if the table is missing. Reads
 * return the pairs for one user that match any of several keys, or else any of several values.
 * Writes go through an array of pairs: a null value deletes the pair, and any other value updates
 * the row or inserts it when no row was updated. Each public call opens and disposes its own
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using RALROVO.Core.Persistence.Remote;

namespace RALROVO.Storage.Snippets.SQLite
{
    public class GenericUserKeyValueStorage
    {
        private const string SimpleKeyValueUserStorage = "userkvp";

        private const string CreateSimpleKeyValueUserStorageQuery =
            "CREATE TABLE [userkvp] ([id] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT, [user] TEXT  NOT NULL,[key] TEXT  NOT NULL,[value] TEXT  NOT NULL, [ts] DATETIME NOT NULL)";

        /// <summary>
        /// The unique index allows one row per user and key, so the update in SetUserData changes
        /// at most one row.
        /// </summary>
        private const string CreateSimpleKeyValueUserStorageIndexQuery =
            "CREATE UNIQUE INDEX [userkvp_index] ON [userkvp]([user] ASC,[key] ASC)";

        private const string UpdateTableUserKvpQuery =
            "UPDATE [userkvp] SET [value]=@value, [ts]=@ts WHERE [user]=@user AND [key]=@key";

        private const string InsertIntoTableUserKvpQuery =
            "INSERT INTO [userkvp] ([user], [key], [value], [ts]) VALUES (@user, @key, @value, @ts)";

        private const string DeleteFromTableUserKvpQuery = "DELETE FROM [userkvp] WHERE [user] = @user AND [key] = @key";

        string m_ConnectionString;

        public GenericUserKeyValueStorage(string path)
        {
            // A trailing separator makes GetDirectoryName return the directory itself rather than
            // its parent. For example, "data/store" becomes "data/store/", which yields
            // "data/store/generic.db".
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                path += Path.DirectorySeparatorChar;
            }

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar + "generic.db";
            // DateTimeKind=Utc marks DateTime values read from the database as UTC, which matches
            // the DateTime.UtcNow written to ts.
            m_ConnectionString = "DateTimeKind=Utc;Data Source=" + path;
            InitializeDb();
        }

        private void InitializeDb()
        {
            using (var connection = new SQLiteConnection(m_ConnectionString))
            {
                connection.Open();

                CreateTableIfDoesNotExist(connection, SimpleKeyValueUserStorage, CreateSimpleKeyValueUserStorageQuery,
                    CreateSimpleKeyValueUserStorageIndexQuery);
            }
        }

        private void CreateTableIfDoesNotExist(SQLiteConnection connection, string tableName, string createTableScript,
            string createIndexScript)
        {
            bool tableExists;
            // ExecuteScalar returns null when sqlite_master has no table with this name.
            using (var cmd = new SQLiteCommand(
                "SELECT name FROM sqlite_master WHERE type='table' AND name=@name", connection))
            {
                cmd.Parameters.AddWithValue("@name", tableName);
                var v = cmd.ExecuteScalar();
                tableExists = (v != null && tableName.Equals(
                                   v));
            }

            if (tableExists == false)
            {
                using (var cmd = new SQLiteCommand(createTableScript, connection))
                {
                    cmd.ExecuteNonQuery();
                }

                // The index is created only together with the table, in the same branch.
                CreateIndex(connection, createIndexScript);
            }
        }

        private void CreateIndex(SQLiteConnection connection, string createIndexScript)
        {
            if (!string.IsNullOrEmpty(createIndexScript))
            {
                using (var createStorageCmd = new SQLiteCommand(createIndexScript, connection))
                {
                    createStorageCmd.ExecuteNonQuery();
                }
            }
        }

        private SQLiteCommand CreateCommandForGetByKeysOrValues(Guid userId, string field, string[] fieldValues)
        {
            var cmd = new SQLiteCommand();
            var sbText = new StringBuilder("SELECT [key], [value] FROM [userkvp] WHERE [user] = @user AND (");
            // The user id is stored in XmlConvert's Guid text form, which SetUserData also uses,
            // so the stored text and the lookup text are the same.
            cmd.Parameters.AddWithValue("@user", XmlConvert.ToString(userId));

            for (var i = 0; i < fieldValues.Length; i++)
            {
                if (string.IsNullOrEmpty(fieldValues[i]))
                    throw new ArgumentNullException("fieldValue");
                if (i > 0) sbText.Append(" OR ");
                var param = string.Format(System.Globalization.CultureInfo.InvariantCulture, "@fv{0}", i);
                sbText.AppendFormat("[{0}]=", field);
                sbText.Append(param);
                cmd.Parameters.AddWithValue(param, fieldValues[i]);
            }

            sbText.Append(")");
            cmd.CommandText = sbText.ToString();
            return cmd;
        }

        protected static RALROVO.Core.License.AutoLicenceCheck m_LicenceCheck =
            new RALROVO.Core.License.AutoLicenceCheck();

        public async Task<IEnumerable<SimpleKeyValuePair>> GetUserData(Guid userId, string[] keys, string[] values)
        {
            var result = new List<SimpleKeyValuePair>();
            SQLiteCommand cmd = null;
            // Keys take precedence, and values are used only when no keys are given. If both are
            // null or empty, an empty list is returned without opening the database.
            if (keys != null && keys.Length > 0)
            {
                cmd = CreateCommandForGetByKeysOrValues(userId, "key", keys);
            }
            else if (values != null && values.Length > 0)
            {
                cmd = CreateCommandForGetByKeysOrValues(userId, "value", values);
            }

            if (cmd != null)
            {
                using (var conn = new SQLiteConnection(m_ConnectionString))
                {
                    cmd.Connection = conn;
                    await conn.OpenAsync();
                    var reader = await cmd.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        result.Add(new SimpleKeyValuePair(reader.GetString(0), reader.GetString(1)));
                    }
                }
            }

            return result;
        }

        public async Task SetUserData(Guid userId, SimpleKeyValuePair[] data)
        {
            using (var conn = new SQLiteConnection(m_ConnectionString))
            {
                await conn.OpenAsync();

                // No transaction wraps the loop, so a null key further on throws after the earlier
                // pairs have already been written.
                foreach (var kvp in data)
                {
                    if (kvp.Key == null)
                    {
                        throw new ArgumentNullException("key");
                    }

                    // The command starts as the delete query. Its @user and @key parameters are
                    // then reused by the update and insert below.
                    using (var cmd = new SQLiteCommand(DeleteFromTableUserKvpQuery, conn))
                    {
                        cmd.Parameters.AddWithValue("@user", XmlConvert.ToString(userId));
                        cmd.Parameters.AddWithValue("@key", kvp.Key);

                        // A null value removes the user's key instead of storing it.
                        if (kvp.Value == null)
                        {
                            cmd.CommandText = DeleteFromTableUserKvpQuery;
                            await cmd.ExecuteNonQueryAsync();
                            continue;
                        }

                        cmd.CommandText = UpdateTableUserKvpQuery;
                        cmd.Parameters.AddWithValue("@value", kvp.Value);
                        cmd.Parameters.AddWithValue("@ts", DateTime.UtcNow);

                        // The update runs first. Zero affected rows means no row exists for this
                        // user and key, so the insert runs with the same four parameters.
                        var numberOfAffectedRows = await cmd.ExecuteNonQueryAsync();

                        if (numberOfAffectedRows == 0)
                        {
                            cmd.CommandText = InsertIntoTableUserKvpQuery;
                            await cmd.ExecuteNonQueryAsync();
                        }
                    }
                }
            }
        }
    }
}
