/*
 * Writes formatted messages to MessagingTraces.Debug and flushes after each one. Every method is
 * marked Conditional("DEBUG"), so in builds without that symbol the calls, with their argument
 * evaluation, are left out.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
	public static class MessagingDebugTrace
	{
		/// <summary>
		/// {0} is the category, shown in brackets; {1} is the message, already formatted with its
		/// parameters.
		/// </summary>
		public static string CommonFormat = @"[{0}]" + "\t\t" + @"{1}";
		public static string CommonErrorFormat = @"[{0}]" + "\t\t" + @"{1}" + "\n" + @"[Exception:" + "\n" + "{2}" + "\n" + @"]";
		public static string CommonErrorFormat_2 = @"[{0}]" + "\t\t" + @"{1}";

		[Conditional("DEBUG")]
		public static void LogInformation(string cat, string message, params object[] prm)
		{
			MessagingTraces.Debug.TraceInformation(CommonFormat, cat, String.Format(message, prm));
			MessagingTraces.Debug.Flush();
		}

		[Conditional("DEBUG")]
		public static void LogEvent(TraceEventType etype, string cat, string message, params object[] prm)
		{
			MessagingTraces.Debug.TraceEvent(etype, 0, CommonFormat, cat, String.Format(message, prm));
			MessagingTraces.Debug.Flush();
		}

		/// <summary>
		/// Logs only e.Message, without the stack trace.
		/// </summary>
		[Conditional("DEBUG")]
		public static void LogError(string cat, string message, Exception e)
		{
			MessagingTraces.Debug.TraceEvent(TraceEventType.Error, 0, CommonErrorFormat, cat, message, e.Message);
			MessagingTraces.Debug.Flush();
		}

		[Conditional("DEBUG")]
		public static void LogError(string cat, string message)
		{
			MessagingTraces.Debug.TraceEvent(TraceEventType.Error, 0, CommonErrorFormat_2, cat, message);
			MessagingTraces.Debug.Flush();
		}
	}
}
