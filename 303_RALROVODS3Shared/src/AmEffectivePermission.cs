namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Identification of effective permission
    /// </summary>
    public enum AmEffectivePermission
    {
        //
        // User
        //

        /// <summary>
        /// Allow to user itself to make changes to his own data
        /// </summary>
        User_ChangeSelf = 1,

        /// <summary>
        /// Allow to user itself to ignore password authentication policy
        /// </summary>
        User_IgnorePasswordAuthPolicy = 2,
        //
        // Domain
        //

        /// <summary>
        /// Allow to read list of users and groups of the domain
        /// </summary>
        ReadDomain = 3,

        /// <summary>
        /// Allow to manage users and groups of the domain
        /// </summary>
        ManageDomain = 4,

        //
        // System
        //

        /// <summary>
        /// Allow to authenticate another user
        /// </summary>
        AuthenticateImperson = 5,

        // Other permission are defined in applications
        // Use first enum value above 100
    }
}
