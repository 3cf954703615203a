using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Logging
{
    // A logging provider that logs formatted lines into file
    // a FileLogger instance is created for entire category
    public class FileLoggerProvider : LoggerProviderBase
    {
        /// <summary>
        /// Used only when file logging is enabled and the configured path is empty or whitespace.
        /// </summary>
        private string m_DefaultFilePath;
        /// <summary>
        /// True when the caller supplied the service. The caller then owns it, and Dispose leaves
        /// it open.
        /// </summary>
        private bool m_ExternalFileLogService;
        private IFileLogService m_FileLogService;

        // defaultFilePath used if path is not set in logging configuration. 
        // loggingConfigSection can be null (then it behaves like logging is disabled in logging config).
        // if file logger service is not provided, FileLoggerProvider creates a default instance
        public FileLoggerProvider(string defaultFilePath, IConfigurationSection loggingConfigSection, IFileLogService fileLogService = null) 
            : base (loggingConfigSection, minLevelBufferSize: 40)
        {
            m_DefaultFilePath = defaultFilePath;
            m_ExternalFileLogService = (fileLogService != null);
            m_FileLogService = (fileLogService != null) ? fileLogService : new FileLogService();
        }

        // better file logger service defatults are given by FileLoggerProvider instance
        protected override void LoadConfig(object state = null)
        {
            lock (m_SettingsLock)
            {
                // The settings object is replaced as a whole under the lock, so readers never see
                // a mix of old and new values.
                m_Settings = LoggerSettings.Load(m_Config);

                if (!m_Settings.File.Disabled && string.IsNullOrWhiteSpace(m_Settings.File.Path))
                {
                    m_Settings.File.Path = m_DefaultFilePath;
                }

                if (m_Config != null)
                {
                    // A reload token fires only once, so a new one has to be taken and registered
                    // on every load to keep receiving changes.
                    m_ConfigChangeToken = m_Config.GetReloadToken();
                    m_ConfigChangeToken.RegisterChangeCallback(LoadConfig, 1);
                }

                // Pushed while still holding the lock, so the service gets the settings in the
                // same order they were loaded.
                m_FileLogService.UpdateSettings(m_Settings.File);
            }
        }

        // FileLogger obtains file log service instance from FileLoggerProvider
        // currently no reason to create individual instances of file logger service for every FileLogger 
        protected override ILogger CreateLoggerImplementation(int categoryId)
        {
            return new FileLogger(categoryId, this, m_FileLogService);
        }

        // get info from FileLoggerProvider settings at once to prevent changes between two calls
        public override bool IsLevelEnabled(int categoryId, LogLevel logLevel)
        {
            lock (m_SettingsLock)
            {
                // A disabled file section turns off every level, whatever the per-category levels
                // say.
                if (m_Settings.File.Disabled)
                {
                    return false;
                }

                // The comparison uses the LogLevel enum order. For example, a minimum of Warning
                // lets Warning, Error and Critical through.
                LogLevel minLogLevel = m_Settings.Levels.GetMinLogLevel(m_Categories.GetNames(categoryId)?.Name);
                return logLevel >= minLogLevel;
            }
        }

        public override bool IsScopeEnabled(int categoryId)
        {
            lock (m_SettingsLock)
            {
                if (m_Settings.File.Disabled)
                {
                    return false;
                }

                return m_Settings.Scopes.GetEnabled(m_Categories.GetNames(categoryId)?.Name);
            }
        }

        // formats category, short logLevel description and event id into log record header
        public override StringBuilder BuildLogLineHeader(int categoryId, LogLevel logLevel, EventId eventId)
        {
            bool logCategory = false;
            bool fullCategory = false;
            bool logThreadId = false;
            bool logEventId = false;

            // The format flags are copied under the lock, and the header is built outside it with
            // those copies.
            lock (m_SettingsLock)
            {
                LoggerSettingsFormat format = m_Settings.File?.Format;

                if (format != null)
                {
                    logCategory = format.LogCategory;
                    fullCategory = format.FullCategory;
                    logThreadId = format.LogThreadId;
                    logEventId = format.LogEventId;
                }
            }

            StringBuilder sb = new StringBuilder();

            // date: 2017-07-26  18:13:14
            sb.AppendFormat("{0:yyyy-MM-dd  HH:mm:ss}  ", System.DateTime.UtcNow);

            if (logCategory)
            {
                LoggerCategoriesNames names = m_Categories.GetNames(categoryId);
                string category = names == null ? null : fullCategory ? names.Name : names.ShortName;

                // The category is padded to the longest short name plus one, so later columns line
                // up even when full names are used.
                sb.Append(category.PadRight(m_Categories.MaxShortNameLength + 1, ' '));
            }

            // [DBG]       [####]
            // [WARN]      [####] TID:1234
            // [WARN]      [####] ID:5678
            // [WARN]      [####] TID:12      ID:5678           
            sb.Append(string.Format("[{0}]", LoggerUtils.GetLogLevelText(logLevel)).PadRight(10, ' '));

            if (logThreadId)
            {
                string tid = System.Environment.CurrentManagedThreadId.ToString();
                sb.AppendFormat(" TID:{0}", tid);
                // Pads ids shorter than 4 digits. For example, TID 12 gets 2 spaces, and 5 or more
                // digits get none.
                sb.Append(' ', System.Math.Max(0, 4 - tid.Length));
            }
        
            if (logEventId)
            {
                string id = eventId.Id.ToString();
                sb.AppendFormat(" ID:{0}", id);
                sb.Append(' ', System.Math.Max(0, 4 - id.Length));
            }

            sb.Append(" - ");

            return sb;
        }

        public override void Dispose()
        {
            // The base class is disposed first. The service is disposed only when this provider
            // created it.
            base.Dispose();

            if (!m_ExternalFileLogService)
            {
                m_FileLogService.Dispose();
                m_FileLogService = null;
            }
        }
    }
}
