/*
 * Defines three states: not yet detected, enabled or disabled.
 */
namespace RALROVO.AlarmServer2.Shared.Data
{
    public enum ProjectInternalDataState
    {
        /// <summary>
        /// Zero, so an unassigned field of this enum starts here.
        /// </summary>
        NotDetectedYet,
        ProjectEnabled,
        ProjectDisabled
    }
}
