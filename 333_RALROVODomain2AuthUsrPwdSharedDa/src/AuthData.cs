/*
 * Holds a login, domain and password as key-value data on the shared KVDataBase model, with
 * Password registered as a write-only key. The permission-checked read and load overrides pass
 * straight through to the base class's unchecked GetKVData and LoadFromKVData. An extra
 * LoadFromKVData overload accepts an untyped object and normalizes it to a key-value list first,
 * rejecting anything it cannot convert.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel
{
    public class AuthData : KVDataBase<AuthData, AuthData.AuthDataKeys>
    {
        public enum AuthDataKeys
        {
            Login, Domain, Password
        }

        public string Login { get; set; }
        public string Domain { get; set; }
        public string Password { get; set; }

        public AuthData() {
            // Done in the constructor so every instance has Password in the inherited write-only
            // key set before any read or load call.
            m_WriteOnlyKeys.Add(AuthDataKeys.Password);
        }

        public override List<KeyValuePair<string, object>> GetKVData_CheckPermissions(UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null) {
            // The user, type and context arguments are not consulted here, and the result is never
            // flagged as partial.
            filledPartly = false;
            return GetKVData(false); 
        }

        public override List<KeyValuePair<string, object>> GetKVData_CheckPermissions(List<AuthDataKeys> keySelection, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null) {
            filledPartly = false;
            return GetKVData(keySelection, false); 
        }
        /// <summary>
        /// As with the reads, no permission check happens; both owner Guids are passed through
        /// unchanged.
        /// </summary>
        public override void LoadFromKVData_CheckPermissions(List<KeyValuePair<string, object>> kvdata, UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null, Dictionary<List<KeyValuePair<string, object>>, IKVData> passedDataForCheckStackOverflow = null) { LoadFromKVData(kvdata, domainObjectOwner, userObjectOwner, false);
        }

        public void LoadFromKVData(object kvdata, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // A key-value list is used as is, and any other IEnumerable<object> is converted
            // first. Anything else, including null, falls through to the INPUT_ERROR exception.
            var t = kvdata as List<KeyValuePair<string, object>>;
            if (t == null)
            {
                var l = kvdata as IEnumerable<object>;
                if (l != null)
                {
                    t = l.ConvertToListOfKeyValuePairs();
                }
            }
            if (t != null)
            {
                LoadFromKVData(t, domainObjectOwner, userObjectOwner, false);
            }
            else
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth.UsrPwd module: bad type: AuthData");
        }
    }
}
