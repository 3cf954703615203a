/*
 * Supplies console loggers and answers their questions about the current settings: whether a level
 * or scope is enabled for a category, and how a line should look. Settings are read under the
 * shared settings lock, so a configuration reload cannot swap them in the middle of a check. The
 * console section's Disabled flag turns off both levels and scopes.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Logging
{
	public class ConsoleLoggerProvider : LoggerProviderBase
	{
		public ConsoleLoggerProvider(IConfigurationSection loggingConfigSection)
			: base(loggingConfigSection, 40)
		{
		}

		protected override ILogger CreateLoggerImplementation(Int32 categoryId)
		{
			return new ConsoleLogger(categoryId, this);
		}

		public override Boolean IsLevelEnabled(Int32 categoryId, LogLevel logLevel)
		{
			lock (m_SettingsLock)
			{
				if (m_Settings.Console.Disabled)
				{
					return false;
				}
				// The minimum level is looked up by the category's full name. For example, with a
				// minimum of Warning, Information is rejected and Error passes.
				var minLogLevelByConfig = m_Settings.Levels.GetMinLogLevel(m_Categories.GetNames(categoryId)?.Name);
				return (logLevel >= minLogLevelByConfig);
			}
		}

		public override Boolean IsScopeEnabled(Int32 categoryId)
		{
			lock (m_SettingsLock)
			{
				if (m_Settings.Console.Disabled)
				{
					return false;
				}
				return m_Settings.Scopes.GetEnabled(m_Categories.GetNames(categoryId)?.Name);
			}
		}

		public override String BuildLogLine(Int32 categoryId, LogLevel logLevel, EventId eventId, String message, Exception exception, IEnumerable<KeyValuePair<String, String>> properties)
		{
			var format = new LoggerSettingsFormat();
			String category;

			// Format options are copied into a local object under the lock, so the line itself is
			// built without holding it. The defaults are text output, CRLF line breaks and
			// timestamps on.
			lock (m_SettingsLock)
			{
				var consoleSettings = m_Settings.Console?.Format;
				format.OutputFormat = consoleSettings?.OutputFormat ?? LoggerSettingsOutputFormat.Text;
				format.InnerNewLine = consoleSettings?.InnerNewLine ?? "\r\n";
				format.OuterNewLine = consoleSettings?.OuterNewLine ?? "\r\n";
				format.LogTimeStamp = consoleSettings?.LogTimeStamp ?? true;
				format.LogCategory = consoleSettings?.LogCategory ?? false;
				format.FullCategory = consoleSettings?.FullCategory ?? false;
				format.LogThreadId = consoleSettings?.LogThreadId ?? false;
				format.LogEventId = consoleSettings?.LogEventId ?? false;
			}

			category = null;
			if (format.LogCategory)
			{
				var categoryNames = m_Categories.GetNames(categoryId);
				category = categoryNames == null ? null : (format.FullCategory ? categoryNames.Name : categoryNames.ShortName);
				// Padding to the longest short name plus one keeps messages aligned across
				// categories; longer full names are not cut.
				category = category.PadRight(m_Categories.MaxShortNameLength + 1, ' ');
			}

			return LoggerUtils.BuildLogLine(format, categoryId, logLevel, category, eventId, message, exception, properties);
		}
	}
}
