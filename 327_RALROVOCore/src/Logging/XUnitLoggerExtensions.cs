using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using Xunit.Abstractions;

namespace RALROVO.Core.Logging
{
	/// <summary>
	/// Logger for unit testing.
	/// It will be used to instantiate ILogger types for XUnit ITestOutputHelper.
	/// </summary>
	public class TestLogger : ILogger
	{
		// instantiated by XUnitLoggerProvider
		private Int32 m_CategoryId;
		/// <summary>
		/// Source of the per-category level filter.
		/// </summary>
		private ILoggerProviderInfo m_ProviderInfo;
		private ITestOutputHelper m_Output;

		private Dictionary<LogLevel, ConsoleColor> m_LevelColor = new Dictionary<LogLevel, ConsoleColor>();

		public TestLogger(Int32 categoryId, ILoggerProviderInfo providerInfo, ITestOutputHelper output)
		{
			m_CategoryId = categoryId;
			m_ProviderInfo = providerInfo;
			m_Output = output;
		}

		public IDisposable BeginScope<TState>(TState state)
		{
			return null;
		}

		public Boolean IsEnabled(LogLevel logLevel)
		{
			return m_ProviderInfo.IsLevelEnabled(m_CategoryId, logLevel);
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, String> formatter)
		{
			// Without test output the logger is a no-op.
			if (m_Output == null || !IsEnabled(logLevel)) {
				return;
			}

			// The exception is passed as null to the formatter and appended separately below, so
			// it appears once.
			string text = formatter != null ? formatter(state, null) : string.Empty;
			if (exception != null) {
				text = string.Format("{0}{1}{2}",
					text,
					string.IsNullOrWhiteSpace(text) ? string.Empty : Environment.NewLine,
					exception);
			}

			m_Output.WriteLine(string.Format("{0}: {1}", logLevel, text));
		}			
	}

	/// <summary>
	/// Only basic logger for now.
	/// It will be used for an instantiation of the XUnits ITestOutputHelper interface.
	/// </summary>
	public class XUnitLoggerProvider : LoggerProviderBase
	{
		private ITestOutputHelper m_Output;

		/// <summary>
		/// Arguments go to the base class; their meaning is defined there.
		/// </summary>
		public XUnitLoggerProvider(ITestOutputHelper output) : base(null, 40)
		{
			m_Output = output;
		}

		// factory method from the base class
		protected override ILogger CreateLoggerImplementation(int categoryId)
		{
			return new TestLogger(categoryId, this, m_Output);
		}

		public override Boolean IsLevelEnabled(Int32 categoryId, LogLevel logLevel)
		{
			// Every level is written to the test output.
			return true;
		}

		public override bool IsScopeEnabled(int categoryId)
		{
			// scopes currently not supported
			return false;
		}

		public override string BuildLogLine(int categoryId, LogLevel logLevel, EventId eventId, string message, Exception exception, IEnumerable<KeyValuePair<string, string>> properties)
		{
			// Returning null means this provider formats no log lines; TestLogger formats its own.
			return null;
		}
	}
}
