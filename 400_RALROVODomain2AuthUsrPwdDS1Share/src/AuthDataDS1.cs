/*
 * Holds login credentials and token validity values as a key-value object keyed by the
 * AuthDataKeys enum. Reading and loading go through the base class's GetKVData and LoadFromKVData
 * overloads, and the permission-checked overrides forward to them without using their user,
 * permission type or context arguments. A dynamic loader turns incoming data into a key-value list
 * before loading and throws an input error for anything it can't convert.
 */
using System;
using System.Collections.Generic;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;

namespace RALROVO.Domain2.Auth.UsrPwd.DS1.Shared.DataModel
{
    public class AuthDataDS1 : KVDataBase<AuthDataDS1, AuthDataDS1.AuthDataKeys>
    {
        /// <summary>
        /// Key type handed to the base class; the constructor uses its Password member to mark that
        /// key as write-only.
        /// </summary>
        public enum AuthDataKeys
        {
            Login,
            Domain,
            Password,
            Token,
            Validity,
            ValidityShift


        }

        public string Login { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public string Token { get; set; }

        public int Validity { get; set; }

        public int ValidityShift { get; set; }

        public AuthDataDS1()
        {
            // Each new instance registers Password in the base class's write-only key list.
            m_WriteOnlyKeys.Add(AuthDataKeys.Password);
        }
        /// <summary>
        /// Always reports a complete fill and returns the base GetKVData(false) result; user, type
        /// and context are not read.
        /// </summary>
        public override List<KeyValuePair<string, dynamic>> GetKVData_CheckPermissions(UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null)
        {
            filledPartly = false;
            return GetKVData(false);
        }

        /// <summary>
        /// Same as the overload above, limited to the keys in keySelection.
        /// </summary>
        public override List<KeyValuePair<string, dynamic>> GetKVData_CheckPermissions(List<AuthDataKeys> keySelection, UserInfoBase user, PermissionDataKeys.PermissionTypes type, out bool filledPartly, PermissionDataKeys.PermissionContext? context = null, Dictionary<IKVData, List<KeyValuePair<string, object>>> passedDataForCheckStackOverflow = null)
        {
            filledPartly = false;
            return GetKVData(keySelection, false);
        }

        /// <summary>
        /// Forwards the data and both owner ids to the base loader; user, type and context are not
        /// read.
        /// </summary>
        public override void LoadFromKVData_CheckPermissions(List<KeyValuePair<string, dynamic>> kvdata, UserInfoBase user, PermissionDataKeys.PermissionTypes type, PermissionDataKeys.PermissionContext? context = null, Guid? domainObjectOwner = null, Guid? userObjectOwner = null, Dictionary<List<KeyValuePair<string, object>>, IKVData> passedDataForCheckStackOverflow = null)
        {
            LoadFromKVData(kvdata, domainObjectOwner, userObjectOwner, false);
        }

        public void LoadFromKVData(dynamic kvdata, Guid? domainObjectOwner = null, Guid? userObjectOwner = null)
        {
            // A null argument fails this cast and the one below, so it ends in the exception.
            var kvdataList = kvdata as List<KeyValuePair<string, dynamic>>;
            if (kvdataList == null)
            {
                var kvdataEnumerable = kvdata as IEnumerable<dynamic>;

                if (kvdataEnumerable != null)
                {
                    kvdataList = Domain2.Shared.DataModel.DataModelHelpers.ConvertToListOfKeyValuePairs(kvdataEnumerable);
                }
            }

            if (kvdataList != null)
            {
                // The four-argument call binds to the base overload, not to this method, so it
                // does not recurse.
                LoadFromKVData(kvdataList, domainObjectOwner, userObjectOwner, false);
            }
            else
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth.UsrPwd.DS1 module: bad type: AuthData");
            }
        }

    }
}
