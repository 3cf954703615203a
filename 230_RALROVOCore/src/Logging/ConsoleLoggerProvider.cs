/*
 * Supplies console loggers and answers their questions from the shared settings. Categories are
 * registered with a short-name length budget of 40. Level and scope checks read the console
 * section and category prefixes under the settings lock. The header builder turns the console
 * format flags into a fixed-width prefix of UTC time, optional category, level, thread id and
 * event id.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Text;

namespace RALROVO.Core.Logging
{
    public class ConsoleLoggerProvider: LoggerProviderBase
    {
        public ConsoleLoggerProvider(IConfigurationSection loggingConfigSection)
            :base(loggingConfigSection, 40)
        {
        }

        protected override ILogger CreateLoggerImplementation(int categoryId)
        {
            return new ConsoleLogger(categoryId, this);
        }

        public override bool IsLevelEnabled(int categoryId, LogLevel logLevel)
        {
            lock (m_SettingsLock)
            {
                if (m_Settings.Console.Disabled) { return false; }
                else
                {
                    // An unknown category id yields a null name, which GetMinLogLevel resolves to
                    // Information rather than to the configured default.
                    return logLevel >= m_Settings.Levels.GetMinLogLevel(m_Categories.GetNames(categoryId)?.Name);
                }
            }
        }

        public override bool IsScopeEnabled(int categoryId)
        {
            lock (m_SettingsLock)
            {
                if (m_Settings.Console.Disabled) { return false; }
                else
                {
                    return m_Settings.Scopes.GetEnabled(m_Categories.GetNames(categoryId)?.Name);
                }
            }
        }

        public override StringBuilder BuildLogLineHeader(int categoryId, LogLevel logLevel, EventId eventId)
        {
            bool logCategory = false;
            bool fullCategoryName = false;
            bool logThreadId = false;
            bool logEventId = false;

            // The flags are copied under the lock so a concurrent reload cannot change them
            // midway; a console section bound without a Format leaves all four false.
            lock (m_SettingsLock) 
            {
                var format = m_Settings.Console?.Format;
                if (format != null)
                {
                    logCategory = format.LogCategory;
                    fullCategoryName = format.FullCategory;
                    logThreadId = format.LogThreadId;
                    logEventId = format.LogEventId;
                }
            }

            var headerBuilder = new StringBuilder();
            headerBuilder.AppendFormat("{0:HH:mm:ss}  ", DateTime.UtcNow);
            if (logCategory)
            {
                var category = m_Categories.GetNames(categoryId);
                var categoryName = category == null ? null : fullCategoryName ? category.Name : category.ShortName;

                // Padding to the longest short name plus one aligns the level column across
                // categories, though a full name may run longer than that width.
                headerBuilder.Append((categoryName ?? string.Empty).PadRight(m_Categories.MaxShortNameLength + 1, ' '));
            }

            // Brackets and level text are padded to 10 columns, e.g. "[Info]" gets four trailing
            // spaces.
            headerBuilder.Append($"[{ LoggerUtils.GetLogLevelText(logLevel)}]".PadRight(10, ' '));
            if (logThreadId)
            {
                string threadIdText = Environment.CurrentManagedThreadId.ToString();
                headerBuilder.AppendFormat(" TID:{0}", threadIdText);
                // Pads thread ids shorter than four digits so later columns stay aligned; longer
                // ids simply push them to the right.
                headerBuilder.Append(' ', Math.Max(0, 4 - threadIdText.Length));
            }

            if (logEventId)
            {
                string eventIdText = eventId.Id.ToString();
                headerBuilder.AppendFormat(" ID:{0}", eventIdText);
                headerBuilder.Append(' ', Math.Max(0, 4 - eventIdText.Length));
            }

            headerBuilder.Append(" - ");

            return headerBuilder;
        }
    }
}
