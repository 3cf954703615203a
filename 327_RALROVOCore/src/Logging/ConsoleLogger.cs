/*
 * Writes log entries to the console in a colour chosen by their level. Each entry must pass the
 * provider's level check. The provider's BuildLogLine then turns it into a finished line. The line
 * is written under a lock on Console.Out, so colour changes and text from parallel threads do not
 * mix. The same coloured writer is also exposed as static delegates for callers outside the
 * logging pipeline.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Logging
{
	public class ConsoleLogger : ILogger
	{
		/// <summary>
		/// Each instance fills its own level-to-colour table: Trace and Debug share grey, and Error
		/// and Critical share red.
		/// </summary>
		public ConsoleLogger(Int32 categoryId, ILoggerProviderInfo providerInfo)
		{
			m_CategoryId = categoryId;
			m_ProviderInfo = providerInfo;

			m_LevelColor.Add(LogLevel.Trace, ConsoleColor.Gray);
			m_LevelColor.Add(LogLevel.Debug, ConsoleColor.Gray);
			m_LevelColor.Add(LogLevel.Information, ConsoleColor.White);
			m_LevelColor.Add(LogLevel.Warning, ConsoleColor.Yellow);
			m_LevelColor.Add(LogLevel.Error, ConsoleColor.Red);
			m_LevelColor.Add(LogLevel.Critical, ConsoleColor.Red);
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
				// The message and the exception travel separately, and the provider joins them
				// when it builds the line.
				var message = formatter == null ? null : LoggerUtils.FormatInputMessage(state, formatter);
				var properties = state as IEnumerable<KeyValuePair<String, String>>;
				var logLine = m_ProviderInfo.BuildLogLine(m_CategoryId, logLevel, eventId, message, exception, properties);

				// Levels missing from the table, such as None, fall back to grey.
				if (!m_LevelColor.TryGetValue(logLevel, out ConsoleColor color))
				{
					color = ConsoleColor.Gray;
				}

				WriteMessage(logLine, color);
			}
		}

		public static Action<String, ConsoleColor> WriteAction
		{
			get { return (m, c) => WriteMessage(m, c); }
		}
		
		public static Action<String, ConsoleColor> WriteLineAction
		{
			get { return (m, c) => WriteMessage(m + Environment.NewLine, c); }
		}
		
		private static void WriteMessage(String message, ConsoleColor color = ConsoleColor.Gray)
		{
			lock (Console.Out)
			{
				var oldColor = Console.ForegroundColor;
				Console.ForegroundColor = color;

				try
				{
					Console.Write(message);
				}
				finally
				{
					Console.ForegroundColor = oldColor;
				}
			}
		}
		
		private Int32 m_CategoryId;
		private ILoggerProviderInfo m_ProviderInfo;
		private Dictionary<LogLevel, ConsoleColor> m_LevelColor = new Dictionary<LogLevel, ConsoleColor>();
	}
}
