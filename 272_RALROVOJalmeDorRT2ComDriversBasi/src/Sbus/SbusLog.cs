/*
 * Collects per-channel S-Bus diagnostics on disk under a fixed log root. Init registers every read
 * group of the given devices with a never-updated stamp and writes a one-off summary file.
 * UpdateStats records when each group was last updated, and UpdateErrors buffers error lines in
 * memory. CheckPeriodAndLogToFile does nothing until due: first 15 s after Init, then at most once
 * per period. It then rewrites the stats file and writes the buffered errors to one of two
 * rotating error files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
	public class SbusLog
	{
		/// <summary>
		/// Size threshold in megabytes; 10 × 1048576 = 10485760 bytes triggers switching to the
		/// other error file.
		/// </summary>
		private int MaxErrorFileLengthInMB = 10;

		private TimeSpan LogToFilePeriod = TimeSpan.FromSeconds(60.0);

		private string m_LogRoot = "C:\\Temp\\Log\\";

		private string m_ErrorLogFileName;

		private string m_ChannelName;

		private List<string> m_LogStorage = new List<string>();

		private DateTime m_NextFileWriteStamp;

		/// <summary>
		/// Last UpdateStats stamp per device and read group; DateTime.MinValue marks a group not
		/// updated since Init.
		/// </summary>
		private Dictionary<SbusDevice, Dictionary<SbusReadGroup, DateTime>> channelStatsStorage = new Dictionary<SbusDevice, Dictionary<SbusReadGroup, DateTime>>();

		public void Init(SbusDevice[] devices, string channelName)
		{
			m_ChannelName = channelName;
			m_NextFileWriteStamp = DateTime.UtcNow + TimeSpan.FromSeconds(15.0);
			// Clearing first lets Init be repeated, though Add still throws if the devices array
			// holds the same device twice.
			channelStatsStorage.Clear();
			foreach (SbusDevice sbusDevice in devices)
			{
				Dictionary<SbusReadGroup, DateTime> groupStamps = new Dictionary<SbusReadGroup, DateTime>();
				channelStatsStorage.Add(sbusDevice, groupStamps);
				for (int j = 0; j < sbusDevice.ReadGroupsCount; j++)
				{
					groupStamps.Add(sbusDevice.GetReadGroupByIndex(j), DateTime.MinValue);
				}
			}
			int[] elementCounts = new int[devices.Length];
			int totalElements = 0;
			int totalGroups = 0;
			for (int k = 0; k < devices.Length; k++)
			{
				int deviceElements = 0;
				for (int l = 0; l < devices[k].ReadGroupsCount; l++)
				{
					deviceElements += devices[k].GetReadGroupByIndex(l).ElementsCount;
				}
				elementCounts[k] = deviceElements;
				totalElements += deviceElements;
				totalGroups += devices[k].ReadGroupsCount;
			}
			if (!Directory.Exists(m_LogRoot))
			{
				Directory.CreateDirectory(m_LogRoot);
			}
			// The summary file name encodes the device, group and element totals: channel COM1
			// with 3 devices, 12 groups and 150 elements gives COM1_0003_g0012_e00150.sts. Each
			// line holds one device's address and counts.
			using (StreamWriter streamWriter = new StreamWriter($"{m_LogRoot}{m_ChannelName}_{devices.Length:D4}_g{totalGroups:D4}_e{totalElements:D5}.sts"))
			{
				for (int m = 0; m < devices.Length; m++)
				{
					streamWriter.WriteLine("Addr={0}#G={1}#E={2}", devices[m].Address, devices[m].ReadGroupsCount, elementCounts[m]);
				}
			}
		}

		public void UpdateStats(SbusDevice device, SbusReadGroup group)
		{
			// Devices and groups not registered by Init are added on their first update rather
			// than failing.
			if (!channelStatsStorage.TryGetValue(device, out Dictionary<SbusReadGroup, DateTime> value))
			{
				value = new Dictionary<SbusReadGroup, DateTime>();
				channelStatsStorage.Add(device, value);
			}
			if (!value.ContainsKey(group))
			{
				value.Add(group, DateTime.UtcNow);
			}
			else
			{
				value[group] = DateTime.UtcNow;
			}
		}

		public void UpdateErrors(SbusDevice device, SbusTelegramBase groupAddress, string addMessage)
		{
			// Lines only accumulate in memory and reach disk at the next due
			// CheckPeriodAndLogToFile.
			m_LogStorage.Add($"{DateTime.UtcNow.ToString("hh:mm:ss.fff")} S={device.Address:D3} A={groupAddress.ElementAddress:D4} T={groupAddress.ElementType} C={groupAddress.ElementCount:D3} {addMessage}");
		}

		private void WriteStatsFile()
		{
			StringBuilder stringBuilder = new StringBuilder();
			List<Tuple<DateTime, string>> entries = new List<Tuple<DateTime, string>>();
			foreach (KeyValuePair<SbusDevice, Dictionary<SbusReadGroup, DateTime>> deviceEntry in channelStatsStorage)
			{
				foreach (KeyValuePair<SbusReadGroup, DateTime> groupEntry in deviceEntry.Value)
				{
					Tuple<DateTime, string> entry = Tuple.Create(groupEntry.Value, $"S={deviceEntry.Key.Address:D3} A={groupEntry.Key.Address.ElementAddress:D4} T={groupEntry.Key.Address.ElementType} C={groupEntry.Key.Address.ElementCount:D3} U={groupEntry.Key.UpdatePeriod}");
					entries.Add(entry);
				}
			}
			if (entries.Count > 0)
			{
				// Sorting ascending by stamp puts the most recently updated group last, and each
				// age is measured against that newest stamp: newest 10:00:30 and a group at
				// 10:00:12 prints 00:00:18.
				entries.Sort((Tuple<DateTime, string> x, Tuple<DateTime, string> y) => (!(x.Item1 == y.Item1)) ? (x.Item1 > y.Item1) ? 1 : (-1) : 0);
				DateTime newestStamp = entries.Last().Item1;
				foreach (Tuple<DateTime, string> line in entries)
				{
					// Groups never updated since Init still hold DateTime.MinValue and print XXX
					// instead of an age.
					if (line.Item1 == DateTime.MinValue)
					{
						stringBuilder.AppendFormat("{0} {1}\r\n", line.Item2, "XXX");
					}
					else
					{
						stringBuilder.AppendFormat("{0} {1}\r\n", line.Item2, newestStamp - line.Item1);
					}
				}
			}
			// The stats file is overwritten each time, so it shows only the latest snapshot.
			using (StreamWriter streamWriter = new StreamWriter($"{m_LogRoot}{m_ChannelName}_stats.txt"))
			{
				streamWriter.WriteLine(stringBuilder);
			}
		}

		private void LogErrorsToFile()
		{
			if (m_ErrorLogFileName == null)
			{
				m_ErrorLogFileName = $"{m_LogRoot}{m_ChannelName}_err_1.txt";
			}
			bool append = false;
			if (File.Exists(m_ErrorLogFileName))
			{
				// Once the current file reaches the limit, logging switches to the other of the
				// two names with append false, overwriting that file and keeping at most two error
				// files per channel.
				append = (new FileInfo(m_ErrorLogFileName).Length < MaxErrorFileLengthInMB * 1048576);
				if (!append)
				{
					if (m_ErrorLogFileName.EndsWith("_1.txt"))
					{
						m_ErrorLogFileName = $"{m_LogRoot}{m_ChannelName}_err_2.txt";
					}
					else
					{
						m_ErrorLogFileName = $"{m_LogRoot}{m_ChannelName}_err_1.txt";
					}
				}
			}
			using (StreamWriter streamWriter = new StreamWriter(m_ErrorLogFileName, append))
			{
				for (int i = 0; i < m_LogStorage.Count; i++)
				{
					streamWriter.WriteLine(m_LogStorage[i]);
				}
				// The buffer is cleared only after every line is written; if writing throws, the
				// lines stay buffered for the next period.
				m_LogStorage.Clear();
			}
		}

		public void CheckPeriodAndLogToFile()
		{
			if (!(m_NextFileWriteStamp > DateTime.UtcNow))
			{
				// The next stamp is set before writing, so a failing write is retried a period
				// later rather than on every call.
				m_NextFileWriteStamp = DateTime.UtcNow + LogToFilePeriod;
				// Each file write has its own catch that discards exceptions, so a stats failure
				// does not stop error logging.
				try
				{
					if (!Directory.Exists(m_LogRoot))
					{
						Directory.CreateDirectory(m_LogRoot);
					}
					WriteStatsFile();
				}
				catch
				{
				}
				try
				{
					LogErrorsToFile();
				}
				catch
				{
				}
			}
		}
	}
}
