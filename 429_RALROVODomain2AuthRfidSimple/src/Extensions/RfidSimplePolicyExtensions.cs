/*
 * Applies RFID-simple chip-number rules. The validity getter ignores its policy list and returns
 * the fixed constant. The uniqueness check loads the stored RFID-simple auth records and rehashes
 * the candidate chip number with each record's own salt and algorithm plus the given pepper. It
 * throws INPUT_ERROR on the first match. A private helper reads an integer policy value by key.
 */
using RALROVO.Domain2.Auth.RfidSimple.Constants;
using RALROVO.Domain2.Auth.RfidSimple.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Auth.RfidSimple.Extensions
{
    internal static class RfidSimplePolicyExtensions
    {
        /// <summary>
        /// Provides MAX_CHIPNUM_VALIDITY
        /// </summary>
        /// <param name="policy"></param>
        /// <returns></returns>
        public static Int32 GetChipCodeValidity(this List<AuthTypePolicyInfo> policy) => RfidSimpleConstants.MAX_CHIPNUM_VALIDITY;

        /// <summary>
        /// Checks chip cod UNIQUENESS policy key
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="chipNum"></param>
        /// <param name="pepper"></param>
        /// <param name="user"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns>Task</returns>
        public static async Task CheckChipCodePolicy(this List<AuthTypePolicyInfo> policy, String chipNum, String pepper, UserInfoBase user, String transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Queries by auth type only, with the first and third arguments null.
            var authInfos = await Store.Store.GetInstance().GetUserAuthInfoAsync(null, RfidSimpleConstants.AUTH_TYPE, null, transactionName, auditMessageCtx);
            // If nothing is stored, the loop is skipped and the chip number passes.
            foreach (var authInfo in authInfos)
            {
                // Salt and algorithm are stored per record, so a single hash of the chip number
                // cannot be compared with them all. It is rehashed for each record before
                // comparing.
                if (AuthRfidSimple.CompareHash(authInfo.GetChipNumHash(), AuthRfidSimple.GetChipCodeHash(chipNum, authInfo.GetSalt(), pepper, authInfo.GetAlgorithm())))
                { throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth.RfidSimple: ChipNumber is not unique"); }
            }
        }

        /// <summary>
        /// Provides policy key value
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static Int32 GetPolicyKey(this List<AuthTypePolicyInfo> policy, AuthTypePolicyInfo.AuthTypePolicyInfoKeys_Key key)
        {
            var policyItem = policy.FirstOrDefault(x => x.Key == key);
            // A missing entry and an entry with a null Value both end in the exception below.
            if (policyItem != null) { if (policyItem.Value.HasValue) { return policyItem.Value.Value; } }
            throw new DomainException(DomainExceptionType.INPUT_ERROR, "Policy is not set for key: " + key.ToString());
        }

    }
}
