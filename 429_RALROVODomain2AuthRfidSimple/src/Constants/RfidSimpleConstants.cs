/*
 * Fixed settings for RFID-simple authentication: the auth type key, chip-number validity, the
 * history limit and two exception codes.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;

namespace RALROVO.Domain2.Auth.RfidSimple.Constants
{
    public static class RfidSimpleConstants
    {
        public const AuthInfo.AuthInfoKeys_Type AUTH_TYPE = AuthInfo.AuthInfoKeys_Type.RFID_SIMPLE;
        /// <summary>
        /// GetChipCodeValidity returns this value no matter what the policy holds.
        /// </summary>
        public const Int32 MAX_CHIPNUM_VALIDITY = 36000;
        public const Int32 MAX_AUTH_HISTORY = 20;
        public const UInt32 NOT_AUTHENTICATED_EXC = 1000;
        public const UInt32 PWD_NOT_MEET_POLICY_EXC = 1002;
    }
}
