/*
 * Maps a data object's properties to and from lists of string-keyed pairs by reflection, where
 * each member of the key enum names a public property of the runtime class. Loading parses each
 * incoming value according to the property's declared type and builds nested objects and lists of
 * nested objects recursively. Reading walks every key, formats each non-null property, and nests
 * child objects as their own pair lists. The permission-aware variants run the same walks but ask
 * a permission manager per key or per record, then replace forbidden data with "__NORIGHTS__" or
 * throw USR_NO_DATA_RIGHT. Seen-maps passed down the recursion let shared or cyclic references
 * reuse an earlier result instead of being rebuilt. Owner context Guids set on an instance cascade
 * down to its nested objects, and equality, hashing and copying are defined over the keyed
 * properties.
 */
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;

namespace RALROVO.Domain2.Shared.DataModel
{
    /// <summary>
    /// T is used as the type of this instance: Copy casts to it, Equals requires the other object
    /// to be one, and CheckPermission passes this as T to the permission manager. Every TEnumKey
    /// member name is looked up as a public property name on the runtime type. If a member has no
    /// matching property, loading or reading that key throws UNKNOWN_ERROR.
    /// </summary>
    public abstract class KVDataBase<T, TEnumKey> : IKVData<TEnumKey> where T : class, IKVData<TEnumKey> where TEnumKey : struct, IComparable, IConvertible, IFormattable
    {
        /// <summary>
        /// Keys that the read paths leave out. GetKVData skips them unless forceAllKeys is true,
        /// and GetKVData_CheckPermissions always skips them. The list starts empty, and derived
        /// classes add to it.
        /// </summary>
        protected List<TEnumKey> m_WriteOnlyKeys;
        /// <summary>
        /// Keys that loading leaves untouched. LoadFromKVData skips them unless forceAllKeys is
        /// true, and LoadFromKVData_CheckPermissions always skips them, including in its create
        /// check.
        /// </summary>
        protected List<TEnumKey> m_ReadOnlyKeys;
        /// <summary>
        /// When true, load and get register this instance in the shared seen-map before descending,
        /// so a nested reference back to the same input list or instance reuses the earlier result
        /// instead of recursing again. When false, this instance is never registered in a seen-map.
        /// </summary>
        protected bool m_SupportRecursion;
        /// <summary>
        /// Backing fields for the owner context properties. Guid.Empty means unset, and the load
        /// methods fall back to these values only when they are non-empty.
        /// </summary>
        private Guid m_OwnerContext_User;
        private Guid m_OwnerContext_Domain;

        /// <summary>
        /// Starts with no read-only or write-only keys and with recursion tracking off. Derived
        /// classes change these fields to restrict keys or enable cycle reuse.
        /// </summary>
        public KVDataBase()
        {
            m_ReadOnlyKeys = new List<TEnumKey>();
            m_WriteOnlyKeys = new List<TEnumKey>();
            m_SupportRecursion = false;
        }

        #region Load

