namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// Represents a permission rule type. 
    /// </summary>
    public enum RuleType {
        /// <summary>
        /// Null rule.
        /// </summary>
        None = 0,
        /// <summary>
        /// Rule that allows reading based on a key pattern.
        /// </summary>
        AllowRead = 1,
        /// <summary>
        /// Rule that denies reading based on a key pattern.
        /// </summary>
        DenyRead = 2,
        /// <summary>
        /// Rule that denies writing based on a key pattern.
        /// </summary>
        DenyWrite = 3,
        /// <summary>
        /// Rule that denies deleting based on a key pattern.
        /// </summary>
        DenyDelete = 4,
        /// <summary>
        /// Rule that sets the quota for a variable (and optionally its descendants) in bytes.
        /// </summary>
        VariableQuota = 5,
        /// <summary>
        /// Rule that sets the minimum update interval of a variable (and optionally its descendants).
        /// </summary>
        MinSaveInterval = 6,
        /// <summary>
        /// Rule that sets the account expiration time.
        /// </summary>
        AccountExpiration = 7,

        // The names the engine (289 DataOwnerRules, UserPermissions, InfrastructureCache) reads the rules by.
        Unknown = None,
        CanRead = AllowRead, ReadingAllowed = AllowRead, ReadVariables = AllowRead,
        CannotRead = DenyRead, ReadingDenied = DenyRead, FullAccess = DenyRead,
        CannotWrite = DenyWrite, WritingDenied = DenyWrite, OwnerReadVariables = DenyWrite,
        CannotDelete = DenyDelete, WritingAllowed = DenyDelete, OwnerFullAccess = DenyDelete,
        ValidUntil = AccountExpiration
    }
}
