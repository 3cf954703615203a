/*
 * Base class for entities that travel as lists of string/object key/value pairs. Reflection maps
 * each member of the key enum TEnumKey to the public property with the same name. Loading runs
 * LoadFromKVData or LoadFromKVData_CheckPermissions into SetPropertyFromKVData, which parses each
 * value by the property's type and recurses into nested IKVData and List<IKVData> properties.
 * Emitting runs GetKVData or GetKVData_CheckPermissions into GetPropertyToKVData, which formats
 * values the same way; the checked paths put the "__NORIGHTS__" marker in place of denied values
 * and report this through filledPartly. The domain and user owner Guids are stored after each load
 * and pushed down into nested entities whenever they are set.
 */
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using RALROVO.Domain2.Shared.DataModel.Extensions;

namespace RALROVO.Domain2.Shared.DataModel
{
    /// <summary>
    /// T is the concrete subclass: Equals casts to it, Copy returns it, and CheckPermission passes
    /// this as T to the permission manager.
    /// </summary>
    public abstract class KVDataBase<T, TEnumKey> : IKVData<TEnumKey>
        where T : class, IKVData<TEnumKey>
        where TEnumKey : struct, IComparable, IConvertible, IFormattable
    {

        /// <summary>
        /// Keys left out by GetKVData unless forceAllKeys is set, and always left out by
        /// GetKVData_CheckPermissions. The list is empty unless a subclass fills it.
        /// </summary>
        protected List<TEnumKey> m_WriteOnlyKeys;
        /// <summary>
        /// Keys skipped on load: by LoadFromKVData unless forceAllKeys is set, and always by
        /// LoadFromKVData_CheckPermissions, which also leaves them out of its per-key self
        /// permission check.
        /// </summary>
        protected List<TEnumKey> m_ReadOnlyKeys;

        /// <summary>
        /// Guid.Empty means no owner: the load methods only fall back to a stored owner that is not
        /// Guid.Empty.
        /// </summary>
        private Guid m_OwnerContext_User;
        private Guid m_OwnerContext_Domain;

        public KVDataBase()
        {
            m_ReadOnlyKeys = new List<TEnumKey>();
            m_WriteOnlyKeys = new List<TEnumKey>();
        }


        #region Interface IKVData

        #region Private methods

        /// <summary>
        /// Assigns one incoming value to the property named by key and converts it to that
        /// property's type. checkPermission picks whether nested entities are loaded with
        /// permission checks (user, type and context) or without them (forceAllKeys). Throws
        /// INPUT_ERROR with the key name when the value fits no branch or fails to parse, and
        /// UNKNOWN_ERROR when no property has the key's name.
        /// </summary>
        private void SetPropertyFromKVData(TEnumKey key, Object value, bool checkPermission, UserInfoBase user, PermissionDataKeys.PermissionTypes type,
            Nullable<PermissionDataKeys.PermissionContext> context = null, Nullable<Guid> domainObjectOwner = null, Nullable<Guid> userObjectOwner = null, bool forceAllKeys = false)
        {
            // GetProperty(string) finds only a public instance property whose name matches
            // exactly, so key names and property names must be spelled the same.
            PropertyInfo property = this.GetType().GetProperty(key.ToString());

            if (property != null)
            {
                //value is null = > postgres return (null) => Set ptoperty to null if Type is Nullable 
                if (value == null
                    || (value != null && value is string && String.IsNullOrEmpty(value.ToString())
                    && (property.PropertyType == typeof(Nullable<Guid>)
                    || property.PropertyType == typeof(Nullable<Boolean>)
                    || property.PropertyType == typeof(Nullable<Int32>)
                    || property.PropertyType == typeof(Nullable<UInt32>)
                    || property.PropertyType == typeof(Nullable<DateTime>)
                    || property.PropertyType.IsNullableEnum())
                    ))
                {
                    // Reached for a null value, or for an empty string aimed at a nullable Guid,
                    // bool, int, uint, DateTime or nullable enum. For example, "" for a
                    // Nullable<Int32> clears the property to null, while "" for a String property
                    // skips this block and is stored as "".
                    if (property.PropertyType.IsNullable())
                    {
                        // When a bool or bool? property named "<Key>IsSetToNull" exists, it is set
                        // to true. This records that the key arrived explicitly as null, which an
                        // absent key never does, because absent keys never reach this method.
                        string isNullPropertyKeyNamr = key.ToString() + "IsSetToNull";
                        PropertyInfo isNullProperty = this.GetType().GetProperty(isNullPropertyKeyNamr);
                        if (isNullProperty != null)
                        {
                            if (
                                isNullProperty.PropertyType == typeof(bool) || isNullProperty.PropertyType == typeof(Nullable<Boolean>)
                            )
                            {
                                isNullProperty.SetValue(this, true);
                            }
                        }
                        property.SetValue(this, null);
                        return;

                    }
                    else
                    {
                        // A null value for a property whose type is not nullable is treated as an
                        // internal error rather than a bad input.
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Key is not nullable but value is null " + key.ToString());
                    }
                }



                // From here on value is never null, because every null case above either returns
                // or throws. Each branch that accepts the value sets this flag. A property type
                // matching no branch, or a parse that fails, ends in the INPUT_ERROR below.
                bool parsedSuccessfully = false; //Check if all cases are correctly catched - otherwise error notification
                // A property declared exactly as IKVData is accepted but left unchanged.
                if (property.PropertyType == typeof(IKVData)) // object type
                {
                    parsedSuccessfully = true;
                    //Value is IKVData -> Load KVData from value
                }
                else if (typeof(IKVData).IsAssignableFrom(property.PropertyType))
                {
                    // A concrete nested entity is rebuilt from scratch. The helper turns the value
                    // into a key/value list; if that gives null, the property keeps its old value.
                    // Activator.CreateInstance needs the nested type to have a parameterless
                    // constructor.
                    parsedSuccessfully = true;
                    //Load KVData from value
                    var valueAsKVData = DataModelHelpers.ConvertToListOfKeyValuePairs(value);
                    if (valueAsKVData != null)
                    {
                        IKVData propNewInstance = (IKVData)Activator.CreateInstance(property.PropertyType);
                        if (checkPermission)
                        {
                            propNewInstance.LoadFromKVData_CheckPermissions(valueAsKVData, user, type, context, domainObjectOwner, userObjectOwner);
                        }
                        else
                        {
                            // forceAllKeys passes down only on the unchecked path; the checked
                            // path uses the child's own read-only filtering.
                            propNewInstance.LoadFromKVData(valueAsKVData, domainObjectOwner, userObjectOwner, forceAllKeys);
                        }
                        property.SetValue(this, propNewInstance);
                    }
                }
                else if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    parsedSuccessfully = true;
                    // For a List<X> property, work is done only when X implements IKVData. Lists
                    // of other element types count as parsed but are never assigned.
                    Type innerTypeGenericList = property.PropertyType.GetGenericArguments()[0];

                    if (property.PropertyType.IsGenericType && typeof(IKVData).IsAssignableFrom(innerTypeGenericList))
                    {
                        //Load KVData from value
                        var valueAsKVData = value as List<List<KeyValuePair<String, Object>>>;
                        // Values that are not already a list of key/value lists are accepted as
                        // any IEnumerable<Object>, and each element is converted on its own.
                        // Elements the helper cannot convert are dropped without error.
                        if (valueAsKVData == null)//Fix for result conveted from Posgres - Convertion to List of keyvalpairs is done somewhere else
                        {
                            IEnumerable<Object> valueEnumerable = value as IEnumerable<Object>;
                            if (valueEnumerable != null)
                            {
                                valueAsKVData = new List<List<KeyValuePair<String, Object>>>();
                                foreach (var it in valueEnumerable)
                                {
                                    var keyPairEnumList = DataModelHelpers.ConvertToListOfKeyValuePairs(it);
                                    if (keyPairEnumList != null)
                                    {
                                        valueAsKVData.Add(keyPairEnumList);
                                    }
                                }
                            }

                        }

                        // An empty or unconvertible input leaves the property as it was; it is not
                        // replaced by an empty list.
                        if (valueAsKVData != null && valueAsKVData.Count > 0)
                        {
                            // Items are first collected as List<IKVData>, because X is only known
                            // at run time.
                            List<IKVData> newlist = (List<IKVData>)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(IKVData)));

                            foreach (var itKVValue in valueAsKVData)
                            {
                                if (itKVValue != null)
                                {
                                    IKVData propNewInstance = (IKVData)Activator.CreateInstance(innerTypeGenericList);
                                    if (checkPermission)
                                    {
                                        propNewInstance.LoadFromKVData_CheckPermissions(itKVValue, user, type, context, domainObjectOwner, userObjectOwner);
                                    }
                                    else
                                    {
                                        propNewInstance.LoadFromKVData(itKVValue, domainObjectOwner, userObjectOwner, forceAllKeys);
                                    }
                                    newlist.Add(propNewInstance);
                                }
                            }

                            // Enumerable.Cast<X> and ToList<X> are invoked by reflection to turn
                            // the List<IKVData> into a real List<X>. The property setter would
                            // reject a List<IKVData>.
                            var castMethod = typeof(System.Linq.Enumerable).GetMethod("Cast", BindingFlags.Static | BindingFlags.Public).MakeGenericMethod(new Type[] { innerTypeGenericList });

                            var castedResult = castMethod.Invoke(null, new List<IKVData>[] { newlist });


                            MethodInfo toListGenericMethod = typeof(System.Linq.Enumerable).GetMethod("ToList", BindingFlags.Static | BindingFlags.Public).MakeGenericMethod(innerTypeGenericList);
                            object uitems = toListGenericMethod.Invoke(null, new object[] { castedResult });

                            property.SetValue(this, uitems);
                        }
                    }
                }
                else if (property.PropertyType == typeof(Nullable<Guid>) || property.PropertyType == typeof(Guid))
                {

                    Guid parsedValue;
                    // Guid, bool, int, uint, DateTime and TimeSpan all parse value.ToString(), so
                    // both raw text and already typed values such as a Guid or an int are
                    // accepted.
                    if (DataModelHelpers.TryParseGuid(value.ToString(), out parsedValue))
                    {
                        parsedSuccessfully = true;
                        property.SetValue(this, parsedValue);
                    }
                }
                else if (property.PropertyType == typeof(Nullable<Boolean>) || property.PropertyType == typeof(Boolean))
                {
                    Boolean parsedValue;
                    if (DataModelHelpers.TryParseBool(value.ToString(), out parsedValue))
                    {
                        parsedSuccessfully = true;
                        property.SetValue(this, parsedValue);
                    }
                }
                else if (property.PropertyType == typeof(Nullable<Int32>) || property.PropertyType == typeof(Int32))
                {
                    Int32 parsedValue;
                    if (DataModelHelpers.TryParseInt(value.ToString(), out parsedValue))
                    {
                        parsedSuccessfully = true;
                        property.SetValue(this, parsedValue);
                    }
                }
                else if (property.PropertyType == typeof(Nullable<UInt32>) || property.PropertyType == typeof(UInt32))
                {
                    UInt32 parsedValue;
                    if (DataModelHelpers.TryParseUint(value.ToString(), out parsedValue))
                    {
                        parsedSuccessfully = true;
                        property.SetValue(this, parsedValue);
                    }
                }
                else if (property.PropertyType == typeof(Nullable<DateTime>) || property.PropertyType == typeof(DateTime))
                {
                    DateTime parsedValue;
                    if (DataModelHelpers.TryParseDateTime(value.ToString(), out parsedValue))
                    {
                        parsedSuccessfully = true;
                        property.SetValue(this, parsedValue);
                    }
                }
                else if (property.PropertyType == typeof(Nullable<TimeSpan>) || property.PropertyType == typeof(TimeSpan))
                {
                    TimeSpan parsedValue;
                    if (DataModelHelpers.TryParseTimeSpan(value.ToString(), out parsedValue))
                    {
                        parsedSuccessfully = true;
                        property.SetValue(this, parsedValue);
                    }
                }
                else if (property.PropertyType == typeof(String))
                {
                    parsedSuccessfully = true;
                    // Any non-null value becomes its ToString() text, so a number given for a
                    // String property is stored as its text.
                    property.SetValue(this, value.ToString());//Allways convertable
                }
                else if (property.PropertyType.IsEnum || property.PropertyType.IsNullableEnum())
                {
                    // TryParseEnum<E> is called by reflection with the enum type, or the enum
                    // inside a nullable. The parsed value is read back from the out slot,
                    // parameters[1].
                    object[] parameters = new object[] { value.ToString(), null };

                    bool successfulparse = (bool)typeof(DataModelHelpers)
                        .GetMethod("TryParseEnum")
                        .MakeGenericMethod((property.PropertyType.IsNullableEnum()) ?
                            Nullable.GetUnderlyingType(property.PropertyType) :
                            property.PropertyType)
                        .Invoke(null, parameters);

                    if (successfulparse)
                    {
                        parsedSuccessfully = true;
                        property.SetValue(this, parameters[1]);
                    }
                }
                else if (property.PropertyType == typeof(object))
                {
                    // An object property stores the incoming value as it is, with no conversion.
                    parsedSuccessfully = true; //Object type can stored any value by design - no parsing needed
                    property.SetValue(this, value);
                }

