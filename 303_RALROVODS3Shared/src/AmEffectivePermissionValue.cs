namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Identification of effective permission values (without permission not defined).
    /// </summary>
    public enum AmEffectivePermissionValue
    {
        /// <summary>
        /// Allow
        /// </summary>
        Allow = 1,

        /// <summary>
        /// Deny
        /// </summary>
        Deny = 2,
    }
}
