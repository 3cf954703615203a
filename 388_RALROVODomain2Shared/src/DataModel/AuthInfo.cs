/*
 * Holds the authorization record of one account: its method type, validity window, credential data
 * as nested IKVData, expiry and login timestamps, and four raw byte arrays. The constructor
 * registers write-only and read-only keys in sets inherited from KVDataBase. GetHashCode and
 * Equals extend the base comparison so the byte arrays count by content, not by reference.
 */
using System;
using System.Collections;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Extensions;
using System.Security.Cryptography;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class AuthInfo : KVDataBase<AuthInfo, AuthInfo.AuthInfoKeys>
    {
        /// <summary>
        /// Defines the type of authorization method
        /// </summary>
        public enum AuthInfoKeys_Type : UInt32
        {
            USR_PWD = 0,
            USR_PWD_DS1 = 1,
            RFID_SIMPLE = 2,
            USR_PWD_SERVICE_ACCOUNT = 1000000
        }

        public enum AuthInfoKeys
        {
            Guid,
            Type,
            ValidTo,
            ValidFrom,
            AuthData,
            OldAuthData,
            ExpireIn,
            ChangeAfter1stLogin,
            ChangeDataDisabled,
            LastLogin,
            LastAccess
        }

        public Nullable<Guid> Guid { get; set; }

        public Nullable<AuthInfoKeys_Type> Type { get; set; }

        public Nullable<DateTime> ValidTo { get; set; }

        public Nullable<DateTime> ValidFrom { get; set; }

        public IKVData AuthData { get; set; }

        public IKVData OldAuthData { get; set; }

        public Nullable<TimeSpan> ExpireIn { get; set; }

        public Nullable<Boolean> ChangeAfter1stLogin { get; set; }

        public Nullable<Boolean> ChangeDataDisabled { get; set; }

        public Nullable<DateTime> LastLogin { get; set; }

        public Nullable<DateTime> LastAccess { get; set; }

        /// <summary>
        /// AuthData1 to AuthData4 have no member in AuthInfoKeys, unlike every other property of
        /// this class; they take part only in GetHashCode and Equals below.
        /// </summary>
        public Byte[] AuthData1 { get; set; }

        public Byte[] AuthData2 { get; set; }

        public Byte[] AuthData3 { get; set; }

        public Byte[] AuthData4 { get; set; }

        public AuthInfo()
        {
            // AuthData goes into the inherited write-only set, and ValidFrom, ExpireIn, LastLogin
            // and LastAccess into the read-only set; how these sets are applied is decided by
            // KVDataBase.
            m_WriteOnlyKeys.Add(AuthInfoKeys.AuthData);
            m_ReadOnlyKeys.Add(AuthInfoKeys.ValidFrom);
            m_ReadOnlyKeys.Add(AuthInfoKeys.ExpireIn);
            m_ReadOnlyKeys.Add(AuthInfoKeys.LastLogin);
            m_ReadOnlyKeys.Add(AuthInfoKeys.LastAccess);
        }

        /// <summary>
        /// The byte arrays hash by content, so equal contents in different array instances
        /// give the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            // Starts from the base hash and XORs in the content hash of each non-null array; a
            // null array adds nothing, so an AuthInfo with all four arrays null hashes the same as
            // its base part.
            var hashCode = base.GetHashCode();
            if (AuthData1 != null)
            {
                hashCode ^= StructuralComparisons.StructuralEqualityComparer.GetHashCode(AuthData1);
            }
            if (AuthData2 != null)
            {
                hashCode ^= StructuralComparisons.StructuralEqualityComparer.GetHashCode(AuthData2);
            }
            if (AuthData3 != null)
            {
                hashCode ^= StructuralComparisons.StructuralEqualityComparer.GetHashCode(AuthData3);
            }
            if (AuthData4 != null)
            {
                hashCode ^= StructuralComparisons.StructuralEqualityComparer.GetHashCode(AuthData4);
            }
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not an AuthInfo, including null, is unequal before the base
            // comparison runs.
            var autCompared = obj as AuthInfo;
            if (autCompared == null)
            {
                return false;
            }

            bool retBool = true;

            retBool &= base.Equals(obj);
            // The arrays are compared only when the base part already matched. Each of the four
            // pairs must be both null, or both non-null with equal bytes; one side {1,2} and the
            // other null makes the objects unequal.
            if (retBool)
            {
                // The structural comparer compares contents, so two copies of the same bytes
                // are treated as equal.
                retBool &= (((autCompared.AuthData1 == null && AuthData1 == null) || (autCompared.AuthData1 != null && StructuralComparisons.StructuralEqualityComparer.Equals(autCompared.AuthData1, AuthData1)))
                    && ((autCompared.AuthData2 == null && AuthData2 == null) || (autCompared.AuthData2 != null && StructuralComparisons.StructuralEqualityComparer.Equals(autCompared.AuthData2, AuthData2)))
                    && ((autCompared.AuthData3 == null && AuthData3 == null) || (autCompared.AuthData3 != null && StructuralComparisons.StructuralEqualityComparer.Equals(autCompared.AuthData3, AuthData3)))
                    && ((autCompared.AuthData4 == null && AuthData4 == null) || (autCompared.AuthData4 != null && StructuralComparisons.StructuralEqualityComparer.Equals(autCompared.AuthData4, AuthData4))));
            }
            return retBool;
        }
    }
}