                if (!parsedSuccessfully)
                {
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, key.ToString());
                }
            }
            else
            {
                // A key with no matching property is an internal error, not an input error.
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Key has not image in property: " + key.ToString());
            }
        }

        /// <summary>
        /// Produces the outgoing value for one key. A nested entity becomes its key/value list, a
        /// List property becomes an array of such lists, and anything else becomes text. A null
        /// property sets isValueNull and returns String.Empty so callers can leave the key out.
        /// filledPartly reports that some nested content was denied.
        /// </summary>
        private Object GetPropertyToKVData(TEnumKey key, bool checkPermission, UserInfoBase user, PermissionDataKeys.PermissionTypes type,
            out bool filledPartly, out bool isValueNull,
            Nullable<PermissionDataKeys.PermissionContext> context = null, bool forceAllKeys = false)
        {
            filledPartly = false;
            isValueNull = false;

            PropertyInfo property = this.GetType().GetProperty(key.ToString());

            if (property != null)
            {
                Object value = property.GetValue(this);

                if (value != null)
                {

                    // A nested entity that throws USR_NO_DATA_RIGHT turns into the "__NORIGHTS__"
                    // marker and sets filledPartly. Any other DomainException propagates.
                    if (typeof(IKVData).IsAssignableFrom(property.PropertyType))
                    {

                        try
                        {
                            if (checkPermission)
                            {
                                return ((IKVData)value).GetKVData_CheckPermissions(user,
                                    type,
                                    out filledPartly,
                                    context);
                            }
                            else
                            {
                                return ((IKVData)value).GetKVData(forceAllKeys);
                            }
                        }
                        catch (DomainException dex)
                        {
                            if (dex.ExceptionType == DomainExceptionType.USR_NO_DATA_RIGHT)
                            {
                                filledPartly = true;
                                return "__NORIGHTS__";
                            }
                            else
                            {
                                throw dex;
                            }
                        }
                    }
                    else if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        // vals collects one key/value list per permitted element. collectionDummy
                        // keeps the last non-empty list, so its first key can label the marker
                        // entry added below.
                        List<List<KeyValuePair<string, object>>> vals = new List<List<KeyValuePair<string, object>>>();
                        List<KeyValuePair<string, object>> collectionDummy = new List<KeyValuePair<string, object>>();
                        int IDataModelCountNoRight = 0;
                        // Elements must implement IKVData, because the cast fails otherwise.
                        foreach (IKVData c in ((IList)value).Cast<IKVData>())
                        {
                            try
                            {
                                if (checkPermission)
                                {
                                    bool itemFilledPartly;
                                    var itemKVData = c.GetKVData_CheckPermissions(user,
                                        type, out itemFilledPartly,
                                        context);
                                    filledPartly |= itemFilledPartly;
                                    vals.Add(itemKVData);
                                    if (itemKVData.Count > 0)
                                    {
                                        collectionDummy = itemKVData;
                                    }
                                }
                                else
                                {
                                    // Without permission checks, a denied element is still caught
                                    // below and dropped. The marker logic after the loop only runs
                                    // when checkPermission is set.
                                    vals.Add(c.GetKVData(forceAllKeys));
                                }
                            }
                            catch (DomainException dex)
                            {
                                if (dex.ExceptionType == DomainExceptionType.USR_NO_DATA_RIGHT)
                                {
                                    filledPartly = true;
                                    // A denied element is counted and left out of vals.
                                    IDataModelCountNoRight++;
                                }
                                else
                                {
                                    throw dex;
                                }
                            }
                        }

                        // If every element was denied the whole list becomes the marker; otherwise
                        // one extra entry holding the first key of the last successfully read
                        // non-empty element with the marker value is appended. The entry is only
                        // added when at least one permitted element returned a non-empty list.
                        if (checkPermission && IDataModelCountNoRight > 0)
                        {
                            // Example: three elements, one denied, and the others returning
                            // [(Guid, g1), (Name, n1)] and [(Guid, g2), (Name, n2)]. vals then
                            // holds those two lists plus [(Guid, "__NORIGHTS__")]. If all three
                            // are denied, the string marker is returned instead. An empty list
                            // returns an empty array.
                            if (IDataModelCountNoRight == ((IList)value).Count)
                            {
                                // !VALUE!,User have no data rights - But all entries must have same data structure as all IKVData entries !!!!!
                                return "__NORIGHTS__";
                            }
                            else if (collectionDummy.Count > 0)
                            {
                                //Fill dummy contents - reused last loaded collection object twice beacuse content data structure is allways the  same
                                vals.Add(new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(collectionDummy[0].Key, "__NORIGHTS__") });
                            }
                        }
                        // An array of lists is not a List<List<...>>, so on reload this output
                        // takes the IEnumerable<Object> path in SetPropertyFromKVData.
                        return vals.ToArray();
                    }
                    else if (property.PropertyType.IsEnum || property.PropertyType.IsNullableEnum())
                    {
                        // Enums go out as their underlying number in text, for example
                        // OperationType UPDATE as "3", not as the member name.
                        Type enumValueType = Enum.GetUnderlyingType((property.PropertyType.IsNullableEnum()) ?
                            Nullable.GetUnderlyingType(property.PropertyType) :
                            property.PropertyType);

                        var parsedValue = Convert.ChangeType(value, enumValueType);
                        return parsedValue.ToString();
                    }
                    else if (property.PropertyType == typeof(Nullable<DateTime>) || property.PropertyType == typeof(DateTime))
                    {
                        return DataModelHelpers.DateTimeFormat((DateTime)value, true).ToString(); //format with timezone offset string
                    }
                    else if (property.PropertyType == typeof(Nullable<TimeSpan>) || property.PropertyType == typeof(TimeSpan))
                    {
                        return DataModelHelpers.TimeSpanFormat((TimeSpan)value).ToString();
                    }
                    else
                    {
                        // Guid, bool, int, uint, String and object values all go out through
                        // ToString().
                        return value.ToString();
                    }
                }
                else
                {
                    // An empty string cannot be told apart from a real empty value, which is why
                    // callers check isValueNull and leave the key out.
                    isValueNull = true;

                    return String.Empty;
                }
            }
            else
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Key has not image in property: " + key.ToString());
            }
        }

        #endregion Private methods

        /// <summary>
        /// Fills properties from kvdata without permission checks. Keys that are not defined in
        /// TEnumKey are skipped without error. A key that appears twice is applied in order, so the
        /// later value wins. An owner argument that is null falls back to the owner this instance
        /// already has, when that is not Guid.Empty.
        /// </summary>
        public virtual void LoadFromKVData(List<KeyValuePair<String, Object>> kvdata, Nullable<Guid> domainObjectOwner = null, Nullable<Guid> userObjectOwner = null, bool forceAllKeys = false)
        {
            if (domainObjectOwner == null && OwnerContext_Domain != Guid.Empty)
            {
                domainObjectOwner = OwnerContext_Domain;
            }

            if (userObjectOwner == null && OwnerContext_User != Guid.Empty)
            {
                userObjectOwner = OwnerContext_User;
            }

            foreach (KeyValuePair<String, Object> element in kvdata)
            {
                TEnumKey key;

                if (element.Key.TryParseToEnumIfDefined<TEnumKey>(out key))
                {
                    if (forceAllKeys || !m_ReadOnlyKeys.Contains(key)) //ReadOnly Keys are allways stored for security reasons (so db managemnent tools don't have access to any data)
                    {
                        // The AUTH type and null user have no effect here, because checkPermission
                        // is false.
                        SetPropertyFromKVData(key, element.Value, false, null, PermissionDataKeys.PermissionTypes.AUTH,
                            domainObjectOwner: domainObjectOwner,
                            userObjectOwner: userObjectOwner,
                            forceAllKeys: forceAllKeys);
                    }
                }
            }
            // The owners are set after all properties are loaded, so the setters also push them
            // into the nested entities that were just created.
            if (domainObjectOwner != null)
            {
                OwnerContext_Domain = domainObjectOwner.Value;
            }
            if (userObjectOwner != null)
            {
                OwnerContext_User = userObjectOwner.Value;
            }
        }

        /// <summary>
        /// Emits pairs in the enum's declaration order, named by key.ToString(). Write-only keys
        /// are skipped unless forceAllKeys is set. Properties that are null are left out, so the
        /// result can be shorter than the key count.
        /// </summary>
        public virtual List<KeyValuePair<String, Object>> GetKVData(List<TEnumKey> keySelection, bool forceAllKeys = false)
        {
            //keySelection == null: whole list will be returned
            var kvlst = new List<KeyValuePair<String, Object>>(DataModelHelpers.EnumGetValues<TEnumKey>().Count());
            foreach (TEnumKey key in DataModelHelpers.EnumGetValues<TEnumKey>())
            {
                if (forceAllKeys || !m_WriteOnlyKeys.Contains(key)) //ReadOnly Keys are allways stored for security reasons (so db managemnent tools don't have access to any data)
                {
                    if (keySelection == null || keySelection.Contains(key))
                    {
                        bool filledPartly = false;
                        bool isValueNull;
                        Object value = GetPropertyToKVData(key, false, null, PermissionDataKeys.PermissionTypes.AUTH, out filledPartly, out isValueNull, forceAllKeys: forceAllKeys);
                        if (!isValueNull) //IF Value is null == do not add to kvlist - SQL driver never return null tuples (e.g. ('key1*NULL*key2...))
                        {
                            kvlst.Add(new KeyValuePair<String, Object>(key.ToString(), value));
                        }
                    }
                }
            }
            return kvlst;
        }

        /// <summary>
        /// Shorthand for emitting every key with no selection.
        /// </summary>
        public virtual List<KeyValuePair<String, Object>> GetKVData(bool forceAllKeys = false)
        {
            return GetKVData(null, forceAllKeys);
        }

        #endregion Interface IKVData



        #region Interface IKVDataContainer<TEnumKey>

        /// <summary>
        /// Emits the entity for a READ or READ_SELF request; any other type throws UNKNOWN_ERROR.
        /// Each non-null key is first formatted, including nested permission checks, and then
        /// checked with CheckPermission. A denied key stays in the list with the value
        /// "__NORIGHTS__" and sets filledPartly. For example, with Name denied the result is
        /// [(Guid, g), (Name, "__NORIGHTS__"), ...]. Keys whose value is null skip the permission
        /// check entirely.
        /// </summary>
        public virtual List<KeyValuePair<String, Object>> GetKVData_CheckPermissions(List<TEnumKey> keySelection,
            UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, Nullable<PermissionDataKeys.PermissionContext> context = null)
        {
            bool _filledPartly = true; //Blame if property is omitted  FlledPartly Flag passed by user must be set to true because otherweise container.FilledPartly will be overwritten
            filledPartly = false;

            var kvlst = new List<KeyValuePair<String, Object>>(DataModelHelpers.EnumGetValues<TEnumKey>().Count());
            if (type == PermissionDataKeys.PermissionTypes.READ ||
                type == PermissionDataKeys.PermissionTypes.READ_SELF)
            {
                foreach (TEnumKey key in DataModelHelpers.EnumGetValues<TEnumKey>())
                {
                    if (!m_WriteOnlyKeys.Contains(key)) //ReadOnly Keys are allways stored for security reasons (so db managemnent tools don't have access to any data)
                    {
                        if (keySelection == null || keySelection.Contains(key))
                        {
                            Object value = String.Empty;
                            bool _filledPartlyChild = false;
                            bool isValueNull;
                            // The value is formatted before the key's own permission check, so a
                            // non-rights exception from nested data still propagates even when the
                            // key itself is denied.
                            value = GetPropertyToKVData(key, true, user, type, out _filledPartlyChild, out isValueNull, context);
                            if (!isValueNull) //IF Value is null == do not add to kvlist - SQL driver never return null tuples (e.g. ('key1*NULL*key2...))
                            {
                                if (CheckPermission(key, user, type, context))
                                {
                                    filledPartly |= _filledPartlyChild;
                                }
                                else
                                {
                                    value = "__NORIGHTS__";
                                    filledPartly |= _filledPartly;
                                }

                                kvlst.Add(new KeyValuePair<String, Object>(key.ToString(), value));
                            }
                        }
                    }
                }
            }
            else
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Bad permision type.");
            }

            if (filledPartly)
            {
                // The list is cleared only when every entry is the marker string. A mix of real
                // and marker values is returned as it is.
                if (kvlst.All(x => (x.Value is string) && ((string)x.Value == "__NORIGHTS__"))) //All fields have no right. delete all fields
                {
                    kvlst.Clear();
                }
            }
            // An entity with nothing readable throws USR_NO_DATA_RIGHT, which a parent's
            // GetPropertyToKVData turns into a marker. An entity whose keys are all null returns
            // an empty list without throwing, because filledPartly stays false.
            if (filledPartly && kvlst.Count == 0) //All properties empty because of premissions --> throw error
            {
                throw new DomainException(DomainExceptionType.USR_NO_DATA_RIGHT);
            }

            return kvlst;
        }

        /// <summary>
        /// Loads kvdata with permission checks. Only the types listed below are accepted;
        /// READ_SELF, AUTH and any others throw UNKNOWN_ERROR. Read-only keys are always skipped.
        /// Properties are assigned first and rights are checked afterwards, so when the check
        /// throws, the properties and owner context are already changed.
        /// </summary>
        public virtual void LoadFromKVData_CheckPermissions(List<KeyValuePair<String, Object>> kvdata, UserInfoBase user, PermissionDataKeys.PermissionTypes type,
            Nullable<PermissionDataKeys.PermissionContext> context = null, Nullable<Guid> domainObjectOwner = null, Nullable<Guid> userObjectOwner = null)
        {

            if (domainObjectOwner == null && OwnerContext_Domain != Guid.Empty)
            {
                domainObjectOwner = OwnerContext_Domain;
            }

            if (userObjectOwner == null && OwnerContext_User != Guid.Empty)
            {
                userObjectOwner = OwnerContext_User;
            }

            if (type == PermissionDataKeys.PermissionTypes.READ || // always read selective - even permission type read
                  type == PermissionDataKeys.PermissionTypes.LOGOUT ||
                  type == PermissionDataKeys.PermissionTypes.CREATE ||
                  type == PermissionDataKeys.PermissionTypes.CREATE_SELF ||
                  type == PermissionDataKeys.PermissionTypes.DELETE ||
                  type == PermissionDataKeys.PermissionTypes.DELETE_SELF ||
                  type == PermissionDataKeys.PermissionTypes.UPDATE ||
                  type == PermissionDataKeys.PermissionTypes.UPDATE_SELF)
            {
                foreach (KeyValuePair<String, Object> element in kvdata)
                {
                    TEnumKey key;
                    if (element.Key.TryParseToEnumIfDefined<TEnumKey>(out key))
                    {
                        if (!m_ReadOnlyKeys.Contains(key))
                        {
                            // Nested entities are loaded with the same user, type and context, so
                            // their own checks can throw before this container's check runs.
                            SetPropertyFromKVData(key, element.Value, true, user, type, context: context, domainObjectOwner: domainObjectOwner, userObjectOwner: userObjectOwner);
                        }
                    }
                }
                if (domainObjectOwner != null)
                {
                    OwnerContext_Domain = domainObjectOwner.Value;
                }
                if (userObjectOwner != null)
                {
                    OwnerContext_User = userObjectOwner.Value;
                }

                //Check default rights: 
                if (type != PermissionDataKeys.PermissionTypes.READ &&
                    type != PermissionDataKeys.PermissionTypes.READ_SELF)
                {
                    TEnumKey _enumKey;

                    // The SELF types check each incoming non-read-only key. CREATE, CREATE_SELF,
                    // DELETE, UPDATE and LOGOUT check only the "Guid" key, and only when TEnumKey
                    // defines a member named Guid; otherwise no container check is made at all.
                    if (type == PermissionDataKeys.PermissionTypes.DELETE_SELF ||
                        type == PermissionDataKeys.PermissionTypes.UPDATE_SELF)
                    {
                        //DELETE_SELF + UPDATE_SELF: Check with guid selection arguments
                        foreach (KeyValuePair<String, Object> element in kvdata)
                        {
                            TEnumKey key;
                            if (element.Key.TryParseToEnumIfDefined<TEnumKey>(out key))
                            {
                                if (!m_ReadOnlyKeys.Contains(key)) //ReadOnly keys are allway set by DB - not for user
                                {
                                    //CheckSelfPermission
                                    if (!CheckPermission(key, user, type, context))
                                    {
                                        // The message has the form "<type name>@<permission
                                        // type>:<key>", for example
                                        // "...LogInfo@UPDATE_SELF:LogData".
                                        throw new DomainException(DomainExceptionType.USR_NO_DATA_RIGHT, string.Format("{0}@{1}:{2}", this.GetType().ToString(), type.ToString(), key.ToString()));
                                    }
                                }
                            }
                        }
                    }
                    else if ("Guid".TryParseToEnumIfDefined<TEnumKey>(out _enumKey))
                    {
                        if (!CheckPermission(_enumKey, user, type, context)) //Check container any or selfpermission
                        {
                            throw new DomainException(DomainExceptionType.USR_NO_DATA_RIGHT, string.Format("{0}@{1}:{2}", this.GetType().ToString(), type.ToString(), _enumKey.ToString()));
                        }
                    }
                }
            }
            else
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal server error: Bad permision type.");
            }
        }

        /// <summary>
        /// Shorthand for emitting every key, with no selection, under the permission checks.
        /// </summary>
        public virtual List<KeyValuePair<String, Object>> GetKVData_CheckPermissions(UserInfoBase user,
            PermissionDataKeys.PermissionTypes type, out bool filledPartly, Nullable<PermissionDataKeys.PermissionContext> context = null)
        {
            return GetKVData_CheckPermissions(null, user, type, out filledPartly, context);
        }

        /// <summary>
        /// Subclasses can override this to change the per-key decision; the default delegates to
        /// PermissionManager.IsPermitted.
        /// </summary>
        protected virtual bool CheckPermission(TEnumKey key, UserInfoBase user, PermissionDataKeys.PermissionTypes type, Nullable<PermissionDataKeys.PermissionContext> context = null)
        {
            return PermissionManager.IsPermitted(user, this as T, key, type, context);
        }

        #endregion Interface IKVDataContainer<TEnumKey>

        /// <summary>
        /// The setter stores the Guid and then assigns it to every non-null nested IKVData property
        /// and to each element of every List&lt;IKVData&gt; property. Because each child's setter
        /// does the same, the value spreads through the whole tree. Only properties named by keys
        /// are visited.
        /// </summary>
        public Guid OwnerContext_User
        {
            get
            {
                return m_OwnerContext_User;
            }
            set
            {
                m_OwnerContext_User = value;

                foreach (TEnumKey key in DataModelHelpers.EnumGetValues<TEnumKey>())
                {
                    PropertyInfo property = this.GetType().GetProperty(key.ToString());

                    if (property != null)
                    {
                        Object keyvalue = property.GetValue(this);
                        if (keyvalue != null)
                        {
                            if (typeof(IKVData).IsAssignableFrom(property.PropertyType))
                            {
                                IKVData kv = (IKVData)keyvalue;
                                if (kv != null)
                                {
                                    kv.OwnerContext_User = value;
                                }
                            }
                            else if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                            {
                                Type innerTypeGenericList = property.PropertyType.GetGenericArguments()[0];

                                if (property.PropertyType.IsGenericType && typeof(IKVData).IsAssignableFrom(innerTypeGenericList))
                                {
                                    foreach (IKVData kv in (IEnumerable<IKVData>)keyvalue)
                                    {
                                        kv.OwnerContext_User = value;
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spreads the domain owner through nested entities in the same way as OwnerContext_User.
        /// </summary>
        public Guid OwnerContext_Domain
        {
            get
            {
                return m_OwnerContext_Domain;
            }
            set
            {
                m_OwnerContext_Domain = value;

                foreach (TEnumKey key in DataModelHelpers.EnumGetValues<TEnumKey>())
                {
                    PropertyInfo property = this.GetType().GetProperty(key.ToString());

                    if (property != null)
                    {
                        Object keyvalue = property.GetValue(this);
                        if (keyvalue != null)
                        {
                            if (typeof(IKVData).IsAssignableFrom(property.PropertyType))
                            {
                                IKVData kv = (IKVData)keyvalue;
                                if (kv != null)
                                {
                                    kv.OwnerContext_Domain = value;
                                }
                            }
                            else if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                            {
                                Type innerTypeGenericList = property.PropertyType.GetGenericArguments()[0];

                                if (property.PropertyType.IsGenericType && typeof(IKVData).IsAssignableFrom(innerTypeGenericList))
                                {
                                    foreach (IKVData kv in (IEnumerable<IKVData>)keyvalue)
                                    {
                                        kv.OwnerContext_Domain = value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// XORs the hash of each non-null key property with both owner Guids. Like Equals, it needs
        /// a property for every key, since GetProperty returning null throws here.
        /// </summary>
        public override Int32 GetHashCode()
        {
            Int32 hash = 0;

            foreach (TEnumKey key in DataModelHelpers.EnumGetValues<TEnumKey>())
            {
                Object keyvalue = this.GetType().GetProperty(key.ToString()).GetValue(this);
                if (keyvalue != null)
                {
                    hash ^= keyvalue.GetHashCode();
                }
            }
            hash ^= OwnerContext_Domain.GetHashCode();
            hash ^= OwnerContext_User.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Two objects are equal when obj is a T, every key property is pairwise equal by Equals
        /// (or null on both sides), and both owner Guids match. List properties use List equality,
        /// which compares references, so two separately loaded lists are never equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            T other = obj as T;
            if (other == null)
            {
                return false;
            }
            bool equalityResult = true;
            foreach (TEnumKey key in DataModelHelpers.EnumGetValues<TEnumKey>())
            {
                PropertyInfo info = this.GetType().GetProperty(key.ToString());
                Object thisKeyvalue = info.GetValue(this);
                Object otherKeyvalue = info.GetValue(other);

                equalityResult &= (thisKeyvalue == null && otherKeyvalue == null) || (thisKeyvalue != null && thisKeyvalue.Equals(otherKeyvalue));
            }
            equalityResult &= OwnerContext_Domain.Equals(other.OwnerContext_Domain) && OwnerContext_User.Equals(other.OwnerContext_User);
            return equalityResult;
        }

        /// <summary>
        /// MemberwiseClone is shallow: nested entities, List properties and the read-only and
        /// write-only key lists are shared between the original and the copy.
        /// </summary>
        public virtual T Copy()
        {
            return (T)this.MemberwiseClone();
        }
    }

}
