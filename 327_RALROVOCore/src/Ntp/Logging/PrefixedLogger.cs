/*
 * Wraps another ILogger and puts a fixed prefix in front of every formatted message, passing level
 * checks and scopes straight through. Log swaps the caller's formatter for one that calls the
 * original and prepends the prefix. The state object therefore reaches the inner logger unchanged,
 * so structured values survive.
 */
using System;

using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Ntp.Logging
{
	public class PrefixedLogger : ILogger
	{
		private readonly string m_Prefix;
		private readonly ILogger m_InnerLogger;

		public PrefixedLogger(string prefix, ILogger innerLogger)
		{
			m_Prefix = prefix;
			m_InnerLogger = innerLogger;
		}

		public IDisposable BeginScope<TState>(TState state)
		{
			return m_InnerLogger.BeginScope(state);
		}

		public bool IsEnabled(LogLevel logLevel)
		{
			return m_InnerLogger.IsEnabled(logLevel);
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
		{
			m_InnerLogger.Log(
				logLevel: logLevel,
				eventId: eventId,
				state: state,
				exception: exception,
				formatter: (s, e) =>
				{
					return m_Prefix + formatter(s, e);
				});
		}
	}
}