        /// <summary>
        /// Assigns one incoming value to the property named after key, choosing a parse by the
        /// property's declared type. Nested IKVData values and lists of them are created with
        /// Activator and loaded with the same permission mode, owners and seen-map, so the
        /// recursion continues through the tree. A value that reaches a typed branch but fails to
        /// parse throws INPUT_ERROR naming the key. A key with no property throws UNKNOWN_ERROR.
        /// </summary>
        private void SetPropertyFromKVData(TEnumKey key, object value,
            bool checkPermission, UserInfoBase user, Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes type, Domain2.Shared.Permissions.PermissionDataKeys.PermissionContext? context = null,
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = false, Dictionary<List<KeyValuePair<string, object>>, IKVData> passedDataForCheckStackOverflow = null)
        {
            // The lookup uses the enum member's name on the runtime type, so properties declared
            // in derived classes are found. For key Name this finds the public property Name.
            var prop = this.GetType().GetProperty(key.ToString());
            if (prop != null)
            {
                // A null value always enters this branch. An empty string enters only for the
                // nullable value types listed here. So "" for a string property stays "", and ""
                // for a TimeSpan? property goes on to the TimeSpan parse below.
                if (value == null ||
                    (value != null && value is string && string.IsNullOrEmpty(value.ToString()) && //empty string means null
                    (prop.PropertyType == typeof(Guid?)
                    || prop.PropertyType == typeof(bool?)
                    || prop.PropertyType == typeof(int?)
                    || prop.PropertyType == typeof(uint?)
                    || prop.PropertyType == typeof(DateTime?)
                    || DataModelHelpers.IsNullableEnum(prop.PropertyType))
                    ))
                {

                    // A null for a type that DataModelHelpers does not treat as nullable is
                    // reported as an internal error, not as an input error.
                    if (DataModelHelpers.IsNullable(prop.PropertyType))
                    {
                        // For key Phone, this looks for a bool or bool? property named
                        // PhoneIsSetToNull and sets it to true, marking that the input explicitly
                        // cleared the value. If no such property exists, only the value itself is
                        // nulled.
                        var checkIsSetToNull = key.ToString() + "IsSetToNull";
                        var propCheckIsSetToNull = this.GetType().GetProperty(checkIsSetToNull);
                        if (propCheckIsSetToNull != null)
                        {
                            if (propCheckIsSetToNull.PropertyType == typeof(bool) || propCheckIsSetToNull.PropertyType == typeof(bool?))
                            {
                                propCheckIsSetToNull.SetValue(this, true);
                            }
                        }
                        prop.SetValue(this, null);
                    }
                    else
                    {
                        throw new Exception.DomainException(Exception.DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Key is not nullable but value is null " + key.ToString());
                    }
                    // Returning here skips the type dispatch below, which calls ToString on the
                    // value.
                    return;
                }
                bool parsed = false;

                // A property declared as the IKVData interface itself cannot be instantiated. Its
                // value is accepted without error, and the property is left unchanged.
                if (prop.PropertyType == typeof(IKVData))
                {
                    parsed = true;
                }
                else if (typeof(IKVData).IsAssignableFrom(prop.PropertyType))
                {          
                    parsed = true;
                    // If the value cannot be turned into a key-value list, the conversion yields
                    // null and the property keeps its old value. Because parsed is already true,
                    // no error is raised.
                    var dic = DataModelHelpers.ConvertToListOfKeyValuePairs(value);
                    if (dic != null)
                    {
                        // The seen-map is keyed by list instance, because List<T> compares by
                        // reference. Only the very same input list object, registered earlier by a
                        // loading instance, is reused.
                        if (passedDataForCheckStackOverflow != null && passedDataForCheckStackOverflow.ContainsKey(dic))
                        {
                            // we will use already existing reference
                            prop.SetValue(this, passedDataForCheckStackOverflow[dic]);
                        }
                        else
                        {
                            // The property's concrete type needs a public parameterless
                            // constructor. The new child gets the same owners and seen-map. On the
                            // checked path it also gets the same user, type and context;
                            // forceAllKeys is passed only on the unchecked path.
                            IKVData data = (IKVData)Activator.CreateInstance(prop.PropertyType);
                            if (checkPermission)
                            {
                                data.LoadFromKVData_CheckPermissions(dic, user, type, context, domainObjectOwner, userObjectOwner, passedDataForCheckStackOverflow);
                            }
                            else
                            {
                                data.LoadFromKVData(dic, domainObjectOwner, userObjectOwner, forceAllKeys, passedDataForCheckStackOverflow);
                            }                        
                            prop.SetValue(this, data);
                        }
                    }
                }
                else if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    // Every List<> property counts as parsed. If its element type does not
                    // implement IKVData, the value is dropped without error and the property stays
                    // as it was.
                    parsed = true;
                    //list
                    var genType = prop.PropertyType.GetGenericArguments()[0]; //list type
                    if (prop.PropertyType.IsGenericType && typeof(IKVData).IsAssignableFrom(genType))
                    {
                        //if value is already list, allow direct copying
                        var typed = value as List<List<KeyValuePair<string, object>>>;
                        // A value that is already a list of key-value lists is used as is.
                        // Otherwise any enumerable is converted item by item, and items that do
                        // not convert are skipped. For three items where one fails to convert, the
                        // built list has two entries.
                        if (typed == null)
                        {
                            var enumerableOfPossibleKVLists = value as IEnumerable<object>;
                            if (enumerableOfPossibleKVLists != null)
                            {
                                typed = new List<List<KeyValuePair<string, object>>>();
                                foreach (var possibleKVList in enumerableOfPossibleKVLists)
                                {
                                    var kvList = DataModelHelpers.ConvertToListOfKeyValuePairs(possibleKVList);
                                    if (kvList != null)
                                    {
                                        typed.Add(kvList);
                                    }
                                }
                            }

                        }

                        // A null, non-enumerable or empty input leaves the existing list in place
                        // instead of clearing it.
                        if (typed != null && typed.Count > 0)
                        {
                            List<IKVData> dataList = (List<IKVData>)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(IKVData)));
                            foreach (var typedSub in typed)
                            {
                                if (typedSub != null)
                                {
                                    // SetPropertyFromKVData is called only from the two load
                                    // methods, and both create the seen-map before calling it, so
                                    // this lookup always runs on a dictionary.
                                    if (passedDataForCheckStackOverflow.ContainsKey(typedSub))
                                    {
                                        // we will use already existing reference
                                        dataList.Add(passedDataForCheckStackOverflow[typedSub]);
                                    }
                                    else
                                    {
                                        // Each element type needs a public parameterless
                                        // constructor. Elements load with the same permission
                                        // mode, owners and seen-map as the parent.
                                        IKVData data = (IKVData)Activator.CreateInstance(genType);
                                        if (checkPermission)
                                        {
                                            data.LoadFromKVData_CheckPermissions(typedSub, user, type, context, domainObjectOwner, userObjectOwner, passedDataForCheckStackOverflow);
                                        }
                                        else
                                        {
                                            data.LoadFromKVData(typedSub, domainObjectOwner, userObjectOwner, forceAllKeys, passedDataForCheckStackOverflow);
                                        }
                                        dataList.Add(data);
                                    }
                                }
                            }

                            // Convert dataList from List<IKVData> to List<genType>
                            var cast = typeof(Enumerable).GetMethod("Cast").MakeGenericMethod(genType).Invoke(null, new object[] { dataList });
                            // Generic lists are invariant, so a List<IKVData> cannot be assigned
                            // to a List<Concrete> property. Cast<genType> followed by ToList, both
                            // invoked by reflection with the runtime element type, builds a list
                            // of the declared type that holds the same instances.
                            var casted = typeof(Enumerable).GetMethod("ToList").MakeGenericMethod(genType).Invoke(null, new object[] { cast });

                            prop.SetValue(this, casted);
                        }
                    }
                }
                //Guid
                else if (prop.PropertyType == typeof(Guid?) || prop.PropertyType == typeof(Guid))
                {
                    // The scalar branches follow one pattern: the value is turned into text with
                    // ToString and parsed by a DataModelHelpers parser, and parsed is set only on
                    // success. So text such as "abc" for a Guid property ends in INPUT_ERROR.
                    // SetValue accepts the boxed result for both the plain and the nullable
                    // property type.
                    Guid val;
                    if (DataModelHelpers.TryParseGuid(value.ToString(), out val))
                    {
                        parsed = true;
                        prop.SetValue(this, val);
                    }
                }
                //bool
                else if (prop.PropertyType == typeof(bool?) || prop.PropertyType == typeof(bool))
                {
                    bool val;
                    if (DataModelHelpers.TryParseBool(value.ToString(), out val))
                    {
                        parsed = true;
                        prop.SetValue(this, val);
                    }
                }
                //int
                else if (prop.PropertyType == typeof(int?) || prop.PropertyType == typeof(int))
                {
                    int val;
                    if (DataModelHelpers.TryParseInt(value.ToString(), out val))
                    {
                        parsed = true;
                        prop.SetValue(this, val);
                    }
                }
                //uint
                else if (prop.PropertyType == typeof(uint?) || prop.PropertyType == typeof(uint))
                {
                    uint val;
                    if (DataModelHelpers.TryParseUint(value.ToString(), out val))
                    {
                        parsed = true;
                        prop.SetValue(this, val);
                    }
                }
                //DateTime
                else if (prop.PropertyType == typeof(DateTime?) || prop.PropertyType == typeof(DateTime))
                {
                    DateTime val;
                    if (DataModelHelpers.TryParseDateTime(value.ToString(), out val))
                    {
                        parsed = true;
                        prop.SetValue(this, val);
                    }
                }
                //TimeSpan
                else if (prop.PropertyType == typeof(TimeSpan?) || prop.PropertyType == typeof(TimeSpan))
                {
                    TimeSpan val;
                    if (DataModelHelpers.TryParseTimeSpan(value.ToString(), out val))
                    {
                        parsed = true;
                        prop.SetValue(this, val);
                    }
                }
                //string
                else if (prop.PropertyType == typeof(string))
                {
                    parsed = true;
                    // A string property accepts any value. Non-string values are stored as their
                    // ToString text.
                    prop.SetValue(this, value.ToString());
                }
                //Enums
                else if (prop.PropertyType.IsEnum || DataModelHelpers.IsNullableEnum(prop.PropertyType))
                {
                    // The enum parser is generic, so it is called through reflection with the enum
                    // type, after unwrapping Nullable<> if present. Invoke writes the out argument
                    // back into slot 1 of the argument array, which is why the parsed value is
                    // read from parseArguments[1].
                    var parseArguments = new object[] { value.ToString(), null };
                    bool isEnumParsed = (bool)typeof(DataModelHelpers)
                        .GetMethod("TryParseEnum")
                        .MakeGenericMethod(DataModelHelpers.IsNullableEnum(prop.PropertyType) ? Nullable.GetUnderlyingType(prop.PropertyType) : prop.PropertyType)
                        .Invoke(null, parseArguments);

                    if (isEnumParsed)
                    {
                        parsed = true;
                        prop.SetValue(this, parseArguments[1]);
                    }
                }
                else if (prop.PropertyType == typeof(object))
                {
                    parsed = true;
                    // An object-typed property takes the raw value without conversion, whether it
                    // is a nested list or any other input object.
                    prop.SetValue(this, value);
                }

