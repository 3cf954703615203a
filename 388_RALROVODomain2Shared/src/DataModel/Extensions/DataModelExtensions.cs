/*
 * Extension helpers for loose key/value trees and for the group and permission models. The lookup
 * methods walk a List<KeyValuePair<string, object>> recursively, descending into any value that
 * DataModelHelpers parses as a nested list, and GetKeyValues also descends into arrays of lists.
 * Each KVP or array accessor throws DomainException INPUT_ERROR when a found value has the wrong
 * shape. GetKeysToUpdateByNullValueNoGuid uses reflection to pick which model keys an update
 * should touch, and the group walkers yield relatives lazily, depth first.
 */
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Domain2.Shared.DataModel.Extensions
{
    public static class DataModelExtensions
    {
        /// <summary>
        /// Function try to parse string value to enum if exists
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        /// <param name="InputValue"></param>
        /// <param name="ParsedValue"></param>
        /// <returns></returns>
        public static bool TryParseToEnumIfDefined<TEnum>(this string InputValue, out TEnum ParsedValue) where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            // Enum.TryParse alone accepts numeric text such as "42" even when no member has that
            // value; the IsDefined check rejects those.
            return Enum.TryParse<TEnum>(InputValue, out ParsedValue) && Enum.IsDefined(typeof(TEnum), ParsedValue);
        }


        /// <summary>
        /// Builds a new tree without any pair whose key equals key, at any depth; the input list is
        /// left unchanged. Nested lists are rebuilt, other values are reused as the same object
        /// references, and arrays of lists are not searched.
        /// </summary>
        public static List<KeyValuePair<string, object>> RemoveKey(this List<KeyValuePair<string, object>> data, string key)
        {
            var removed = new List<KeyValuePair<string, object>>();

            foreach (var item in data)
            {
                if (item.Key != key)
                {
                    List<KeyValuePair<string, object>> tmp;

                    // Nested lists are filtered recursively, so a matching key deep inside is
                    // dropped too.
                    if (DataModelHelpers.TryParseListKeyValuePairs(item.Value, out tmp))
                    {
                        removed.Add(new KeyValuePair<string, object>(item.Key,
                            RemoveKey(tmp, key)));
                    }
                    else
                    {
                        removed.Add(new KeyValuePair<string, object>(item.Key, item.Value));
                    }
                }
            }

            return removed;
        }

        /// <summary>
        /// Finds the first value for key at any depth and returns it as a list. If it is not a
        /// list, it is tried as an array of lists, and only element 0 of that array is returned.
        /// </summary>
        public static List<KeyValuePair<string, object>> GetFirstValueAsKVP(this List<KeyValuePair<string, object>> data, string key)
        {
            List<KeyValuePair<string, object>> rt = null;
            var val = data.GetFirstKeyValue(key);
            bool parsed = DataModelHelpers.TryParseListKeyValuePairs(val, out rt);

            // A non-null value that parsed to an empty list is also retried as an array, so an
            // array-shaped value is not mistaken for an empty list.
            if (!parsed || (val != null && parsed && rt.Count == 0))
            {
                List<KeyValuePair<string, object>>[] rtarr = null;
                parsed = DataModelHelpers.TryParseArrayOfListKeyValuePairs(val, out rtarr);

                if (parsed && rtarr.Length > 0)
                    return rtarr[0]; //return only 1st element!
            }

            // Reached with parsed false only when both parses fail. If the array parse succeeds
            // but has zero elements, parsed is true and rt from the list parse is returned
            // instead.
            if (!parsed)
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "System couldn't parse key " + key + " from raw data");

            return rt;
        }

        /// <summary>
        /// Accepts only the array-of-lists shape; any other shape throws INPUT_ERROR.
        /// </summary>
        public static List<KeyValuePair<string, object>>[] GetFirstValueAsArrayOfKVP(this List<KeyValuePair<string, object>> data, string key)
        {
            List<KeyValuePair<string, object>>[] rt = null;
            if(!DataModelHelpers.TryParseArrayOfListKeyValuePairs(data.GetFirstKeyValue(key), out rt))
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "System couldn't parse key " + key + " from raw data");
            }

            return rt;
        }

        /// <summary>
        /// Depth-first search in which a pair's own key is checked before its nested value. A
        /// nested match in an earlier pair therefore wins over a top-level match in a later pair:
        /// [("a",[("k",1)]),("k",2)] returns 1. Arrays of lists are not descended, and a nested hit
        /// whose value is null counts as not found.
        /// </summary>
        public static object GetFirstKeyValue(this List<KeyValuePair<string, object>> data, string key)
        {
            foreach (var kvp in data)
            {
                if (kvp.Key == key)
                {
                    return kvp.Value;
                }
                else
                {
                    List<KeyValuePair<string, object>> valkvp;
                    if (DataModelHelpers.TryParseListKeyValuePairs(kvp.Value, out valkvp))
                    {
                        var val = valkvp.GetFirstKeyValue(key);
                        if (val != null)
                        {
                            return val;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every value for key through GetKeyValues and requires each one to parse as a
        /// list. A single value of another shape throws INPUT_ERROR for the whole call.
        /// </summary>
        public static List<List<KeyValuePair<string, object>>> GetKeyValuesAsKVP(this List<KeyValuePair<string, object>> data, string key)
        {
            var rt = new List<List<KeyValuePair<string, object>>>();

            foreach (var val in data.GetKeyValues(key))
            {
                List<KeyValuePair<string, object>> valkvp = null;
                if (!DataModelHelpers.TryParseListKeyValuePairs(val, out valkvp))
                {
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "System couldn't parse key " + key + " from raw data");
                }
                rt.Add(valkvp);
            }

            return rt;
        }

        /// <summary>
        /// Collects all values for key in document order, descending into both nested lists and
        /// arrays of lists. A value whose own key matched is not searched further, so
        /// [("k",[("k",1)])] returns only the outer list.
        /// </summary>
        public static List<object> GetKeyValues(this List<KeyValuePair<string, object>> data, string key)
        {
            var rt = new List<object>();

            foreach (var kvp in data)
            {
                if (kvp.Key == key)
                {
                    rt.Add(kvp.Value);
                }
                else
                {
                    List<KeyValuePair<string, object>> valkvp;
                    if (DataModelHelpers.TryParseListKeyValuePairs(kvp.Value, out valkvp))
                    {
                        var val = valkvp.GetKeyValues(key);
                        if (val != null && val.Count > 0)
                        {
                            rt.AddRange(val);
                        }
                    }
                    else
                    {
                        List<KeyValuePair<string, object>>[] valkvparr;
                        if (DataModelHelpers.TryParseArrayOfListKeyValuePairs(kvp.Value, out valkvparr))
                        {
                            foreach (var valarrkvp in valkvparr)
                            {
                                List<object> valkv = valarrkvp.GetKeyValues(key);

                                if (valkv != null && valkv.Count > 0)
                                {
                                    rt.AddRange(valkv);
                                }
                            }
                        }
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// Function get list of keys from source model that has value or is explicitly set to null.
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <typeparam name="TModelKey"></typeparam>
        /// <param name="model"></param>
        /// <returns></returns>
        public static List<TModelKey> GetKeysToUpdateByNullValueNoGuid<TModel, TModelKey>(this TModel model)
            where TModel : IKVData<TModelKey>
            where TModelKey : struct, IConvertible, IComparable, IFormattable
        {
            // noMatchedKey collects the keys the update should write.
            List<TModelKey> noMatchedKey = new List<TModelKey>();

            var keys = DataModelHelpers.EnumGetValues<TModelKey>();
            foreach (var key in keys)
            {
                //reflection so complicated, function GetValue cannot be used because it can't handle Nullable<T>
                if ("Guid".Equals(key.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    continue;

                // The name lookup is case sensitive and finds public properties only; a key
                // without a matching property is skipped.
                System.Reflection.PropertyInfo prop = model.GetType().GetProperty(key.ToString());

                if (prop != null)
                {
                    // A property that has a value counts as supplied. Non-nullable value types box
                    // to non-null, so they are always included, even at their default.
                    if (prop.GetValue(model) != null)
                    {
                        noMatchedKey.Add(key);
                    }
                    else
                    {
                        //there is option that value is not specified (== null) but we want to set it to null
                        System.Reflection.PropertyInfo isPropSetToNull = model.GetType().GetProperty(key.ToString()+"IsSetToNull");

                        // A companion bool or bool? property named <Key>IsSetToNull marks a null
                        // that should still be written. For example,
                        // UserInfoBaseData.ValidToIsSetToNull true adds ValidTo while ValidTo is
                        // null; a companion of another type is ignored.
                        if (isPropSetToNull != null)
                        {
                            if (isPropSetToNull.PropertyType == typeof(bool) && ((bool)isPropSetToNull.GetValue(model))==true)
                            {
                                noMatchedKey.Add(key);
                            }
                            else if (isPropSetToNull.PropertyType == typeof(bool?) && ((bool?)isPropSetToNull.GetValue(model)) == true)
                            {
                                noMatchedKey.Add(key);
                            }
                        }
                    }
                }
            }

            return noMatchedKey;
        }

        /// <summary>
        /// Throws UNKNOWN_ERROR when effective permissions were not loaded, instead of answering
        /// false. Returns true when any effective entry's Permission key is
        /// SystemAdmin_ManageAnyDomain.
        /// </summary>
        public static bool IsSystemAdmin(this UserInfoBase user)
        {
            if (user.PermissionInfo_Effective == null)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "DataModelExtenision: IsSystemAdmin: user hasn't set PermissionInfo_Effective");

            return user.PermissionInfo_Effective.Any(x => x.Permission.Key == PermissionDataKeys.PermissionKeys.SystemAdmin_ManageAnyDomain);
        }

        /// <summary>
        /// Same rule as the user overload, applied to a group's effective permissions.
        /// </summary>
        public static bool IsSystemAdmin(this GroupInfo group)
        {
            if (group.PermissionInfo_Effective == null)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "DataModelExtenision: IsSystemAdmin: group hasn't set PermissionInfo_Effective");

            return group.PermissionInfo_Effective.Any(x => x.Permission.Key == PermissionDataKeys.PermissionKeys.SystemAdmin_ManageAnyDomain);
        }

        /// <summary>
        /// Yields the group itself first, then its ancestors in GetAllParentGroups order.
        /// </summary>
        public static IEnumerable<GroupInfo> GetAllParentGroupsAndSelf(this GroupInfo groupInfo)
        {
            yield return groupInfo;

            foreach (var gi in groupInfo.GetAllParentGroups())
                yield return gi;
        }

        /// <summary>
        /// Pre-order walk over ParentGroups: each parent is yielded, then all of its ancestors,
        /// before the next parent. A group reachable by two paths is yielded once per path, and a
        /// null or empty list ends the branch. The walk runs only as the caller enumerates.
        /// </summary>
        public static IEnumerable<GroupInfo> GetAllParentGroups(this GroupInfo groupInfo)
        {
            if (groupInfo.ParentGroups != null && groupInfo.ParentGroups.Count > 0)
            {
                foreach (var gi in groupInfo.ParentGroups)
                {
                    yield return gi;

                    foreach (var giNested in gi.GetAllParentGroups())
                        yield return giNested;
                }
            }
        }

        public static IEnumerable<GroupInfo> GetAllChildGroupsAndSelf(this GroupInfo groupInfo)
        {
            yield return groupInfo;

            foreach (var gi in groupInfo.GetAllChildGroups())
                yield return gi;
        }

        /// <summary>
        /// Mirror of GetAllParentGroups over ChildGroups, with the same ordering and repetition.
        /// </summary>
        public static IEnumerable<GroupInfo> GetAllChildGroups(this GroupInfo groupInfo)
        {
            if (groupInfo.ChildGroups != null && groupInfo.ChildGroups.Count > 0)
            {
                foreach (var gi in groupInfo.ChildGroups)
                {
                    yield return gi;

                    foreach (var giNested in gi.GetAllChildGroups())
                        yield return giNested;
                }
            }
        }

    }
}
