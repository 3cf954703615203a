/*
 * Stores one policy setting for an authorization type: AuthType picks the method from
 * AuthInfo.AuthInfoKeys_Type, Key picks the rule such as Length or Period, and Value holds its
 * integer setting.
 */
using System;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Extensions;
using System.Security.Cryptography;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class AuthTypePolicyInfo : KVDataBase<AuthTypePolicyInfo, AuthTypePolicyInfo.AuthTypePolicyInfoKeys>
    {
        public enum AuthTypePolicyInfoKeys
        {
            Guid,
            AuthType,
            Key,
            Value
        }

        public enum AuthTypePolicyInfoKeys_Key : UInt32
        {
            Period,
            Complexity,
            Length,
            Repetition,
            ExpirationDependency,
        }

        public Nullable<Guid> Guid { get; set; }

        /// <summary>
        /// Not nullable, unlike the other properties, so an unset instance reports USR_PWD, the
        /// zero value.
        /// </summary>
        public AuthInfo.AuthInfoKeys_Type AuthType { get; set; }

        public Nullable<AuthTypePolicyInfoKeys_Key> Key { get; set; }

        public Nullable<int> Value { get; set; }
    }
}
