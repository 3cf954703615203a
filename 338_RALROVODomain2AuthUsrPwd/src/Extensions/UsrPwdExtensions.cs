/*
 * Maps the user-name/password fields onto the generic AuthInfo byte slots and back. The salt goes
 * in AuthData1 as UTF-8 text, the password hash in AuthData2 as raw bytes, and the algorithm in
 * AuthData4 as the UTF-8 name of the enum member. Each getter must be paired with its setter's
 * encoding: a salt written as bytes by another path would decode differently. GetAuthData and
 * GetOldAuthData turn a missing or wrongly typed AuthData payload into a DomainException, so
 * callers never get null back.
 */
using RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Text;

namespace RALROVO.Domain2.Auth.UsrPwd.Extensions
{
    internal static class UsrPwdExtensions
    {
        /// <summary>
        /// Decodes AuthData1 as UTF-8, so the string matches exactly what SetSalt stored.
        /// </summary>
        internal static string GetSalt(this AuthInfo authInfo)
        {
            return Encoding.UTF8.GetString(authInfo.AuthData1);
        }

        internal static byte[] GetPwdHash(this AuthInfo authInfo)
        {
            return authInfo.AuthData2;
        }

        /// <summary>
        /// Parses the stored member name back to Auth.Algorithm; Enum.Parse throws if the bytes do
        /// not spell a defined member name.
        /// </summary>
        internal static Auth.Algorithm GetAlgorithm(this AuthInfo authInfo)
        {
            return (Auth.Algorithm)Enum.Parse(typeof(Auth.Algorithm), Encoding.UTF8.GetString(authInfo.AuthData4));
        }

        internal static void SetSalt(this AuthInfo authInfo, string salt)
        {
            authInfo.AuthData1 = Encoding.UTF8.GetBytes(salt);
        }

        internal static void SetPwdHash(this AuthInfo authInfo, byte[] hash)
        {
            authInfo.AuthData2 = hash;
        }

        internal static void SetAlgorithm(this AuthInfo authInfo, Auth.Algorithm algorithm)
        {
            // Stores the name, not the numeric value, so GetAlgorithm depends on member names
            // staying stable.
            authInfo.AuthData4 = Encoding.UTF8.GetBytes(algorithm.ToString());
        }

        /// <summary>
        /// The 'as' cast yields null for both a missing payload and a payload of another type, so
        /// one check covers both cases.
        /// </summary>
        internal static AuthData GetAuthData(this AuthInfo authInfo)
        {
            var authData = authInfo.AuthData as AuthData;
            if (authData == null)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Atuh.UsrPwd: AuthData is null or bad IKVData type");
            return authData;
        }

        internal static AuthData GetOldAuthData(this AuthInfo authInfo)
        {
            var authData = authInfo.OldAuthData as AuthData;
            if (authData == null)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Atuh.UsrPwd: OldAuthData is null or bad IKVData type");
            return authData;
        }
    }
}
