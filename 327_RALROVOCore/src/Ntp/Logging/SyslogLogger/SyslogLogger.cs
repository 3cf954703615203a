/*
 * Turns log calls into RFC 5424 syslog lines and enqueues them on a queue shared with the
 * provider, which sends them over the network. Each logger is bound to a category id, and the
 * provider decides per category and level whether a message passes. Line breaks in the message are
 * escaped so each record stays on one line. Quotes, backslashes and closing brackets in parameter
 * values are escaped so the structured-data element stays well formed.
 */
using System.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using RALROVO.Core.Logging;

using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Ntp.Logging.SyslogLogger
{
	public class SyslogLogger : ILogger
	{
		private readonly int m_CategoryId;
		private readonly SyslogLoggerProvider m_ProviderInfo;
		private readonly ConcurrentQueue<string> m_RcfMessageQueue;

		public SyslogLogger(int categoryId, SyslogLoggerProvider providerInfo, ConcurrentQueue<string> queue)
		{
			m_CategoryId = categoryId;
			m_ProviderInfo = providerInfo;
			m_RcfMessageQueue = queue;
		}

		public IDisposable BeginScope<TState>(TState state)
		{
			// No scope object is created, so callers receive null.
			return null!;
		}

		public bool IsEnabled(LogLevel logLevel)
		{
			return m_ProviderInfo.IsLevelEnabled(m_CategoryId, logLevel);
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
		{
			if (!IsEnabled(logLevel))
			{
				return;
			}

			string message = formatter(state, exception);
			if (exception != null)
			{
				message = message + " " + exception.ToString();
			}

			// Message templates from the logging extensions pass their named values as a key/value
			// list. Any other state yields null, which produces no structured data.
			IReadOnlyList<KeyValuePair<string, object>>? structuredData = state as IReadOnlyList<KeyValuePair<string, object>>;

			string rfcMessage = FormatToRcf5424(logLevel, message, structuredData);
			m_RcfMessageQueue.Enqueue(rfcMessage);
		}

		private string FormatToRcf5424(LogLevel logLevel, string message, IReadOnlyList<KeyValuePair<string, object>>? properties)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append('<');
			// PRI is facility times 8 plus severity. With the default facility 1 and Warning
			// (severity 4) this gives <12>, followed by version 1.
			sb.Append((m_ProviderInfo.Settings.Facility * 8) + MapLogLevel(logLevel));
			sb.Append(">1 ");

			sb.Append(DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
			sb.Append(' ');

			// hostname
			sb.Append(m_ProviderInfo.Settings.AppHostname);
			sb.Append(' ');
			// application name
			sb.Append(m_ProviderInfo.Settings.AppName);
			// The two fixed 1 values fill the PROCID and MSGID header fields.
			sb.Append(" 1 1 ");
			// Structured data
			AppendStructuredData(sb, properties);

			// Newlines and carriage returns become the literal sequences \n and \r, because the
			// provider separates records with CRLF.
			if (message.Contains('\n'))
			{
				message = message.Replace("\n", "\\n");
			}
			if (message.Contains('\r'))
			{
				message = message.Replace("\r", "\\r");
			}

			sb.Append(message);

			return sb.ToString();
		}

		private static void AppendStructuredData(StringBuilder sb, IReadOnlyList<KeyValuePair<string, object>>? properties)
		{
			// When there are no properties, or the only property is the template itself, the nil
			// value "-" is written.
			if (properties == null || properties.Count == 0 || (properties.Count == 1 && properties[0].Key == "{OriginalFormat}"))
			{
				sb.Append("- ");
				return;
			}

			string sdID = "ralrovo";

			sb.Append('[').Append(sdID);

			foreach (KeyValuePair<string, object> p in properties)
			{
				// The raw template is skipped, and only the named arguments become parameters.
				if (p.Key == "{OriginalFormat}") { continue; }

				string? paramValue = Convert.ToString(p.Value, CultureInfo.InvariantCulture);
				if (paramValue == null)
				{
					return;
				}

				// Backslash is escaped first so that the backslashes added for quotes and brackets
				// are not doubled. For example, a"b becomes a\"b.
				if (paramValue.Contains('\\') || paramValue.Contains('"') || paramValue.Contains(']'))
				{
					paramValue = paramValue.Replace("\\", "\\\\")
										   .Replace("\"", "\\\"")
										   .Replace("]", "\\]");
				}

				// Each parameter is written in the form  Port="1514".
				sb.Append(' ').Append(p.Key).Append("=\"").Append(paramValue).Append('"');
			}

			sb.Append("] ");
		}

		/// <summary>
		/// Trace and Debug both map to severity 7, and any unlisted level, such as None, maps to 5.
		/// </summary>
		private static int MapLogLevel(LogLevel level)
		{
			return level switch
			{
				LogLevel.Trace => 7,
				LogLevel.Debug => 7,
				LogLevel.Information => 6,
				LogLevel.Warning => 4,
				LogLevel.Error => 3,
				LogLevel.Critical => 2,
				_ => 5,
			};
		}
	}
}
