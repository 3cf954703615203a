/*
 * Caches permission-check results and computed domain permission lists for each pair of user and
 * target domain, behind one reader/writer lock. The outer class builds a string key from the
 * user's owner domain, the user and the target domain, and passes each call to a nested per-key
 * store. Each nested store keeps a fingerprint of the permission list it was filled with: a hash
 * code plus a SHA-256 content hash. It drops everything it holds when a different list arrives.
 * Getters return null on a miss, so callers compute the value and then call the matching setter;
 * the RemoveCache overloads drop entries by exact key, key prefix or key suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Shared.Permissions
{
    internal class PermissionManagerCache
    {
        /// <summary>
        /// Maps the user/target key to a store of boolean check results; it is read or written only
        /// while m_AllDataLock is held.
        /// </summary>
        private Dictionary<string, UserCacheData> m_UserCheckPermissionResultsForDomain;
        /// <summary>
        /// Uses the same keys as the map above but holds permission-list stores; the two maps are
        /// filled separately, so a key can exist in one and not the other.
        /// </summary>
        private Dictionary<string, UserDomainPermissoinsCacheData> m_UserDomainPermissoinsCacheData;
        /// <summary>
        /// One lock guards both dictionaries, so a write to either map blocks all readers of both.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim m_AllDataLock;

        public PermissionManagerCache()
        {
            m_UserCheckPermissionResultsForDomain = new Dictionary<string, UserCacheData>();
            m_UserDomainPermissoinsCacheData = new Dictionary<string, UserDomainPermissoinsCacheData>();
            m_AllDataLock = new System.Threading.ReaderWriterLockSlim();
        }

        /// <summary>
        /// Returns the cached result, or null when there is no store for this user and the object's
        /// owner domain, or when that store misses. The key is built before taking the lock because
        /// it only reads the arguments.
        /// </summary>
        public bool? GetCheckPermissionResultIfExists<T, TEnumKey>(UserInfoBase userInfo, IEnumerable<PermissionInfo> permissions,
                                               T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context)
            where T : IKVData<TEnumKey>
            where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            var cacheLine = this.ComputeCacheKeyOrLeftOrRightPart(userInfo, objToCheck.OwnerContext_Domain);
            m_AllDataLock.EnterReadLock();
            try
            {
                if (m_UserCheckPermissionResultsForDomain.ContainsKey(cacheLine))
                {
                    return m_UserCheckPermissionResultsForDomain[cacheLine].GetCheckPermissionResultIfExists(permissions, objToCheck, key, type, context);
                }
            }
            finally
            {
                m_AllDataLock.ExitReadLock();
            }
            return null;
        }

        /// <summary>
        /// Returns the cached list instance itself, not a copy; that instance can be stored under
        /// several keys, so a caller that changes it changes every entry that shares it.
        /// </summary>
        public List<PermissionInfo> GetDomainPermissionstIfExists_OnlyForRead<T, TEnumKey>(UserInfoBase userInfo, IEnumerable<PermissionInfo> permissions,
                                               T objToCheck, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context)
            where T : IKVData<TEnumKey>
            where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            var cacheLine = this.ComputeCacheKeyOrLeftOrRightPart(userInfo, objToCheck.OwnerContext_Domain);
            m_AllDataLock.EnterReadLock();
            try
            {
                if (m_UserDomainPermissoinsCacheData.ContainsKey(cacheLine))
                {
                    return m_UserDomainPermissoinsCacheData[cacheLine].GetDomainPermissionstIfExists<T, TEnumKey>(permissions, objToCheck, type, context);
                }
            }
            finally
            {
                m_AllDataLock.ExitReadLock();
            }
            return null;
        }

        /// <summary>
        /// The nested store is created on first use under the write lock, so two callers cannot
        /// both add it; storing a result may also clear that store's other results if the
        /// permission list differs.
        /// </summary>
        public void SetCheckPermissionResult<T, TEnumKey>(UserInfoBase userInfo, IEnumerable<PermissionInfo> permissions,
                                                    T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context, bool checkPermissionResult)
            where T : IKVData<TEnumKey>
            where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            var cacheLine = this.ComputeCacheKeyOrLeftOrRightPart(userInfo, objToCheck.OwnerContext_Domain);
            m_AllDataLock.EnterWriteLock();
            try
            {
                if (!m_UserCheckPermissionResultsForDomain.ContainsKey(cacheLine))
                {
                    m_UserCheckPermissionResultsForDomain.Add(cacheLine, new UserCacheData(userInfo));
                }
                m_UserCheckPermissionResultsForDomain[cacheLine].SetCheckPermissionResult(permissions, objToCheck, key, type, context, checkPermissionResult);
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Mirrors SetCheckPermissionResult for the list map: creates the per-key store if needed
        /// under the write lock, then stores the computed list.
        /// </summary>
        public void SetDomainPermission<T, TEnumKey>(UserInfoBase userInfo, IEnumerable<PermissionInfo> baseListOfPermissions,
                                                     T objToCheck, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context, IEnumerable<PermissionInfo> resultDomainPermissions)
            where T : IKVData<TEnumKey>
            where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            var cacheLine = this.ComputeCacheKeyOrLeftOrRightPart(userInfo, objToCheck.OwnerContext_Domain);
            m_AllDataLock.EnterWriteLock();
            try
            {
                if (!m_UserDomainPermissoinsCacheData.ContainsKey(cacheLine))
                {
                    m_UserDomainPermissoinsCacheData.Add(cacheLine, new UserDomainPermissoinsCacheData(userInfo));
                }
                m_UserDomainPermissoinsCacheData[cacheLine].SetDomainPermission<T, TEnumKey>(baseListOfPermissions, objToCheck, type, context, resultDomainPermissions);
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes both kinds of entry for exactly one user/target pair; removing a key that is
        /// absent does nothing.
        /// </summary>
        public void RemoveCache(UserInfoBase userInfo, Guid targetDomain)
        {
            var cacheLine = this.ComputeCacheKeyOrLeftOrRightPart(userInfo, targetDomain);
            m_AllDataLock.EnterWriteLock();
            try
            {
                m_UserCheckPermissionResultsForDomain.Remove(cacheLine);
                m_UserDomainPermissoinsCacheData.Remove(cacheLine);
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        public void RemoveCache(UserInfoBase userInfo)
        {
            // With no target, the key builder returns "domain_user_", which is a prefix of every
            // key built for this user with any target.
            var cacheKey_LeftPart = this.ComputeCacheKeyOrLeftOrRightPart(userInfo, null);
            m_AllDataLock.EnterWriteLock();
            try
            {
                // Keys are copied to an array before removal because a Dictionary cannot be
                // changed while its key collection is being enumerated.
                var toRemoveKeys1 = m_UserCheckPermissionResultsForDomain.Keys.Where(x => x.StartsWith(cacheKey_LeftPart)).ToArray();
                foreach (var key in toRemoveKeys1)
                {
                    m_UserCheckPermissionResultsForDomain.Remove(key);
                }
                var toRemoveKeys2 = m_UserDomainPermissoinsCacheData.Keys.Where(x => x.StartsWith(cacheKey_LeftPart)).ToArray();
                foreach (var key in toRemoveKeys2)
                {
                    m_UserDomainPermissoinsCacheData.Remove(key);
                }
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        public void RemoveCache(Guid targetDomain)
        {
            // Builds the suffix with no user, so the separator is the fixed literal instead of
            // "_", and removes every key that ends with that string.
            var cacheKey_RightPart = this.ComputeCacheKeyOrLeftOrRightPart(null, targetDomain);
            m_AllDataLock.EnterWriteLock();
            try
            {
                var toRemoveKeys1 = m_UserCheckPermissionResultsForDomain.Keys.Where(x => x.EndsWith(cacheKey_RightPart)).ToArray();
                foreach (var key in toRemoveKeys1)
                {
                    m_UserCheckPermissionResultsForDomain.Remove(key);
                }
                var toRemoveKeys2 = m_UserDomainPermissoinsCacheData.Keys.Where(x => x.EndsWith(cacheKey_RightPart)).ToArray();
                foreach (var key in toRemoveKeys2)
                {
                    m_UserDomainPermissoinsCacheData.Remove(key);
                }
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Produces "{userDomain}{sep}{userUser}{sep}{target}", where sep is "_" when a user is
        /// given and a fixed literal otherwise; a missing user or target part becomes an empty
        /// string. For example, user parts D and U with target T give "D_U_T", and the same user
        /// with no target gives "D_U_".
        /// </summary>
        private string ComputeCacheKeyOrLeftOrRightPart(UserInfoBase user, Guid? targetDomain)
        {
            return string.Format("{1}{0}{2}{0}{3}",
                                 user == null ? "kulvocese" : "_",
                                 user?.OwnerContext_Domain.ToString() ?? "",
                                 user?.OwnerContext_User.ToString() ?? "",
                                 targetDomain.HasValue ? targetDomain.Value.ToString() : string.Empty);
        }

        /// <summary>
        /// Holds the boolean check results for one user/target key, valid only for the permission
        /// list last stored through SetCheckPermissionResult.
        /// </summary>
        private class UserCacheData
        {
            private Dictionary<string, bool> m_CheckPermissionsResult;
            private Guid m_User_OwnerContext_Domain;
            private Guid m_User_OwnerContext_User;
            /// <summary>
            /// Together with the next field this fingerprints the last permission list; it starts
            /// at 0 and null until the first store.
            /// </summary>
            private int m_UserPermissions_LastReferenceHashCode;
            private string m_UserPermissions_LastPermissionsHash;

            public UserCacheData(UserInfoBase userInfo)
            {
                m_CheckPermissionsResult = new Dictionary<string, bool>();
                m_User_OwnerContext_Domain = userInfo.OwnerContext_Domain;
                m_User_OwnerContext_User = userInfo.OwnerContext_User;
            }

            public bool? GetCheckPermissionResultIfExists<T, TEnumKey>(IEnumerable<PermissionInfo> permissions,
                                                      T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context)
                 where T : IKVData<TEnumKey>
                 where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                // && short-circuits, so the permission list is hashed only when a result exists
                // for this key; a hit also needs the list to match the stored fingerprint.
                var cacheKey = this.ComputeCacheKey(objToCheck, key, type, context);
                string computedHash;
                if (m_CheckPermissionsResult.ContainsKey(cacheKey) && this.CheckListOfPermissions(permissions, out computedHash))
                {
                    return m_CheckPermissionsResult[cacheKey];
                }
                return null;
            }

            public void SetCheckPermissionResult<T, TEnumKey>(IEnumerable<PermissionInfo> permissions,
                                                        T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context, bool checkPermissionResult)
                 where T : IKVData<TEnumKey>
                 where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                var cacheKey = this.ComputeCacheKey(objToCheck, key, type, context);
                string computedHash;
                // A different permission list makes the older results invalid, so they are all
                // discarded and the new fingerprint is kept. computedHash is set here because the
                // mismatch path always computes it.
                if (!this.CheckListOfPermissions(permissions, out computedHash))
                {
                    m_CheckPermissionsResult.Clear();
                    m_UserPermissions_LastReferenceHashCode = permissions.GetHashCode();
                    m_UserPermissions_LastPermissionsHash = computedHash;
                }
                // The indexer adds the entry or overwrites an earlier result for the same key.
                m_CheckPermissionsResult[cacheKey] = checkPermissionResult;
            }

            private string ComputeCacheKey<T, TEnumKey>(T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context)
                 where T : IKVData<TEnumKey>
                 where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                // Key segments are the object's runtime type name, key, type, context, and whether
                // the object's owner domain and owner user equal this store's user; a null context
                // gives an empty segment, as in "X_k_t__True_False".
                return string.Format("{0}_{1}_{2}_{3}_{4}_{5}",
                                     objToCheck.GetType().Name, key, type, context,
                                     this.m_User_OwnerContext_Domain == objToCheck.OwnerContext_Domain,
                                     this.m_User_OwnerContext_User == objToCheck.OwnerContext_User);
            }

            /// <summary>
            /// Returns true when the list matches the stored fingerprint. The hash-code check is
            /// the quick path; otherwise the SHA-256 content hash decides, and it is handed back so
            /// a caller can store it.
            /// </summary>
            private bool CheckListOfPermissions(IEnumerable<PermissionInfo> baseListOfPermissions,
                                                out string computedHash)
            {
                computedHash = null;
                //object reference same
                if (baseListOfPermissions.GetHashCode() == m_UserPermissions_LastReferenceHashCode)
                {
                    return true;
                }
                computedHash = ComputeUserPermissionsHash(baseListOfPermissions);
                if (computedHash == m_UserPermissions_LastPermissionsHash)
                {
                    // A different instance with equal content is remembered, so the next call with
                    // this instance takes the quick path.
                    m_UserPermissions_LastReferenceHashCode = baseListOfPermissions.GetHashCode();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Holds computed permission lists for one user/target key, keyed by object kind, type,
        /// context and owner domain, and valid only for the base permission list last stored.
        /// </summary>
        private class UserDomainPermissoinsCacheData
        {
            private int m_UserPermissions_LastReferenceHashCode;
            private string m_UserPermissions_LastPermissionsHash;
            private Guid m_User_OwnerContext_Domain;
            private Guid m_User_OwnerContext_User;

            /// <summary>
            /// Each value pairs a cached list with that list's content hash, which
            /// SetDomainPermission uses to find equal lists already held.
            /// </summary>
            private Dictionary<string, Tuple<List<PermissionInfo>, string>> m_PermissionsForDomain;

            public UserDomainPermissoinsCacheData(UserInfoBase userInfo)
            {
                m_PermissionsForDomain = new Dictionary<string, Tuple<List<PermissionInfo>, string>>();
                m_User_OwnerContext_Domain = userInfo.OwnerContext_Domain;
                m_User_OwnerContext_User = userInfo.OwnerContext_User;
            }

            public List<PermissionInfo> GetDomainPermissionstIfExists<T, TEnumKey>(IEnumerable<PermissionInfo> baseListOfPermissions,
                                                        T objToCheck, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context)
                 where T : IKVData<TEnumKey>
                 where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                var cacheKey = this.ComputeCacheKey<T, TEnumKey>(objToCheck, type, context);
                string computedHash;
                // As in UserCacheData, the base list is hashed only when an entry exists, and a
                // hit needs the base list to match the stored fingerprint.
                if (m_PermissionsForDomain.ContainsKey(cacheKey) && this.CheckBaseListOfPermissions(baseListOfPermissions, out computedHash))
                {
                    return m_PermissionsForDomain[cacheKey].Item1;
                }
                return null;
            }

            public void SetDomainPermission<T, TEnumKey>(IEnumerable<PermissionInfo> baseListOfPermissions,
                                                         T objToCheck, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context, IEnumerable<PermissionInfo> resultDomainPermissions)
                 where T : IKVData<TEnumKey>
                 where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                var cacheKey = this.ComputeCacheKey<T, TEnumKey>(objToCheck, type, context);
                string computedHashBaseListOfPermissions;
                // A changed base list invalidates every cached result list, so the map is cleared
                // and the new fingerprint is kept before storing.
                if (!this.CheckBaseListOfPermissions(baseListOfPermissions, out computedHashBaseListOfPermissions))
                {
                    m_PermissionsForDomain.Clear();
                    m_UserPermissions_LastReferenceHashCode = baseListOfPermissions.GetHashCode();
                    m_UserPermissions_LastPermissionsHash = computedHashBaseListOfPermissions;
                }
                var resultDomainPermissionsHash = ComputeUserPermissionsHash(resultDomainPermissions);
                // If an equal list (same content hash) is already cached under another key, that
                // same instance is reused, so several keys can share one list.
                var existingListOfPermissions = m_PermissionsForDomain.Values.FirstOrDefault(x => x.Item2 == resultDomainPermissionsHash)?.Item1;
                if (existingListOfPermissions == null)
                {
                    // With no match, the stored list holds each item's Copy() result rather than
                    // the caller's items.
                    existingListOfPermissions = resultDomainPermissions.Select(x => x.Copy()).ToList();
                }
                m_PermissionsForDomain[cacheKey] = new Tuple<List<PermissionInfo>, string>(existingListOfPermissions, resultDomainPermissionsHash);
            }

            private string ComputeCacheKey<T, TEnumKey>(T objToCheck, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context)
                 where T : IKVData<TEnumKey>
                 where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                // Objects with an empty owner domain are keyed by their type name; any object with
                // a non-empty domain uses a shared literal, so all types in that domain share one
                // entry. The domain Guid is the last segment.
                return string.Format("{0}_{1}_{2}_{3}",
                                     objToCheck.OwnerContext_Domain == Guid.Empty ? objToCheck.GetType().Name : "_AllObjectsWithDomainCtx_",
                                     type, context, objToCheck.OwnerContext_Domain);
            }

            /// <summary>
            /// Same fingerprint check as UserCacheData.CheckListOfPermissions: quick hash-code path
            /// first, then the content hash, which updates the stored hash code when it matches.
            /// </summary>
            private bool CheckBaseListOfPermissions(IEnumerable<PermissionInfo> baseListOfPermissions,
                                                    out string computedHash)
            {
                computedHash = null;
                //object reference same
                if (baseListOfPermissions.GetHashCode() == m_UserPermissions_LastReferenceHashCode)
                {
                    return true;
                }
                computedHash = ComputeUserPermissionsHash(baseListOfPermissions);
                if (computedHash == m_UserPermissions_LastPermissionsHash)
                {
                    m_UserPermissions_LastReferenceHashCode = baseListOfPermissions.GetHashCode();
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// Null and empty lists both yield the fixed value "NoRights", so they count as the same
        /// permission set. Otherwise the result is the Base64 SHA-256 of the UTF-8 concatenation of
        /// each item's fields.
        /// </summary>
        private static string ComputeUserPermissionsHash(IEnumerable<PermissionInfo> userPermissions)
        {
            // Count() and the loop below each enumerate the sequence, so the input must give the
            // same items when enumerated twice.
            if (userPermissions == null || userPermissions.Count() == 0)
            {
                return "NoRights";
            }
            var sb = new StringBuilder();
            foreach (var permitem in userPermissions)
            {
                // The fields are joined with no separators and in list order, so the same items in
                // a different order give a different hash.
                sb.Append(permitem.Guid?.ToString() ?? string.Empty);
                sb.Append(permitem.Domain?.ToString() ?? string.Empty);
                sb.Append(permitem.OwnerContext_Domain.ToString());
                sb.Append(permitem.OwnerContext_User.ToString());
                sb.Append(permitem.State?.ToString() ?? string.Empty);
            }
            string hash = null;
            using (var sha256 = SHA256.Create())
            {
                hash = Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
            }
            return hash;
        }
    }



}
