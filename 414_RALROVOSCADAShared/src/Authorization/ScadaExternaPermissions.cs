namespace RALROVO.SCADA.Shared.Authorization
{
	/// <summary>
	/// Permissions come in Domain and System pairs; the numeric values follow declaration order, so
	/// new entries belong at the end.
	/// </summary>
	public enum ScadaExternaPermissions
	{
		Domain_Project_View,
		System_Project_View,

		Domain_Project_ViewInChartView,
		System_Project_ViewInChartView,

		Domain_Project_ViewInGenericTextView,
		System_Project_ViewInGenericTextView,

		Domain_Project_Edit,
		System_Project_Edit,

		Domain_Project_Delete,
		System_Project_Delete,

		Domain_Project_AlarmSettings,
		System_Project_AlarmSettings,

		Domain_Project_Control,
		System_Project_Control,

		Domain_Datapoint_View,
		System_Datapoint_View,

		Domain_Datapoint_UseActionProperties,
		System_Datapoint_UseActionProperties,

		Domain_Datapoint_ExecuteAlarmActions,
		System_Datapoint_ExecuteAlarmActions,

		Domain_Datapoint_SetDataPointHistory,
		System_Datapoint_SetDataPointHistory,

		Domain_Datapoint_DeleteHistory,
		System_Datapoint_DeleteHistory,

		Domain_Chart_View,
		System_Chart_View,

		Domain_Chart_Edit,
		System_Chart_Edit,

		Domain_Chart_Delete,
		System_Chart_Delete,

		Domain_Schema_View,
		System_Schema_View,

		Domain_Schema_Edit,
		System_Schema_Edit,

		Domain_Schema_Delete,
		System_Schema_Delete,

		Domain_Audit_View,
		System_Audit_View,

		/// <summary>
		/// Licence viewing exists only at System level.
		/// </summary>
		System_Licence_View,

		// the server's (292) keys: each plain key and its Restricted key name one project, data
		// point or chart right; a key grants only what the domain lists under its name
		ProjectView, ProjectViewRestricted,
		ProjectManage, ProjectManageRestricted,
		ProjectSetCommandParameters, ProjectSetCommandParametersRestricted,
		ProjectWriteData, ProjectWriteDataRestricted,
		ProjectWriteEvent, ProjectWriteEventRestricted,
		ProjectAffectCommands, ProjectAffectCommandsRestricted,
		DataPointView, DataPointViewRestricted,
		DataPointChange, DataPointChangeRestricted,
		DataPointWriteValue, DataPointWriteValueRestricted,
		DataPointWriteParams, DataPointWriteParamsRestricted,
		DataPointWriteData, DataPointWriteDataRestricted,
		ChartView, ChartViewRestricted,
		ChartEdit, ChartEditRestricted,
		ChartCustomSettings, ChartCustomSettingsRestricted,

		// the schema module's keys (325): the domain's permission keys of these names give the
		// schema rights over one's own schemas and over others'
		VIEW_SCHEMA_MY,
		VIEW_SCHEMA_OTHERS,
		EDIT_SCHEMA_MY,
		EDIT_SCHEMA_OTHERS,
		DELETE_SCHEMA_MY,
		DELETE_SCHEMA_OTHERS,
	}
}