                if (!parsed)
                {
                    // The message carries only the key name, for example "Birthday", so callers
                    // can tell which field failed to parse.
                    throw new Exception.DomainException(Exception.DomainExceptionType.INPUT_ERROR, (key.ToString()));
                }
            }
            else
            {
                // Reached when the key enum has a member with no matching property on the runtime
                // type.
                throw new Exception.DomainException(Exception.DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Key has not image in property: " + key.ToString());
            }

        }

        /// <summary>
        /// Loads values without permission checks. Null owner arguments fall back to this
        /// instance's owner contexts when those are non-empty, and the outermost call creates a new
        /// seen-map. Read-only keys are skipped unless forceAllKeys is true. After all keys are
        /// set, any non-null owners are assigned to the owner context properties, whose setters
        /// push them down to the loaded children.
        /// </summary>
        public virtual void LoadFromKVData(List<KeyValuePair<string, object>> kvdata, Guid? domainObjectOwner = null, Guid? userObjectOwner = null, bool forceAllKeys = false, Dictionary<List<KeyValuePair<string, object>>, IKVData> passedDataForCheckStackOverflow = null)
        {
            if (domainObjectOwner == null)
            {
                if (OwnerContext_Domain != Guid.Empty)
                {
                    domainObjectOwner = OwnerContext_Domain;
                }
            }
            if (userObjectOwner == null)
            {
                if (OwnerContext_User != Guid.Empty)
                {
                    userObjectOwner = OwnerContext_User;
                }
            }
            if (passedDataForCheckStackOverflow == null)
            {
                passedDataForCheckStackOverflow = new Dictionary<List<KeyValuePair<string, object>>, IKVData>();
            }
            // Registering before the key loop means a child whose input is this same list object
            // gets this instance back instead of a new copy, which ends the recursion on cyclic
            // input.
            if (m_SupportRecursion && !passedDataForCheckStackOverflow.ContainsKey(kvdata))
            {
                passedDataForCheckStackOverflow.Add(kvdata, this);
            }

            foreach (var kv in kvdata)
            {
                TEnumKey keyEnum;
                // Key names that are not defined members of TEnumKey are skipped without error.
                // The call below passes checkPermission as false, so the user and permission type
                // it carries are not consulted on this path.
                if (kv.Key.TryParseToEnumIfDefined(out keyEnum))
                {
                    //set value if it is not read only key or if overriding is forced
                    if (forceAllKeys || !(m_ReadOnlyKeys.Contains(keyEnum)))
                    {
                        //no need for permission check here
                        SetPropertyFromKVData(keyEnum, kv.Value, false, null, Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.AUTH, null, domainObjectOwner, userObjectOwner, forceAllKeys, passedDataForCheckStackOverflow);
                    }
                }
            }

            // Assigning here, after the children exist, lets the cascading setter reach every
            // nested object that was just loaded. If the owner arguments were null and the
            // contexts were empty, nothing is assigned.
            if (domainObjectOwner != null)
            {
                OwnerContext_Domain = domainObjectOwner.Value;
            }
            if (userObjectOwner != null)
            {
                OwnerContext_User = userObjectOwner.Value;
            }
        }
        #endregion

