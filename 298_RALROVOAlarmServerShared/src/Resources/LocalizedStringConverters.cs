using System.Globalization;
using System.Resources;

namespace RALROVO.AlarmServer.Shared.Resources
{
    // Strongly typed access to the alarm-server enum texts (the .resx beside this file), as
    // AlarmServerEnumLocalization reads them.
    internal static class AlarmCommandLocalizedStringConverter
    {
        private static readonly ResourceManager s_Manager = new ResourceManager("RALROVO.AlarmServer.Shared.Resources.AlarmCommandLocalizedStringConverter", typeof(AlarmCommandLocalizedStringConverter).Assembly);
        internal static CultureInfo Culture { get; set; }
        internal static string Acknowledge => s_Manager.GetString("Acknowledge", Culture);
        internal static string NoCommand => s_Manager.GetString("NoCommand", Culture);
        internal static string Reset => s_Manager.GetString("Reset", Culture);
    }
    internal static class AlarmRecordFlagsLocalizedStringConverter
    {
        private static readonly ResourceManager s_Manager = new ResourceManager("RALROVO.AlarmServer.Shared.Resources.AlarmRecordFlagsLocalizedStringConverter", typeof(AlarmRecordFlagsLocalizedStringConverter).Assembly);
        internal static CultureInfo Culture { get; set; }
        internal static string AlarmServerRestarted => s_Manager.GetString("AlarmServerRestarted", Culture);
        internal static string ClientReconnected => s_Manager.GetString("ClientReconnected", Culture);
        internal static string Unknown => s_Manager.GetString("Unknown", Culture);
        internal static string Updated => s_Manager.GetString("Updated", Culture);
    }
    internal static class AlarmStateLocalizedStringConverter
    {
        private static readonly ResourceManager s_Manager = new ResourceManager("RALROVO.AlarmServer.Shared.Resources.AlarmStateLocalizedStringConverter", typeof(AlarmStateLocalizedStringConverter).Assembly);
        internal static CultureInfo Culture { get; set; }
        internal static string Acknowledged => s_Manager.GetString("Acknowledged", Culture);
        internal static string Active => s_Manager.GetString("Active", Culture);
        internal static string Memory => s_Manager.GetString("Memory", Culture);
        internal static string Ok => s_Manager.GetString("Ok", Culture);
        internal static string Unknown => s_Manager.GetString("Unknown", Culture);
    }
    internal static class PermissionsLocalizedStringConverter
    {
        private static readonly ResourceManager s_Manager = new ResourceManager("RALROVO.AlarmServer.Shared.Resources.PermissionsLocalizedStringConverter", typeof(PermissionsLocalizedStringConverter).Assembly);
        internal static CultureInfo Culture { get; set; }
        internal static string AcknowledgePermission => s_Manager.GetString("AcknowledgePermission", Culture);
        internal static string ChangeDataPermission => s_Manager.GetString("ChangeDataPermission", Culture);
        internal static string ChangeGenericStatePermission => s_Manager.GetString("ChangeGenericStatePermission", Culture);
        internal static string NoPermission => s_Manager.GetString("NoPermission", Culture);
        internal static string ResetMemoryPermission => s_Manager.GetString("ResetMemoryPermission", Culture);
        internal static string ViewPermission => s_Manager.GetString("ViewPermission", Culture);
    }
}
