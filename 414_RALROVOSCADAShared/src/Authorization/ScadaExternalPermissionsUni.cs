/*
 * Names the external permissions; ScadaAppPermission uses each member's ToString() text as a
 * mapping key, so renaming a member changes that key.
 */
namespace RALROVO.SCADA.Shared.Authorization
{
    /// <summary>
    /// Only some members are mapped in the shown mappings; Schema, SCADA audit, licence and short
    /// URL members are not.
    /// </summary>
    public enum ScadaExternalPermissionsUni { Project_View, Project_ViewInChartView, Project_ViewInGenericTextView, Project_Create, Project_Edit, Project_Delete,
        Project_AlarmSettings, Project_Control, Datapoint_View, Datapoint_UseActionProperties, Datapoint_ExecuteAlarmActions,
        Datapoint_SetDataPointHistory, Datapoint_DeleteHistory, Chart_View, Chart_Edit, Chart_Delete, Schema_View, Schema_Edit, Schema_Delete, Audit_ViewProjectEvents, Audit_ViewSCADAEvents, Licence_View, Client_ShortUrl }

}
