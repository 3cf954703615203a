/*
 * Caches permission decisions per user and target domain: boolean outcomes of single permission
 * checks, and lists of permissions resolved for a domain. Each public method builds an outer
 * string key from the user's owner context and the object's or given domain, then under one
 * ReaderWriterLockSlim hands off to a per-key UserCacheData or UserDomainPermissoinsCacheData
 * entry, creating it on first write. An entry's contents stay usable only while callers pass the
 * same permission list: it remembers the list's GetHashCode and a SHA-256 fingerprint of its
 * contents, and a write with a different list empties it. Gets return null on any miss, so callers
 * compute the value and then call the matching Set; the RemoveCache overloads drop entries by
 * user, by domain or by both.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RALROVO.Domain2.Shared.Permissions
{
    /// <summary>
    /// Nested entries have no locking of their own; every path into them passes through the outer
    /// methods, which hold m_AllDataLock.
    /// </summary>
    internal class PermissionManagerCache
    {
        /// <summary>
        /// Maps an outer key such as "A_B_C" (user domain, user, target domain) to that user's
        /// cached boolean check results for objects in domain C.
        /// </summary>
        private Dictionary<string, UserCacheData> m_UserCheckPermissionResultsForDomain;
        /// <summary>
        /// Uses the same outer keys as the check-result map; every RemoveCache overload removes
        /// from both maps with the same matching rule.
        /// </summary>
        private Dictionary<string, UserDomainPermissoinsCacheData> m_UserDomainPermissoinsCacheData;
        /// <summary>
        /// Guards both dictionaries and, through them, every nested entry.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim m_AllDataLock;

        public PermissionManagerCache()
        {
            m_UserCheckPermissionResultsForDomain = new Dictionary<string, UserCacheData>();
            m_UserDomainPermissoinsCacheData = new Dictionary<string, UserDomainPermissoinsCacheData>();
            m_AllDataLock = new System.Threading.ReaderWriterLockSlim();
        }

        public bool? GetCheckPermissionResultIfExists<T, TEnumKey>(UserInfoBase userInfo,
                                                                   IEnumerable<PermissionInfo> permissions,
                                                                   T objToCheck,
                                                                   TEnumKey key,
                                                                   PermissionDataKeys.PermissionTypes type,
                                                                   PermissionDataKeys.PermissionContext? context)

            where T : IKVData<TEnumKey>
            where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            // The target domain is the owner domain of the object being checked, not the user's
            // own domain, so one user gets a separate entry for each domain whose objects are
            // checked.
            string cacheKey = ComputeCacheKeyOrLeftOrRightPart(userInfo, objToCheck.OwnerContext_Domain);

            m_AllDataLock.EnterReadLock();

            try
            {
                if (m_UserCheckPermissionResultsForDomain.ContainsKey(cacheKey) == true)
                {
                    // Null is returned both when no entry exists for this user and domain and when
                    // the entry has no result for this check or last saw a different permission
                    // list.
                    return m_UserCheckPermissionResultsForDomain[cacheKey].GetCheckPermissionResultIfExists(permissions, objToCheck, key, type, context);
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                m_AllDataLock.ExitReadLock();
            }
        }

        /// <summary>
        /// TEnumKey only constrains T here; no key value takes part, because the domain cache key
        /// ignores individual keys.
        /// </summary>
        public List<PermissionInfo> GetDomainPermissionstIfExists_OnlyForRead<T, TEnumKey>(UserInfoBase userInfo,
                                                                                           IEnumerable<PermissionInfo> permissions,
                                                                                           T objToCheck,
                                                                                           PermissionDataKeys.PermissionTypes type,
                                                                                           PermissionDataKeys.PermissionContext? context)

            where T : IKVData<TEnumKey>
            where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            string cacheKey = ComputeCacheKeyOrLeftOrRightPart(userInfo, objToCheck.OwnerContext_Domain);

            m_AllDataLock.EnterReadLock();

            try
            {
                if (m_UserDomainPermissoinsCacheData.ContainsKey(cacheKey) == true)
                {
                    // The returned list is the instance held in the cache and may be shared by
                    // several inner keys, so modifying it changes what later lookups return for
                    // all of them.
                    return m_UserDomainPermissoinsCacheData[cacheKey].GetDomainPermissionstIfExists<T, TEnumKey>(permissions, objToCheck, type, context);
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                m_AllDataLock.ExitReadLock();
            }
        }

        public void SetCheckPermissionResult<T, TEnumKey>(UserInfoBase userInfo,
                                                          IEnumerable<PermissionInfo> permissions,
                                                          T objToCheck,
                                                          TEnumKey key,
                                                          PermissionDataKeys.PermissionTypes type,
                                                          PermissionDataKeys.PermissionContext? context,
                                                          bool checkPermissionResult)

            where T : IKVData<TEnumKey>
            where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            string cacheKey = ComputeCacheKeyOrLeftOrRightPart(userInfo, objToCheck.OwnerContext_Domain);

            // A write lock is needed even when the entry exists, because the nested Set may clear
            // and refill that entry's dictionary.
            m_AllDataLock.EnterWriteLock();

            try
            {
                if (m_UserCheckPermissionResultsForDomain.ContainsKey(cacheKey) == false)
                {
                    // The entry copies the user's owner domain and user from userInfo, and uses
                    // them when building its inner keys.
                    m_UserCheckPermissionResultsForDomain.Add(cacheKey, new UserCacheData(userInfo));
                }

                // If the permissions differ from those the entry last saw, its earlier results are
                // discarded before this one is stored.
                m_UserCheckPermissionResultsForDomain[cacheKey].SetCheckPermissionResult(permissions, objToCheck, key, type, context, checkPermissionResult);
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        public void SetDomainPermission<T, TEnumKey>(UserInfoBase userInfo,
                                                    IEnumerable<PermissionInfo> baseListOfPermissions,
                                                    T objToCheck,
                                                    PermissionDataKeys.PermissionTypes type,
                                                    PermissionDataKeys.PermissionContext? context,
                                                    IEnumerable<PermissionInfo> resultDomainPermissions)

            where T : IKVData<TEnumKey>
            where TEnumKey : struct, IComparable, IConvertible, IFormattable
        {
            string cacheKey = ComputeCacheKeyOrLeftOrRightPart(userInfo, objToCheck.OwnerContext_Domain);

            m_AllDataLock.EnterWriteLock();

            try
            {
                if (m_UserDomainPermissoinsCacheData.ContainsKey(cacheKey) == false)
                {
                    m_UserDomainPermissoinsCacheData.Add(cacheKey, new UserDomainPermissoinsCacheData(userInfo));
                }

                // The result list is stored as copies unless a list with the same content hash
                // already sits in this entry, in which case that instance is reused.
                m_UserDomainPermissoinsCacheData[cacheKey].SetDomainPermission<T, TEnumKey>(baseListOfPermissions, objToCheck, type, context, resultDomainPermissions);
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes exactly one user-and-domain pair from both maps; Remove on an absent key does
        /// nothing.
        /// </summary>
        public void RemoveCache(UserInfoBase userInfo, Guid targetDomain)
        {
            string cacheKey = ComputeCacheKeyOrLeftOrRightPart(userInfo, targetDomain);
            m_AllDataLock.EnterWriteLock();

            try
            {
                m_UserCheckPermissionResultsForDomain.Remove(cacheKey);
                m_UserDomainPermissoinsCacheData.Remove(cacheKey);
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        public void RemoveCache(UserInfoBase userInfo)
        {
            // With a null domain the key ends at the trailing separator, for example "A_B_", so
            // StartsWith matches every domain entry of that user.
            var cacheKey_LeftPart = ComputeCacheKeyOrLeftOrRightPart(userInfo, null);
            m_AllDataLock.EnterWriteLock();

            try
            {
                // ToArray snapshots the matching keys first, since removing from a Dictionary
                // while enumerating its Keys throws.
                foreach (var cacheKey in m_UserCheckPermissionResultsForDomain.Keys.Where(x => x.StartsWith(cacheKey_LeftPart)).ToArray())
                {        
                    m_UserCheckPermissionResultsForDomain.Remove(cacheKey);
                }

                foreach (var cacheKey in m_UserDomainPermissoinsCacheData.Keys.Where(x => x.StartsWith(cacheKey_LeftPart)).ToArray())
                {
                    m_UserDomainPermissoinsCacheData.Remove(cacheKey);
                }

            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        public void RemoveCache(Guid targetDomain)
        {
            // With a null user both separators become empty, so the right part is just the domain
            // Guid string and EndsWith matches that domain under any user.
            var cacheKey_RightPart = ComputeCacheKeyOrLeftOrRightPart(null, targetDomain);
            m_AllDataLock.EnterWriteLock();

            try
            {
                foreach (var cacheKey in m_UserCheckPermissionResultsForDomain.Keys.Where(x => x.EndsWith(cacheKey_RightPart)).ToArray())
                {
                    m_UserCheckPermissionResultsForDomain.Remove(cacheKey);
                }

                foreach (var cacheKey in m_UserDomainPermissoinsCacheData.Keys.Where(x => x.EndsWith(cacheKey_RightPart)).ToArray())
                {
                    m_UserDomainPermissoinsCacheData.Remove(cacheKey);
                }
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Builds full keys as well as prefixes and suffixes for bulk removal. For example, user
        /// domain A, user B and target C give "A_B_C"; the same user with a null target gives
        /// "A_B_"; a null user with target C gives "C"; both null give "".
        /// </summary>
        private string ComputeCacheKeyOrLeftOrRightPart(UserInfoBase user, Guid? targetDomain)
        {
            // Argument 0 is the separator placed between the parts, and it is empty when user is
            // null, which is what makes the bare-domain suffix possible.
            return string.Format("{1}{0}{2}{0}{3}",
                                 user == null ? "" : "_",
                                 user?.OwnerContext_Domain.ToString() ?? "",
                                 user?.OwnerContext_User.ToString() ?? "",
                                 targetDomain == null ? string.Empty : targetDomain.Value.ToString());
        }

        /// <summary>
        /// Fingerprints a permission list by content. Order matters: the same permissions in a
        /// different order give a different hash and so invalidate the cache.
        /// </summary>
        private static string ComputeUserPermissionsHash(IEnumerable<PermissionInfo> userPermissions)
        {
            // Null and empty lists share the fixed value "NoRights", which can never equal a
            // 44-character Base64 SHA-256 string. Count() enumerates the sequence here and the
            // foreach below enumerates it again.
            if (userPermissions == null || userPermissions.Count() == 0)
            {
                return ("NoRights");
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                foreach (var p in userPermissions)
                {
                    // Null nullable fields contribute nothing, and the five values of each item
                    // are appended with no separator between them.
                    sb.Append(p.Guid?.ToString() ?? string.Empty);
                    sb.Append(p.Domain?.ToString() ?? string.Empty);
                    sb.Append(p.OwnerContext_Domain.ToString());
                    sb.Append(p.OwnerContext_User.ToString());
                    sb.Append(p.State?.ToString() ?? string.Empty);
                }

                string hash = null;

                using (SHA256 shaM = SHA256.Create())
                {
                    // The UTF-8 bytes of the concatenation are hashed and Base64-encoded.
                    hash = Convert.ToBase64String(shaM.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
                }

                return hash;
            }
        }

        /// <summary>
        /// Holds one user's boolean check results for one target domain, valid for a single
        /// permission list at a time.
        /// </summary>
        private class UserCacheData
        {
            /// <summary>
            /// Maps an inner key from ComputeCacheKey to the stored outcome.
            /// </summary>
            private Dictionary<string, bool> m_CheckPermissionsResult;
            private Guid m_User_OwnerContext_Domain;
            private Guid m_User_OwnerContext_User;
            /// <summary>
            /// GetHashCode of the last permission list accepted, used as a fast test before hashing
            /// contents; it starts at 0.
            /// </summary>
            private int m_UserPermissions_LastReferenceHashCode;
            /// <summary>
            /// Content fingerprint of the list the current results belong to; null until the first
            /// Set.
            /// </summary>
            private string m_UserPermissions_LastPermissionsHash;

            /// <summary>
            /// userInfo is dereferenced directly, so it must not be null.
            /// </summary>
            public UserCacheData(UserInfoBase userInfo)
            {
                m_CheckPermissionsResult = new Dictionary<string, bool>();

                m_User_OwnerContext_Domain = userInfo.OwnerContext_Domain;
                m_User_OwnerContext_User = userInfo.OwnerContext_User;
            }

            public bool? GetCheckPermissionResultIfExists<T, TEnumKey>(IEnumerable<PermissionInfo> permissions,
                                                                      T objToCheck,
                                                                      TEnumKey key,
                                                                      PermissionDataKeys.PermissionTypes type,
                                                                      PermissionDataKeys.PermissionContext? context)
                    where T : IKVData<TEnumKey>
                    where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                string cacheKey = ComputeCacheKey(objToCheck, key, type, context);

                string hash;

                // Both conditions must hold: a stored result and a matching permission list. The
                // && short-circuits, so the list is only checked when the key exists, and that
                // check may update the remembered hash code.
                if (m_CheckPermissionsResult.ContainsKey(cacheKey) == true &&
                    CheckListOfPermissions(permissions, out hash) == true)
                {
                    return m_CheckPermissionsResult[cacheKey];
                }
                else
                {
                    return null;
                }
            }

            public void SetCheckPermissionResult<T, TEnumKey>(IEnumerable<PermissionInfo> permissions, 
                                                              T objToCheck, 
                                                              TEnumKey key, 
                                                              PermissionDataKeys.PermissionTypes type, 
                                                              PermissionDataKeys.PermissionContext? context,
                                                              bool checkPermissionResult)

                where T : IKVData<TEnumKey>
                where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                string cacheKey = ComputeCacheKey(objToCheck, key, type, context);

                string hash;

                // On a mismatch every stored result is dropped, because they were computed under
                // other permissions. The returned hash is non-null here, since a false result
                // always comes after hashing the contents.
                if(CheckListOfPermissions(permissions, out hash) == false)
                {
                    m_CheckPermissionsResult.Clear();
                    m_UserPermissions_LastReferenceHashCode = permissions.GetHashCode();
                    m_UserPermissions_LastPermissionsHash = hash;
                }

                // The indexer overwrites any earlier result stored under the same key.
                m_CheckPermissionsResult[cacheKey] = checkPermissionResult;
            }

            private string ComputeCacheKey<T, TEnumKey>(T objToCheck, 
                                                        TEnumKey key, 
                                                        PermissionDataKeys.PermissionTypes type, 
                                                        PermissionDataKeys.PermissionContext? context)

                where T : IKVData<TEnumKey>
                where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {

                // Example: an object of a class named X, key value K, type T, null context, and a
                // user in the same domain but not the same user give "X_K_T__True_False"; a null
                // context formats as empty. The two flags keep results for the user's own domain
                // and own objects apart from others.
                return string.Format("{0}_{1}_{2}_{3}_{4}_{5}",
                                     objToCheck.GetType().Name,
                                     key,
                                     type,
                                     context,
                                     m_User_OwnerContext_Domain == objToCheck.OwnerContext_Domain,
                                     m_User_OwnerContext_User == objToCheck.OwnerContext_User);
            }

            /// <summary>
            /// Returns true when GetHashCode matches or the content hash matches. computedHash
            /// stays null on the fast path, so it is only meaningful after a false result.
            /// </summary>
            private bool CheckListOfPermissions(IEnumerable<PermissionInfo> baseListOfPermissions, out string computedHash)
            {
                computedHash = null;

                if (baseListOfPermissions.GetHashCode() == m_UserPermissions_LastReferenceHashCode)
                {
                    return true;
                }

                computedHash = ComputeUserPermissionsHash(baseListOfPermissions);

                // On a content match the new list's hash code is remembered, so the next call with
                // this same list takes the fast path.
                if (computedHash == m_UserPermissions_LastPermissionsHash)
                {
                    m_UserPermissions_LastReferenceHashCode = baseListOfPermissions.GetHashCode();
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Holds one user's resolved permission lists for one target domain, keyed by object kind,
        /// permission type and context, valid for a single base permission list at a time.
        /// </summary>
        private class UserDomainPermissoinsCacheData
        {
            private int m_UserPermissions_LastReferenceHashCode;
            private string m_UserPermissions_LastPermissionsHash;
            private Guid m_User_OwnerContext_Domain;
            private Guid m_User_OwnerContext_User;
            /// <summary>
            /// Each value pairs a stored list with its content hash; the hash lets equal results
            /// under different keys share one list instance.
            /// </summary>
            private Dictionary<string, Tuple<List<PermissionInfo>, string>> m_PermissionsForDomain;

            public UserDomainPermissoinsCacheData(UserInfoBase userInfo)
            {
                m_PermissionsForDomain = new Dictionary<string, Tuple<List<PermissionInfo>, string>>();

                m_User_OwnerContext_Domain = userInfo.OwnerContext_Domain;
                m_User_OwnerContext_User = userInfo.OwnerContext_User;
            }

            public List<PermissionInfo> GetDomainPermissionstIfExists<T, TEnumKey>(IEnumerable<PermissionInfo> baseListOfPermissions,
                                                                                  T objToCheck,
                                                                                  PermissionDataKeys.PermissionTypes type,
                                                                                  PermissionDataKeys.PermissionContext? context)

                    where T : IKVData<TEnumKey>
                    where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                string cacheKey = ComputeCacheKey<T, TEnumKey>(objToCheck, type, context);

                string hash;

                if (m_PermissionsForDomain.ContainsKey(cacheKey) == true &&
                    CheckBaseListOfPermissions(baseListOfPermissions, out hash) == true)
                {
                    // Returns the stored list itself, not a copy.
                    return m_PermissionsForDomain[cacheKey].Item1;
                }
                else
                {
                    return null;
                }
            }

            public void SetDomainPermission<T, TEnumKey>(IEnumerable<PermissionInfo> baseListOfPermissions,
                                                        T objToCheck,
                                                        PermissionDataKeys.PermissionTypes type,
                                                        PermissionDataKeys.PermissionContext? context,
                                                        IEnumerable<PermissionInfo> resultDomainPermissions)

                where T : IKVData<TEnumKey>
                where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                string cacheKey = ComputeCacheKey<T, TEnumKey>(objToCheck, type, context);

                string computedHASH;

                // A base list that differs from the remembered one empties every stored list
                // before the new result is added.
                if (CheckBaseListOfPermissions(baseListOfPermissions, out computedHASH) == false)
                {
                    m_PermissionsForDomain.Clear();
                    m_UserPermissions_LastReferenceHashCode = baseListOfPermissions.GetHashCode();
                    m_UserPermissions_LastPermissionsHash = computedHASH;
                }

                // The result list is fingerprinted with the same order-sensitive hash used for
                // base lists.
                string resultDomainPermissionsHash = ComputeUserPermissionsHash(resultDomainPermissions);

                // Linear scan over the stored values; right after the Clear above nothing can
                // match, so a fresh copy is made.
                var realResultDomainPermissions = m_PermissionsForDomain.Values.FirstOrDefault(x => x.Item2 == resultDomainPermissionsHash)?.Item1;

                if(realResultDomainPermissions == null)
                {
                    // The stored objects are the results of Copy rather than the caller's own
                    // objects.
                    realResultDomainPermissions = resultDomainPermissions.Select(x => x.Copy()).ToList();
                }

                m_PermissionsForDomain[cacheKey] = new Tuple<List<PermissionInfo>, string>(realResultDomainPermissions, resultDomainPermissionsHash);
            }

            private string ComputeCacheKey<T, TEnumKey>(T objToCheck,
                                                        PermissionDataKeys.PermissionTypes type,
                                                        PermissionDataKeys.PermissionContext? context)

                where T : IKVData<TEnumKey>
                where TEnumKey : struct, IComparable, IConvertible, IFormattable
            {
                // Objects with an empty owner domain are keyed by type name. Objects with a domain
                // share "_AllObjectsWithDomainCtx_" whatever their class, so, for example, two
                // classes with domain C, type T and null context map to one entry
                // "_AllObjectsWithDomainCtx__T__C".
                return string.Format("{0}_{1}_{2}_{3}",
                                     objToCheck.OwnerContext_Domain == Guid.Empty ? objToCheck.GetType().Name : "_AllObjectsWithDomainCtx_",
                                     type,
                                     context,
                                     objToCheck.OwnerContext_Domain);
            }

            /// <summary>
            /// Performs the same two-stage list comparison as UserCacheData.CheckListOfPermissions
            /// against this entry's own remembered hash code and fingerprint.
            /// </summary>
            private bool CheckBaseListOfPermissions(IEnumerable<PermissionInfo> baseListOfPermissions, out string computedHash)
            {
                computedHash = null;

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
    }
}
