/*
 * Formats trace events into fixed-width console lines and colors each line by its event type.
 * Every TraceEvent and TraceTransfer overload goes to TraceWrite, which builds the line in a
 * StringBuilder, sets the console foreground color from the eventColor map, writes through the
 * base listener and then restores the previous color. The TraceData overloads go straight to the
 * base listener without this formatting. The m_LogId flag is shared across calls, so whether the
 * ID column appears depends on earlier events.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.Core.Logging
{
	public class ColorConsoleTraceListener : ConsoleTraceListener
	{
		/// <summary>
		/// Set to true by the first event with a nonzero id and never reset, so from then on every
		/// line carries an ID column, including lines with id 0.
		/// </summary>
		private volatile bool m_LogId = false;
		private Dictionary<TraceEventType, ConsoleColor> eventColor = new Dictionary<TraceEventType, ConsoleColor>();
		public ColorConsoleTraceListener()
			: base()
		{
			eventColor.Add(TraceEventType.Verbose, ConsoleColor.DarkGray);
			eventColor.Add(TraceEventType.Information, ConsoleColor.Gray);
			eventColor.Add(TraceEventType.Warning, ConsoleColor.Yellow);
			eventColor.Add(TraceEventType.Error, ConsoleColor.Red);
			eventColor.Add(TraceEventType.Critical, ConsoleColor.Red);
			eventColor.Add(TraceEventType.Start, ConsoleColor.DarkCyan);
			eventColor.Add(TraceEventType.Stop, ConsoleColor.DarkCyan);
		}

		public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
		{
			base.TraceData(eventCache, source, eventType, id, data);
		}
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
		{
			this.TraceWrite(eventCache, source, eventType, id, "", null);
		}
		public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
		{
			base.TraceData(eventCache, source, eventType, id, data);
		}
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			this.TraceWrite(eventCache, source, eventType, id, format, args);
		}
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			this.TraceWrite(eventCache, source, eventType, id, message, null);
		}
		public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId)
		{
			this.TraceWrite(eventCache, source, TraceEventType.Transfer, id, "{0} [RelatedActivityId:{1}]", new object[] { message, relatedActivityId });
		}

		public void TraceWrite(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			ConsoleColor oldColor = Console.ForegroundColor;
			// Event types missing from the map, such as Transfer, Suspend and Resume, keep
			// whatever color the console already has.
			ConsoleColor newColor = eventColor.ContainsKey(eventType) ? eventColor[eventType] : oldColor;
			Console.ForegroundColor = newColor;
			try
			{
				StringBuilder sb = new StringBuilder();

				if (TraceOutputOptions.HasFlag(TraceOptions.DateTime))
				{
					sb.AppendFormat("{0:HH:mm:ss} ", eventCache.DateTime);
				}

				// Pads the source name to one past RalrovoTraceSource.MaxTraceSourceNameLength so
				// the type column lines up across sources.
				sb.Append(source.PadRight(RalrovoTraceSource.MaxTraceSourceNameLength + 1, ' '));

				var et = eventType.ToString().Replace("Information", "Info");
				// Pads the bracketed type to 10 characters: "[Info]" gets four spaces, "[Warning]"
				// gets one and "[Critical]" gets none.
				sb.Append(string.Format("[{0}]", et).PadRight(10, ' '));

				if (TraceOutputOptions.HasFlag(TraceOptions.ThreadId))
				{
					var tid = eventCache.ThreadId;
					sb.AppendFormat(" TID:{0}", tid);
					// Keeps the thread column at least four characters wide, so thread id "7" is
					// followed by three spaces.
					sb.Append(' ', Math.Max(0, 4 - tid.Length));
				}

				if (id != 0 && m_LogId == false)
				{
					m_LogId = true;
				}

				if (m_LogId)
				{
					var cid = id.ToString();
					sb.AppendFormat(" ID:{0}", cid);
					sb.Append(' ', Math.Max(0, 4 - cid.Length));
				}

				sb.Append(" - ");

				// A null format prints an empty message, and without args the format is printed as
				// is, so braces in a plain message are not parsed.
				var message = format == null ? "" : args == null ? format : string.Format(format, args);

				var indentedMessage = new StringBuilder(message);

				if (message.Contains("\r") || message.Contains("\n"))
				{
					// Pairs are replaced before single characters so that a CRLF or LFCR becomes
					// one break rather than two.
					indentedMessage.Replace("\r\n", "\0");
					indentedMessage.Replace("\n\r", "\0");
					indentedMessage.Replace("\n", "\0");
					indentedMessage.Replace("\r", "\0");
					// Each break is followed by as many spaces as the prefix is long, so
					// continuation lines start under the first character of the message.
					indentedMessage.Replace("\0", Environment.NewLine + new string(' ', sb.Length));
					sb.Append(indentedMessage);
				}
				else
				{
					sb.Append(message);
				}

				sb.Append("\r\n");

				base.Write(sb);
			}
			finally
			{
				// Restored in finally so that an exception while formatting or writing does not
				// leave the console in the event color.
				Console.ForegroundColor = oldColor;
			}
		}
	}
}
