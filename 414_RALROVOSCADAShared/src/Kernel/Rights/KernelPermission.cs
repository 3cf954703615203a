/*
 * Kernel-wide permissions; Nothing is zero, the value a new field holds.
 */
namespace RALROVO.SCADA.Shared.Kernel.Rights
{
    public enum KernelPermission
    {
        Nothing = 0,
        OrganizeProjects,
        EditUsersAndGroups,
        EditKernelRights,
        EditProjectBehaviors,
    }
}
