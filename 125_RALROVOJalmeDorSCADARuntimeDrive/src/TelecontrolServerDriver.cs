/*
 * Runs an IEC 60870-5-104 server as a client-updates driver: RegisterData passes the registered
 * items and the driver parameters to a TelecontrolListener and starts it on the client channel.
 * Each running socket server keeps a write queue of read-after-write records. WriteItem puts
 * records into those queues, and the periodic UpdateItem drains them into the items' current
 * values. The server list is used only under its SyncRoot lock and each queue under its own lock.
 * StopDriver closes the listener and waits for its stopped signal, and the driver settings persist
 * through legacy XML read and write methods.
 */
using System;
using System.Xml;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolServer
{
	public class TelecontrolServerDriver : IClientUpdatesDriver
	{
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => null;
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs the synchronous UpdateItem on the calling thread and returns an already completed
		/// task.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public string DefaultName => "telecontrolServerDriver";
		/// <summary>
		/// Both serialization members route through the legacy XML adapter, which calls LoadFromXML
		/// or SaveToXML.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		public TelecontrolServerDriver()
		{
			m_DriverParameters	= new TelecontrolServerDriverParameters ();
			m_Listener = new TelecontrolListener();
		}

		/// <summary>
		/// Takes no per-item action; itemToUpdate is not read. For each running server, it first
		/// seeds uninitialized servers from refresh values, then applies queued writes whose
		/// WaitForRead flag is set.
		/// </summary>
		public void UpdateItem(UpdaterItem itemToUpdate)
		{
			lock (m_Listener.RunningServers.SyncRoot)
			{
				for(int i = 0; i < m_Listener.RunningServers.Count; i++)
				{
					if((m_Listener.RunningServers[i] as TelecontrolSocketServer).GetInitialized() == false)
					{
						for(int j = 0; j < m_RegisteredItems.Count; j++)
						{
							RuntimeValueAttributes rva;
							// Copies each registered item's raw refresh value into its current
							// value as good and timestamped now, so a newly started server begins
							// from the last refreshed state.
							object val = m_RegisteredItems[j].CommVariable.GetValue(ValueSelection.VsRefresh, out rva, ValueTransformation.vtRaw);
							m_RegisteredItems[j].CommVariable.SetValue(ValueSelection.VsCurrent, val, RuntimeValueAttributes.NowAndGood, ValueTransformation.vtRaw);
						}
						(m_Listener.RunningServers[i] as TelecontrolSocketServer).SetInitialized(true);
					}
					if((m_Listener.RunningServers[i] as TelecontrolSocketServer).WriteQueue != null)
					{
						List<ReadAfterWriteStorage> queue = (m_Listener.RunningServers[i] as TelecontrolSocketServer).WriteQueue;
						lock (queue)
						{
							while(queue.Count > 0)
							{
								ReadAfterWriteStorage rd = queue[0];
								// The queue is drained in order and stops at the first record not
								// yet flagged. For example, with [A ready, B not ready, C ready],
								// only A is applied and removed, and C waits behind B.
								if(!rd.WaitForRead)
									break;
								// Written values are applied with the scaled transformation,
								// whereas the initial seeding above uses raw values.
								rd.CurrentItem.CommVariable.SetValue(ValueSelection.VsCurrent, rd.WrittenValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.vtScaled);
								queue.RemoveAt(0);
							}
						}
					}
				}
			}
			// Each call sleeps 10 ms after all locks are released.
			Thread.Sleep(10);
		}
		private void SendRandom(UpdaterItem itemToWrite)
		{
			TelecontrolServerHWAddress addr = itemToWrite.CommVariable.CommunicationParameters as TelecontrolServerHWAddress;
			Random rand = new Random();
			if(TelegramBase.IsSupportedMonitorType(addr.TelegramType))
			{
				itemToWrite.CommVariable.SetDoubleValue(ValueSelection.VsRefresh, rand.NextDouble(), RuntimeValueAttributes.NowAndGood, ValueTransformation.vtScaled);
				lock (m_Listener.RunningServers.SyncRoot)
				{
					for(int i = 0; i < m_Listener.RunningServers.Count; i++)
					{
						if((m_Listener.RunningServers[i] as TelecontrolSocketServer).WriteQueue != null)
						{
							List<ReadAfterWriteStorage> queue = (m_Listener.RunningServers[i] as TelecontrolSocketServer).WriteQueue;
							lock (queue)
							{
								for (int j = 0; j < queue.Count; j++)
								{
									if((queue[j] as ReadAfterWriteStorage).CurrentItem == itemToWrite)
										return;
								}
								(m_Listener.RunningServers[i] as TelecontrolSocketServer).WriteQueue.Add(new ReadAfterWriteStorage(itemToWrite));
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// For supported monitor telegram types, WriteItem adds a read-after-write record to every
		/// server that has a queue. It returns false as soon as one of those queues already holds a
		/// record for this item, and it returns true in all other cases, including unsupported
		/// types. With servers S1 and S2 where only S2 already holds the item, S1 receives a new
		/// record before the method returns false.
		/// </summary>
		public bool WriteItem(UpdaterItem itemToWrite)
		{
			TelecontrolServerHWAddress addr = itemToWrite.CommVariable.CommunicationParameters as TelecontrolServerHWAddress;

			if(TelegramBase.IsSupportedMonitorType(addr.TelegramType))
			{
				lock (m_Listener.RunningServers.SyncRoot)
				{
					for(int i = 0; i < m_Listener.RunningServers.Count; i++)
					{
						if((m_Listener.RunningServers[i] as TelecontrolSocketServer).WriteQueue != null)
						{
							List<ReadAfterWriteStorage> queue = (m_Listener.RunningServers[i] as TelecontrolSocketServer).WriteQueue;
							lock (queue)
							{
								for (int j = 0; j < queue.Count; j++)
								{
									if((queue[j] as ReadAfterWriteStorage).CurrentItem == itemToWrite)
										return false;
								}
								(m_Listener.RunningServers[i] as TelecontrolSocketServer).WriteQueue.Add(new ReadAfterWriteStorage(itemToWrite));
							}
						}
					}
				}
			}
			return true;
		}

		public void InitDriver(IDriverInitializationData init_data)
		{
		}
		public Guid DriverGuid
		{
			get
			{
				return DriverGUID;
			}
		}

		static public readonly Guid DriverGUID = new Guid("2cfd50f9-dc1e-4c4b-bac6-c6a9a23f548d");

		/// <summary>
		/// Reports no related items for any relation.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			return null;
		}

		public bool SupportsChannel(Guid channel_type_guid)
		{
			// Only the one fixed channel type GUID is accepted.
			return channel_type_guid == new Guid("a03eea23-7859-44d4-9ee1-3765cc91aee8");
		}

		/// <summary>
		/// Items and parameters go to the listener before StartListening, and m_ClientChannel must
		/// already be set through AssociatedChannel.
		/// </summary>
		public void RegisterData(UpdaterItemsList itemsList)
		{
			m_RegisteredItems = itemsList;
			m_Listener.RegisteredItems = itemsList;
			m_Listener.DriverParameters = m_DriverParameters;
			m_Listener.StartListening(m_ClientChannel);
		}
		public void StopDriver()
		{			
			m_Listener.Close ();
			// Blocks the caller until the listener signals that it has fully stopped.
			m_Listener.ListenerStoppedEvent.WaitOne();
		}

		public event CommunicationErrorDelegate OnCommunicationError;

		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
				variable.CommunicationParameters = new TelecontrolServerHWAddress();
		}
		public IDataUpdateChannel AssociatedChannel
		{
			get
			{
				return m_ClientChannel;
			}
			set
			{
				// Rejects any channel that is not an IClientDataUpdateChannel. An accepted channel
				// is then read as a TcpClientUpdateChannel to fill in defaults.
				if (!(value is IClientDataUpdateChannel ))
					throw new ArgumentException ("Telecontrol driver: Channel must implement IClientDataUpdateChannel");
				m_ClientChannel = value as IClientDataUpdateChannel;

				TcpClientOpenParameters prm = (m_ClientChannel as TcpClientUpdateChannel).OpenParameters as TcpClientOpenParameters;
				if (prm.Host == String.Empty && prm.Port == 0)
				{
					prm.Host = "0.0.0.0";
					prm.Port = 2404;
				}
				// The development endpoint gets the same default independently of the runtime
				// endpoint.
				if (prm.DevelopmentHost == String.Empty && prm.DevelopmentPort == 0)
				{
					prm.DevelopmentHost = "0.0.0.0";
					prm.DevelopmentPort = 2404;
				}
			}
		}

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;//none
		}

		public string DriverDescription
		{
			get
			{
				return "Telecontrol server - IEC 60870-5-104";
			}
		}

		public IDriverParameters DriverParameters
		{
			set
			{
				// A parameters object of any other type is stored as null; SaveToXML later
				// replaces it with defaults.
				m_DriverParameters = value as TelecontrolServerDriverParameters;
			}
			get
			{
				return m_DriverParameters;
			}
		}

		public void LoadFromXML(XmlReader reader)
		{
			// Starts from fresh defaults so that parameters absent from the XML do not keep
			// earlier values.
			m_DriverParameters	= new TelecontrolServerDriverParameters ();
			// Passes each non-empty element to the parameter object and stops at the closing
			// DriverParams element; empty elements are skipped.
			while (Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == XmlNodeType.Element)
					if (!reader.IsEmptyElement)
						m_DriverParameters.ReadParameter(reader.LocalName, reader);

				if (reader.LocalName == "DriverParams" && reader.NodeType==XmlNodeType.EndElement)
					return;
			}
		}
		public void SaveToXML(XmlWriter writer)
		{
			if (m_DriverParameters == null)
				m_DriverParameters = new TelecontrolServerDriverParameters ();

			m_DriverParameters.WriteParameters (writer);
		}
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			// Each variable gets a new address object filled from its own XML, so no state is
			// shared between variables.
			TelecontrolServerHWAddress addr = new TelecontrolServerHWAddress();
			addr.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = addr;
		}
		private TelecontrolServerDriverParameters m_DriverParameters;

		private IClientDataUpdateChannel m_ClientChannel;
		private UpdaterItemsList m_RegisteredItems;
		private TelecontrolListener m_Listener;
	}

	public enum TelecontrolTask
	{
		DataAcquisition,
		ProcessComand,
		CommInit,
		TestFrame,
		Idle,
	}

	public enum States 
	{
		SendSelect, 
		AwaitSelectResponse, 
		AwaitSelectRequest, 
		AwaitValueResponse,
		SendRequest, 
		AwaitResponse, 
		AwaitRequest, 
		SendResponse,
		TaskInit
	}

	/// <summary>
	/// As flags, Send | Receive combine to 3, meaning both directions.
	/// </summary>
	[FlagsAttribute]
	public enum ChannelAction
	{
		NoAction = 0,
		Send = 1,
		Receive = 2
	}
	
	public enum TelegramReceivedState 
	{
		HeaderInProgress,
		BodyInProgress,
	}

}
