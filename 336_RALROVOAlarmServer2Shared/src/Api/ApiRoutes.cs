/*
 * Collects the relative route strings of the server's API, grouped by resource. Every entry is a
 * const, so its value is compiled into each assembly that reads it. Changing a route therefore
 * means rebuilding both the client and the server.
 */
namespace RALROVO.AlarmServer2.Shared.Api
{
    public static class ApiRoutes
    {
        // server
        public const string Ping = "api/ping";

        // alarm group
        public const string AlarmGroupGet = "api/alarmGroup/get";
        public const string AlarmGroupGetActualState = "api/alarmGroup/getActualState";
        public const string AlarmGroupSet = "api/alarmGroup/set";
        public const string AlarmGroupGraphSet = "api/alarmGroup/alarmGraph/set";
        public const string AlarmGroupRemove = "api/alarmGroup/remove";
        public const string AlarmGroupGraphRemove = "api/alarmGroup/alarmGraph/remove";
        /// <summary>
        /// Changed and removed pair with the IAlarmServer2 methods of the same names, which take
        /// ids only, whereas set passes a whole serialized request stream.
        /// </summary>
        public const string AlarmGroupChanged = "api/alarmGroup/changed";
        public const string AlarmGroupRemoved = "api/alarmGroup/removed";

        // prototype
        public const string PrototypeGraphGet = "api/prototype/graph/get";
        public const string PrototypeActionsGet = "api/prototype/actions/get";
        public const string PrototypeGraphSet = "api/prototype/graph/set";
        public const string PrototypeActionsSet = "api/prototype/actions/set";
        public const string PrototypeRemove = "api/prototype/remove";
        public const string PrototypeChanged = "api/prototype/changed";
        public const string PrototypeRemoved = "api/prototype/removed";

        // message template
        public const string MessageTemplateGet = "api/messageTemplate/get";
        public const string MessageTemplateSet = "api/messageTemplate/set";
        public const string MessageTemplateRemove = "api/messageTemplate/remove";
        /// <summary>
        /// Sits under its own messagePreview segment rather than messageTemplate, so a prefix match
        /// on messageTemplate does not reach it.
        /// </summary>
        public const string MessagePreview = "api/messagePreview/get";

        // history
        public const string AlarmHistoryGet = "api/alarmHistory/get";

        // public configuration
        public const string PublicConfigurationGet = "api/publicConfiguration/get";

        /// <summary>
        /// Like Ping, a single segment after api with no get or set suffix.
        /// </summary>
        public const string CheckMessageValidity = "api/checkMessageValidity";
	}
}
