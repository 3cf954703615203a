namespace RALROVO.SCADA.Shared.History.Chart.Rights
{
    /// <summary>
    /// Members are numbered in order from Nothing = 0, which is also the default value of an unset
    /// field.
    /// </summary>
    public enum ChartPermission
    {
        Nothing = 0,
        View,
        Edit,
        Delete,
        // the server's (292) chart right, granted only through its external permission
        UseCustomSettings
    }
}
