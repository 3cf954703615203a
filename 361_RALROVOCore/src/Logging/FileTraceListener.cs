/*
 * Writes trace events as fixed-width text lines into a CircularStream, rotating files when the
 * stream reports it is over quota and flushing on a time interval. The constructor writes a start
 * header. Configuration from the maxFileSizeKB and flushInterval attributes is read in Check on
 * the first traced event, and that step also sets the stream quota. Every trace path runs Check
 * before writing and CheckFlushInterval after writing. TraceWrite lays out lines like the console
 * listener and adds a process id column and an optional web request id.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Text;
using System.Web;

namespace RALROVO.Core.Logging
{
	public class FileTraceListener : TextWriterTraceListener
	{
		/// <summary>
		/// Counted in kilobytes of 1000 bytes, because Check multiplies by 1000, so the default
		/// quota is 50,000,000 bytes.
		/// </summary>
		private const long DefaultMaxQuotakB = 50000; // 50 MB
		private const long DefaultFlushInterval = 5; // 5 seconds
		private const string DefaultTraceFile = "circular.log";

		private const string FileQuotaAttribute = "maxFileSizeKB";
		private const string FlushIntervalAttribute = "flushInterval";

		private CircularStream m_Stream;

		private bool m_AttributesLoaded;
		private long m_MaxQuotakB;
		private long m_FlushInterval;

		private volatile bool m_LogId = false;

		private long m_LastFlushTicks = 0;

		/// <summary>
		/// Returning false tells System.Diagnostics callers that this listener does not synchronize
		/// itself, and the flush and rotation state here uses no lock.
		/// </summary>
		public override bool IsThreadSafe
		{
			get
			{
				return false;
			}
		}

		protected override string[] GetSupportedAttributes()
		{
			return new[] { FileQuotaAttribute, FlushIntervalAttribute };
		}

		private bool LoadConfig()
		{
			try
			{
				var maxFileSize = Attributes[FileQuotaAttribute];
				var flushInterval = Attributes[FlushIntervalAttribute];

				// A missing or non-numeric attribute makes TryParse fail, and the default is used
				// instead.
				if (!long.TryParse(maxFileSize, out m_MaxQuotakB))
				{
					m_MaxQuotakB = DefaultMaxQuotakB;
				}

				if (!long.TryParse(flushInterval, out m_FlushInterval))
				{
					m_FlushInterval = DefaultFlushInterval;
				}
			}
			catch
			{
				m_MaxQuotakB = DefaultMaxQuotakB;
				m_FlushInterval = DefaultFlushInterval;
			}

			// Always returns true, so Check reads the attributes only once per listener.
			return true;
		}

		private void Check()
		{
			if (!m_AttributesLoaded)
			{
				m_AttributesLoaded = LoadConfig();
				// A zero or negative quota falls back to the default, while flushInterval is kept
				// as given.
				var maxQuotakB = m_MaxQuotakB > 0 ? m_MaxQuotakB : DefaultMaxQuotakB;
				m_Stream.MaxQuotaSize = 1000 * maxQuotakB;
				Write(string.Format("# Log Config     : MaxQuota: {0} kB, FlushInterval: {1} s\r\n\r\n", maxQuotakB, m_FlushInterval));
			}

			// The marker and time info written after SwitchFiles go to the stream after the
			// switch.
			if (m_Stream.IsOverQuota)
			{
				Write("# Switching circular log\r\n");
				Flush();
				m_Stream.SwitchFiles();
				Write("# Circular log switched\r\n");
				LogTimeInfo();
			}
		}

		private void CheckFlushInterval()
		{
			var ticks = DateTime.UtcNow.Ticks;
			// One second is 10,000,000 ticks, so the default interval of 5 flushes once more than
			// 50,000,000 ticks have passed. An interval of 0 flushes after every write, and a
			// negative value never flushes here. Because m_LastFlushTicks starts at 0, the first
			// call always flushes.
			if (m_FlushInterval == 0 || (m_FlushInterval > 0 && ticks - m_LastFlushTicks > 10000000 * m_FlushInterval))
			{
				Flush();
				m_LastFlushTicks = ticks;
			}
		}

		protected void LogStart()
		{
			Write("\r\n# START\r\n");
			LogTimeInfo();
			Write(string.Format("# MachineName    : {0}\r\n", Environment.MachineName));
			var wIdent = WindowsIdentity.GetCurrent();
			Write(string.Format("# WindowsIdentity: {0}\r\n", wIdent.Name));
			var wPrincipal = new WindowsPrincipal(wIdent);
			Write(string.Format("# IsAdministrator: {0}\r\n", wPrincipal.IsInRole(WindowsBuiltInRole.Administrator) ? "Yes" : "No"));
		}

		protected void LogTimeInfo()
		{
			Write(string.Format("# Local DateTime : {0:yyyy-MM-dd  HH:mm:ss}\r\n", DateTime.Now));
			Write(string.Format("# UTC   DateTime : {0:yyyy-MM-dd  HH:mm:ss}\r\n", DateTime.UtcNow));
		}


		public FileTraceListener()
			: this(DefaultTraceFile)
		{
		}

		public FileTraceListener(string file)
			: this(new CircularStream(file, true))
		{
		}

		private FileTraceListener(CircularStream stream)
			: base(stream)
		{
			m_Stream = stream;
			// The header is written before any configuration is loaded, so the stream quota is not
			// yet set at this point.
			LogStart();
		}

		public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
		{
			Check();
			base.TraceData(eventCache, source, eventType, id, data);
			CheckFlushInterval();
		}
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
		{
			TraceWrite(eventCache, source, eventType, id, "", null);
		}
		public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
		{
			Check();
			base.TraceData(eventCache, source, eventType, id, data);
			CheckFlushInterval();
		}
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			TraceWrite(eventCache, source, eventType, id, format, args);
		}
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			TraceWrite(eventCache, source, eventType, id, message, null);
		}
		public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId)
		{
			TraceWrite(eventCache, source, TraceEventType.Transfer, id, "{0} [RelatedActivityId:{1}]", new object[] { message, relatedActivityId });
		}

		public void TraceWrite(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			Check();

			StringBuilder sb = new StringBuilder();

			if (TraceOutputOptions.HasFlag(TraceOptions.DateTime))
			{
				sb.AppendFormat("{0:yyyy-MM-dd  HH:mm:ss} ", eventCache.DateTime);
			}

			sb.Append(source.PadRight(RalrovoTraceSource.MaxTraceSourceNameLength + 1, ' '));

			var et = eventType.ToString().Replace("Information", "Info");
			sb.Append(string.Format("[{0}]", et).PadRight(10, ' '));

			if (TraceOutputOptions.HasFlag(TraceOptions.ProcessId))
			{
				var pid = eventCache.ProcessId.ToString();
				sb.AppendFormat(" PID:{0}", pid);
				// Pads the process column to five characters, so pid "123" is followed by two
				// spaces.
				sb.Append(' ', Math.Max(0, 5 - pid.Length));
			}

			if (TraceOutputOptions.HasFlag(TraceOptions.ThreadId))
			{
				var tid = eventCache.ThreadId;
				sb.AppendFormat(" TID:{0}", tid);
				sb.Append(' ', Math.Max(0, 4 - tid.Length));
			}

			// Once a nonzero id has appeared, every later line carries an ID column, including
			// lines with id 0.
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

			var ctx = HttpContext.Current;
			// Outside a web request HttpContext.Current is null and no request tag is written.
			// Inside one, the tag appears only if an item is stored under this key.
			if (ctx != null && ctx.Items != null)
			{
				var reqIdObj = ctx.Items["RALROVO.RequestId"];
				if (reqIdObj != null)
					sb.AppendFormat("REQ[{0}], ", reqIdObj);
			}

			var message = format == null ? "" : args == null ? format : string.Format(format, args);

			var indentedMessage = new StringBuilder(message);

			if (message.Contains("\r") || message.Contains("\n"))
			{
				indentedMessage.Replace("\r\n", "\0");
				indentedMessage.Replace("\n\r", "\0");
				indentedMessage.Replace("\n", "\0");
				indentedMessage.Replace("\r", "\0");
				// The request tag is already part of sb here, so continuation lines are indented
				// past it as well.
				indentedMessage.Replace("\0", Environment.NewLine + new string(' ', sb.Length));
				sb.Append(indentedMessage);
			}
			else
			{
				sb.Append(message);
			}

			sb.Append("\r\n");


			base.Write(sb);

			CheckFlushInterval();
		}
	}
}
