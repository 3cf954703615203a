/*
 * Reads nested key-value payloads and walks data-model objects. The search helpers take a list of
 * string/object pairs whose values may be key-value lists or arrays of them, recognised through
 * DataModelHelpers' TryParse methods, and search depth-first by exact key. The GetFirst methods
 * build on GetFirstKeyValue and the list variants on GetKeyValues. The update-key scan maps key
 * enum names to properties by reflection. The group walkers lazily yield ancestors or descendants,
 * sharing a visited list so each group appears once.
 */
using RALROVO.Domain2.Shared.Exception;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RALROVO.Domain2.Shared.DataModel.Extensions
{
    public static class DataModelExtensions
    {
        public static bool TryParseToEnumIfDefined<TEnum>(this string InputValue, out TEnum ParsedValue) where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            // Enum.TryParse also accepts numeric text, so "7" parses for PermissionInfoKeys_Flag
            // although no member has 7; IsDefined rejects it and false is returned, yet
            // ParsedValue still holds 7.
            bool _retVal = Enum.TryParse(InputValue, out ParsedValue);
            return _retVal && Enum.IsDefined(typeof(TEnum), ParsedValue);
        }

        public static List<KeyValuePair<string, object>> RemoveKey(this List<KeyValuePair<string, object>> data, string key)
        {
            // Builds a new list rather than editing data; nested key-value lists are rebuilt
            // recursively without the key, while array-of-lists values are copied as they are and
            // not searched.
            List<KeyValuePair<string, object>> _rv = new List<KeyValuePair<string, object>>();

            foreach (KeyValuePair<string, object> kvp in data)
            {
                // Exact, case-sensitive match; every matching entry at every searched depth is
                // dropped.
                if (kvp.Key == key)
                    continue;

                List<KeyValuePair<string, object>> _kvp;
                if (DataModelHelpers.TryParseListKeyValuePairs(kvp.Value, out _kvp))
                    _rv.Add(new KeyValuePair<string, object>(kvp.Key, RemoveKey(_kvp, key)));
                else
                    _rv.Add(new KeyValuePair<string, object>(kvp.Key, kvp.Value));
            }

            return _rv;
        }

        public static List<KeyValuePair<string, object>> GetFirstValueAsKVP(this List<KeyValuePair<string, object>> data, string key)
        {
            List<KeyValuePair<string, object>> _rv = null;
            // Takes the first match from the depth-first search; a value that is not a non-empty
            // key-value list is retried as an array of lists and its first element returned.
            var _val = GetFirstKeyValue(data, key);
            var _parsed = DataModelHelpers.TryParseListKeyValuePairs(_val, out _rv);
            if (!_parsed || (_val != null && _parsed && _rv.Count == 0))
            {
                List<KeyValuePair<string, object>>[] _arrayOfKVP = null;
                _parsed = DataModelHelpers.TryParseArrayOfListKeyValuePairs(_val, out _arrayOfKVP);

                if (_parsed && _arrayOfKVP.Length > 0)
                    return _arrayOfKVP[0];
            }

            // Throws when the last parse attempt failed, whether that was the list parse or the
            // array retry.
            if (!_parsed)
                throw new DomainException(DomainExceptionType.INPUT_ERROR, string.Format("System couldn't parse key {0} from raw data", key));

            return _rv;
        }

        public static List<KeyValuePair<string, object>>[] GetFirstValueAsArrayOfKVP(this List<KeyValuePair<string, object>> data, string key)
        {
            List<KeyValuePair<string, object>>[] _rv = null;
            // Unlike GetFirstValueAsKVP there is no fallback: the first match must parse as an
            // array of lists or this throws.
            if (!DataModelHelpers.TryParseArrayOfListKeyValuePairs(GetFirstKeyValue(data, key), out _rv))
                throw new DomainException(DomainExceptionType.INPUT_ERROR, string.Format("System couldn't parse key {0} from raw data", key));

            return _rv;
        }

        public static object GetFirstKeyValue(this List<KeyValuePair<string, object>> data, string key)
        {
            // Depth-first in list order: an entry's nested list is searched before later siblings,
            // so for [A: [K: 1], K: 2], with A's value a key-value list, the result is 1.
            foreach (KeyValuePair<string, object> kvp in data)
            {
                if (kvp.Key == key)
                    return kvp.Value;

                List<KeyValuePair<string, object>> _kvp;
                if (DataModelHelpers.TryParseListKeyValuePairs(kvp.Value, out _kvp))
                {
                    var _val = GetFirstKeyValue(_kvp, key);
                    // A null nested result moves on to the next entry; array-of-lists values are
                    // not searched here.
                    if (_val != null)
                        return _val;
                }
            }
            return null;
        }

        public static List<List<KeyValuePair<string, object>>> GetKeyValuesAsKVP(this List<KeyValuePair<string, object>> data, string key)
        {
            List<List<KeyValuePair<string, object>>> _rv = new List<List<KeyValuePair<string, object>>>();

            List<object> _values = GetKeyValues(data, key);

            foreach (object value in _values)
            {
                List<KeyValuePair<string, object>> _values2 = null;
                // Each collected value must parse as a single key-value list; one that does not
                // fails the whole call with no partial result.
                if (!DataModelHelpers.TryParseListKeyValuePairs(value, out _values2))
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, string.Format("System couldn't parse key {0} from raw data", key));

                _rv.Add(_values2);
            }

            return _rv;
        }

        public static List<object> GetKeyValues(this List<KeyValuePair<string, object>> data, string key)
        {
            List<object> _rv = new List<object>();

            foreach (KeyValuePair<string, object> kvp in data)
            {
                // A matched value is collected without searching inside it, so a key nested under
                // the same key is not returned twice.
                if (kvp.Key == key)
                    _rv.Add(kvp.Value);
                else
                {
                    List<KeyValuePair<string, object>> _kvp;
                    if (DataModelHelpers.TryParseListKeyValuePairs(kvp.Value, out _kvp))
                    {
                        List<object> _values = GetKeyValues(_kvp, key);
                        if (_values != null && _values.Count > 0)
                            _rv.AddRange(_values);
                    }
                    else
                    {
                        // Unlike GetFirstKeyValue and RemoveKey, this also searches each list
                        // inside an array-of-lists value, in array order.
                        List<KeyValuePair<string, object>>[] _arrayOfkvp = null;
                        if (DataModelHelpers.TryParseArrayOfListKeyValuePairs(kvp.Value, out _arrayOfkvp))
                        {
                            foreach (var kvpArrayElement in _arrayOfkvp)
                            {
                                List<object> _values = GetKeyValues(kvpArrayElement, key);
                                if (_values != null && _values.Count > 0)
                                    _rv.AddRange(_values);
                            }
                        }
                    }
                }
            }

            return _rv;
        }

        /// <summary>This method returns all keys which have a value set or are explicitly marked as set to null.
        /// Do not get keys marked as Guid.</summary>
        public static List<TModelKey> GetKeysToUpdateByNullValueNoGuid<TModel, TModelKey>(this TModel model)
            where TModel : IKVData<TModelKey>
            where TModelKey : struct, IComparable, IConvertible, IFormattable
        {
            var _rv = new List<TModelKey>();

            // Walks every key enum value, skipping any named Guid in any letter case, and maps
            // each to the property of the same name; keys with no such property are ignored.
            foreach (TModelKey key in DataModelHelpers.EnumGetValues<TModelKey>())
            {
                if ("Guid".Equals(key.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                PropertyInfo _prop = model.GetType().GetProperty(key.ToString());

                if (_prop != null)
                {
                    // Non-nullable value-type properties box to non-null and so are always listed,
                    // e.g. LogInfo.OperationType.
                    if (_prop.GetValue(model) != null)
                        _rv.Add(key);
                    else
                    {
                        // A null property counts only if a companion <Key>IsSetToNull property of
                        // type bool or bool? is true.
                        PropertyInfo _propIsSetToNull = model.GetType().GetProperty(key.ToString() + "IsSetToNull");
                        if (_propIsSetToNull != null)
                        {
                            if (_propIsSetToNull.PropertyType == typeof(bool) && (bool)_propIsSetToNull.GetValue(model) ||
                                (_propIsSetToNull.PropertyType == typeof(bool?) && (bool?)_propIsSetToNull.GetValue(model) == true))
                                _rv.Add(key);
                        }
                    }
                }
            }

            return _rv;
        }

        /// <summary>RECOMMENDED:call this extension method only after GetUserInformation.</summary>
        public static bool IsSystemAdmin(this UserInfoBase user)
        {
            // Every entry must have Permission set, since Permission.Key is read for each entry
            // until a match is found.
            if (user.PermissionInfo_Effective == null)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "DataModelExtenision: IsSystemAdmin: user hasn't set PermissionInfo_Effective");

            return user.PermissionInfo_Effective.Any(x => x.Permission.Key == PermissionKeys.SystemAdmin_ManageAnyDomain);
        }

        public static bool IsSystemAdmin(this GroupInfo group)
        {
            if (group.PermissionInfo_Effective == null)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "DataModelExtenision: IsSystemAdmin: group hasn't set PermissionInfo_Effective");

            return group.PermissionInfo_Effective.Any(x => x.Permission.Key == PermissionKeys.SystemAdmin_ManageAnyDomain);
        }

        public static IEnumerable<GroupInfo> GetAllParentGroupsAndSelf(this GroupInfo groupInfo)
        {
            // Lazy iterator, so nothing runs until enumerated; the start group comes first and is
            // pre-marked visited, so a cycle leading back to it does not yield it again.
            yield return groupInfo;

            GroupInfo retVal = groupInfo;
            List<GroupInfo> passedGroups = new List<GroupInfo>();
            passedGroups.Add(groupInfo);

            foreach (GroupInfo group in GetAllParentGroups(retVal, passedGroups))
                yield return group;
        }

        /// <summary>This method is recursive and doesn't support acyclic graph logic.
        /// User have to pass all groups.</summary>
        public static IEnumerable<GroupInfo> GetAllParentGroups(this GroupInfo groupInfo, List<GroupInfo> passedGroups = null)
        {
            // The caller's list is mutated and grows with every yielded group; duplicates are
            // found with List.Contains, so equality follows GroupInfo's Equals.
            if (passedGroups == null)
                passedGroups = new List<GroupInfo>();

            if (groupInfo.ParentGroups != null && groupInfo.ParentGroups.Count > 0)
            {
                foreach (GroupInfo group in groupInfo.ParentGroups)
                {
                    // Pre-order depth-first: if A's parents are [B, C] and both have parent D, the
                    // output is B, D, C with D once; called without a list, a cycle A→B→A yields B
                    // then A.
                    if (!passedGroups.Contains(group))
                    {
                        passedGroups.Add(group);

                        yield return group;

                        foreach (GroupInfo retVal in GetAllParentGroups(group, passedGroups))
                            yield return retVal;
                    }
                }
            }
        }

        public static IEnumerable<GroupInfo> GetAllChildGroupsAndSelf(this GroupInfo groupInfo)
        {
            // Mirrors GetAllParentGroupsAndSelf over ChildGroups: self first, then descendants,
            // with self pre-marked visited.
            yield return groupInfo;

            GroupInfo retVal = groupInfo;
            List<GroupInfo> passedGroups = new List<GroupInfo>();
            passedGroups.Add(groupInfo);

            foreach (GroupInfo group in GetAllChildGroups(retVal, passedGroups))
                yield return group;
        }

        /// <summary>This method is recursive and doesn't support acyclic graph logic.
        /// User have to pass all groups.</summary>
        public static IEnumerable<GroupInfo> GetAllChildGroups(this GroupInfo groupInfo, List<GroupInfo> passedGroups = null)
        {
            // Same visited-list rules as GetAllParentGroups, applied to ChildGroups.
            if (passedGroups == null)
                passedGroups = new List<GroupInfo>();

            if (groupInfo.ChildGroups != null && groupInfo.ChildGroups.Count > 0)
            {
                foreach (GroupInfo group in groupInfo.ChildGroups)
                {
                    if (!passedGroups.Contains(group))
                    {
                        passedGroups.Add(group);

                        yield return group;

                        foreach (GroupInfo retVal in GetAllChildGroups(group, passedGroups))
                            yield return retVal;
                    }
                }
            }
        }
    }
}
