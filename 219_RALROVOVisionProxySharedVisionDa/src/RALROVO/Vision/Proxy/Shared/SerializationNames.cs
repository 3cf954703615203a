/*
 * Holds the XML namespace and element-name constants that vision-proxy serializers use when they
 * read and write their data, so every reader and writer shares one string instead of repeating
 * literals. Namespaces.Basic carries the single namespace. SerializationElements.Rw lists the
 * element names for the runtime records, and SchemaEditor lists the one name used for schema data.
 */
namespace RALROVO.Vision.Proxy.Shared
{
    /// <summary>
    /// XML namespace and element names of the vision-proxy data (written from its callers, no part
    /// declares them): the namespace is the one the model's own literals use most, each element
    /// name is the member name in camelCase without a "Serialization" prefix, as the model's
    /// literal names are (e.g. "dpHystHistProperties").
    /// </summary>
    public static class Namespaces
    {
        public static class Basic
        {
            /// <summary>
            /// Because this is a const, its value is compiled into each calling assembly. Changing
            /// it means rebuilding those callers, or reader and writer will disagree.
            /// </summary>
            public const string RalrovoVisionProxy = "http://dev.jalmedor.eu/vision-proxy";
        }
    }

    public static class SerializationElements
    {
        /// <summary>
        /// Every value here is a const string as well, with the same rebuild rule. Each name must
        /// match the one already stored in existing XML, or older data will no longer be found.
        /// </summary>
        public static class Rw
        {
            public const string Alarm = "alarm";
            public const string AlarmCall = "alarmCall";
            public const string AlarmEnabled = "alarmEnabled";
            public const string AlarmMemory = "alarmMemory";
            public const string AllowAlarmServerSMS = "allowAlarmServerSMS";
            public const string Block = "block";
            public const string BlockEnabled = "blockEnabled";
            public const string ButtonAction = "buttonAction";
            public const string ConditionalAlrBlock = "conditionalAlrBlock";
            public const string ConditionalBlock = "conditionalBlock";
            public const string ConditionalRcAddr = "conditionalRcAddr";
            public const string ConditionalStateText = "conditionalStateText";
            public const string ConfirmButtonPress = "confirmButtonPress";
            public const string Delay = "delay";
            public const string DialogWindow = "dialogWindow";
            public const string Eq = "eq";
            public const string Gr = "gr";
            public const string GraphMapping = "graphMapping";
            public const string GraphVisualMapping = "graphVisualMapping";
            public const string GraphVisuals = "graphVisuals";
            public const string Group = "group";
            public const string Guid = "guid";
            public const string HasExportHistory = "hasExportHistory";
            public const string HasHystHistory = "hasHystHistory";
            public const string HasLongHistory = "hasLongHistory";
            public const string HasShortHistory = "hasShortHistory";
            public const string HasSqlHistory = "hasSqlHistory";
            public const string Nm = "nm";
            public const string NoAct = "noAct";
            public const string Order = "order";
            public const string OutputInterface = "outputInterface";
            public const string PermanentAlrBlock = "permanentAlrBlock";
            public const string PermanentBlock = "permanentBlock";
            public const string RwGlobal = "rwGlobal";
            /// <summary>
            /// For members whose C# name starts with Serialization, the written name drops that
            /// prefix. For example, SerializationDPCore is written as "dpCore" and
            /// SerializationDataPoint as "dataPoint".
            /// </summary>
            public const string SerializationDPAlvoTixRtHistProperties = "dpAlvoTixRtHistProperties";
            public const string SerializationDPCore = "dpCore";
            public const string SerializationDPHystHistProperties = "dpHystHistProperties";
            public const string SerializationDataPoint = "dataPoint";
            public const string SerializationName = "name";
            /// <summary>
            /// Here both Serialization prefixes are dropped, leaving "interfaces".
            /// </summary>
            public const string SerializationSerializationInterfaces = "interfaces";
            public const string SmsMessageOff = "smsMessageOff";
            public const string SmsMessageOn = "smsMessageOn";
            public const string Station = "station";
            public const string Status = "status";
            public const string TimeStamp = "timeStamp";
            public const string Value = "value";
            public const string VoiceMessage = "voiceMessage";
        }

        public static class SchemaEditor
        {
            /// <summary>
            /// This is the only name under SchemaEditor. It is kept apart from Rw, so the same
            /// string could be used in both places without a clash.
            /// </summary>
            public const string Schema = "schema";
        }
    }
}
