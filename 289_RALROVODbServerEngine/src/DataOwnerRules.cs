/*
 * Holds one owner's permission rules, grouped by rule type, and answers whether reading, writing
 * or deleting is allowed or denied at a given UTC instant. AddDataRule and RemoveDataRule accept
 * only permissions whose DataOwner equals the owner name taken at construction. Every query scans
 * the permission list of one rule type, skipping permissions whose expiration is already past. An
 * unconditional permission (no keys) satisfies any check. The variable-specific checks also accept
 * a permission with at least one key set fully matched by the variable's keys, and they first
 * require the variable's UserId to equal the owner's Id.
 */
using System;
using System.Collections.Generic;
using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Engine
{
    /// <summary>
    /// Hold permission rules for specific data owner
    /// </summary>
    public class DataOwnerRules
    {
        readonly Guid m_OwnerId;
        readonly string m_OwnerName;
        /// <summary>
        /// Permissions per rule type; a type is a key only while its list holds at least one
        /// permission, because RemoveDataRule drops the key once its list empties.
        /// </summary>
        readonly Dictionary<RuleType, List<Permission>> m_Rules;

        public DataOwnerRules(User owner)
        {
            // A name is required because AddDataRule and RemoveDataRule match permissions to this
            // owner by name, not by Id.
            if (String.IsNullOrEmpty(owner.Name)) throw new ArgumentException("Owner name is missing.");
            m_OwnerId = owner.Id;
            m_OwnerName = owner.Name;
            m_Rules = new Dictionary<RuleType, List<Permission>>();
        }

        internal Guid OwnerId
        {
            get { return m_OwnerId; }
        }

        internal String OwnerName
        {
            get { return m_OwnerName; }
        }

        /// <summary>
        /// Counts rule types that have permissions, not permissions: two CanRead rules and one
        /// CannotWrite rule give 2.
        /// </summary>
        internal Int32 RuleCount
        {
            get { return m_Rules.Count; }
        }

        public void AddDataRule(Permission perm)
        {
            if (String.IsNullOrEmpty(perm.DataOwner)) throw new ArgumentException("Permission data owner is missing.");
            // The static String.Equals compares ordinally, so owner names must match exactly,
            // including case.
            if (!String.Equals(perm.DataOwner, m_OwnerName)) throw new ArgumentException("Permission concerning different owner: " + perm.DataOwner);
            // The list is created on the first rule of a type; nothing checks for duplicates, so
            // adding the same permission twice stores it twice.
            if (!m_Rules.ContainsKey(perm.Rule)) { m_Rules.Add(perm.Rule, new List<Permission>()); }
            m_Rules[perm.Rule].Add(perm);
        }

        public void RemoveDataRule(Permission perm)
        {
            if (String.IsNullOrEmpty(perm.DataOwner)) throw new ArgumentException("Permission data owner is missing.");
            if (!String.Equals(perm.DataOwner, m_OwnerName)) throw new ArgumentException("Permission concerning different owner: " + perm.DataOwner);
            if (m_Rules.ContainsKey(perm.Rule))
            {
                var pl = m_Rules[perm.Rule];
                // Matches by Id only and removes just the first match, so a permission added twice
                // needs two removals.
                Int32 index = pl.FindIndex(x => x.Id == perm.Id);
                if (index >= 0) { pl.RemoveAt(index); }
                if (pl.Count == 0) { m_Rules.Remove(perm.Rule); }
            }
        }

        /// <summary>
        /// True only when a permission of this type is still active and carries no key conditions;
        /// conditional permissions never count here.
        /// </summary>
        bool IsRuleCompleteSatisfied(RuleType ruleType, DateTime stampUtc)
        {
            List<Permission> pl = null;
            if (m_Rules.TryGetValue(ruleType, out pl))
            {
                foreach (var p in pl)
                {
                    if (p.UtcExpiration.HasValue)
                    {
                        // Only an expiration strictly before stampUtc skips the permission; one
                        // expiring exactly at stampUtc still counts.
                        if (p.UtcExpiration.Value < stampUtc) { continue; }
                    }
                    // Null keys, or keys that KeyValuePair.NoneCondition accepts, are treated as
                    // an unconditional rule.
                    if (p.Keys == null || KeyValuePair.NoneCondition(p.Keys)) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Is there any allow all rule active?
        /// </summary>
        public Boolean IsAllReadingAllowed(DateTime stampUtc)
        {
            return IsRuleCompleteSatisfied(RuleType.CanRead, stampUtc);
        }

        /// <summary>
        /// Is there any allow read rule active?
        /// </summary>
        public Boolean IsSomeReadingAllowed(DateTime stampUtc)
        {
            // Unlike IsAllReadingAllowed, any active CanRead permission counts here, whether or
            // not it has key conditions.
            List<Permission> pl;

            if (m_Rules.TryGetValue(RuleType.CanRead, out pl))
            {
                foreach (var p in pl)
                {
                    if (p.UtcExpiration.HasValue)
                        if (!(p.UtcExpiration.Value > stampUtc)) { continue; }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A mismatch throws instead of returning false, so the variable checks never answer for
        /// another owner's variable.
        /// </summary>
        void CheckOwnerId(Guid userId)
        {
            if (userId != m_OwnerId) throw new ArgumentException("Not current owner.");
        }

        /// <summary>
        /// Condition keys are combined with AND: each must appear among the variable's keys with
        /// the same key and value. Keys named "_user" are ignored, and an empty condition array
        /// passes. Example: condition {a=1, b=2} against variable {a=1, c=3} fails because b is
        /// missing.
        /// </summary>
        static Boolean ConditionSatisfied(KeyValuePair[] conditionKeys, KeyValuePair[] variableKeys)
        {
            foreach (var ck in conditionKeys)
            {
                if (ck.Key == "_user") { continue; } // '_user' is not explicit
                bool found = false;
                for (Int32 vi = 0; vi < variableKeys.Length; vi++)
                {
                    var cv = variableKeys[vi];

                    if (cv.Key == ck.Key && cv.Value == ck.Value)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Key sets are combined with OR: the first set that ConditionSatisfied accepts is enough.
        /// </summary>
        static bool AtLeastOneConditionSatisfied(List<KeyValuePair[]> conditions, Variable variable)
        {
            var variableKeys = variable.Keys;
            foreach (var c in conditions)
            {
                if (ConditionSatisfied(c, variableKeys)) { return true; }
            }
            return false;
        }

        bool IsRuleSatisfied(RuleType ruleType, Variable variable, DateTime stampUtc)
        {
            List<Permission> pl = null;
            if (m_Rules.TryGetValue(ruleType, out pl))
            {
                foreach (var p in pl)
                {
                    if (p.UtcExpiration.HasValue)
                    {
                        if (p.UtcExpiration.Value < stampUtc) { continue; }
                    }
                    if (p.Keys == null || KeyValuePair.NoneCondition(p.Keys)) { return true; }
                    // Reached only for a conditional permission; a failed match moves on to the
                    // next permission instead of failing the check.
                    if (AtLeastOneConditionSatisfied(p.Keys, variable)) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Allow and deny are checked by separate methods and this class never weighs one against
        /// the other.
        /// </summary>
        public Boolean IsReadingAllowed(Variable variable, DateTime stampUtc)
        {
            CheckOwnerId(variable.UserId);
            return IsRuleSatisfied(RuleType.CanRead, variable, stampUtc);
        }

        public Boolean IsReadingDenied(Variable variable, DateTime stampUtc)
        {
            CheckOwnerId(variable.UserId);
            return IsRuleSatisfied(RuleType.CannotRead, variable, stampUtc);
        }

        internal Boolean IsWritingDenied(Variable variable, DateTime stampUtc)
        {
            CheckOwnerId(variable.UserId);
            return IsRuleSatisfied(RuleType.CannotWrite, variable, stampUtc);
        }

        internal Boolean IsDeletingDenied(Variable variable, DateTime stampUtc)
        {
            CheckOwnerId(variable.UserId);
            return IsRuleSatisfied(RuleType.CannotDelete, variable, stampUtc);
        }

        /// <summary>
        /// True for any active permission of the type, ignoring its key conditions.
        /// </summary>
        internal bool IsRuleActive(RuleType ruleType, DateTime stampUtc)
        {
            List<Permission> pl = null;
            if (m_Rules.TryGetValue(ruleType, out pl))
            {
                foreach (var p in pl)
                {
                    if (p.UtcExpiration.HasValue)
                    {
                        if (p.UtcExpiration.Value < stampUtc) { continue; }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Is there any allow read rule active?
        /// </summary>
        public Boolean IsReadingAllowedActive(DateTime stampUtc)
        {
            return IsRuleActive(RuleType.CanRead, stampUtc);
        }

        /// <summary>
        /// Is there any deny read rule active?
        /// </summary>
        public Boolean IsReadingDeniedActive(DateTime stampUtc)
        {
            return IsRuleActive(RuleType.CannotRead, stampUtc);
        }

        /// <summary>
        /// Is there any deny write rule active?
        /// </summary>
        internal Boolean IsWritingDeniedActive(DateTime stampUtc)
        {
            return IsRuleActive(RuleType.CannotWrite, stampUtc);
        }

        /// <summary>
        /// Is there any deny delete rule active?
        /// </summary>
        internal Boolean IsDeletingDeniedActive(DateTime stampUtc)
        {
            return IsRuleActive(RuleType.CannotDelete, stampUtc);
        }
    }
}
