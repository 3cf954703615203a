namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Type of a relation with member
    /// </summary>
    public enum AmRelationType
    {
        /// <summary>
        /// Native domain of the member
        /// </summary>
        Native = 1,
        /// <summary>
        /// External domain of the member - added directly as member by add member.
        /// </summary>
        ExternalDirectly = 2,
        /// <summary>
        /// External domain of the member - added as member itself
        /// </summary>
        ExternalIndirectly = 3,
    }
}
