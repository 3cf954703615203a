/*
 * Reads numeric password-policy values from a list of AuthTypePolicyInfo and checks a candidate
 * password against them. CheckPwdPolicy runs in a fixed order: empty and user-Guid checks, minimum
 * length, trimming of the stored password history, reuse checks against current and past hashes,
 * then complexity flags. Each value is fetched through GetPpolicyKey, which throws when a key is
 * absent or null. As a result, a policy without Complexity fails only after the earlier checks and
 * the history trimming have already run. History changes go through the Store singleton, inside
 * the caller's transaction or one opened here.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static RALROVO.Domain2.Shared.DataModel.AuthTypePolicyInfo;
using RALROVO.Domain2.Store;
using System;

namespace RALROVO.Domain2.Auth.UsrPwd.Extensions
{
    internal static class UsrPwdPolicyExtensions
    {
        /// <summary>
        /// GetPpolicyKey throws if Period is missing, so only an explicit 0 yields the default; for
        /// example, Period 0 returns 36000.
        /// </summary>
        public static int GetPwdValidity(this List<AuthTypePolicyInfo> policy)
        {
            var dflt = GetPpolicyKey(policy, AuthTypePolicyInfoKeys_Key.Period);
            if (dflt == 0)
                return Constants.UsrPwdConstants.MAX_PWD_VALIDITY;
            else
                return dflt;
        }

        /// <summary>
        /// Returns normally when the password passes; every failure is a DomainException whose code
        /// is one of the PWD_NOT_MEET_POLICY values, or UNKNOWN_ERROR for missing data.
        /// </summary>
        public static async Task CheckPwdPolicy(this List<AuthTypePolicyInfo> policy, string pwd, string pepper, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (string.IsNullOrEmpty(pwd))
                throw new DomainException((uint)Constants.UsrPwdConstants.PWD_NOT_MEET_POLICY_Length, "Password is empty");

            int min;
            int complexity;

            // The Guid is needed further down for the history deletions and for the user reload.
            if (!user.Guid.HasValue)
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Users Guid is emty");

            min = GetPpolicyKey(policy, AuthTypePolicyInfoKeys_Key.Length);

            if (pwd.Length < min)
                throw new DomainException((uint)Constants.UsrPwdConstants.PWD_NOT_MEET_POLICY_Length, "Password length is too small");

            var repetition = GetPpolicyKey(policy, AuthTypePolicyInfoKeys_Key.Repetition);

            var dx = await Store.Store.GetInstance().GetUserAuthHistoryInfoAsync(user, transactionName, auditMessageCtx);
            // Sorting by ValidFrom puts the oldest entries first, so the deletion loop below
            // removes the oldest ones.
            var oldAuths = dx.Where(x => x.Type == AuthInfo.AuthInfoKeys_Type.USR_PWD).OrderBy(x => x.ValidFrom).ToList();

            // A Repetition value of 0 keeps 20 entries. Example: 23 history entries with
            // Repetition 5 gives 18 deletions, leaving the 5 newest.
            var authToDel = oldAuths.Count() - (repetition == 0 ? 20 : repetition);
            if (authToDel > 0)
            {
                // When the caller has no transaction under this name, one is opened under a fresh
                // unique name; it is committed or rolled back only here.
                var isTransactionSet = Store.Store.GetInstance().IsTransactionSet(transactionName);
                if (!isTransactionSet)
                {
                    transactionName = "CheckPwdPolicy_" + Guid.NewGuid().ToString();
                    Store.Store.GetInstance().StartTransaction(transactionName, false);
                }
                try
                {
                    while (authToDel > 0)
                    {
                        var oldAuthToDel = oldAuths.First();
                        await Store.Store.GetInstance().DeleteUserAuthHistoryInfoAsync(user.Guid.Value, oldAuthToDel, transactionName, auditMessageCtx);
                        // Removing the entry from the list as well keeps the later reuse check
                        // limited to the retained history.
                        oldAuths.Remove(oldAuthToDel);
                        authToDel--;
                    };
                    if (!isTransactionSet)
                    {
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                }
                catch (DomainException e)
                {
                    // Only DomainException triggers rollback; a caller-owned transaction is left
                    // for the caller to roll back.
                    if (!isTransactionSet)
                    {
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                    }
                    throw e;
                }
            }

            // Reuse is checked only when Repetition is positive, although trimming to 20 still ran
            // above for 0.
            if (repetition > 0)
            {
                var authInfos = await Store.Store.GetInstance().GetUserAuthInfoAsync(user, AuthInfo.AuthInfoKeys_Type.USR_PWD, null, transactionName, auditMessageCtx);
                if (authInfos != null)
                {
                    foreach (var authInfo in authInfos)
                    {
                        // Rehashes the candidate with each entry's own salt, algorithm and the
                        // shared pepper, because stored hashes cannot be compared to the plain
                        // password directly.
                        if (authInfo.GetPwdHash().SequenceEqual(Auth.GetPasswordHash(pwd, authInfo.GetSalt(), pepper, authInfo.GetAlgorithm())))
                            throw new DomainException((uint)Constants.UsrPwdConstants.PWD_NOT_MEET_POLICY_Repetition, "This password was used");
                    }
                }
                foreach (var oldAuth in oldAuths)
                {
                    if (oldAuth.GetPwdHash().SequenceEqual(Auth.GetPasswordHash(pwd, oldAuth.GetSalt(), pepper, oldAuth.GetAlgorithm())))
                        throw new DomainException((uint)Constants.UsrPwdConstants.PWD_NOT_MEET_POLICY_Repetition, "This password was used");
                }
            }


            complexity = GetPpolicyKey(policy, AuthTypePolicyInfoKeys_Key.Complexity);

            // Complexity is a bit mask of ComplexityFlags; for example, 7 requires a lower-case
            // letter, an upper-case letter and a digit.
            if (complexity > 0)
            {
                var cmpFlags = complexity;
                if ((cmpFlags & (int)ComplexityFlags.SmallLetter) != 0)
                    if (!pwd.Any(c => char.IsLower(c)))
                        throw new DomainException((uint)Constants.UsrPwdConstants.PWD_NOT_MEET_POLICY_Complexity, "Small letter is missing");
                if ((cmpFlags & (int)ComplexityFlags.BigLetter) != 0)
                    if (!pwd.Any(c => char.IsUpper(c)))
                        throw new DomainException((uint)Constants.UsrPwdConstants.PWD_NOT_MEET_POLICY_Complexity, "Big letter is missing");
                if ((cmpFlags & (int)ComplexityFlags.Number) != 0)
                    if (!pwd.Any(c => char.IsDigit(c)))
                        throw new DomainException((uint)Constants.UsrPwdConstants.PWD_NOT_MEET_POLICY_Complexity, "Number letter is missing");
                if ((cmpFlags & (int)ComplexityFlags.SpecialLetter) != 0)
                    if (!pwd.Any(c => !char.IsLetterOrDigit(c)))
                        throw new DomainException((uint)Constants.UsrPwdConstants.PWD_NOT_MEET_POLICY_Complexity, "Special letter is missing");

                if ((cmpFlags & (int)ComplexityFlags.NameUnique) != 0)
                {
                    /* UserInfoBase => name must be set  */
                    UserInfoBase _user = user;
                    if (user.UserInfoBaseData == null)
                    {
                        // The user is reloaded from the store when the passed object lacks name
                        // data, and the first returned user is used.
                        _user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, user.Guid.Value, null, null, null, null, false, true, false, false, transactionName, auditMessageCtx, false))[0];
                    }
                    var s = pwd.ToLower();
                    // The comparison is case-insensitive and works both ways: the password fails
                    // if it contains the login, name or surname, or if one of them contains the
                    // password. Empty names and surnames are skipped.
                    if (_user.UserInfoBaseData.Login.ToLower().Contains(s) || s.Contains(_user.UserInfoBaseData.Login.ToLower())
                        || (!string.IsNullOrEmpty(_user.UserInfoBaseData.Name) && (_user.UserInfoBaseData.Name.ToLower().Contains(s) || s.Contains(_user.UserInfoBaseData.Name.ToLower())))
                        || (!string.IsNullOrEmpty(_user.UserInfoBaseData.Surname) && (_user.UserInfoBaseData.Surname.ToLower().Contains(s) || s.Contains(_user.UserInfoBaseData.Surname.ToLower()))))
                        throw new DomainException((uint)Constants.UsrPwdConstants.PWD_NOT_MEET_POLICY_Complexity, "Password contains part of Login, Name or Surname");
                }
            }
        }

        /// <summary>
        /// Returns the first entry for the key; a missing entry or null value throws rather than
        /// falling back to a default.
        /// </summary>
        private static int GetPpolicyKey(this List<AuthTypePolicyInfo> policy, AuthTypePolicyInfoKeys_Key key)
        {
            var item = policy.FirstOrDefault(x => x.Key == key);
            if (item != null)
                if (item.Value != null)
                    return item.Value.Value;
            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"Policy is not set for key: {key.ToString()}");
        }

        /// <summary>
        /// The values are single bits, so several requirements can be combined in one Complexity
        /// value, for example 16 + 1 = 17.
        /// </summary>
        [Flags]
        private enum ComplexityFlags
        {
            SmallLetter = 1,
            BigLetter = 2,
            Number = 4,
            SpecialLetter = 8,
            NameUnique = 16,
        }

    }
}