        #region Get

        /// <summary>
        /// Builds the output from each key value that DataModelHelpers.EnumGetValues returns.
        /// Write-only keys are skipped unless forceAllKeys is true, and a non-null keySelection
        /// keeps only the keys it lists. Keys whose property is null are left out instead of being
        /// sent empty. No permission checks are made, and nested objects are read with the same
        /// forceAllKeys and seen-map.
        /// </summary>
        public virtual List<KeyValuePair<string, object>> GetKVData(List<TEnumKey> keySelection, bool forceAllKeys = false, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null)
        {
            bool filledPartlyOut;

            // The key count presizes the output list to the largest number of entries it can hold.
            IEnumerable<TEnumKey> enumKeys = DataModelHelpers.EnumGetValues<TEnumKey>();
            var output = new List<KeyValuePair<string, object>>(enumKeys.Count());
            if (passedDataForCheckStackOverflow == null)
            {
                // The map compares by identity, not by the content-based Equals and GetHashCode
                // this class overrides. So two distinct objects with equal contents get separate
                // entries, and an object's entry does not move as its properties change.
                passedDataForCheckStackOverflow = new Dictionary<IKVData, List<KeyValuePair<string, object>>>(new ReferenceComparer());
            }
            // The still-empty output list is registered. A nested reference back to this instance
            // gets this same list, which is filled by the time the outer call returns.
            if (m_SupportRecursion && !passedDataForCheckStackOverflow.ContainsKey(this))
            {
                passedDataForCheckStackOverflow.Add(this, output);
            }

            foreach (var key in enumKeys)
            {
                if (forceAllKeys || !(m_WriteOnlyKeys.Contains(key))) //do not output write only keys and write only keys
                {
                    if (keySelection == null || keySelection.Contains(key)) //if no keys are provided, return all, otherwise return selected one
                    {
                        object val = string.Empty;
                        var isValueNull = false;
                        // With checkPermission false, the partial-fill flag and the SCHEMA type
                        // are not used by the read.
                        val = GetPropertyToKVData(key, false, null, Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.SCHEMA, out filledPartlyOut, out isValueNull, null, forceAllKeys, passedDataForCheckStackOverflow);

                        //only keys with values are returned
                        if (!isValueNull)
                        {
                            // Entries are keyed by enum member name, the same names that
                            // LoadFromKVData parses.
                            output.Add(new KeyValuePair<string, object>(key.ToString(), val));
                        }
                    }
                }
            }
            return output;
        }
        /// <summary>
        /// Same as the overload above with no key selection, so every readable key is considered.
        /// </summary>
        public virtual List<KeyValuePair<string, object>> GetKVData(bool forceAllKeys = false, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null)
        {
            return GetKVData(null, forceAllKeys, passedDataForCheckStackOverflow);
        }

