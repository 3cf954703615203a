/*
 * Decides whether a permission holds for a keyed field of a data object, using a relation
 * registered per data type in a shared static dictionary. CheckPermission returns null when no
 * relation is registered for the type or key type, otherwise true or false, retrying once without
 * context when a contextual check fails.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.Permissions
{
    public static partial class PermissionDataRelations
    {
        private static Dictionary<Type, object> m_PermissionDataRelations;

        private static void Add<T, TEnumKey>(PermissionDataTypeRelation<T, TEnumKey> value) where T : IKVData<TEnumKey>
        {
            // Dictionary.Add throws if the same type is registered twice.
            m_PermissionDataRelations.Add(typeof(T), value);
        }

        public static bool? CheckPermission<T, TEnumKey>(PermissionDataKeys.PermissionKeys permission, T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null) where T : IKVData<TEnumKey>
        {
            if (m_PermissionDataRelations.ContainsKey(typeof(T)))
            {
                var rels = m_PermissionDataRelations[typeof(T)] as PermissionDataTypeRelation<T, TEnumKey>;
                if (rels != null && rels.ContainsKeyType(key, type))
                {
                    var perms = rels.GetPermissions(objToCheck, key, type, context);
                    // ENABLED_AT_ALL grants outright; DENIED_AT_ALL blocks only the specific
                    // permission check.
                    if (perms.Contains(PermissionDataKeys.PermissionKeys.ENABLED_AT_ALL) ||
                        (!(perms.Contains(PermissionDataKeys.PermissionKeys.DENIED_AT_ALL)) && perms.Contains(permission)))
                    {
                        return true;
                    }
                    else if (context != null)
                    {
                        // The retry passes no context, so it recurses at most one level.
                        return (CheckPermission(permission, objToCheck, key, type));
                    }
                    return false;
                }
            }

            return null;
        }

    }
}
