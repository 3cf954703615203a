/*
 * Wraps either an ILogger or a trace source behind one Log method, so licence code logs to
 * whichever sink its caller supplied.
 */
using System.Diagnostics;
using RALROVO.Core.Logging;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.License
{
	/// <summary>
	/// 统一从外面接收日志对象的接口，支持ILogger和EsgTraceSource
	/// </summary>
	internal class UniLogger
	{
		private ILogger m_Logger;
		private RalrovoTraceSource m_TraceSource;

		internal UniLogger(ILoggerFactory loggerFactory)
		{
			// A null factory leaves both sinks null, so Log silently drops every message.
			m_Logger = loggerFactory?.CreateLogger<ProductLicense>();
		}

		internal UniLogger(RalrovoTraceSource traceSource)
		{
			m_TraceSource = traceSource;
		}

		internal void Log(LogLevel logLevel, string message, params object[] args)
		{
			// Each constructor sets at most one sink; the ILogger wins when present.
			if (m_Logger != null)
			{
				m_Logger?.Log(logLevel, message, args);
			}
			else if (m_TraceSource != null)
			{
				switch (logLevel)
				{
					case LogLevel.Information:
						m_TraceSource.TraceEvent(TraceEventType.Information, 0, message, args);
						break;
					case LogLevel.Error:
						m_TraceSource.TraceEvent(TraceEventType.Error, 0, message, args);
						break;
					// Trace and Debug both map to Verbose, so the trace source cannot tell them
					// apart.
					case LogLevel.Trace:
						m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, message, args);
						break;
					case LogLevel.Warning:
						m_TraceSource.TraceEvent(TraceEventType.Warning, 0, message, args);
						break;
					case LogLevel.Debug:
						m_TraceSource.TraceEvent(TraceEventType.Verbose, 0, message, args);
						break;
					case LogLevel.Critical:
						m_TraceSource.TraceEvent(TraceEventType.Critical, 0, message, args);
						break;
					default:
						// Other levels, such as None, are logged as errors with the message
						// formatted here.
						m_TraceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Unknown logLevel: {0}, message: {1}", logLevel, string.Format(message, args)));
						break;
				}
			}
		}
	}
}
