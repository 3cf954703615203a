/*
 * Saves and loads the server's users, permissions and variables. Each kind has a record writer and
 * reader, which CollectionFile hands to PersistenceHelpers along with the file stream. Save writes
 * the whole collection and then finalizes the file. Load checks the file first and then has the
 * reader build each object and add it to the collection it was given. Records carry no field tags,
 * so each writer and its reader must keep exactly the same field order. CollectionFile also holds
 * two shared encodings: key arrays as a count followed by entries, and optional longs as a flag
 * followed by a value.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RALROVO.Db.Server.Infrastructure.Variables;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Infrastructure.FileBackend
{
    // The users, permissions and variables files FileInfrastructureDataPersistence keeps: each a
    // collection saved by PersistenceHelpers in a preallocated file, checksummed and copied to ".bak",
    // the way PermanentFileSet saves its catalogue.

    internal static class CollectionFile
    {
        /// <summary>
        /// Both the starting size and each growth step are 1024 * 1024 = 1,048,576 bytes.
        /// </summary>
        internal const long PreallocatedFileSize = 1024 * 1024;
        internal const long PreallocatedFileGrowth = 1024 * 1024;

        internal static void Save<V>(IEnumerable<V> items, SaveObjectDelegate<V> saver, string basePath, string baseFileName)
        {
            // Opened with the third argument true, where Load passes false.
            using (var stream = new PreallocatedFileSet(basePath, baseFileName, true, PreallocatedFileSize, PreallocatedFileGrowth))
            {
                // None of the deserializers in this file reads the version byte it is handed back.
                PersistenceHelpers.SaveCollection(items, saver, stream, 0x00, baseFileName, RalrovoDbTraceSource.Engine);
                // The header records the end reached by the records (the stream's current
                // position) and the space reserved after it, so this must follow the writes.
                PersistenceHelpers.UpdateHeader(stream, stream.Position, stream.PreallocatedSpace);
                // The data is flushed before it is read back, so the checksum check sees what was
                // written.
                stream.Flush(true);
                PersistenceHelpers.VerifyChecksumAndReadAllHeaders(stream);
                // The backup copy is made last, from the file just verified.
                PersistenceHelpers.CreateBackupCopyAndVerifyChecksums(stream);
            }
        }

        internal static void Load<T>(CreateObjectAndAddToCollectionDelegate<T> loader, T collection, string basePath, string fileName)
        {
            using (var stream = new PreallocatedFileSet(basePath, fileName, false, PreallocatedFileSize, PreallocatedFileGrowth))
            {
                PersistenceHelpers.VerifyChecksumAndReadAllHeaders(stream);
                // Verification reads the headers and moves the position, so the stream is rewound
                // before the records are read.
                stream.Position = 0;
                // A backup name is loaded under its primary name: for data.bak the last four
                // characters are cut and data is passed.
                PersistenceHelpers.LoadCollection(loader, collection, stream, 0x00, fileName.EndsWith(".bak") ? fileName.Substring(0, fileName.Length - 4) : fileName, RalrovoDbTraceSource.Engine);
            }
        }

        internal static void WriteKeys(Stream stream, KeyValuePair[] keys)
        {
            // A null array is written as count 0 and read back by ReadKeys as an empty array, so
            // null and empty are not told apart.
            PersistenceHelpers.WriteInt32ToStream(stream, keys?.Length ?? 0);
            if (keys == null) return;
            // Each entry is the IsId flag, then the key, then the value; ReadKeys reads them in
            // this order.
            foreach (var k in keys)
            {
                PersistenceHelpers.WriteBooleanToStream(stream, k.IsId);
                PersistenceHelpers.WriteStringToStream(stream, k.Key);
                PersistenceHelpers.WriteStringToStream(stream, k.Value);
            }
        }

        internal static KeyValuePair[] ReadKeys(Stream stream)
        {
            // The array is sized by the stored count; a negative count makes the array creation
            // throw OverflowException.
            var keys = new KeyValuePair[PersistenceHelpers.ReadInt32FromStream(stream)];
            for (int i = 0; i < keys.Length; i++)
            {
                bool isId = PersistenceHelpers.ReadBooleanFromStream(stream);
                // C# evaluates arguments left to right, so the first string read becomes the key
                // and the second the value, matching WriteKeys.
                keys[i] = new KeyValuePair(isId, PersistenceHelpers.ReadStringFromStream(stream), PersistenceHelpers.ReadStringFromStream(stream));
            }
            return keys;
        }

        /// <summary>
        /// The value field is always written, with 0 for null, so every optional long takes a flag
        /// plus eight bytes. For example, null writes false,0 and 5 writes true,5.
        /// </summary>
        internal static void WriteNullableInt64(Stream stream, long? value)
        {
            PersistenceHelpers.WriteBooleanToStream(stream, value.HasValue);
            PersistenceHelpers.WriteInt64ToStream(stream, value ?? 0);
        }

        internal static long? ReadNullableInt64(Stream stream)
        {
            bool has = PersistenceHelpers.ReadBooleanFromStream(stream);
            // The value is read even when the flag is false, to consume the placeholder and keep
            // the stream aligned with the next field.
            long value = PersistenceHelpers.ReadInt64FromStream(stream);
            return has ? value : (long?)null;
        }
    }

    /// <summary>Record: id, name, password transform, password bytes.</summary>
    internal static class UserPersistence
    {
        internal static void SaveUsers(IEnumerable<User> users, string basePath, string baseFileName) =>
            CollectionFile.Save(users, SerializeUser, basePath, baseFileName);

        internal static UserCollection LoadUsers(string basePath, string fileName)
        {
            var users = new UserCollection();
            CollectionFile.Load<UserCollection>(DeserializeUser, users, basePath, fileName);
            return users;
        }

        /// <summary>
        /// Field order is Guid id, name, one byte of transform, then the password bytes. The
        /// transform enum is cut to a byte, so only values that fit a byte come back unchanged.
        /// </summary>
        static void SerializeUser(Stream stream, User user)
        {
            PersistenceHelpers.WriteGuidToStream(stream, user.Id);
            PersistenceHelpers.WriteStringToStream(stream, user.Name);
            stream.WriteByte((byte)user.PasswordTransform);
            PersistenceHelpers.WriteByteArrayToStream(stream, user.Password);
        }

        static bool DeserializeUser(Stream stream, byte version, UserCollection users)
        {
            // Object initializer assignments run in written order, so the id, name and transform
            // are read in the order SerializeUser wrote them, before the password.
            var user = new User
            {
                Id = PersistenceHelpers.ReadGuidFromStream(stream),
                Name = PersistenceHelpers.ReadStringFromStream(stream),
                PasswordTransform = (PasswordTransform)stream.ReadByte(),
            };
            user.Password = PersistenceHelpers.ReadByteArrayFromStream(stream);
            users.Add(user);
            return true;
        }
    }

    /// <summary>Record: id, user, rule, data owner, key conditions, quota, min. save interval, expiration.</summary>
    internal static class PermissionPersistence
    {
        internal static void SavePermissions(IEnumerable<Permission> permissions, string basePath, string baseFileName) =>
            CollectionFile.Save(permissions, SerializePermission, basePath, baseFileName);

        internal static PermissionCollection LoadPermissions(string basePath, string fileName)
        {
            var permissions = new PermissionCollection();
            CollectionFile.Load<PermissionCollection>(DeserializePermission, permissions, basePath, fileName);
            return permissions;
        }

        /// <summary>
        /// Fields are written in the order DeserializePermission reads them: id, user, rule as
        /// Int32, owner flag and string, key sets, quota, interval ticks, expiration ticks.
        /// </summary>
        static void SerializePermission(Stream stream, Permission p)
        {
            PersistenceHelpers.WriteGuidToStream(stream, p.Id);
            PersistenceHelpers.WriteStringToStream(stream, p.User);
            PersistenceHelpers.WriteInt32ToStream(stream, (int)p.Rule);
            // The flag lets the reader restore a null owner, whatever string comes back for it.
            PersistenceHelpers.WriteBooleanToStream(stream, p.DataOwner != null);
            PersistenceHelpers.WriteStringToStream(stream, p.DataOwner);
            // A count of -1 marks a null key list, apart from 0 for an empty one. A list of two
            // sets writes 2 followed by two WriteKeys blocks.
            PersistenceHelpers.WriteInt32ToStream(stream, p.Keys == null ? -1 : p.Keys.Count);
            if (p.Keys != null)
                foreach (var keys in p.Keys)
                    CollectionFile.WriteKeys(stream, keys);
            CollectionFile.WriteNullableInt64(stream, p.Quota);
            // TimeSpan and DateTime are kept as their Ticks, and a null value goes through
            // WriteNullableInt64 as a false flag.
            CollectionFile.WriteNullableInt64(stream, p.MinSaveInterval?.Ticks);
            CollectionFile.WriteNullableInt64(stream, p.UtcExpiration?.Ticks);
        }

        static bool DeserializePermission(Stream stream, byte version, PermissionCollection permissions)
        {
            var p = new Permission
            {
                Id = PersistenceHelpers.ReadGuidFromStream(stream),
                User = PersistenceHelpers.ReadStringFromStream(stream),
                Rule = (RuleType)PersistenceHelpers.ReadInt32FromStream(stream),
            };
            // The owner string is read even when the flag is false, to stay aligned with the next
            // field.
            bool hasOwner = PersistenceHelpers.ReadBooleanFromStream(stream);
            string owner = PersistenceHelpers.ReadStringFromStream(stream);
            p.DataOwner = hasOwner ? owner : null;
            int keySets = PersistenceHelpers.ReadInt32FromStream(stream);
            // For a count of -1 the reader reads no key sets and does not assign Keys.
            if (keySets >= 0)
            {
                p.Keys = new List<KeyValuePair[]>(keySets);
                for (int i = 0; i < keySets; i++)
                    p.Keys.Add(CollectionFile.ReadKeys(stream));
            }
            // Quota was widened to a long when written and is narrowed back to int? here.
            p.Quota = (int?)CollectionFile.ReadNullableInt64(stream);
            var interval = CollectionFile.ReadNullableInt64(stream);
            p.MinSaveInterval = interval.HasValue ? TimeSpan.FromTicks(interval.Value) : (TimeSpan?)null;
            var expiration = CollectionFile.ReadNullableInt64(stream);
            // Ticks carry no DateTimeKind, so the expiration always comes back marked Utc.
            p.UtcExpiration = expiration.HasValue ? new DateTime(expiration.Value, DateTimeKind.Utc) : (DateTime?)null;
            permissions.Add(p);
            return true;
        }
    }

    /// <summary>Record: id, owning user, keys.</summary>
    internal static class VariablePersistence
    {
        internal static void SaveVariables(IEnumerable<Variable> variables, string basePath, string baseFileName) =>
            CollectionFile.Save(variables, SerializeVariable, basePath, baseFileName);

        /// <summary><paramref name="shouldSave"/> tells whether the loaded collection differs from the file (never, here).</summary>
        internal static VariableCollection LoadVariables(string basePath, string fileName, out bool shouldSave)
        {
            shouldSave = false;
            var variables = new VariableCollection();
            CollectionFile.Load<VariableCollection>(DeserializeVariable, variables, basePath, fileName);
            return variables;
        }

        /// <summary>
        /// Record order is the Id's string value, the owning user's Guid, then the key array.
        /// </summary>
        static void SerializeVariable(Stream stream, Variable v)
        {
            PersistenceHelpers.WriteStringToStream(stream, v.Id.Value);
            PersistenceHelpers.WriteGuidToStream(stream, v.UserId);
            CollectionFile.WriteKeys(stream, v.Keys);
        }

        static bool DeserializeVariable(Stream stream, byte version, VariableCollection variables)
        {
            // Reads back in SerializeVariable's order. The Id is rebuilt from its string, and a
            // null key array saved earlier comes back empty.
            var v = new Variable { Id = new VariableId(PersistenceHelpers.ReadStringFromStream(stream)) };
            v.UserId = PersistenceHelpers.ReadGuidFromStream(stream);
            v.Keys = CollectionFile.ReadKeys(stream);
            variables.Add(v);
            return true;
        }
    }
}
