namespace RALROVO.SCADA.Shared.Kernel.Rights
{
    /// <summary>
    /// Nothing = 0 is the default, so an unset permission grants nothing.
    /// </summary>
    public enum DataPointPermission
    {
        Nothing = 0,
        View,
        UseActionProperties,
        ExecuteAlarmActions,
        SetDataPointHistory,
        DeleteHistory
    }
}
