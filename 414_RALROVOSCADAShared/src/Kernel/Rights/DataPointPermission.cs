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
        DeleteHistory,
        // the server's (292) data point rights, granted only through their external permissions
        Change,
        WriteValue,
        WriteParams,
        WriteData
    }
}
