namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Represents the type of external permission.
    /// </summary>
    public enum ExternalPermissionType
    {
        /// <summary>
        /// This external permission represents domain permission, e.g. ReportApp.AccessReport.
        /// </summary>
        Domain,

        /// <summary>
        /// This external permission represents system permission, eg. OPEN.ALLOWED.
        /// </summary>
        System
    }
}
