/*
 * Finds a device's current IP address from its MAC address while the driver reports a
 * communication problem. A background loop, started by the constructor, pings every address in the
 * configured ranges, then reads an ARP table file and picks the first line whose MAC matches and
 * whose IP answered the ping. The driver must call SetCommProblem before any scan happens. The
 * result is published through IpAddress_ReqLock under m_IpAddressLock. Stop ends the loop and
 * returns its task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Net.NetworkInformation;

namespace RALROVO.SharkPLC.NetDriver.SollaRix;

internal class MacAddressSniffer
{
	private readonly ILogger? m_Logger;
	private volatile bool m_Running;
	private Task m_Execute;
	private volatile bool m_CommProblem;
	/// <summary>
	/// Stays false until SetCommProblem is first called, so the loop does no scanning before the
	/// driver has reported a state.
	/// </summary>
	private volatile bool m_ChannelActive;

	private readonly string? m_DeviceMacAddress;
	private readonly SollaRixDriver.IpAddressRange[] m_IpAddresses;
	private readonly string m_ArpFileName;
	private readonly TimeSpan m_ScanningInterval;
	private string? m_IpAddress_ReqLock;
	/// <summary>
	/// Holds the last address found. A later scan that finds nothing does not clear it, so readers
	/// keep the previous value.
	/// </summary>
	public string? IpAddress_ReqLock
	{
		get
		{
			lock (m_IpAddressLock)
				return m_IpAddress_ReqLock;
		}
	}
	private object m_IpAddressLock = new();

	private readonly string m_ArpFileHwAddressHeaderName = "hw address";
	private readonly int m_ArpFileHwAddressLength = 17;
	private readonly string m_ArpFileIpAddressHeaderName = "ip address";
	private readonly int m_ArpFileIpAddressLength = 17;
	private readonly int m_PingTimeoutMs = 50;


	/// <summary>
	/// Header names are lowered here because FindIpAddress lowers each file line before searching.
	/// scanDetectionTimeout is in seconds and sets the minimum gap between scans.
	/// </summary>
	public MacAddressSniffer(ILogger? logger, string? deviceMacAddress, SollaRixDriver.IpAddressRange[] ipAddresses, string arpFileName, string arpFileHwAddressHeaderName, int arpFileHwAddressLength, string arpFileIpAddressHeaderName, int arpFileIpAddressLength, int pingTimeoutMs, int scanDetectionTimeout)
	{
		m_CommProblem = true;
		m_ChannelActive = false;

		m_Logger = logger;

		m_IpAddress_ReqLock = null;
		m_DeviceMacAddress = deviceMacAddress?.ToLowerInvariant();
		m_IpAddresses = ipAddresses;
		m_ArpFileName = arpFileName;

		m_ArpFileHwAddressHeaderName = arpFileHwAddressHeaderName.ToLowerInvariant();
		m_ArpFileHwAddressLength = arpFileHwAddressLength;
		m_ArpFileIpAddressHeaderName = arpFileIpAddressHeaderName.ToLowerInvariant();
		m_ArpFileIpAddressLength = arpFileIpAddressLength;
		m_PingTimeoutMs = pingTimeoutMs;
		m_ScanningInterval = TimeSpan.FromSeconds(scanDetectionTimeout);

		// With no ranges, no loop runs and Stop returns an already completed task.
		if (m_IpAddresses?.Length > 0)
			m_Execute = Execute();
		else
			m_Execute = Task.CompletedTask;
	}


	internal void SetCommProblem(bool commProblem)
	{
		m_ChannelActive = true; 
		m_CommProblem = commProblem;
	}


	#region Private methods

	private async Task Execute()
	{
		m_Running = true;
		try
		{
			DateTime lastScanning = DateTime.MinValue;
			using Ping ping = new();
			HashSet<string> liveAddresses = new();
			while (m_Running)
			{
				try
				{
					// channel must be active
					if (m_ChannelActive)
					{
						// clear live addressess
						liveAddresses.Clear();

						// Is comm ok
						if (!m_CommProblem)
						{
							// reset scanning counter
							lastScanning = DateTime.MinValue;
						}
						else
						{
							// is it time to scan ip range?
							DateTime now = DateTime.UtcNow;
							// With a 30 s interval and a scan that ends at 10:00:00, the next scan
							// starts on the first pass after 10:00:30, while the problem persists.
							if (lastScanning + m_ScanningInterval < now)
							{
								lastScanning = now;

								// do scan #1
								await ScanAddresses(ping, liveAddresses);

								// set new address if available
								SetNewAddressIfAvailable(liveAddresses);

								// update
								lastScanning = DateTime.UtcNow;
							}
						}
					}

					// wait a second
					await Task.Delay(1000);
				}
				catch (Exception ex)
				{
					m_Logger?.LogWarning("Problem in the MAC sniffer #1: " + ex.Message);
				}

				// wait a little to release cpu
				await Task.Delay(500);
			}
		}
		catch (Exception ex)
		{
			m_Logger?.LogCritical("Problem in the MAC sniffer #2: " + ex.Message);
		}
	}

	private void SetNewAddressIfAvailable(HashSet<string> liveAddresses)
	{
		try
		{
			// find MAC and ip address
			string? ipAddress = FindIpAddress(liveAddresses);
			if (ipAddress != null)
			{
				// Address found
				m_Logger?.LogTrace("Address found: " + ipAddress + " for " + m_DeviceMacAddress);
				lock (m_IpAddressLock)
					m_IpAddress_ReqLock = ipAddress;
			}
			else
			{
				// Address NOT found
				m_Logger?.LogTrace("Address NOT found for " + m_DeviceMacAddress);
			}
		}
		catch (Exception ex)
		{
			m_Logger?.LogError("ARP file processing failed: " + ex.Message);
		}
	}

	private async Task ScanAddresses(Ping ping, HashSet<string> liveAddresses)
	{
		// process all ranges
		for (int range = 0; range < m_IpAddresses.Length; ++range)
		{
			if (!m_Running)
				break;
			uint end = m_IpAddresses[range].End;
			for (uint ip = m_IpAddresses[range].Start; ip <= end; ++ip)
			{
				// stop?
				if (!m_Running)
					break;

				// ping
				string pingHost = CreatepAddressString(ip);
				m_Logger?.LogTrace("Pinging " + pingHost + " for " + m_DeviceMacAddress);
				// Pings run one after another, and each waits up to m_PingTimeoutMs. A range of
				// 254 silent hosts at 50 ms takes about 12.7 s. Only Success replies count as
				// live.
				PingReply? pingReply = await ping.SendPingAsync(pingHost, m_PingTimeoutMs);
				if (pingReply != null)
				{
					// reply!
					m_Logger?.LogTrace($"Reply: {pingReply.Address}, status:{pingReply.Status}, time:{pingReply.RoundtripTime} for {m_DeviceMacAddress}");
					if (pingReply.Status == IPStatus.Success)
						liveAddresses.Add(pingHost);
				}
				else
				{
					m_Logger?.LogTrace("NULL Reply for " + m_DeviceMacAddress);
				}
			}
		}
	}

	/// <summary>
	/// Matches by character columns. The start of each header name in the header line becomes the
	/// column offset, and fixed-length substrings are cut from later lines at those offsets. The
	/// file is reopened on every call. A null m_DeviceMacAddress never equals a substring, so it
	/// yields null.
	/// </summary>
	private string? FindIpAddress(HashSet<string> liveAddresses)
	{
		if (liveAddresses != null)
		{
			using StreamReader reader = new(File.OpenRead(m_ArpFileName));
			string? line;
			int macIndex = -1;
			int ipIndex = -1;
			while ((line = reader.ReadLine()) != null)
			{
				// convert to lower invariant
				line = line.ToLowerInvariant();

				// find headers?
				if (ipIndex < 0)
					ipIndex = line.IndexOf(m_ArpFileIpAddressHeaderName, 0, line.Length);
				// Lines are only checked for a MAC once the MAC header has been seen, so the
				// header line itself and the lines before it are skipped.
				if (macIndex < 0)
					macIndex = line.IndexOf(m_ArpFileHwAddressHeaderName, 0, line.Length);
				else
				{
					// check MAC address!
					if (ipIndex >= 0 && line.Length >= macIndex + m_ArpFileHwAddressLength && line.Substring(macIndex, m_ArpFileHwAddressLength) == m_DeviceMacAddress)
					{
						// line matching! Get IP address
						string ipAddress = line.Substring(ipIndex, m_ArpFileIpAddressLength).Trim();
						if (liveAddresses.Contains(ipAddress))
							return ipAddress;
					}
				}
			}
		}
		return null;
	}

	private string CreatepAddressString(uint ip) =>
		string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", (ip >> 24) & 0xFF, (ip >> 16) & 0xFF, (ip >> 8) & 0xFF, ip & 0xFF);

	#endregion


	/// <summary>
	/// Only clears the flag. The loop exits at its next check, after the current delay or ping, and
	/// the returned task completes then.
	/// </summary>
	internal Task Stop()
	{
		m_Running = false;
		return m_Execute;
	}
}
