/*
 * Holds an RFID authentication record, a chip number and a domain, as a key-value data object
 * built on a generic base keyed by an enum. The permission-checking overrides ignore the user,
 * permission type and context, and pass straight to the base's plain get and load calls. An extra
 * loader accepts an untyped object and turns it into a key-value list before loading.
 */
using System;
using System.Collections.Generic;

using RALROVO.Domain2.Shared.DataModel;
using Permissions = RALROVO.Domain2.Shared.Permissions;

namespace RALROVO.Domain2.Auth.RfidSimple.Shared.DataModel
{
    public class AuthDataRfidSimple : KVDataBase<AuthDataRfidSimple, AuthDataRfidSimple.AuthDataRfidSimpleKeys>
    {
        /// <summary>
        /// One key per property below, used to address this object's values in key-value form.
        /// </summary>
        public enum AuthDataRfidSimpleKeys
        {
            ChipNumber,
            Domain
        }

        public string ChipNumber
        {
            get;
            set;
        }
        public string Domain
        {
            get;
            set;
        }

        public AuthDataRfidSimple()
            : base()
        {      
            // Every new instance adds ChipNumber to the inherited write-only key set before any
            // get or load can run.
            this.m_WriteOnlyKeys.Add(AuthDataRfidSimpleKeys.ChipNumber);
        }

        public override List<KeyValuePair<string, object>> GetKVData_CheckPermissions(UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null)
        {
            // filledPartly is always false here, since no key is ever held back.
            filledPartly = false;
            return GetKVData(false);
        }

        public override List<KeyValuePair<string, object>> GetKVData_CheckPermissions(List<AuthDataRfidSimpleKeys> keySelection, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, 
            out bool filledPartly, Permissions.PermissionDataKeys.PermissionContext? context = null, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null)
        {
            filledPartly = false;
            // The caller's key selection is passed through unchanged; only the permission
            // arguments are dropped.
            return GetKVData(keySelection, false);
        }

        public override void LoadFromKVData_CheckPermissions(List<KeyValuePair<string, object>> kvdata, UserInfoBase user, Permissions.PermissionDataKeys.PermissionTypes type, Permissions.PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null, Dictionary<List<KeyValuePair<string, object>>, IKVData> passedDataForCheckStackOverflow = null)
        {
            // The owner GUIDs are forwarded, while user, type and context are not.
            LoadFromKVData(kvdata, domainObjectOwner, userObjectOwner, false);
        }

        public void LoadFromKVData(object kvdata, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // A ready list is used as is. Other IEnumerable<object> values go through the helper
            // conversion. A string is IEnumerable<char>, not IEnumerable<object>, so it falls
            // through.
            List<KeyValuePair<string, object>> dataLoad = kvdata as List<KeyValuePair<string, object>>;
            if (dataLoad == null)
            {
                IEnumerable<object> enumerable = kvdata as IEnumerable<object>;
                if (enumerable != null)
                {
                    dataLoad = DataModelHelpers.ConvertToListOfKeyValuePairs((object)enumerable);
                }
            }
            if (dataLoad != null)
            {
                LoadFromKVData(dataLoad, domainObjectOwner, userObjectOwner, false);
            }
            else
            {
                // Reached for null input and for any type neither cast accepts.
                throw new Domain2.Shared.Exception.DomainException(Domain2.Shared.Exception.DomainExceptionType.INPUT_ERROR, "Auth.RfidSimple module: bad type: AuthData");
            }
        }
    }
}
