using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.Permissions
{
    public static partial class PermissionDataRelations
    {
        /// <summary>
        /// Used to store all permission relations, for an object that can be checked against it :
        /// </summary>
        /// <typeparam name="T">Object type that is comparing against</typeparam>
        /// <typeparam name="TEnumKey">Enum type, 
        /// example GUID object usage: "PermissionTypeRelation<DomainInfo, Guid>"
        /// or default object usage: "PermissionTypeRelation<Demo, DemoKeys>"</typeparam>
        public class PermissionDataTypeRelation<T, TEnumKey> where T : IKVData<TEnumKey>
        {
            /// <summary>
            /// Dictionary containing obj data type, operation and required permission combinations:
            /// PURPOSE: used to define minimum needed permission keys, to enable permission operations on a certain object data type. 
            /// This dictionary is used to define permission relations, and to have a efficient look up when making permission calls. 
            /// DictionaryStructure: 
            ///   Dictionary --> with TEnumKey as a key, where TEnumKey is the Enum type of the keys of the checked object.
            ///   
            /// This is how dictionary work: OperationType (PermissionDataKeys.PermissionTypes) --> list containing [PermissionKey, PermissionContext, Predicate<T>] three(!!!) object types
            /// [PermissionKey] is your key (i.e.- "User_ReadPrivate")
            /// [PermissionContext] is your permission context (i.e.- "context" parameter, in IsPermitted(...))
            /// [Predicate<T>] is your predicate function, that has to be satisfied by the checked object
            /// </summary>
            private Dictionary<TEnumKey, Dictionary<PermissionDataKeys.PermissionTypes, List<Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>>>>> m_PermissionDataRelation;

            public Type m_Type { get; private set; }

            /// <summary>
            /// Every value of TEnumKey gets an empty inner table here. Indexing
            /// m_PermissionDataRelation[key] in the other methods therefore finds an entry for
            /// every defined enum value. A value outside the enum throws KeyNotFoundException.
            /// </summary>
            public PermissionDataTypeRelation()
            {
                m_Type = typeof(T);
                var dataTypeVals = DataModelHelpers.EnumGetValues<TEnumKey>();
                m_PermissionDataRelation = new Dictionary<TEnumKey, Dictionary<PermissionDataKeys.PermissionTypes, List<Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>>>>>();
                foreach (TEnumKey key in dataTypeVals)
                {
                    m_PermissionDataRelation.Add(key, new Dictionary<PermissionDataKeys.PermissionTypes, List<Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>>>>());
                }
            }

            /// <summary>
            /// Adding permission 
            /// </summary>
            public void AddPermission(TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionKeys permission, PermissionDataKeys.PermissionContext? context = null, Predicate<T> predicate = null)
            {
                // The list for an operation type is created on first use and later calls append to
                // it. Adding the same permission twice keeps both entries, but GetPermissions
                // still reports it once because it collects into a set.
                if (!m_PermissionDataRelation[key].ContainsKey(type))
                {
                    m_PermissionDataRelation[key].Add(type, new List<Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>>>());
                }

                m_PermissionDataRelation[key][type].Add(new Tuple<PermissionDataKeys.PermissionKeys, PermissionDataKeys.PermissionContext?, Predicate<T>>(permission, context, predicate));
            }

            /// <summary>
            /// Get permissions needed to performm specific operation
            /// </summary>
            public HashSet<PermissionDataKeys.PermissionKeys> GetPermissions(T objToCheck, TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null)
            {
                // The result is a set, so several entries naming the same permission key collapse
                // to one. An unregistered key and type pair yields an empty set, not null.
                HashSet<PermissionDataKeys.PermissionKeys> output = new HashSet<PermissionDataKeys.PermissionKeys>();
                if (ContainsKeyType(key, type))
                {
                    // A requested context that no entry for this key and type carries is reset to
                    // null. The lookup then falls back to entries registered without a context
                    // instead of returning nothing. Asking for AuthenticateImperson where only
                    // context-less entries exist returns those entries.
                    if (context.HasValue)
                    {
                        if (!ContainsKeyTypeContext(key, type, context))
                        {
                            context = null;
                        }
                    }

                    // Entries whose predicate rejects objToCheck are skipped before the context
                    // comparison. A null predicate matches any object.
                    foreach (var item in m_PermissionDataRelation[key][type])
                    {
                        //if predicate is null, or if permission type + obj. data key are valid
                        if (item.Item3 == null || (item.Item3 != null && item.Item3.Invoke(objToCheck)))
                        {
                            //if context is null, maybe exists permission without context, also grand it
                            //if context is not null, and permission context is same as in the list grant it
                            if (context == item.Item2)
                            {
                                output.Add(item.Item1);
                            }
                        }
                    }
                }

                return output;
            }

            /// <summary>
            /// Checks if passed context for key and type is valid(context can be context, context + predicate or predicate)
            /// used to avoid duplicate calls to CheckPermision()
            /// </summary>
            public bool ContainsKeyTypeContext(TEnumKey key, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null)
            {
                // This is a nullable comparison: a null context matches only entries stored with a
                // null context, and a value matches only an equal stored value.
                if (ContainsKeyType(key, type))
                {
                    foreach (var item in m_PermissionDataRelation[key][type])
                    {
                        //if context is null, maybe exists permission without context, also try IsPermitted()
                        //if context is not null, and permission context is same as in the list entry, try IsPermitted()
                        if (context == item.Item2)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Checks if passed key and type exists
            /// used to avoid duplicate calls to CheckPermision()
            /// </summary>
            public bool ContainsKeyType(TEnumKey key, PermissionDataKeys.PermissionTypes type)
            {
                // Returns false both when no entry was ever added for the type and when its list
                // is empty.
                return m_PermissionDataRelation[key].ContainsKey(type) && m_PermissionDataRelation[key][type] != null && m_PermissionDataRelation[key][type].Count > 0;
            }
        }
    }
}
