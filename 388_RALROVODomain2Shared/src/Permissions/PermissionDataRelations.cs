/*
 * Decides whether a permission holds for an object by finding the relation registered for the
 * object's type. The relation is stored untyped and cast back to its generic form; a failed check
 * with a context retries once without it.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Logging;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Domain2.Shared.Permissions
{
    public static partial class PermissionDataRelations
    {
        /// <summary>
        /// Keyed by the data type T, with values of several generic relation types stored as
        /// object.
        /// </summary>
        static Dictionary<Type, object> m_PermissionDataRelations;

        /// <summary>
        /// Dictionary.Add throws if a relation for the same T is already registered.
        /// </summary>
        static void Add<T, TEnumKey>(PermissionDataTypeRelation<T, TEnumKey> value) where T: IKVData<TEnumKey>
        {
            m_PermissionDataRelations.Add(typeof(T), value);
        }

        public static bool? CheckPermission<T, TEnumKey>(PermissionDataKeys.PermissionKeys permission, T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, 
            PermissionDataKeys.PermissionContext? context = null) where T : IKVData<TEnumKey>
        {
            if (m_PermissionDataRelations.ContainsKey(typeof(T)))
            {
                // The cast gives null when the stored relation uses a different TEnumKey.
                PermissionDataTypeRelation<T, TEnumKey> permissionRelation = 
                    m_PermissionDataRelations[typeof(T)] as PermissionDataTypeRelation<T, TEnumKey>;

                if (permissionRelation != null && permissionRelation.ContainsKeyType(key, type))
                {
                    HashSet<PermissionDataKeys.PermissionKeys> perms = permissionRelation.GetPermissions(objToCheck, key, type, context);
                    // ENABLED_AT_ALL grants everything, even alongside DENIED_AT_ALL, which only
                    // blocks specific permissions.
                    if (perms.Contains(PermissionDataKeys.PermissionKeys.ENABLED_AT_ALL) ||
                        (!perms.Contains(PermissionDataKeys.PermissionKeys.DENIED_AT_ALL) && perms.Contains(permission)))
                        return true;

                    if (context.HasValue)
                    {
                        // The context is null here, so this recursion goes only one level deep.
                        return CheckPermission(permission, objToCheck, key, type, null);
                    }

                    return false;
                }
            }
            // Null means the relation doesn't cover this type, key or type pair, as distinct from
            // a false denial.
            return null;
        }
    }
}
