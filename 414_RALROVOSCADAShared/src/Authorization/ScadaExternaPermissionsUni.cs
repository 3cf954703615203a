/*
 * Lists the named permissions as one enum, grouped by prefix: Project, Datapoint, Chart, Schema,
 * Audit, Licence and Client.
 */
namespace RALROVO.SCADA.Shared.Authorization;

/// <summary>
/// Members take numbers 0 to 21 in declaration order, from Project_View to Client_ShortUrl, so
/// inserting or reordering a member changes the numbers of those after it.
/// </summary>
public enum ScadaExternaPermissionsUni
{
    Project_View,
    Project_ViewInChartView,
    Project_ViewInGenericTextView,
    Project_Edit,
    Project_Delete,
    Project_AlarmSettings,
    Project_Control,
    Datapoint_View,
    Datapoint_UseActionProperties,
    Datapoint_ExecuteAlarmActions,
    Datapoint_SetDataPointHistory,
    Datapoint_DeleteHistory,
    Chart_View,
    Chart_Edit,
    Chart_Delete,
    Schema_View,
    Schema_Edit,
    Schema_Delete,
    Audit_ViewProjectEvents,
    Audit_ViewSCADAEvents,
    Licence_View,
    Client_ShortUrl
}
