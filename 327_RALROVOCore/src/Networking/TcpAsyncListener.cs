/*
 * Runs a TCP accept loop on a background task and passes each accepted socket to a subclass
 * through OnAccept. Start launches the loop with Task.Run. Stop closes the listener, which makes
 * the pending accept fail, and returns the loop's task so callers can await the shutdown.
 * Subclasses decide when the loop ends through IsRunning. The loop checks it before each accept
 * and again after each failed accept.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Networking
{
	public abstract class TcpAsyncListener
	{
		protected readonly ushort m_Port;
		protected abstract bool IsRunning { get; }

		protected readonly IPAddress m_Host;

		protected CancellationToken m_CancellationToken;
		protected ILogger? m_Logger;

		private Task? m_ExecutionTask;
		private TcpListener? m_Listener;

		protected abstract void OnAccept(Socket socket);

		public TcpAsyncListener(ILogger? logger, ushort port, CancellationToken cancellationToken)
		{
			m_Logger = logger;
			m_Port = port;
			// The default binds to every IPv6 address. Execute later sets DualMode, so IPv4
			// clients are accepted as well.
			m_Host = IPAddress.IPv6Any;
			m_CancellationToken = cancellationToken;
			m_ExecutionTask = null;
		}

		public TcpAsyncListener(ILogger? logger, ushort port, string host, CancellationToken cancellationToken)
			: this(logger, port, cancellationToken)
		{
			if (IPAddress.TryParse(host, out var iPAddress))
			{
				m_Host = iPAddress;
			}
			else
			{
				// When the host cannot be parsed, the IPv6 any-address set by the chained
				// constructor stays in place.
				m_Logger?.LogWarning("Failed to parse host, using default");
			}
		}

		private async Task Execute()
		{
			try
			{
				m_Logger?.LogInformation($"Starting listener on port {m_Port}");
				m_Listener = new TcpListener(new IPEndPoint(m_Host, m_Port));
				if (m_Host.AddressFamily == AddressFamily.InterNetworkV6)
				{
					// DualMode lets a single IPv6 socket also accept IPv4 connections, which
					// arrive as IPv4-mapped addresses.
					m_Listener.Server.DualMode = true;
				}
				m_Listener.Start();

				while (IsRunning)
				{
					try
					{
						Socket connectingSocket = await m_Listener.AcceptSocketAsync();

						m_Logger?.LogTrace($"Accepting new connection from {connectingSocket.RemoteEndPoint} on port {m_Port}");
						OnAccept(connectingSocket);
					}
					catch (Exception ex)
					{
						// Failures are logged only while the listener is still running. The accept
						// that fails because Stop closed the listener is therefore silent once
						// IsRunning is false.
						if (IsRunning)
						{
							m_Logger?.LogCritical($"Exception in accept cycle for port {m_Port}: {ex.Message}");
						}
					}
				}
			}
			catch (Exception ex)
			{
				m_Logger?.LogCritical($"Exception in creation of the listener on port {m_Port}: {ex.Message}");
				// The error is rethrown so the task that Stop returns faults with the setup error.
				throw;
			}

			m_Logger?.LogInformation($"Stopping listener on port {m_Port}");
		}

		public virtual void Start()
		{
			m_ExecutionTask = Task.Run(Execute);
		}

		public virtual Task Stop()
		{
			// This requires that Start has run and that the loop has already created the listener,
			// because m_Listener is null before that.
			m_Listener!.Stop();

			return m_ExecutionTask!;
		}
	}
}
