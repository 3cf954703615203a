/*
 * Builds a NotificationModuleConfig from application settings, one setting per field, each read
 * through AppSettingsGetter with a fallback default. Three message templates are read from text
 * files whose paths come from settings, and relative paths resolve against the entry assembly's
 * directory. A missing or empty template file does not stop loading. Instead the field gets a
 * fixed placeholder text and an error is traced, so callers should expect that text rather than
 * null or empty.
 */
using RALROVO.Core.Configuration;
using RALROVO.SCADA.Shared;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace RALROVO.SCADA.Modules.Notifications.Data
{
    /// <summary>
    /// Holds public fields only; LoadFromFileConfig is the only shown code that fills them.
    /// </summary>
    public class NotificationModuleConfig
    {
        public TimeSpan TokensCheckInterval;

        public string PermitedGroupName;

        /// <summary>
        /// Administrator login name for impersonation (connecting to database)
        /// </summary>
        public string ImpersoAdminLogin;

        /// <summary>
        /// Administrator password for impersonation (connecting to database)
        /// </summary>
        public string ImpersoAdminPassword;

        public Uri SubscriptionAlarmServerUri;

        public TimeSpan SubscriptionMessageValidity;

        public string SubscriptionTreeNameForComputeDpPath;

        public string SubscriptionMessageSubject;

        public string SubscriptionMessageTemplate;

        public bool SubscriptionIsMessageTemplateHtml;

        public string SubscriptionPushMessageTemplate;

        public string SubscriptionPushMessageSubject;

        public string SubscriptionSmsMessageTemplate;

        /// <summary>
        /// Interval in milliseconds, held as a double. Its settings call passes a default of 1000
        /// followed by the values 100 and 1000000.
        /// </summary>
        public double AlarmHistoryCheckDataToProcessIntervalMs;

        public static NotificationModuleConfig LoadFromFileConfig()
        {
            // SubscriptionAlarmServerUri is built with new Uri, which throws UriFormatException
            // when the setting is not a valid absolute URI, so one bad value aborts the whole
            // load.
            NotificationModuleConfig config = new NotificationModuleConfig
            {
                TokensCheckInterval = AppSettingsGetter.GetTimeSpan("Modules.Notifications.TokensCheckInterval", new TimeSpan(0, 3, 0), TimeSpan.MinValue, new TimeSpan(1, 0, 0)),

                PermitedGroupName = AppSettingsGetter.GetString("Modules.Notifications.PermitedGroupName", "SCADA.Modules.Notifications"),

                ImpersoAdminLogin = AppSettingsGetter.GetString("Modules.Notifications.ImpersoAdminLogin", "ScadaNotificationsImpersoAdmin"),

                ImpersoAdminPassword = AppSettingsGetter.GetString("Modules.Notifications.ImpersoAdminPassword", "<imperso-admin-password>"),

                SubscriptionAlarmServerUri = new Uri(AppSettingsGetter.GetString("Modules.Notifications.Subscription.AlarmServerUri", "http://localhost:51114")),

                SubscriptionMessageValidity = AppSettingsGetter.GetTimeSpan("Modules.Notifications.MessageValidity", TimeSpan.FromDays(1), TimeSpan.MinValue, TimeSpan.MaxValue),

                SubscriptionTreeNameForComputeDpPath = AppSettingsGetter.GetString("Modules.Notifications.Subscription.TreeNameForComputeDpPath", "Visual tree"),

                SubscriptionMessageSubject = AppSettingsGetter.GetString("Modules.Notifications.Subscription.MessageSubject", "SCADA Cymerex alarm info"),

                SubscriptionIsMessageTemplateHtml = AppSettingsGetter.GetBool("Modules.Notifications.Subscription.IsMessageTemplateHtml", false),

                SubscriptionMessageTemplate = LoadFileTemplate("Modules.Notifications.Subscription.MessageTemplateFile", "Templates/SubscriptionMessageTemplateDefault.txt"),

                SubscriptionPushMessageSubject = AppSettingsGetter.GetString("Modules.Notifications.Subscription.PushMessageSubject", "SCADA Cymerex alarm info"),

                SubscriptionPushMessageTemplate = LoadFileTemplate("Modules.Notifications.Subscription.PushMessageTemplateFile", "Templates/SubscriptionPushMessageTemplateDefault.txt"),

                SubscriptionSmsMessageTemplate = LoadFileTemplate("Modules.Notifications.Subscription.SmsMessageTemplateFile", "Templates/SubscriptionSmsMessageTemplateDefault.txt"),

                AlarmHistoryCheckDataToProcessIntervalMs = AppSettingsGetter.GetDouble("Modules.Notifications.AlarmHistory.CheckDataToProcessIntervalMs", 1000, 100, 1000000)
            };

            return config;
        }

        /// <summary>
        /// Returns the text of the template file whose path is read under configKey, passing
        /// defaultFilePath as the fallback. It never returns null or empty, because every failure
        /// path ends in the placeholder.
        /// </summary>
        private static string LoadFileTemplate(string configKey, string defaultFilePath)
        {
            string template = string.Empty;

            string templateFilePath = AppSettingsGetter.GetString(configKey, defaultFilePath);

            // An empty path skips file access entirely and falls through to the placeholder below.
            if (!string.IsNullOrEmpty(templateFilePath))
            {
                string fullPath = templateFilePath;

                // For example, "Templates/SubscriptionSmsMessageTemplateDefault.txt" is joined to
                // the folder holding the entry assembly, giving that folder's Templates subfolder.
                // Rooted paths are used unchanged.
                if (!Path.IsPathRooted(templateFilePath))
                {
                    // Relative to the entry assembly's directory
                    fullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), templateFilePath);
                }

                FileInfo templateFile = new FileInfo(fullPath);
                // A nonexistent file is not treated as an error here. Template stays empty and is
                // handled by the check below.
                if (templateFile.Exists)
                {
                    template = File.ReadAllText(fullPath);
                }
            }

            // This catches both a missing file and an existing but empty one, since both leave
            // template empty.
            if (string.IsNullOrEmpty(template))
            {
                template = "Template not loaded";

                // The trace reports the setting key and the path as read from settings, not the
                // resolved fullPath.
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, $"SetSubscription: {configKey} not found on path: {templateFilePath}");
            }

            return template;
        }
    }
}
