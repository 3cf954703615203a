namespace RALROVO.SCADA.Shared.Kernel.Rights
{
    /// <summary>
    /// Numbered from zero in order, so insert new permissions only at the end.
    /// </summary>
    public enum ProjectPermission
    {
        Nothing = 0,
        View,
        Edit,
        Delete,
        ViewInGenericTextView,
        ViewInChartView,
        AlarmSettings,
        // the project rights the external permissions map to (ScadaAppPermission)
        Create,
        Control,
        AuditEventsView,
        // the server's (292) project rights, granted only through their external permissions
        Manage,
        SetCommandParameters,
        WriteData,
        WriteEvent,
        AffectCommands
    }
}
