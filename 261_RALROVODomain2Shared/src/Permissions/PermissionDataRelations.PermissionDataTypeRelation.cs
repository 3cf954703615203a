/*
 * Records, for each enum key of data type T and each permission type, a list of entries, and
 * answers which permission keys apply to a given object. Each entry holds a permission key, an
 * optional context and an optional predicate. The constructor creates an empty inner dictionary
 * for every enum value, and AddPermission fills the lists. GetPermissions uses ContainsKeyType and
 * ContainsKeyTypeContext to decide whether the requested context is present, falling back to
 * entries without a context when it is not.
 */
using System;
using System.Collections.Generic;

using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Shared.Permissions
{
    public static partial class PermissionDataRelations
    {
        public class PermissionDataTypeRelation<T, TEnumKey> where T : IKVData<TEnumKey>
        {
            /// <summary>
            /// Set once to typeof(T) in the constructor and not read anywhere in this class.
            /// </summary>
            public Type m_Type { get; private set; }
            /// <summary>
            /// Layout: enum key, then permission type, then a list in insertion order of tuples
            /// whose Item1 is the permission key, Item2 the context (null for none) and Item3 the
            /// predicate (null for none).
            /// </summary>
            private Dictionary<TEnumKey, Dictionary<PermissionDataKeys.PermissionTypes, List<Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>>>>> m_PermissionDataRelation;

            public PermissionDataTypeRelation()
            {
                m_Type = typeof(T);
                m_PermissionDataRelation = new Dictionary<TEnumKey, Dictionary<PermissionDataKeys.PermissionTypes, List<Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>>>>>();
                // Every enum value gets an inner dictionary here, so m_PermissionDataRelation[key]
                // succeeds later for those keys; a key outside these values makes the indexer
                // throw KeyNotFoundException.
                IEnumerable<TEnumKey> enumValues = DataModelHelpers.EnumGetValues<TEnumKey>();
                foreach (TEnumKey key in enumValues)
                {
                    this.m_PermissionDataRelation.Add(key, new Dictionary<PermissionDataKeys.PermissionTypes, List<Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>>>>());
                }
            }
            /// <summary>
            /// Duplicate entries are not filtered out. A null predicate (c) means the entry always
            /// applies to the object.
            /// </summary>
            public void AddPermission(TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionKeys permission, PermissionDataKeys.PermissionContext? context = null, Predicate<T> c = null)
            {
                // The list for a key and type pair is created on the first add for that pair.
                if (!this.m_PermissionDataRelation[key].ContainsKey(type))
                {
                    this.m_PermissionDataRelation[key].Add(type, new List<Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>>>());
                }
                this.m_PermissionDataRelation[key][type].Add(new Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>>(permission, context, c));
            }

            /// <summary>
            /// Returns a set, so a permission key added by several matching entries appears once;
            /// an unknown key and type pair gives an empty set.
            /// </summary>
            public HashSet<PermissionDataKeys.PermissionKeys> GetPermissions(T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null)
            {
                HashSet<PermissionDataKeys.PermissionKeys> permissions = new HashSet<PermissionDataKeys.PermissionKeys>();
                if (this.ContainsKeyType(key, type))
                {
                    // Falls back to context-free entries. Example: entries (Read, ctxA) and (View,
                    // null); asking with ctxB finds no ctxB entry, context becomes null and the
                    // result is {View}, while asking with ctxA gives {Read}.
                    if (context != null && !this.ContainsKeyTypeContext(key, type, context))
                    {
                        context = null;
                    }

                    foreach (Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>> p in this.m_PermissionDataRelation[key][type])
                    {
                        // The predicate is evaluated before the context comparison, so it runs
                        // even for entries whose context then fails to match.
                        if (p.Item3 == null || (p.Item3 != null && p.Item3(objToCheck)))
                        {
                            // Nullable equality: a null context matches only entries stored with a
                            // null context, and a non-null one only the identical value.
                            if (context == p.Item2)// no check context, exactly same
                            {
                                permissions.Add(p.Item1);
                            }
                        }
                    }
                }
                return permissions;
            }

            public bool ContainsKeyTypeContext(TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null)
            {
                if (this.ContainsKeyType(key, type))
                {
                    foreach (Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>> p in this.m_PermissionDataRelation[key][type])
                    {
                        // With the default null context this returns true only when some entry was
                        // added without a context.
                        if (context == p.Item2)// no context check, exactly same (both can be null)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            public bool ContainsKeyType(TEnumKey key, PermissionDataKeys.PermissionTypes type)
            {
                // A pair whose list exists but is empty counts as absent, which makes
                // GetPermissions return an empty set.
                return this.m_PermissionDataRelation[key].ContainsKey(type) && this.m_PermissionDataRelation[key][type] != null && this.m_PermissionDataRelation[key][type].Count > 0;
            }

        }
    }
}
