/*
 * Holds route and name strings for the alarm settings and project API actions.
 */
namespace RALROVO.SCADA.Shared
{
    /// <summary>
    /// Each action has a relative route, written as verb/object segments, and a matching Name_
    /// constant.
    /// </summary>
    public static class SCADAApiConstants
    {
        /// <summary>
        /// Route_Api and both controller route constants hold the same "api/v3" value.
        /// </summary>
        public const string Route_Api = "api/v3";
        /// <summary>
        /// A separate constant from Route_Api, so changing it affects only alarm settings routes.
        /// </summary>
        public const string Route_AlarmSettingsController = "api/v3";

        /// <summary>
        /// The relative routes below sit under the alarm settings controller prefix.
        /// </summary>
        public const string Route_CreateAlarmSettings = "create/alarm/settings";
        public const string Route_DeleteAlarmSettings = "delete/alarm/settings";
        public const string Route_GetAlarmSettings = "get/alarm/settings";
        public const string Route_ResetAlarmSettings = "reset/alarm/settings";
        public const string Route_UpdateAlarmSettings = "update/alarm/settings";

        /// <summary>
        /// Name constants for the alarm settings routes, one per route.
        /// </summary>
        public const string Name_CreateAlarmSettings = "CreateAlarmSettings";
        public const string Name_DeleteAlarmSettings = "DeleteAlarmSettings";
        public const string Name_GetAlarmSettings = "GetAlarmSettings";
        public const string Name_ResetAlarmSettings = "ResetAlarmSettings";
        public const string Name_UpdateAlarmSettings = "UpdateAlarmSettings";

        /// <summary>
        /// The project controller prefix, which also equals "api/v3".
        /// </summary>
        public const string Route_ProjectController = "api/v3";

        /// <summary>
        /// Routes for reloading, starting, stopping and unloading a project.
        /// </summary>
        public const string Route_ReloadProjectData = "reload/project/data";
        public const string Route_ReloadProjectProperties = "reload/project/properties";
        public const string Route_StartProject = "start/project";
        public const string Route_StopProject = "stop/project";
        public const string Route_UnloadProject = "unload/project";

        /// <summary>
        /// Name constants for the project routes, one per route.
        /// </summary>
        public const string Name_ReloadProjectData = "ReloadProjectData";
        public const string Name_ReloadProjectProperties = "ReloadProjectProperties";
        public const string Name_StartProject = "StartProject";
        public const string Name_StopProject = "StopProject";
        public const string Name_UnloadProject = "UnloadProject";
    }
}
