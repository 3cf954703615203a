using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    /// <summary>
    /// Provides a standard contract for KV Data serialization
    /// including user and domain permission management
    /// </summary>
    public interface IKVData
    {
        #region Base contract methods

        /// <summary>
        /// Loads this object with specified KV data
        /// </summary>
        /// <param name="kvdata">A collection of KV data</param>
        /// <param name="domainObjectOwner">The domain owner value or null</param>
        /// <param name="userObjectOwner">The user owner value or null</param>
        /// <param name="forceAllKeys">
        /// The flag, indicating that all the keys
        /// must be serialized even if they have NULL value
        /// </param>
        void LoadFromKVData(
            List<KeyValuePair<string, object>> kvdata,
            Guid? domainObjectOwner = null,
            Guid? userObjectOwner = null,
            bool forceAllKeys = false);

        /// <summary>
        /// Gets KV data from this object
        /// </summary>
        /// <param name="forceAllKeys">
        /// The flag, indicating that all the keys
        /// must be serialized even if they have NULL value
        /// </param>
        /// <returns>The collection of KV data</returns>
        List<KeyValuePair<string, object>> GetKVData(
            bool forceAllKeys = false);

        #endregion //Base contract methods

        #region Contract methods that require 'user' parameter

        /// <summary>
        /// Loads this object from specified KV data according to user permissions
        /// </summary>
        /// <param name="kvdata">A collection of KV data</param>
        /// <param name="user">The user authentication data</param>
        /// <param name="type">The type of object to get permissions</param>
        /// <param name="context">The permissions context</param>
        /// <param name="domainObjectOwner">The domain owner value or null</param>
        /// <param name="userObjectOwner">The user owner value or null</param>
        void LoadFromKVData_CheckPermissions(
            List<KeyValuePair<string, object>> kvdata,
            UserInfoBase user,
            PermissionTypes type,
            PermissionContext? context = null,
            Guid? domainObjectOwner = null,
            Guid? userObjectOwner = null);

        /// <summary>
        /// Gets KV data from this object according to user permissions
        /// </summary>
        /// <param name="user">The user authentication data</param>
        /// <param name="type">The type of object to get permissions</param>
        /// <param name="filledPartly">
        /// The flag, indicating that not all data
        /// were serialized according to user permissions
        /// </param>
        /// <param name="context">The permissions context</param>
        /// <returns>The collection of KV data</returns>
        List<KeyValuePair<string, object>> GetKVData_CheckPermissions(
            UserInfoBase user,
            PermissionTypes type,
            out bool filledPartly,
            PermissionContext? context = null);

        #endregion //Contract methods that require 'user' parameter

        #region KV data owners contract

        /// <summary>
        /// Provides a user data owner field
        /// </summary>
        Guid OwnerContext_User { get; set; }

        /// <summary>
        /// Provides a domain data owner field
        /// </summary>
        Guid OwnerContext_Domain { get; set; }

        #endregion //KV data owners contract
    }

    /// <summary>
    /// Provides a standard contract for KV Data serialization
    /// including user and domain permission management
    /// </summary>
    /// <typeparam name="TEnumKey">
    /// The type of enumeration that contains
    /// the names of serializing keys
    /// </typeparam>
    public interface IKVData<TEnumKey> :
        IKVData
    {
        #region Additional contract methods that select keys

        /// <summary>
        /// Gets KV data from this object
        /// </summary>
        /// <param name="keySelection">The key selection collection</param>
        /// <param name="forceAllKeys">
        /// The flag, indicating that all the keys
        /// must be serialized even if they have NULL value
        /// </param>
        /// <returns>The collection of KV data</returns>
        List<KeyValuePair<string, object>> GetKVData(
            List<TEnumKey> keySelection,
            bool forceAllKeys = false);

        #endregion //Additional contract methods that select keys

        #region Additional contract methods that require 'user' parameter and select keys

        /// <summary>
        /// Gets KV data from this object according to user permissions
        /// </summary>
        /// <param name="keySelection">The key selection collection</param>
        /// <param name="user">The user authentication data</param>
        /// <param name="type">The type of object to get permissions</param>
        /// <param name="filledPartly">
        /// The flag, indicating that not all data
        /// were serialized according to user permissions
        /// </param>
        /// <param name="context">The permissions context</param>
        /// <returns>The collection of KV data</returns>
        List<KeyValuePair<string, object>> GetKVData_CheckPermissions(
            List<TEnumKey> keySelection,
            UserInfoBase user,
            PermissionTypes type,
            out bool filledPartly,
            PermissionContext? context = null);

        #endregion //Additional contract methods that require 'user' parameter and select keys
    }
}
