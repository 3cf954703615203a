using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Modules.UserData.Shared
{
    /// <summary>
    /// Being a Tuple gives value equality and hashing, so equal domain and name pairs find the same
    /// dictionary entry.
    /// </summary>
    internal class UserData_User
        : Tuple<string, string>
    {
        public string Domain => this.Item1;
        public string UserName => this.Item2;

        public UserData_User(string domain, string username)
            : base(domain, username)
        {
        }
    }

    internal class UserData_Data
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        public UserData_Data()
        {
            this.DataToSet = new Dictionary<string, string>();
            this.DataToUnset = new HashSet<string>();
        }

        /// <summary>
        /// Data to be storeds.
        /// </summary>
        public Dictionary<string, string> DataToSet;

        /// <summary>
        /// Data to be removed from storage.
        /// </summary>
        public HashSet<string> DataToUnset;

        /// <summary>
        /// Check pending changes in this data object.
        /// </summary>
        public bool PendingChanges => DataToSet?.Any() == true || DataToUnset?.Any() == true;

        /// <summary>
        /// Store data value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Set(string key, string value)
        {
            // The last action on a key wins: a set cancels a pending unset of the same key.
            DataToSet[key] = value;
            DataToUnset.Remove(key);
        }

        public void Unset(string key)
        {
            // An unset cancels a pending set of the same key.
            DataToUnset.Add(key);
            DataToSet.Remove(key);
        }
    }

    /// <summary>
    /// Buffer to hold all changes for later sending to storage.
    /// </summary>
    internal class UserDataWriteCache
    {
        public readonly Dictionary<UserData_User, UserData_Data> Data;

        /// <summary>
        /// The constructor.
        /// </summary>
        public UserDataWriteCache()
        {
            this.Data = new Dictionary<UserData_User, UserData_Data>();
        }

        /// <summary>
        /// Clear cache.
        /// </summary>
        internal void Clear()
        {
            this.Data.Clear();
        }

        /// <summary>
        /// Set data for specific user.
        /// </summary>
        /// <param name="userKey"></param>
        /// <param name="data"></param>
        public void Set(UserData_User userKey, Dictionary<string, string> data)
        {
            // A null dictionary gets past this check and throws in the loop below.
            if (data?.Count == 0)
            {
                return;
            }

            if (!this.Data.TryGetValue(userKey, out var userData))
            {
                userData = new UserData_Data();
                this.Data.Add(userKey, userData);
            }

            foreach (var entry in data)
            {
                userData.Set(entry.Key, entry.Value);
            }
        }

        public void Unset(UserData_User userKey, HashSet<string> data)
        {
            if (data?.Count == 0)
            {
                return;
            }

            if (!this.Data.TryGetValue(userKey, out var userData))
            {
                userData = new UserData_Data();
                this.Data.Add(userKey, userData);
            }

            foreach (var entry in data)
            {
                userData.Unset(entry);
            }
        }

        /// <summary>
        /// Merge data caches with stored data. Use it just after reading data from DB. (REQ-LOCKED ACCESS)
        /// </summary>
        /// <param name="userKey"></param>
        /// <param name="storedDataIO">In/Out parameter!</param>
        public void Merge(UserData_User userKey, Dictionary<string, string> storedDataIO)
        {
            // The pending sets are applied first and then the unsets; a key is never in both,
            // because Set and Unset each remove it from the other.
            if (this.Data.TryGetValue(userKey, out var data))
            {
                foreach (var entry in data.DataToSet)
                {
                    storedDataIO[entry.Key] = entry.Value;
                }

                foreach (var entry in data.DataToUnset)
                {
                    storedDataIO.Remove(entry);
                }
            }
        }

        public List<UserData_User> GetUsersWithAnyPendingChanges()
        {
            var result = new List<UserData_User>();

            foreach (var entry in this.Data)
            {
                if (entry.Value?.PendingChanges == true)
                {
                    result.Add(entry.Key);
                }
            }

            return result;
        }
    }
}