        /// <summary>
        /// Reads one property and turns it into an output value. Nested IKVData becomes its
        /// key-value list, and a list becomes an array of such lists. Enums become their numeric
        /// value as text, DateTime and TimeSpan go through formatting extensions, and everything
        /// else goes through ToString. isValueNull reports a null property so callers can omit the
        /// key. filledPartly reports that some nested data was withheld for lack of rights.
        /// </summary>
        private object GetPropertyToKVData(TEnumKey key, bool checkPermission, UserInfoBase user, Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, out bool isValueNull, Domain2.Shared.Permissions.PermissionDataKeys.PermissionContext? context = null, bool forceAllKeys = false, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null)
        {
            filledPartly = false;
            isValueNull = false;
            var prop = this.GetType().GetProperty(key.ToString());
            if (prop != null)
            {
                var val = prop.GetValue(this);
                if (val != null)
                {
                    //IKVData
                    if (typeof(IKVData).IsAssignableFrom(prop.PropertyType))
                    {
                        IKVData data = (IKVData)val;

                        // A nested instance already in the map returns its earlier output list
                        // directly. This breaks cycles and lets shared children appear as one
                        // shared list.
                        if (passedDataForCheckStackOverflow != null && passedDataForCheckStackOverflow.ContainsKey(data))
                        {
                            //if we already passed this data in previous iterations, just return the same data we have from past iterations
                            return passedDataForCheckStackOverflow[data];
                        }

                        // A nested read refused with USR_NO_DATA_RIGHT becomes the "__NORIGHTS__"
                        // marker for this key, with filledPartly set. Any other domain error
                        // propagates.
                        try
                        {
                            if (checkPermission)
                            {
                                return data.GetKVData_CheckPermissions(user, type, out filledPartly, context, passedDataForCheckStackOverflow);
                            }
                            return data.GetKVData(forceAllKeys, passedDataForCheckStackOverflow);
                        }
                        catch (Exception.DomainException e)
                        {
                            if (e.ExceptionType == Exception.DomainExceptionType.USR_NO_DATA_RIGHT)
                            {
                                filledPartly = true;
                                return "__NORIGHTS__";
                            }
                            throw e;
                        }
                    }
                    //list
                    else if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        List<List<KeyValuePair<string, object>>> outputAll = new List<List<KeyValuePair<string, object>>>();
                        List<KeyValuePair<string, object>> lastOutput = new List<KeyValuePair<string, object>>();
                        // Forbidden items are counted, not added. If all items are forbidden, the
                        // whole key becomes "__NORIGHTS__". If only some are, one extra entry is
                        // appended that takes its key from the last non-empty permitted item's
                        // first pair and has "__NORIGHTS__" as its value. For example, with 3 items and 1
                        // forbidden, the result has 2 entries plus the marker.
                        int countOfForbidenData = 0;
                        // Each element is read on its own, so a refused item drops only that item
                        // and the loop goes on to the next.
                        foreach (IKVData lPropData in ((IList)val).Cast<IKVData>())
                        {
                            try
                            {
                                if (passedDataForCheckStackOverflow != null && passedDataForCheckStackOverflow.ContainsKey(lPropData))
                                {
                                    //if we already passed this data in previous iterations, just return the same data we have from past iterations
                                    outputAll.Add(passedDataForCheckStackOverflow[lPropData]);
                                    // In checked mode, a reused output also becomes lastOutput,
                                    // even if that list is still empty.
                                    if (checkPermission)
                                    {
                                        lastOutput = passedDataForCheckStackOverflow[lPropData];
                                    }
                                }
                                else if (checkPermission)
                                {
                                    var itemOutput = lPropData.GetKVData_CheckPermissions(user, type, out bool itemFilledPartly, context, passedDataForCheckStackOverflow);
                                    // The flags of all items are combined with OR, so one partly
                                    // filled item marks the whole key as partly filled.
                                    filledPartly |= itemFilledPartly;
                                    outputAll.Add(itemOutput);
                                    if (itemOutput.Count > 0)
                                        lastOutput = itemOutput;
                                }
                                else
                                {
                                    outputAll.Add(lPropData.GetKVData(forceAllKeys, passedDataForCheckStackOverflow));
                                }

                            }
                            catch (Exception.DomainException e)
                            {
                                if (e.ExceptionType == Exception.DomainExceptionType.USR_NO_DATA_RIGHT)
                                {
                                    filledPartly = true;
                                    countOfForbidenData++;
                                }
                                else
                                {
                                    throw e;
                                }
                            }
                        }
                        // Without checkPermission, counted refusals do not change the output. The
                        // item entries that were read are returned as they are.
                        if (checkPermission && countOfForbidenData > 0)
                        {
                            if (countOfForbidenData == ((IList)val).Count)
                            {
                                //of no data have permissions, return '__NORIGHTS__'
                                return "__NORIGHTS__";
                            }
                            else if (lastOutput.Count > 0)
                            {
                                //Simple but importan information for rendering in client site => It is List, not data, 
                                outputAll.Add(new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(lastOutput[0].Key, "__NORIGHTS__") });
                            }
                        }
                        // The list value is returned as an array of per-item lists, not as a List.
                        return outputAll.ToArray();
                    }
                    else if (prop.PropertyType.IsEnum || DataModelHelpers.IsNullableEnum(prop.PropertyType))
                    {
                        //typewise enum string value conversion
                        var underlyingType = Enum.GetUnderlyingType(DataModelHelpers.IsNullableEnum(prop.PropertyType) ? Nullable.GetUnderlyingType(prop.PropertyType) : prop.PropertyType);
                        // The boxed enum is converted to its underlying integer type, so a member
                        // whose value is 2 is output as "2", not as its name.
                        object converted = Convert.ChangeType(val, underlyingType);
                        return converted.ToString();
                    }
                    //nullables
                    else if (prop.PropertyType == typeof(DateTime?) || prop.PropertyType == typeof(DateTime))
                    {
                        // DateTimeFormat and TimeSpanFormat are extensions from the
                        // DataModel.Extensions namespace, and their results are passed through
                        // ToString.
                        return ((DateTime)val).DateTimeFormat(true).ToString();
                    }
                    else if (prop.PropertyType == typeof(TimeSpan?) || prop.PropertyType == typeof(TimeSpan))
                    {
                        return ((TimeSpan)val).TimeSpanFormat().ToString();
                    }
                    else
                    {
                        return (val.ToString());
                    }
                }
                else
                {
                    // An empty string is returned as a placeholder. Callers check isValueNull and
                    // leave the key out.
                    isValueNull = true;
                    return string.Empty;
                }
            }
            else
            {
                // Same missing-property case as on load.
                throw new Exception.DomainException(Exception.DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Key has not image in property: " + key.ToString());
            }
        }
        #endregion

        #region Load & Get With Permission

        /// <summary>
        /// Loads values with permission checks for write-type actions: SCHEMA, LOGOUT, CREATE,
        /// CREATE_SELF, DELETE, DELETE_SELF, UPDATE and UPDATE_SELF. Any other type throws
        /// UNKNOWN_ERROR before any key is set. All non-read-only keys are assigned first, and
        /// nested objects load through this same method, so a child's refusal aborts the parent's
        /// load. Rights are checked only after that: SCHEMA and LOGOUT skip the check, create
        /// checks once per sent key, and update and delete check the Guid key once.
        /// </summary>
        public virtual void LoadFromKVData_CheckPermissions(List<KeyValuePair<string, object>> kvdata, UserInfoBase user, Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes type, Domain2.Shared.Permissions.PermissionDataKeys.PermissionContext? context = null,
            Guid? domainObjectOwner = null, Guid? userObjectOwner = null, Dictionary<List<KeyValuePair<string, object>>, IKVData> passedDataForCheckStackOverflow = null)
        {

            if (domainObjectOwner == null)
            {
                if (OwnerContext_Domain != Guid.Empty)
                {
                    domainObjectOwner = OwnerContext_Domain;
                }
            }
            if (userObjectOwner == null)
            {
                if (OwnerContext_User != Guid.Empty)
                {
                    userObjectOwner = OwnerContext_User;
                }
            }
            if (passedDataForCheckStackOverflow == null)
            {
                passedDataForCheckStackOverflow = new Dictionary<List<KeyValuePair<string, object>>, IKVData>();
            }
            // Same cycle registration as in LoadFromKVData, done before any child is loaded.
            if (m_SupportRecursion && !passedDataForCheckStackOverflow.ContainsKey(kvdata))
            {
                passedDataForCheckStackOverflow.Add(kvdata, this);
            }

            if (type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.SCHEMA ||
                type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.LOGOUT ||
                type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.CREATE ||
                type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.CREATE_SELF ||
                type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.DELETE ||
                type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.DELETE_SELF ||
                type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.UPDATE ||
                type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.UPDATE_SELF)
            {


                foreach (var kv in kvdata)
                {
                    TEnumKey keyEnum;
                    if (kv.Key.TryParseToEnumIfDefined(out keyEnum))
                    {
                        //do not update readonly keys
                        if (!m_ReadOnlyKeys.Contains(keyEnum))
                        {
                            // This path has no forceAllKeys, so read-only keys are never written
                            // through it. Nested children are loaded by the checked method as well
                            // and follow their own read-only lists.
                            SetPropertyFromKVData(keyEnum, kv.Value, true, user, type, context, domainObjectOwner, userObjectOwner, false, passedDataForCheckStackOverflow);
                        }
                    }
                }

                // Owner contexts are assigned before the rights checks below, so CheckPermission
                // receives this instance already carrying the owners from the arguments or the
                // fallbacks.
                if (domainObjectOwner != null)
                {
                    OwnerContext_Domain = domainObjectOwner.Value;
                }
                if (userObjectOwner != null)
                {
                    OwnerContext_User = userObjectOwner.Value;
                }

                if (type != Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.SCHEMA &&
                    type != Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.LOGOUT)
                {
                    if (type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.CREATE ||
                        type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.CREATE_SELF)
                    {
                        // On create, each writable key that is sent is checked as the record's Guid key
                        // (PermissionManager decides CREATE per record: it refuses CREATE on any
                        // key but Guid, and 261's relations grant CREATE on Guid only; checked by its own
                        // name no create could pass). A refusal aborts with USR_NO_DATA_RIGHT, naming the
                        // type, action and key.
                        // A type with no Guid key (a wrapper: UserInfoFull) is left to its parts, as update
                        // and delete below leave it.
                        TEnumKey keyEnumGuidCreate;
                        bool hasGuidKey = "Guid".TryParseToEnumIfDefined(out keyEnumGuidCreate);
                        foreach (var kv in kvdata)
                        {
                            TEnumKey keyEnum;
                            // Unknown and read-only keys are skipped, so a create whose payload
                            // holds only such keys passes with no check at all. The same Guid
                            // check repeats for each remaining key, and the first refusal throws.
                            if (hasGuidKey && kv.Key.TryParseToEnumIfDefined(out keyEnum) &&
                                (!m_ReadOnlyKeys.Contains(keyEnum)) &&
                                (!CheckPermission(keyEnumGuidCreate, user, type, context)))


                            {
                                // For a refused create that sent key Name, the message takes the
                                // shape TypeName@CREATE:Name. The key named is the sent key, not
                                // Guid.
                                throw new Exception.DomainException(DomainExceptionType.USR_NO_DATA_RIGHT, (this.GetType().ToString()) + "@" + type.ToString() + ":" + keyEnum.ToString());
                            }
                        }
                    }
                    else
                    {
                        //check general guid right (it does not differ between keys, whole object must have right for everything else than create)
                        TEnumKey keyEnumGuid;
                        // A type whose key enum has no Guid member skips this check entirely.
                        if ("Guid".TryParseToEnumIfDefined(out keyEnumGuid) && !CheckPermission(keyEnumGuid, user, type, context))
                        {
                            throw new Exception.DomainException(DomainExceptionType.USR_NO_DATA_RIGHT, (this.GetType().ToString()) + "@" + type.ToString() + ":" + keyEnumGuid.ToString());
                        }
                    }
                }
            }
            else
            {
                throw new Exception.DomainException(Exception.DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Bad permision type.");
            }
        }

        /// <summary>
        /// Reads values for READ or READ_SELF only; other types throw UNKNOWN_ERROR. Each selected,
        /// non-write-only key with a non-null value is read, with nested children checked by their
        /// own rules, and is then checked with CheckPermission. A refused key is still listed, but
        /// with "__NORIGHTS__" as its value. filledPartly ends true if any key was refused or any
        /// nested read was partly filled.
        /// </summary>
        public virtual List<KeyValuePair<string, object>> GetKVData_CheckPermissions(List<TEnumKey> keySelection, UserInfoBase user, Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Domain2.Shared.Permissions.PermissionDataKeys.PermissionContext? context = null, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null)
        {
            // This initial true is never read, because each GetPropertyToKVData call overwrites it
            // through its out parameter.
            bool filledPartlyHit = true;
            filledPartly = false;

            IEnumerable<TEnumKey> enumKeys = DataModelHelpers.EnumGetValues<TEnumKey>();
            var output = new List<KeyValuePair<string, object>>(enumKeys.Count());
            if (passedDataForCheckStackOverflow == null)
            {
                passedDataForCheckStackOverflow = new Dictionary<IKVData, List<KeyValuePair<string, object>>>(new ReferenceComparer());
            }
            if (m_SupportRecursion && !passedDataForCheckStackOverflow.ContainsKey(this))
            {
                passedDataForCheckStackOverflow.Add(this, output);
            }

            if (type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.READ || type == Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.READ_SELF)
            {
                foreach (var key in enumKeys)
                {
                    if (!m_WriteOnlyKeys.Contains(key)) //do not output write only keys
                    {

                        if (keySelection == null || keySelection.Contains(key)) //if no keys are provided, return all, otherwise return selected one
                        {
                            object val = string.Empty;
                            bool isValueNull = false;

                            bool forcedAllKeys = false;
                            // The value is read before the key's own permission is checked, so
                            // nested reads run even for a key that is then masked.
                            val = GetPropertyToKVData(key, true, user, type, out filledPartlyHit, out isValueNull, context, forcedAllKeys, passedDataForCheckStackOverflow);

                            if (!isValueNull)
                            {

                                // Keys with a null value never reach this check and are simply
                                // absent from the output.
                                if (CheckPermission(key, user, type, context))
                                {
                                    //ok
                                    filledPartly = filledPartly || filledPartlyHit;
                                }
                                else
                                {
                                    val = "__NORIGHTS__"; //FORBIDEN
                                    filledPartly = filledPartly || true;
                                }
                                output.Add(new KeyValuePair<string, object>(key.ToString(), val));
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception.DomainException(Exception.DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Bad permision type.");
            }
            // For example, if keys Name and Email are both refused, the output is
            // Name="__NORIGHTS__" and Email="__NORIGHTS__". It is cleared here, and the next check
            // throws. If Name were permitted, both entries would be returned with filledPartly
            // true.
            if (filledPartly && output.All(x => x.Value is string && (string)x.Value == "__NORIGHTS__"))
            {
                output.Clear();
            }

            // A caller gets USR_NO_DATA_RIGHT when nothing readable is left, and a parent catches
            // it in GetPropertyToKVData and shows the child as "__NORIGHTS__". An object whose
            // properties are all null and had no refusals returns an empty list instead.
            if (filledPartly && output.Count == 0)
            {
                throw new Exception.DomainException(Exception.DomainExceptionType.USR_NO_DATA_RIGHT);
            }

            return output;
        }

        /// <summary>
        /// Same as the overload above with no key selection.
        /// </summary>
        public virtual List<KeyValuePair<string, object>> GetKVData_CheckPermissions(UserInfoBase user, Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Domain2.Shared.Permissions.PermissionDataKeys.PermissionContext? context = null, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null)
        {
            return GetKVData_CheckPermissions(null, user, type, out filledPartly, context, passedDataForCheckStackOverflow);
        }

        /// <summary>
        /// Derived classes can override this to change the per-key rule. The default asks
        /// PermissionManager.IsPermitted, passing this instance as T.
        /// </summary>
        protected virtual bool CheckPermission(TEnumKey key, UserInfoBase user, Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes type, Domain2.Shared.Permissions.PermissionDataKeys.PermissionContext? context = null)
        {
            return Domain2.Shared.Permissions.PermissionManager.IsPermitted<T, TEnumKey>(user, this as T, key, type, context);
        }
        #endregion

        #region cross-linking/altering in IKVData
        /// <summary>
        /// Setting the user owner stores the value and pushes it into every direct IKVData property
        /// and every element of IKVData-typed list properties, whose setters recurse further. The
        /// inequality check before each assignment stops the walk on cycles. When a child refers
        /// back to this object, this field already holds the new value, so the child does not
        /// assign it again.
        /// </summary>
        public Guid OwnerContext_User
        {
            get { return m_OwnerContext_User; }
            set
            {
                m_OwnerContext_User = value;

                foreach (var key in DataModelHelpers.EnumGetValues<TEnumKey>())
                {
                    // Null properties are skipped, and so are list properties whose element type
                    // does not implement IKVData.
                    var propInfo = this.GetType().GetProperty(key.ToString());

                    if (propInfo != null)
                    {
                        var val = propInfo.GetValue(this);
                        if (val != null)
                        {
                            if (typeof(IKVData).IsAssignableFrom(propInfo.PropertyType))
                            {
                                //IKVData
                                var cast = val as IKVData;
                                if (cast != null && cast.OwnerContext_User != value)
                                {
                                    cast.OwnerContext_User = value;
                                }
                            }
                            else if (propInfo.PropertyType.IsGenericType && propInfo.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                            {
                                //list
                                var genType = propInfo.PropertyType.GetGenericArguments()[0]; //list type
                                if (propInfo.PropertyType.IsGenericType && typeof(IKVData).IsAssignableFrom(genType))
                                {
                                    var cast = (IEnumerable<IKVData>)val;
                                    foreach (var ikvdata in cast)
                                    {
                                        if (ikvdata.OwnerContext_User != value)
                                        {
                                            ikvdata.OwnerContext_User = value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works like OwnerContext_User, but for the domain owner.
        /// </summary>
        public Guid OwnerContext_Domain
        {
            get { return m_OwnerContext_Domain; }
            set
            {
                m_OwnerContext_Domain = value;

                foreach (var key in DataModelHelpers.EnumGetValues<TEnumKey>())
                {
                    var propInfo = this.GetType().GetProperty(key.ToString());

                    if (propInfo != null)
                    {
                        var val = propInfo.GetValue(this);
                        if (val != null)
                        {
                            if (typeof(IKVData).IsAssignableFrom(propInfo.PropertyType))
                            {
                                //IKVData
                                var cast = val as IKVData;
                                if(cast != null && cast.OwnerContext_Domain != value)
                                {
                                    cast.OwnerContext_Domain = value;
                                }
                            }
                            else if (propInfo.PropertyType.IsGenericType && propInfo.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                            {
                                //list
                                var genType = propInfo.PropertyType.GetGenericArguments()[0]; //list type
                                if (propInfo.PropertyType.IsGenericType && typeof(IKVData).IsAssignableFrom(genType))
                                {
                                    var cast = (IEnumerable<IKVData>)val;
                                    foreach (var ikvdata in cast)
                                    {
                                        if (ikvdata.OwnerContext_Domain != value)
                                        {
                                            ikvdata.OwnerContext_Domain = value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Hash, Equal && Copy
        /// <summary>
        /// XORs the hashes of all non-null keyed property values with the hashes of the two owner
        /// contexts. The hash reads current property values, so it changes whenever a property
        /// does. XOR also cancels pairs: two properties holding the same Guid contribute nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;

            IEnumerable<TEnumKey> keys = DataModelHelpers.EnumGetValues<TEnumKey>();
            foreach (var key in keys)
            {
                var prop = GetType().GetProperty(key.ToString());
                var valOfProp = prop.GetValue(this);
                if (valOfProp != null)
                {
                    // List-valued properties contribute their reference hash, because List<T> does
                    // not override GetHashCode.
                    hash ^= valOfProp.GetHashCode();
                }
            }
            hash ^= OwnerContext_Domain.GetHashCode();
            hash ^= OwnerContext_User.GetHashCode();
            return hash;

        }

        /// <summary>
        /// Two instances are equal when obj is a T, every keyed property matches by Equals (two
        /// nulls count as a match), and both owner contexts are equal. Properties are looked up on
        /// this instance's runtime type and read from both objects. Nested IKVData properties
        /// compare through their own overridden Equals, while List-valued ones compare by
        /// reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            T t = obj as T;
            if (t == null)
            {
                return false;
            }


            //compare all keys and data of all classes
            bool output = true;
            IEnumerable<TEnumKey> keys = DataModelHelpers.EnumGetValues<TEnumKey>();
            foreach (var key in keys)
            {
                var prop = GetType().GetProperty(key.ToString());
                var valOfThisProp = prop.GetValue(this);
                var valOfInstProp = prop.GetValue(t);
                // The loop does not stop at the first difference, so every key is still read.
                output = output && ((valOfThisProp == null && valOfInstProp == null) || (valOfThisProp != null && valOfThisProp.Equals(valOfInstProp)));
            }

            output = output && this.OwnerContext_Domain.Equals(t.OwnerContext_Domain) && this.OwnerContext_User.Equals(t.OwnerContext_User);

            return output;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Value fields and owner contexts are copied, while
        /// nested objects, lists, and the read-only and write-only key lists are shared with the
        /// original.
        /// </summary>
        public virtual T Copy()
        {
            return (T)this.MemberwiseClone();
        }

        /// <summary>
        /// Compares by identity and uses the runtime's identity hash, ignoring the content-based
        /// Equals and GetHashCode overrides. The read-side seen-maps are built with this comparer.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<IKVData>
        {
            public bool Equals(IKVData x, IKVData y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(IKVData obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
        #endregion
    }
}
