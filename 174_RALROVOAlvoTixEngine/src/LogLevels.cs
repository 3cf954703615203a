namespace RALROVO.AlvoTix.Engine
{
    /// <summary>
    /// Log levels the device sets on its event logger: a line passes when its severity is at least
    /// the level, so NoLogging lies above every severity (0-9).
    /// </summary>
    public enum LogLevel
    {
        LogLevel0, LogLevel1, LogLevel2, LogLevel3, LogLevel4, LogLevel5, LogLevel6, LogLevel7, LogLevel8, LogLevel9,
        NoLogging
    }

    /// <summary>Log facility the engine writes its lines to (the event logger's facility numbers).</summary>
    public enum LogFacilityBits
    {
        ALVOTIX = RALROVO.AlvoTix.Engine.Shared.EventLogFacility.Runtime
    }

    /// <summary>Severities the hosts write with (event logger severities).</summary>
    public class DeviceEventLevel
    {
        public const int DETAILED = RALROVO.AlvoTix.Engine.Shared.EventLogLevel.Debug;
        public const int NORMAL = RALROVO.AlvoTix.Engine.Shared.EventLogLevel.Info;
    }

    /// <summary>Facilities the hosts write their start/stop lines to.</summary>
    public class DeviceEventType
    {
        public const int DEVICE_SHUTDOWN = RALROVO.AlvoTix.Engine.Shared.EventLogFacility.Runtime;
    }
}
