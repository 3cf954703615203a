using PermissionDataKeys = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    /// <summary>
    /// Key-Value database element, database element which has collection of single key-value pairs in API portable format 
    /// </summary>
    public interface IKVData
    {
        /// <summary>
        /// Method for loading database element from API portable format (load from API https server to RALROVO Server). 
        /// (section ServerSide - load of protocol)
        /// </summary>
        /// <param name="kvdata">portablbe form</param>
        /// <param name="domainObjectOwner">object owner - domain Guid</param>
        /// <param name="userObjectOwner">object owner - user Guid</param>
        /// <param name="forceAllKeys">if true all keys will be readed</param>
        /// <param name="passedDataForCheckStackOverflow">dictionary for check loops because of stack overflow</param>
        void LoadFromKVData(
            List<KeyValuePair<string, object>> kvdata,
             Guid? domainObjectOwner = null,
             Guid? userObjectOwner = null,
             bool forceAllKeys = false,
             Dictionary<List<KeyValuePair<string, object>>, IKVData> passedDataForCheckStackOverflow = null);
        /// <summary>
        /// Method for obtaining database element into API portable format (load from RALROVO server into API https server)
        /// (section ClientSide - load of protocol)
        /// </summary>
        /// <param name="forceAllKeys">if true all keys will be stored</param>
        /// <param name="passedDataForCheckStackOverflow">dictionary for check loops because of stack overflow</param>
        List<KeyValuePair<string, object>> GetKVData(
            bool forceAllKeys = false,
            Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null);
        /// <summary>
        /// Method for loading database element from API portable format (load from API https server to RALROVO Server)
        /// and check permissions of loaded data.
        /// In fact this method tests whether the GetKVData_CheckPermissions returns the same data and 
        /// if not, then data was overwritten by new value which means some of the data are prohibited by user rights.
        /// </summary>
        /// <param name="kvdata">portable form</param>
        /// <param name="user">User who loads data</param>
        /// <param name="type">type of permission (BROWSE, EDIT, CREATE)</param>
        /// <param name="context">permission context - precise target in which operation will be done</param>
        /// <param name="domainObjectOwner">object owner - domain Guid</param>
        /// <param name="userObjectOwner">object owner - user Guid</param>
        /// <param name="passedDataForCheckStackOverflow">dictionary for check loops because of stack overflow</param>
        void LoadFromKVData_CheckPermissions(
            List<KeyValuePair<string, object>> kvdata,
            UserInfoBase user,
            PermissionDataKeys.PermissionTypes type,
            PermissionDataKeys.PermissionContext? context = null,
            Guid? domainObjectOwner = null,
            Guid? userObjectOwner = null,
            Dictionary<List<KeyValuePair<string, object>>, IKVData> passedDataForCheckStackOverflow = null);
        /// <summary>
        /// Method for storing database element into API portable format (load from RALROVO server into API https server)
        /// and check permissions of stored data.
        /// In fact this method tests whether the GetKVData_CheckPermissions returns the same data and 
        /// if not, then data, which user has no permisstion for, are not stored.
        /// </summary>
        /// <param name="user">Use who stores data</param>
        /// <param name="type">type of permission (BROWSE, EDIT, CREATE)</param>
        /// <param name="filledPartly">true when some data are not stored because of user rights OR false if all data are complete</param>
        /// <param name="context">permission context - precise target in which operation will be done</param>
        /// <param name="passedDataForCheckStackOverflow">dictionary for check loops because of stack overflow</param>
        List<KeyValuePair<string, object>> GetKVData_CheckPermissions(
            UserInfoBase user, 
            PermissionDataKeys.PermissionTypes type, 
            out bool filledPartly,
            PermissionDataKeys.PermissionContext? context = null,
            Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null);
        /// <summary>
        /// Database item key = owner of user ('\\' separator is escaped by '/' char).
        /// </summary>
        Guid OwnerContext_User
        {
            // This is a non-nullable Guid, while the load methods take the owners as nullable Guid
            // parameters, so an implementation must decide what this property holds when those
            // parameters are left null.
            get;
            // The setter belongs to the contract, so every implementation has to let the user
            // owner be changed after the element is created.
            set;
        }
        /// <summary>
        /// Database item key = owner of domain ('\\' separator is escaped by '/' char).
        /// </summary>
        Guid OwnerContext_Domain
        {
            // When the owner is written into a key string, DataModelConstants.DELIMITER_DOMAIN
            // ('\\') is replaced by DataModelConstants.ESCAPE_CHAR ('/'), so a domain path inside
            // the key is not read as extra path components.
            get;
            // The setter belongs to the contract, so every implementation has to let the domain
            // owner be changed after the element is created.
            set;
        }
    }
    /// <summary>
    /// Key-Value database element - key is part of interface because of key selection methods
    /// </summary>
    /// <typeparam name="TEnumKey">name of enum which holds key items</typeparam>
    public interface IKVData<TEnumKey> : IKVData
    {
        /// <summary>
        /// Method for obtaining database element into API portable format (load from RALROVO server into API https server) with selected single items.
        /// (section ClientSide - load of protocol)
        /// </summary>
        /// <param name="keySelection">selected single item keys</param>
        /// <param name="forceAllKeys">if true all keys will be stored</param>
        /// <param name="passedDataForCheckStackOverflow">dictionary for check loops because of stack overflow</param>
        List<KeyValuePair<string, object>> GetKVData(
            List<TEnumKey> keySelection,
            bool forceAllKeys = false,
            Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null);

        /// <summary>
        /// Method for storing database element into API portable format (load from RALROVO server into API https server) with selected single items
        /// and check permissions of stored data.
        /// In fact this method tests whether the GetKVData_CheckPermissions returns the same data and 
        /// if not, then data which user has no permisstion for are not stored.
        /// </summary>
        /// <param name="keySelection">selected single item keys</param>
        /// <param name="user">Use who stores data</param>
        /// <param name="type">type of permission (BROWSE, EDIT, CREATE)</param>
        /// <param name="filledPartly">true when some data are not stored because of user rights OR false if all data are complete</param>
        /// <param name="context">permission context - precise target in which operation will be done</param>
        /// <param name="passedDataForCheckStackOverflow">dictionary for check loops because of stack overflow</param>
        List<KeyValuePair<string, object>> GetKVData_CheckPermissions(
             List<TEnumKey> keySelection, 
             UserInfoBase user, 
             PermissionDataKeys.PermissionTypes type, 
             out bool filledPartly,
             PermissionDataKeys.PermissionContext? context = null,
             Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null);
    }
}
