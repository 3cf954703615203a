using RALROVO.Domain2.Auth.RfidSimple.Shared.DataModel;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Text;

namespace RALROVO.Domain2.Auth.RfidSimple.Extensions
{
    /// <summary>
    /// Maps the badge credential onto the generic AuthInfo slots: AuthData1 holds the salt as UTF-8
    /// text, AuthData2 the chip number hash, AuthData4 the algorithm name as UTF-8 text. Getters
    /// and setters must keep the same slot and encoding, or stored records stop matching.
    /// </summary>
    internal static class RfidSimpleExtensions
    {
        /// <summary>
        /// Provides AuthData Salt
        /// </summary>
        /// <param name="authInfo"></param>
        /// <returns></returns>
        internal static String GetSalt(this AuthInfo authInfo) => Encoding.UTF8.GetString(authInfo.AuthData1);

        /// <summary>
        /// Provides AuthData Chip Number Hash
        /// </summary>
        /// <param name="authInfo"></param>
        /// <returns></returns>
        internal static Byte[] GetChipNumHash(this AuthInfo authInfo) => authInfo.AuthData2;

        /// <summary>
        /// Provides Algorithm from AuthData
        /// </summary>
        /// <param name="authInfo"></param>
        /// <returns></returns>
        internal static AuthRfidSimple.Algorithm GetAlgorithm(this AuthInfo authInfo) => (AuthRfidSimple.Algorithm)Enum.Parse(typeof(AuthRfidSimple.Algorithm), Encoding.UTF8.GetString(authInfo.AuthData4));

        /// <summary>
        /// Sets salt to authinfo object
        /// </summary>
        /// <param name="authInfo"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        internal static void SetSalt(this AuthInfo authInfo, String salt) => authInfo.AuthData1 = Encoding.UTF8.GetBytes(salt);

        /// <summary>
        /// Sets password hash to authinfo object
        /// </summary>
        /// <param name="authInfo"></param>
        /// <param name="hash"></param>
        /// <returns></returns>
        internal static void SetChipNumHash(this AuthInfo authInfo, Byte[] hash) => authInfo.AuthData2 = hash;

        /// <summary>
        /// Sets Algorithm to authinfo object
        /// </summary>
        /// <param name="authInfo"></param>
        /// <param name="algorithm"></param>
        /// <returns></returns>
        internal static void SetAlgorithm(this AuthInfo authInfo, AuthRfidSimple.Algorithm algorithm) => authInfo.AuthData4 = Encoding.UTF8.GetBytes(algorithm.ToString());

        /// <summary>
        /// Gets AuthData from a given AuthInfo
        /// </summary>
        /// <param name="authInfo"></param>
        /// <returns></returns>
        internal static AuthDataRfidSimple GetAuthData(this AuthInfo authInfo)
        {
            // Pattern match fails both when AuthData is null and when it holds another IKVData
            // type, so callers get one exception for either case.
            if (!(authInfo.AuthData is AuthDataRfidSimple it)) { throw new DomainException(DomainExceptionType.INPUT_ERROR, "Atuh.RfidSimple: AuthData is null or bad IKVData type"); }
            return it;
        }

        /// <summary>
        /// Gets OldSuthData from a given AuthInfo
        /// </summary>
        /// <param name="authInfo"></param>
        /// <returns></returns>
        internal static AuthDataRfidSimple GetOldAuthData(this AuthInfo authInfo)
        {
            // Same rule for OldAuthData: null or a different type throws instead of returning
            // null.
            if (!(authInfo.OldAuthData is AuthDataRfidSimple it)) { throw new DomainException(DomainExceptionType.INPUT_ERROR, "Atuh.RfidSimple: OldAuthData is null or bad IKVData type"); }
            return it;
        }

    }
}
