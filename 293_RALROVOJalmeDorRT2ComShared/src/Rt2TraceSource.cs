/*
 * Forwards trace events to an ILogger created from the factory assigned to LoggerFactory; before
 * that assignment every event is dropped.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using RALROVO.Core.License;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
	/// <summary>
	/// Custom TraceSource, necessary for license check.
	/// </summary>
	public static class Rt2TraceSource
	{
		readonly static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
		static ILogger m_Logger;
		public static ILoggerFactory LoggerFactory
		{
			set
			{
				m_Logger = value.CreateLogger("Rt2TraceSource");
			}
		}
		public static void TraceEvent(
			TraceEventType eventType, int id, string format, params object[] args)
		{
			LogLevel level;
			switch (eventType)
			{
			case TraceEventType.Error:
				level = LogLevel.Error;
				break;
			case TraceEventType.Warning:
				level = LogLevel.Warning;
				break;
			case TraceEventType.Critical:
				level = LogLevel.Critical;
				break;
			case TraceEventType.Information:
				level = LogLevel.Information;
				break;
			// Verbose and the activity types Start, Stop, Suspend, Resume and Transfer all map to
			// Trace.
			default:
				level = LogLevel.Trace;
				break;
			}
			// format is passed as the message template, with args as its values.
			m_Logger?.Log(level, format, args);
		}
	}
}
