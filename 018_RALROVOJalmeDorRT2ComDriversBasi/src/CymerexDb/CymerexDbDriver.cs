/*
 * Polls records from one or more database servers over TorsaRixClient connections and stores the
 * latest value in each read element; any write request is refused. Init builds one client per
 * device URL. For each read group it also builds every element's key lookup table and splits the
 * elements' key sets into batches of at most 1000. Each read call may sleep first, then sends
 * every batch of every read group of the device as one last-value request. It matches the returned
 * records back to elements by key content. Destroy closes all clients.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Core;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.ServerAccess;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	[SerializationGuid("DE9145C7-479A-455F-A64D-334140F07BD7")]
	public class CymerexDbDriver : AsyncDriverWithImplicitChannel<CymerexDbDevice, CymerexDbReadGroup, CymerexDbReadElement, CymerexDbWriteElement>
	{
		/// <summary>
		/// Lower bound for the pause: ReadFrom raises any smaller loaded value to 30 seconds,
		/// including a missing attribute read as zero.
		/// </summary>
		public static readonly TimeSpan m_MinimalPauseBetweenRequestCycles = TimeSpan.FromSeconds(30.0);

		/// <summary>
		/// Clients keyed by device URL; created in InitRuntime, so the field is null until Init
		/// runs.
		/// </summary>
		private Dictionary<string, DeviceParameters> m_Clients;

		/// <summary>
		/// The public setter is not clamped; only the constructor and ReadFrom enforce the
		/// 30-second floor.
		/// </summary>
		public TimeSpan PauseBetweenRequestCycles { get; set; }

		public CymerexDbDriver()
		{
			PauseBetweenRequestCycles = m_MinimalPauseBetweenRequestCycles;
		}

		public override void ReadFrom(IReader reader)
		{
			// A missing attribute yields TimeSpan.Zero, which the check below lifts to the
			// minimum; for example 10 s becomes 30 s while 45 s is kept.
			PauseBetweenRequestCycles = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "pauseBetweenReqCycle", TimeSpan.Zero);
			if (PauseBetweenRequestCycles < m_MinimalPauseBetweenRequestCycles)
			{
				PauseBetweenRequestCycles = m_MinimalPauseBetweenRequestCycles;
			}
			base.ReadFrom(reader);
		}

		public override void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "pauseBetweenReqCycle", PauseBetweenRequestCycles, TimeSpan.Zero);
			base.WriteTo(writer);
		}

		protected override void Init()
		{
			InitRuntime();
		}

		protected override void Destroy()
		{
			// Each close is wrapped on its own so one failing client does not stop the rest from
			// being closed.
			foreach (KeyValuePair<string, DeviceParameters> client in m_Clients)
			{
				try
				{
					client.Value.DbClient.Close();
				}
				catch
				{
				}
			}
		}

		private void InitRuntime()
		{
			m_Clients = new Dictionary<string, DeviceParameters>();
			foreach (CymerexDbDevice device in base.Devices)
			{
				// A device whose URL is not an absolute URI gets no client. ReadFromDevice then
				// finds no entry for it and returns without touching its elements.
				if (!Uri.TryCreate(device.Url, UriKind.Absolute, out Uri uri))
				{
					continue;
				}
				// An https scheme selects the separate access name; every other scheme uses the
				// plain one.
				TorsaRixClient torsaRixClient = new TorsaRixClient(debugActivity: false, (uri.Scheme == "https") ? "TorsaRixHttpsAccess" : "TorsaRixAccess", uri);
				torsaRixClient.Credentials = new Credentials(device.UserName, device.Password);
				// Dictionary.Add throws if two devices share the same URL string.
				m_Clients.Add(device.Url, new DeviceParameters
				{
					DbClient = torsaRixClient
				});
				foreach (CymerexDbReadGroup readGroup in device.ReadGroups)
				{
					Dictionary<int, KeyValuePair[]> batch = new Dictionary<int, KeyValuePair[]>();
					readGroup.m_PrecalculatedPairs = new List<Dictionary<int, KeyValuePair[]>>();
					for (int i = 0; i < readGroup.ElementsCount; i++)
					{
						CymerexDbReadElement element = readGroup.GetElement(i);
						// Addr is a struct, so the table is built on a copy and written back
						// below. Without that assignment the element keeps a null table, and
						// KeyMatch never matches it.
						CymerexDbElementAddr addr = element.Addr;
						// Keys may be null; keyCount is then 0 and the element gets an empty
						// table, while a null key set still goes into the batch.
						int keyCount = addr.Keys?.Length ?? 0;
						addr.m_KeyValueAccelTable = new Dictionary<string, string>(keyCount);
						for (int j = 0; j < keyCount; j++)
						{
							// Add throws if one element lists the same key name twice.
							addr.m_KeyValueAccelTable.Add(addr.Keys[j].Key, addr.Keys[j].Value);
						}
						element.Addr = addr;
						batch.Add(i, element.Addr.Keys);
						// Batches hold at most 1000 elements: a full batch is copied into the list
						// and cleared for reuse. For example, 2500 elements give batches of 1000,
						// 1000 and 500.
						if (batch.Keys.Count >= 1000)
						{
							readGroup.m_PrecalculatedPairs.Add(new Dictionary<int, KeyValuePair[]>(batch));
							batch.Clear();
						}
					}
					// The last partial batch is stored itself rather than copied, since it is not
					// reused.
					if (batch.Count > 0)
					{
						readGroup.m_PrecalculatedPairs.Add(batch);
					}
				}
			}
		}

		protected override async Task ReadFromDevice(CymerexDbDevice device, CymerexDbReadGroup readGroup)
		{
			try
			{
				// The pause is taken only when the first configured device is read, not for the
				// others; any exception from the sleep is swallowed and the read proceeds.
				if (device == m_Devices[0])
				{
					try
					{
						await AsyncSleepTimeBase50ms.Sleep(m_Sleeper, PauseBetweenRequestCycles);
					}
					catch
					{
					}
				}
				// One timestamp is captured for the whole call and reaches IsCommError for every
				// element through the shared context.
				ValueAndTimeEvalContextData valueAndTimeEvalContextData = new ValueAndTimeEvalContextData();
				valueAndTimeEvalContextData.UtcNow = DateTime.UtcNow;
				ValueAndTimeEvalContextData contextData = valueAndTimeEvalContextData;
				if (!m_Clients.TryGetValue(device.Url, out var deviceParameters))
				{
					return;
				}
				// The loop covers every read group of the device; the readGroup argument is used
				// only by the catch block.
				for (int i = 0; i < device.ReadGroupsCount; i++)
				{
					CymerexDbReadGroup readGroupByIndex = device.GetReadGroupByIndex(i);
					foreach (Dictionary<int, KeyValuePair[]> batch in readGroupByIndex.m_PrecalculatedPairs)
					{
						// Once the driver stops running, remaining batches are skipped. The break
						// leaves only the current group's loop, so each later group stops at this
						// same check.
						if (!m_Running)
						{
							break;
						}
						// Records are matched back by key content, not by position, so the order
						// of key sets taken from the dictionary does not matter.
						KeyValuePair[][] keySets = new KeyValuePair[batch.Values.Count][];
						batch.Values.CopyTo(keySets, 0);
						MultipleValueRecord[] records = await deviceParameters.DbClient.GetParticularDataAsync(keySets, null, ParticularDataSpecification.LastValue);
						List<MultipleValueRecord> values = new List<MultipleValueRecord>(records);
						// Each matched record is removed, so later elements search a shorter list
						// and cannot claim the same record.
						foreach (int key in batch.Keys)
						{
							if (UpdateElement(contextData, device, readGroupByIndex.GetElement(key), values, out var matchingValueRecord))
							{
								values.Remove(matchingValueRecord);
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// Any failure, such as a request exception, flags every element of the passed
				// readGroup as a communication error. Values already stored are kept, and elements
				// of other groups are not flagged.
				for (int j = 0; j < readGroup.ElementsCount; j++)
				{
					readGroup.GetElement(j).m_ValueFromDriver.CommError = true;
				}
			}
		}

		/// <summary>
		/// Copies the matching record's first value into the element, with CommError decided by the
		/// device for that value; without a match the value is cleared and CommError set. The
		/// return value tells the caller whether to drop the record from the list.
		/// </summary>
		private bool UpdateElement(ValueAndTimeEvalContextData contextData, CymerexDbDevice device, CymerexDbReadElement elem, List<MultipleValueRecord> values, out MultipleValueRecord matchingValueRecord)
		{
			if (KeyMatch(elem.Addr, values, out var matchingValue, out matchingValueRecord))
			{
				contextData.ValueItem = matchingValue;
				elem.m_ValueFromDriver.CommError = device.IsCommError(contextData);
				elem.m_ValueFromDriver.Value = matchingValue;
				return true;
			}
			elem.m_ValueFromDriver.Value = null;
			elem.m_ValueFromDriver.CommError = true;
			return false;
		}

		/// <summary>
		/// Scans records in order and takes the first one that has keys and at least one value. For
		/// it, counts the record keys whose name and value appear in the element table, and accepts
		/// it when that count equals the table size. Extra record keys are ignored: element
		/// {A=1,B=2} matches a record A=1,B=2,C=3 (2 of 2) but not one with only A=1 (1 of 2). An
		/// element with an empty table matches the first usable record.
		/// </summary>
		private bool KeyMatch(CymerexDbElementAddr elemAddr, List<MultipleValueRecord> values, out ValueItem matchingValue, out MultipleValueRecord matchingValueRecord)
		{
			if (values != null && elemAddr.m_KeyValueAccelTable != null)
			{
				for (int i = 0; i < values.Count; i++)
				{
					MultipleValueRecord multipleValueRecord = values[i];
					if (multipleValueRecord != null && multipleValueRecord.Keys != null && multipleValueRecord.Values != null && multipleValueRecord.Values.Count > 0)
					{
						int matchedKeys = 0;
						for (int j = 0; j < multipleValueRecord.Keys.Length; j++)
						{
							KeyValuePair keyValuePair = multipleValueRecord.Keys[j];
							if (elemAddr.m_KeyValueAccelTable.TryGetValue(keyValuePair.Key, out var elementValue) && elementValue == keyValuePair.Value)
							{
								matchedKeys++;
							}
						}
						if (matchedKeys == elemAddr.m_KeyValueAccelTable.Count)
						{
							// Only the first value of the record is used.
							matchingValue = multipleValueRecord.Values[0];
							matchingValueRecord = multipleValueRecord;
							return true;
						}
					}
				}
			}
			matchingValue = null;
			matchingValueRecord = null;
			return false;
		}

		protected override Task WriteToDevice(WriteQueueItem<CymerexDbReadGroup, CymerexDbReadElement, CymerexDbWriteElement> elementToWrite)
		{
			throw new InvalidOperationException("Cymerex DB does not support writing");
		}
	}
}
