/*
 * Creates file loggers that all write through one file log service. It answers their level, scope
 * and format questions from the file section of the settings. Configuration is loaded under the
 * settings lock, and a blank file path is replaced by the default one. The resulting file settings
 * are pushed to the service on every load. The provider disposes the service only when it created
 * the service itself.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.Core.Logging
{
	public class FileLoggerProvider : LoggerProviderBase
	{
		public FileLoggerProvider(String defaultFilePath, IConfigurationSection loggingConfigSection, IFileLogService fileLogService = null)
			: base(loggingConfigSection, 40)
		{
			m_DefaultFilePath = defaultFilePath;
			// Whether the service came from the caller decides ownership at Dispose: a service
			// passed in is left for its owner to dispose.
			m_ExternalFileLogService = (fileLogService != null);
			m_FileLogService = fileLogService ?? new FileLogService();
		}

		protected override void LoadConfig(Object state = null)
		{
			lock (m_SettingsLock)
			{
				m_Settings = LoggerSettings.Load(m_Config);

				// The default path is filled in only for an enabled file section whose path is
				// null, empty or whitespace.
				if (!m_Settings.File.Disabled && String.IsNullOrWhiteSpace(m_Settings.File.Path))
				{
					m_Settings.File.Path = m_DefaultFilePath;
				}

				if (m_Config != null)
				{
					// Configuration reload tokens fire once, so the callback is registered again
					// on each load to keep following later changes.
					m_ConfigChangeToken = m_Config.GetReloadToken();
					m_ConfigChangeToken.RegisterChangeCallback(LoadConfig, 1);
				}

				// This runs inside the lock, so the service gets the same settings that the level
				// and scope checks use.
				m_FileLogService.UpdateSettings(m_Settings.File);
			}
		}

		protected override ILogger CreateLoggerImplementation(Int32 categoryId)
		{
			return new FileLogger(categoryId, this, m_FileLogService);
		}

		public override Boolean IsLevelEnabled(Int32 categoryId, LogLevel logLevel)
		{
			lock (m_SettingsLock)
			{
				if (m_Settings.File.Disabled)
				{
					return false;
				}
				var minLogLevelByConfig = m_Settings.Levels.GetMinLogLevel(m_Categories.GetNames(categoryId)?.Name);
				return (logLevel >= minLogLevelByConfig);
			}
		}

		public override Boolean IsScopeEnabled(Int32 categoryId)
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

		public override String BuildLogLine(Int32 categoryId, LogLevel logLevel, EventId eventId, String message, Exception exception, IEnumerable<KeyValuePair<String, String>> properties)
		{
			var format = new LoggerSettingsFormat();
			String category;

			lock (m_SettingsLock)
			{
				var fileSettings = m_Settings.File?.Format;
				format.OutputFormat = fileSettings?.OutputFormat ?? LoggerSettingsOutputFormat.Text;
				format.InnerNewLine = fileSettings?.InnerNewLine ?? "\r\n";
				format.OuterNewLine = fileSettings?.OuterNewLine ?? "\r\n";
				format.LogTimeStamp = fileSettings?.LogTimeStamp ?? true;
				format.LogCategory = fileSettings?.LogCategory ?? false;
				format.FullCategory = fileSettings?.FullCategory ?? false;
				format.LogThreadId = fileSettings?.LogThreadId ?? false;
				format.LogEventId = fileSettings?.LogEventId ?? false;
			}

			category = null;
			if (format.LogCategory)
			{
				var categoryNames = m_Categories.GetNames(categoryId);
				category = categoryNames == null ? null : (format.FullCategory ? categoryNames.Name : categoryNames.ShortName);
				// Pads in the same way as the console provider: to the longest short name plus
				// one.
				category = category.PadRight(m_Categories.MaxShortNameLength + 1, ' ');
			}
			return LoggerUtils.BuildLogLine(format, categoryId, logLevel, category, eventId, message, exception, properties);
		}

		public override void Dispose()
		{
			base.Dispose();
			if (!m_ExternalFileLogService)
			{
				m_FileLogService.Dispose();
				m_FileLogService = null;
			}
		}

		private String m_DefaultFilePath = null;
		private Boolean m_ExternalFileLogService = false;
		private IFileLogService m_FileLogService = null;
	}
}
