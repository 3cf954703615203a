/*
 * Hands log entries to a file-writing service once its provider confirms the level is enabled. The
 * provider also builds the finished line. The logger only passes that string to the service it was
 * given, which the creating provider shares among all of its loggers.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Logging 
{
	public class FileLogger : ILogger
	{
		public FileLogger(Int32 categoryId, ILoggerProviderInfo providerInfo, IFileLogService fileLogService)
		{
			m_CategoryId = categoryId;
			m_ProviderInfo = providerInfo;
			m_FileLogService = fileLogService;
		}

		public IDisposable BeginScope<TState>(TState state)
		{
			return null;
		}

		public bool IsEnabled(LogLevel logLevel)
		{
			return m_ProviderInfo.IsLevelEnabled(m_CategoryId, logLevel);
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, String> formatter)
		{
			if (IsEnabled(logLevel))
			{
				var message = formatter == null ? null : LoggerUtils.FormatInputMessage(state, formatter);
				var properties = state as IEnumerable<KeyValuePair<String, String>>;
				var logLine = m_ProviderInfo.BuildLogLine(m_CategoryId, logLevel, eventId, message, exception, properties);
				m_FileLogService.Write(logLine);
			}
		}
		
		private Int32 m_CategoryId;
		private ILoggerProviderInfo m_ProviderInfo;
		private IFileLogService m_FileLogService;
	}
}
