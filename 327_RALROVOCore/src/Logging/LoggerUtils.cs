/*
 * Turns a log entry into one string, either as aligned plain text or as a one-line JSON object,
 * following a format object supplied by the providers. Both builders convert line breaks to the
 * format's inner newline. The text builder also indents continuation lines so they sit under the
 * start of the message. A shared StringBuilder used for indenting is guarded by its own lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace RALROVO.Core.Logging
{
	public static class LoggerUtils
	{
		/// <summary>
		/// Maps each LogLevel value to its display text: only Information is shortened, to Info,
		/// and the rest use the enum name.
		/// </summary>
		static LoggerUtils()
		{
			m_LogLevelText = new Dictionary<LogLevel, String>();
			foreach (var loggerName in Enum.GetValues(typeof(LogLevel)))
			{
				m_LogLevelText.Add((LogLevel)loggerName, ((LogLevel)loggerName == LogLevel.Information ? "Info" : loggerName.ToString()));
			}
		}

		internal static String FormatInputMessage<TState>(TState state, Func<TState, Exception, string> formatter)
		{
			// The formatter receives a null exception, so the exception stays out of the message
			// and is appended separately by the line builders.
			return (formatter != null ? formatter(state, null) : String.Empty);
		}

		internal static String GetLogLevelText(LogLevel logLevel)
		{
			if (!m_LogLevelText.TryGetValue(logLevel, out String logLevelName))
			{
				// Values outside the enum, such as a cast integer, print as their number.
				logLevelName = logLevel.ToString();
			}
			return logLevelName;
		}

		 internal static String IndentMultiline(String multiline, Int32 indent)
		{
			lock (m_IndenterLock)
			{
				var lineFeedIndex = multiline.Contains("\r") || multiline.Contains("\n");
				if (lineFeedIndex)
				{
					// The cached builder is reused unless its capacity has grown beyond 50000, so
					// one huge message does not keep a large buffer alive.
					if ((m_Indenter == null) || (m_Indenter.Capacity > 50000))
					{
						m_Indenter = new StringBuilder(multiline);
					}
					else
					{
						m_Indenter.Clear();
							m_Indenter.Append(multiline);
					}

					// Every newline variant is first collapsed to a NUL marker, with two-character
					// pairs handled before single characters so CRLF becomes one break, not two.
					// Each marker then becomes a newline plus the indent. For example, a\nb with
					// indent 3 gives a, a newline, then three spaces and b.
					m_Indenter.Replace("\r\n", "\0");
					m_Indenter.Replace("\n\r", "\0");
					m_Indenter.Replace("\n", "\0");
					m_Indenter.Replace("\r", "\0");
					m_Indenter.Replace("\0", Environment.NewLine + new String(' ', indent));

					return m_Indenter.ToString();
				}
				
				return multiline;
			}
		}

		public static void LogWithLogLevelConvert(ILogger logger, LogLevel logLevel, String message, params Object[] args)
		{
			if (logger != null)
			{
				switch (logLevel)
				{
					case LogLevel.Information: logger.LogInformation(message, args); break;
					case LogLevel.Error: logger.LogError(message, args); break;
					case LogLevel.Debug: logger.LogDebug(message, args); break;
					case LogLevel.Warning: logger.LogWarning(message, args); break;
					case LogLevel.Trace: logger.LogTrace(message, args); break;
					case LogLevel.Critical: logger.LogCritical(message, args); break;
					// Levels without a matching method, such as None, are logged as Information
					// with the level named in the text. The arguments are applied with
					// String.Format here, so placeholders must be numeric, like {0}.
					default: logger.LogInformation($"Unknown logLevel: {logLevel}, message: {String.Format(message, args)}"); break;
				}
			}
		}

		public static String BuildLogLine(LoggerSettingsFormat format, Int32 categoryId, LogLevel logLevel, String category, EventId eventId, String message, Exception exception, IEnumerable<KeyValuePair<String, String>> properties)
		{
			// The default is set on the caller's format object itself.
			format.InnerNewLine = format.InnerNewLine ?? "\r\n";
			if (format.OutputFormat == LoggerSettingsOutputFormat.Json)
			{
				return BuildJsonLogLine(format, categoryId, logLevel, category, eventId, message, exception, properties);
			}
			
			return BuildTextLogLine(format, categoryId, logLevel, category, eventId, message, exception, properties);
		}

		private static String BuildTextLogLine(LoggerSettingsFormat format, Int32 categoryId, LogLevel logLevel, String category, EventId eventId, String message, Exception exception, IEnumerable<KeyValuePair<String, String>> properties)
		{
			var destBuilder = new StringBuilder();

			if (format.LogTimeStamp)
			{
				destBuilder.AppendFormat("{0:yyyy-MM-dd  HH:mm:ss.fff}  ", DateTime.UtcNow);
			}

			if (format.LogCategory)
			{
				destBuilder.Append(category);
			}
			// Levels are padded to ten characters: "[Info]" gets four spaces and "[Critical]"
			// none.
			destBuilder.Append($"[{GetLogLevelText(logLevel)}]".PadRight(10, ' '));

			if (format.LogThreadId)
			{
				var tid = Environment.CurrentManagedThreadId.ToString();
				destBuilder.AppendFormat(" TID:{0}", tid);

				// Ids shorter than four digits are padded so the text that follows lines up;
				// longer ids get no padding.
				destBuilder.Append(' ', Math.Max(val1: 0, 4 - tid.Length));
			}
			if (format.LogEventId)
			{
				var eid = eventId.Id.ToString();
				destBuilder.AppendFormat(" ID:{0}", eid);

				destBuilder.Append(' ', Math.Max(val1: 0, 4 - eid.Length));
			}
			destBuilder.Append(" - ");

			message = message ?? String.Empty;
			if (exception != null)
			{
				message = message + format.InnerNewLine + ReplaceNewLine(exception.ToString(), format.InnerNewLine);
			}
			if (format.InnerNewLine.Contains("\r") || format.InnerNewLine.Contains("\n"))
			{
				// The indent is the length of the prefix built so far, so continuation lines start
				// in the message column.
				message = IndentMultiline(message, destBuilder.Length);
			}
			destBuilder.Append(ReplaceNewLine(message, format.InnerNewLine) ?? String.Empty);
			
			if ((properties != null))
			{
				var firstItemAppended = false;

				destBuilder.Append(" # Properties[");
				foreach (var item in properties)
				{
					destBuilder.AppendFormat("{0}: '{1}', ", item.Key, item.Value);
					firstItemAppended = true;
				}

				if (firstItemAppended)
				{
					// Drops the ", " left after the last property; an empty sequence leaves just "
					// # Properties[]".
					destBuilder.Length -= 2;
				}
				destBuilder.Append("]");
			}
			if (format.OuterNewLine != null)
			{
				destBuilder.Append(format.OuterNewLine);
			}

			return destBuilder.ToString();
		}

		private static String BuildJsonLogLine(LoggerSettingsFormat format, Int32 categoryId, LogLevel logLevel, String category, EventId eventId, String message, Exception exception, IEnumerable<KeyValuePair<String, String>> properties)
		{
			var destBuilder = new StringBuilder();

			destBuilder.Append("{");
			
			if (format.LogTimeStamp)
			{
				AddJsonKeyValue(destBuilder, "ts", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
			}
			AddJsonKeyValue(destBuilder, "ll", GetLogLevelText(logLevel));
			AddJsonKeyValue(destBuilder, "msg", ReplaceNewLine(message, format.InnerNewLine) ?? String.Empty);

			if (format.LogThreadId)
			{
				AddJsonKeyValue(destBuilder, "tid", Environment.CurrentManagedThreadId.ToString());
			}
			if (format.LogEventId)
			{
				AddJsonKeyValue(destBuilder, "eid", eventId.Id.ToString());
			}
			if (format.LogCategory)
			{
				AddJsonKeyValue(destBuilder, "cat", category);
			}
			if (exception != null)
			{
				AddJsonKeyValue(destBuilder, "ex_type", exception.GetType().Name);
				AddJsonKeyValue(destBuilder, "ex_m", exception.Message);
				AddJsonKeyValue(destBuilder, "ex_full", ReplaceNewLine(exception.ToString(), format.InnerNewLine));
			}

			if (properties != null)
			{
				foreach (var item in properties)
				{
					AddJsonKeyValue(destBuilder, item.Key, item.Value);
				}
			}

			// Every pair ends with a comma, and the level and message are always written, so the
			// last comma is removed before the object is closed.
			if (destBuilder[destBuilder.Length - 1] == ',')
			{
				destBuilder.Length--;
			}
			destBuilder.Append("}");

			if (format.OuterNewLine != null)
			{
				destBuilder.Append(format.OuterNewLine);
			}

			return destBuilder.ToString();
		}

		private static void AddJsonKeyValue(StringBuilder destBuilder, String key, String value)
		{
			String escapedValue = JsonEncodedText.Encode(
					value: value,
					encoder: null
				).ToString();
			
			destBuilder.AppendFormat("\"{0}\":\"{1}\",", key, escapedValue);
		}

		private static String ReplaceNewLine(String text, String wantedNewLine)
		{
			if (text != null)
			{
				// Only the first variant found in the text is replaced, checking CRLF before LF
				// and CR. If that variant already is the wanted one, nothing changes.
				foreach (var option in m_AllNewLines)
				{
					if (text.Contains(option))
					{
						if (wantedNewLine != option)
						{
							text = text.Replace(option, wantedNewLine);
						}
						break;
					}
				}
			}
			return text;
		}

		private static Dictionary<LogLevel, String> m_LogLevelText;
		private static StringBuilder m_Indenter = null;
		private static Object m_IndenterLock = new Object();
		private readonly static String[] m_AllNewLines = new[] { "\r\n", "\n", "\r" };
	}
}
