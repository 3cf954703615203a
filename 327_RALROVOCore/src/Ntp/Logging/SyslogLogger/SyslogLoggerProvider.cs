/*
 * Forwards queued syslog records to a TCP collector from one background task that reconnects after
 * failures. Every logger created here enqueues into the same queue. The background loop peeks a
 * record, writes it followed by CRLF, and only then dequeues it, so a record whose write throws
 * stays queued for the next connection. A configuration change stops the running task and, unless
 * syslog is disabled, starts a new one. After a connection error, the oldest records beyond
 * MessageQueueLimit are dropped and the loop waits a second before retrying.
 */
using RALROVO.Core.Nt.Extensions;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using RALROVO.Core.Logging;
using RALROVO.Core.Networking;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Ntp.Logging.SyslogLogger
{
	public class SyslogLoggerProvider : LoggerProviderBase
	{
		private readonly ConcurrentQueue<string> m_RcfMessageQueue = new ConcurrentQueue<string>();
		/// <summary>
		/// Carriage return and line feed, written after each record as its delimiter.
		/// </summary>
		private static readonly byte[] m_CRLF = { 0x0d, 0x0a };

		private CancellationTokenSource? m_Cts;
		private Task? m_BackgroundTask;

		public LoggerSettingsSyslog Settings => m_Settings.Syslog;

		public SyslogLoggerProvider(IConfigurationSection loggingConfigSection)
			: base(loggingConfigSection, 40)
		{
		}

		protected override void OnConfigChange(LoggerSettings loggerSettings)
		{
			// The old task is cancelled and awaited briefly before a new one starts with the
			// changed settings.
			StopBackgroundTask();

			if (!loggerSettings.Syslog.Disabled)
			{
				StartBackgroundTask();
			}
		}

		public async Task BackgroundTask(CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					// The socket is an IPv4 TCP socket. Host must parse as an IP address; a host
					// name throws here and takes the retry path below.
					Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

					await socket.ConnectAsync(new IPEndPoint(IPAddress.Parse(m_Settings.Syslog.Host), m_Settings.Syslog.Port));

					using (SocketStream syslogTraffic = new SocketStream(socket, new SslOptions() { Ssl = false }, TimeSpan.FromSeconds(10)))
					{
						LogInternalDebug($"Connected to {m_Settings.Syslog.Host}:{m_Settings.Syslog.Port}");
						await ProcessQueueWhileConnected(syslogTraffic, cancellationToken);
					}
				}
				catch (OperationCanceledException)
				{
					LogInternalDebug("Connection cancelled");
				}
				catch (Exception ex)
				{
					LogInternalDebug($"Connection error {ex.Message} from {m_Settings.Syslog.Host}:{m_Settings.Syslog.Port}");

					// Trimming happens only after a failure. For example, with a limit of 10000
					// and 10250 records queued, the 250 oldest are dropped.
					while (m_RcfMessageQueue.Count > m_Settings.Syslog.MessageQueueLimit)
					{
						m_RcfMessageQueue.TryDequeue(out _);
					}

					// If cancellation arrives during this wait, the delay throws out of the catch
					// block and ends the task.
					await Task.Delay(1000, cancellationToken);
				}
			}
		}

		private async Task ProcessQueueWhileConnected(SocketStream socketStream, CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				if (m_RcfMessageQueue.TryPeek(out string? log))
				{
					// Encoding.ASCII replaces every non-ASCII character with '?'.
					byte[] data = Encoding.ASCII.GetBytes(log!);
					// The writes ignore cancellation, so a record and its CRLF finish before the
					// token is checked again.
					await socketStream.WriteAsync(data, CancellationToken.None);
					await socketStream.WriteAsync(m_CRLF, CancellationToken.None);

					if (m_Settings.Syslog.DebugLoggingEnabled)
					{
						LogInternalDebug($"Sent {data.Length + 2} bytes to {m_Settings.Syslog.Host}:{m_Settings.Syslog.Port}");
					}

					// The record is removed only after both writes succeed.
					m_RcfMessageQueue.TryDequeue(out _);
					continue;
				}
				else
				{
					// When the queue is empty, buffered bytes are flushed and the loop sleeps
					// three seconds, so a new record can wait up to that long.
					await socketStream.FlushAsync(CancellationToken.None);
					await Task.Delay(TimeSpan.FromSeconds(3), cancellationToken);
				}
			}
		}

		public override void Dispose()
		{
			StopBackgroundTask();

			base.Dispose();
		}

		protected override ILogger CreateLoggerImplementation(int categoryId)
		{
			return new SyslogLogger(categoryId, this, m_RcfMessageQueue);
		}

		public override bool IsLevelEnabled(int categoryId, LogLevel logLevel)
		{
			lock (m_SettingsLock)
			{
				if (m_Settings.Syslog.Disabled)
				{
					return false;
				}

				// The threshold is looked up by the category's name, so each category can have its
				// own minimum level.
				return logLevel >= m_Settings.Levels.GetMinLogLevel(m_Categories.GetNames(categoryId)?.Name);
			}
		}

		public override bool IsScopeEnabled(int categoryId)
		{
			lock (m_SettingsLock)
			{
				if (m_Settings.Syslog.Disabled)
				{
					return false;
				}

				return m_Settings.Scopes.GetEnabled(m_Categories.GetNames(categoryId)?.Name);
			}
		}

		public override string BuildLogLine(int categoryId, LogLevel logLevel, EventId eventId, string? message, Exception? exception, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>>? properties)
		{
			// This returns an empty string; SyslogLogger builds the records itself.
			return string.Empty;
		}

		private void LogInternalDebug(string message)
		{
			lock (m_SettingsLock)
			{
				if (m_Settings.Syslog.DebugLoggingEnabled)
				{
					try
					{
						// Write failures are swallowed so that debug output never interrupts
						// forwarding.
						File.AppendAllText(m_Settings.Syslog.DebugFilePath, $"{DateTime.UtcNow:O} - {message}\r\n");
					}
					catch { }
				}
			}
		}


		private void StartBackgroundTask()
		{
			LogInternalDebug("Starting background task");
			m_Cts = new CancellationTokenSource();
			m_BackgroundTask = Task.Run(() => BackgroundTask(m_Cts.Token));
			LogInternalDebug("Started background task");
		}

		private void StopBackgroundTask()
		{
			LogInternalDebug("Stopping background task");
			// Cancellation is requested only if it has not been already. With no source, nothing
			// is cancelled.
			if (m_Cts?.IsCancellationRequested == false)
			{
				m_Cts?.Cancel();
			}

			try
			{
				// The wait lasts at most three seconds, and exceptions from a cancelled or faulted
				// task are swallowed.
				m_BackgroundTask?.Wait(3000);
			}
			catch { }

			m_Cts?.Dispose();
			// Clearing the fields means a repeated stop, or a Dispose after a stop, only writes
			// the debug lines.
			m_BackgroundTask = null;
			m_Cts = null;
			LogInternalDebug("Stopped background task");
		}
	}
}
