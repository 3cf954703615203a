namespace RALROVO.SCADA.Shared.Kernel.Rights
{
	/// <summary>
	/// Set of possible rights when accessing the SCADA kernel.
	/// </summary>
	public enum KernelPermission
	{
		/// <summary>
		/// Nothing - no right to view or not to see (i.e. no access toward in the first place).
		/// </summary>
		Nothing,

		/// <summary>
		/// Organize the list of the available projects.
		/// </summary>
		OrganizeProjects,

		/// <summary>
		/// Organize list of the users and user groups that can use the SCADA kernel or its data.
		/// </summary>
		EditUsersAndGroups,

		/// <summary>
		/// Access rights of users and user groups to the SCADA kernel's settings.
		/// </summary>
		EditKernelRights,

		/// <summary>
		/// Edit common properties of all projects.
		/// </summary>
		EditProjectBehaviors
	}
}
