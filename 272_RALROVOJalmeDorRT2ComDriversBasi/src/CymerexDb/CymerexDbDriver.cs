/*
 * Reads values from a database server, where each element names its variable by a set of key/value
 * pairs, and writes single values back. InitRuntime creates one client for each device Url. It
 * also splits every read group into batches of at most ReadRequestVariableCount key sets and
 * builds a key lookup table for each element address. ReadFromDevice sends each batch as one
 * GetParticularDataAsync request, then matches the returned records to elements by their keys and
 * stores a value and a comm-error flag in each element. WriteToDevice turns one queued value into
 * a ValueRecord and sends it with SaveDataAsync. Destroy closes the clients.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;

using RALROVO.Db.Server.Shared;
using RALROVO.Db.ServerAccess;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;

using Microsoft.Extensions.Logging;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	/// <summary>
	/// Per-Url state stored in m_Clients. It currently holds only the client.
	/// </summary>
	internal class DeviceParameters
	{
		public TorsaRixClient DbClient;
	}

	[SerializationGuid("DE9145C7-479A-455F-A64D-334140F07BD7")]
	public class CymerexDbDriver : AsyncDriverWithImplicitChannel<CymerexDbDevice, CymerexDbReadGroup, CymerexDbReadElement, CymerexDbWriteElement>
	{
		#region Properties
		/// <summary>
		/// This is zero, so the clamp in ReadFrom only turns negative pauses into zero.
		/// </summary>
		public static readonly TimeSpan m_MinimalPauseBetweenRequestCycles = TimeSpan.FromSeconds(0);

		private static readonly TimeSpan DEFAULT_WRITE_VALUE_DB_SAVE_INTERVAL = TimeSpan.FromHours(1);
		/// <summary>
		/// The batch size used in InitRuntime. For example, a group of 2500 elements becomes three
		/// requests of 1000, 1000 and 500 key sets.
		/// </summary>
		private static readonly int DEFAULT_READ_REQUEST_VARIABLES_COUNT = 1000;

		/// <summary>
		/// This can be null when no logger factory exists, which is why every log call uses ?.
		/// </summary>
		private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<CymerexDbDriver>();

		public TimeSpan PauseBetweenRequestCycles { get; set; } = m_MinimalPauseBetweenRequestCycles;

		public TimeSpan WriteValueDbSaveInterval { get; set; } = DEFAULT_WRITE_VALUE_DB_SAVE_INTERVAL;

		public int ReadRequestVariableCount { get; set; } = DEFAULT_READ_REQUEST_VARIABLES_COUNT;

		/// <summary>
		/// Keyed by device Url and created in InitRuntime. Two devices with the same Url make Add
		/// throw, so each Url must be distinct.
		/// </summary>
		Dictionary<string, DeviceParameters> m_Clients;
		#endregion

		public override void ReadFrom(IReader reader)
		{
			this.PauseBetweenRequestCycles = reader.ReadValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "pauseBetweenReqCycle", TimeSpan.Zero);
			if (this.PauseBetweenRequestCycles < m_MinimalPauseBetweenRequestCycles)
			{
				this.PauseBetweenRequestCycles = m_MinimalPauseBetweenRequestCycles;
			}
			this.WriteValueDbSaveInterval = reader.ReadValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "writeValueDbSaveInterval", DEFAULT_WRITE_VALUE_DB_SAVE_INTERVAL);
			this.ReadRequestVariableCount = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/rt2com", "readRequestVarCount", DEFAULT_READ_REQUEST_VARIABLES_COUNT);
			base.ReadFrom(reader);
		}

		public override void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "pauseBetweenReqCycle", this.PauseBetweenRequestCycles, TimeSpan.Zero);
			// Unlike the pause, this is written without a default argument.
			writer.WriteValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "writeValueDbSaveInterval", this.WriteValueDbSaveInterval);
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/rt2com", "readRequestVarCount", this.ReadRequestVariableCount);
			base.WriteTo(writer);
		}

		protected override void Init()
		{
			InitRuntime();
		}

		protected override void Destroy()
		{
			// A failing Close is ignored so the remaining clients still get closed.
			foreach (var item in m_Clients)
			{
				try
				{
					item.Value.DbClient.Close();
				}
				catch
				{
				}
			}
		}

		void InitRuntime()
		{
			m_Clients = new Dictionary<string, DeviceParameters>();
			foreach (CymerexDbDevice device in this.Devices)
			{
				// A device without a valid absolute Url gets no client and no precalculated
				// batches.
				if (Uri.TryCreate(device.Url, UriKind.Absolute, out Uri address))
				{
					// The https scheme selects the HTTPS access name, and any other scheme selects
					// the plain one.
					var client = new TorsaRixClient(false, address.Scheme == "https" ? "TorsaRixHttpsAccess" : "TorsaRixAccess", address)
					{
						Credentials = new Credentials(device.UserName, device.Password)
					};
					m_Clients.Add(device.Url, new DeviceParameters { DbClient = client });

					foreach (CymerexDbReadGroup group in device.ReadGroups)
					{
						Dictionary<int, KeyValuePair[]> keyValuePairs = new Dictionary<int, KeyValuePair[]>();
						group.m_PrecalculatedPairs = new List<Dictionary<int, KeyValuePair[]>>();
						for (int elemIndex = 0; elemIndex < group.ElementsCount; elemIndex++)
						{
							CymerexDbReadElement element = group.GetElement(elemIndex);
							CymerexDbElementAddr addr = element.Addr;

							// Null Keys give an empty table. An empty table matches the first
							// returned record that has values, because zero matches equals a count
							// of zero.
							int keysCount = addr.Keys != null ? addr.Keys.Length : 0;
							addr.m_KeyValueAccelTable = new Dictionary<string, string>(keysCount);
							for (int i = 0; i < keysCount; i++)
							{
								// Add throws if one address lists the same key twice.
								addr.m_KeyValueAccelTable.Add(addr.Keys[i].Key, addr.Keys[i].Value);
							}
							// Addr is a struct, so the modified copy must be assigned back, or the
							// lookup table would be lost.
							element.Addr = addr;

							keyValuePairs.Add(elemIndex, element.Addr.Keys);
							// When a batch is full, a copy is stored because keyValuePairs is
							// cleared and reused for the next batch.
							if (keyValuePairs.Keys.Count >= ReadRequestVariableCount)
							{
								group.m_PrecalculatedPairs.Add(new Dictionary<int, KeyValuePair[]>(keyValuePairs));
								keyValuePairs.Clear();
							}
						}
						if (keyValuePairs.Count > 0)
						{
							// The last, partial batch is stored without copying, since it is not
							// reused.
							group.m_PrecalculatedPairs.Add(keyValuePairs);
						}
					}
				}
			}
		}

		protected override async Task ReadFromDevice(CymerexDbDevice device, CymerexDbReadGroup readGroup)
		{
			try
			{
				// Only the first device waits, so one pause separates whole polling cycles and is
				// not repeated for every device.
				if (device == this.m_Devices[0])
				{
					try
					{
						// Any exception from the sleep is ignored so the read still goes ahead.
						await AsyncSleepTimeBase50ms.Sleep(m_Sleeper, PauseBetweenRequestCycles);
					}
					catch { }
				}

				// All elements read in this call share this one timestamp for evaluating
				// comm-error conditions.
				ValueAndTimeEvalContextData commErrorContextData = new ValueAndTimeEvalContextData
				{
					UtcNow = DateTime.UtcNow
				};

				if (m_Clients.TryGetValue(device.Url, out DeviceParameters deviceParameters))
				{
					// Walks every read group of the device, not only the readGroup argument.
					for (int groupIndex = 0; groupIndex < device.ReadGroupsCount; groupIndex++)
					{
						CymerexDbReadGroup group = device.GetReadGroupByIndex(groupIndex);
						var localSw = Stopwatch.StartNew();

						foreach (var keysToRequest in group.m_PrecalculatedPairs)
						{
							// When the driver stops, it quits between batches. Elements in batches
							// that were not sent keep their previous values.
							if (!m_Running)
							{
								break;
							}

							// Values are copied into an array in the dictionary's enumeration
							// order. Results are matched by keys, not by position, so this order
							// does not affect which element gets which value.
							KeyValuePair[][] keyValuePairsToRequest = new KeyValuePair[keysToRequest.Values.Count][];
							keysToRequest.Values.CopyTo(keyValuePairsToRequest, 0);
							var dbValues = await deviceParameters.DbClient.GetParticularDataAsync(keyValuePairsToRequest, DateTime.UtcNow.Add(device.DateTimeShift), device.DataSpecification);
							List<MultipleValueRecord> readData = new List<MultipleValueRecord>(dbValues);
							foreach (var elemIndex in keysToRequest.Keys)
							{
								// Each element searches the whole response, so the work grows with
								// elements times records in the batch.
								UpdateElement(commErrorContextData, device, group.GetElement(elemIndex), readData, out MultipleValueRecord matchingValueRecord);
							}
						}
						localSw.Stop();
						m_Logger?.LogInformation("CymerexDb driver: read group took: {0}", localSw.Elapsed);
					}
				}
			}
			catch (Exception)
			{
				// Any exception sets CommError on every element of the readGroup argument.
				for (int i = 0; i < readGroup.ElementsCount; i++)
				{
					readGroup.GetElement(i).m_ValueFromDriver.CommError = true;
				}
			}

		}

		/// <summary>
		/// On a match, stores the value and the comm-error result from the device conditions and
		/// returns true. On a miss, clears the value, sets CommError and returns false.
		/// </summary>
		private bool UpdateElement(ValueAndTimeEvalContextData contextData, CymerexDbDevice device, CymerexDbReadElement elem, List<MultipleValueRecord> values, out MultipleValueRecord matchingValueRecord)
		{
			if (KeyMatch(elem.Addr, values, out ValueItem matchingValue, out matchingValueRecord))
			{
				contextData.ValueItem = matchingValue;

				elem.m_ValueFromDriver.CommError = device.IsCommError(contextData);
				elem.m_ValueFromDriver.Value = matchingValue;

				return true;
			}
			else
			{
				elem.m_ValueFromDriver.Value = null;
				elem.m_ValueFromDriver.CommError = true;
				return false;
			}
		}

		/// <summary>
		/// A record matches when the number of its keys that agree with the address table equals
		/// the table's size. For example, a table {a=1, b=2} matches a record with a=1, b=2, c=3,
		/// because two matches equal two entries. Extra keys in the record are allowed, and the
		/// first matching record wins. Records with no values are skipped.
		/// </summary>
		bool KeyMatch(CymerexDbElementAddr elemAddr, List<MultipleValueRecord> values, out ValueItem matchingValue, out MultipleValueRecord matchingValueRecord)
		{
			if (values != null && elemAddr.m_KeyValueAccelTable != null)
			{
				for (int i = 0; i < values.Count; i++)
				{
					MultipleValueRecord mvr = values[i];
					if (mvr != null && mvr.Keys != null && mvr.Values != null && mvr.Values.Count > 0)
					{
						int matchesInRecord = 0;
						for (int keyInd = 0; keyInd < mvr.Keys.Length; keyInd++)
						{
							KeyValuePair kvp = mvr.Keys[keyInd];
							if (elemAddr.m_KeyValueAccelTable.TryGetValue(kvp.Key, out string val) && val == kvp.Value)
							{
								matchesInRecord++;
							}
						}
						if (matchesInRecord == elemAddr.m_KeyValueAccelTable.Count)
						{
							// Only the record's first value is used.
							matchingValue = mvr.Values[0];
							matchingValueRecord = mvr;
							return true;
						}
					}
				}
			}
			matchingValue = null;
			matchingValueRecord = null;
			return false;
		}



		protected override async Task WriteToDevice(WriteQueueItem<CymerexDbReadGroup, CymerexDbReadElement, CymerexDbWriteElement> elementToWrite)
		{
			try
			{
				var castedDevice = elementToWrite.Device as CymerexDbDevice;
				// If the device has no client, the write is dropped without a log entry.
				if (m_Clients.TryGetValue(castedDevice.Url, out DeviceParameters deviceParameters))
				{
					ValueRecord recordToSave = null;
					if (elementToWrite.Value is DateTime)
					{
						recordToSave = new ValueRecord(new ValueItem(elementToWrite.UtcTimestamp, elementToWrite.UtcTimestamp, this.WriteValueDbSaveInterval.TotalSeconds, Convert.ToDateTime(elementToWrite.Value)));
					}
					else if (elementToWrite.Value is String)
					{
						recordToSave = new ValueRecord(new ValueItem(elementToWrite.UtcTimestamp, elementToWrite.UtcTimestamp, this.WriteValueDbSaveInterval.TotalSeconds, Convert.ToString(elementToWrite.Value)));
					}
					else if (elementToWrite.Value is Boolean)
					{
						recordToSave = new ValueRecord(new ValueItem(elementToWrite.UtcTimestamp, elementToWrite.UtcTimestamp, this.WriteValueDbSaveInterval.TotalSeconds, Convert.ToBoolean(elementToWrite.Value)));
					}
					else
					{
						recordToSave = new ValueRecord(new ValueItem(elementToWrite.UtcTimestamp, elementToWrite.UtcTimestamp, this.WriteValueDbSaveInterval.TotalSeconds, Convert.ToDouble(elementToWrite.Value)));
					}

					if (recordToSave != null)
					{
						recordToSave.Keys = elementToWrite.WriteElement.Addr.Keys;
						// Any saved count other than 1 is logged as refused, and nothing is
						// retried.
						int savedCount = await deviceParameters.DbClient.SaveDataAsync(new ValueRecord[] { recordToSave });
						if (savedCount != 1)
						{
							m_Logger?.LogError("Saving value to DB refused. [{0}, {1}]", elementToWrite.Value, KeyValuePair.ToString(elementToWrite.WriteElement.Addr.Keys));
						}
					}
					else
					{
						m_Logger?.LogError("Saving value to DB failed: invalid data type. [{0}, {1}]", elementToWrite.Value, KeyValuePair.ToString(elementToWrite.WriteElement.Addr.Keys));
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and not rethrown, so a failed write does not reach the
				// caller.
				m_Logger?.LogError("Saving value to DB exception: [{0}, {1}]\n{2}", elementToWrite.Value, KeyValuePair.ToString(elementToWrite.WriteElement.Addr.Keys), ex.Message);
			}
		}
	}
}
