/*
 * Writes engine messages to MessagingTraces.Engine and flushes after each one. The category is
 * padded or cut to 60 characters so that messages line up in columns. These calls are always
 * compiled in, and error entries carry the full exception text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
	public static class MessagingEngineTrace
	{
		public static string CommonFormat = "\t" + @"{0}" + "\t" + @"{1}";
		public static string CommonErrorFormat = "\t" + @"{0}" + "\t" + @"{1}" + "\n" + @"[Exception:" + "\n" + "{2}" + "\n" + @"]";
		public static string CommonErrorInnerExcFormat = "\t" + @"{0}" + "\t" + @"{1}" + "\n" + @"[InnerException:" + "\n" + "{2}" + "\n" + @"]";
		public static string CommonErrorFormat_2 = "\t" + @"{0}" + "\t" + @"{1}";

		/// <summary>
		/// Example: a 70-character category is cut to its first 60 characters; a 10-character one
		/// is padded with 50 spaces.
		/// </summary>
		private static string ConformCathegory(string cat)
		{
			if (cat.Length > 60)
			{
				return cat.Remove(60).PadRight(60);
			}
			else
			{
				return cat.PadRight(60);
			}
		}

		/// <summary>
		/// message always passes through String.Format, even with no parameters, so literal braces
		/// in it must be doubled.
		/// </summary>
		public static void LogInformation(string cat, string message, params object[] prm)
		{
			cat = ConformCathegory(cat);
			MessagingTraces.Engine.TraceInformation(CommonFormat, cat, String.Format(message, prm));
			MessagingTraces.Engine.Flush();
		}

		public static void LogEvent(TraceEventType etype, string cat, string message, params object[] prm)
		{
			cat = ConformCathegory(cat);
			MessagingTraces.Engine.TraceEvent(etype, 0, CommonFormat, cat, String.Format(message, prm));
			MessagingTraces.Engine.Flush();
		}

		/// <summary>
		/// Passes e.ToString(), so the entry holds the exception type, message and stack trace.
		/// </summary>
		public static void LogError(string cat, string message, Exception e)
		{
			cat = ConformCathegory(cat);
			MessagingTraces.Engine.TraceEvent(TraceEventType.Error, 0, CommonErrorFormat, cat, message, e.ToString());
			MessagingTraces.Engine.Flush();
		}

		public static void LogError(string cat, string message)
		{
			cat = ConformCathegory(cat);
			MessagingTraces.Engine.TraceEvent(TraceEventType.Error, 0, CommonErrorFormat_2, cat, message);
			MessagingTraces.Engine.Flush();
		}
	}
}
