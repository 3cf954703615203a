/*
 * Connects SCADA communication variables to an OPC DA server through an OPCUpdateChannel. On first
 * use it opens the channel and builds one server group holding each registered item whose
 * parameters are an OPCItemAddress, mapping numeric client handles back to items. Changed values
 * arrive through the group's DataChanged callback, which converts OPC quality and timestamps and
 * stores them as each item's real-time value; writes look up the server handle by item name and
 * send a single value. RegisterData and the AssociatedChannel setter must run before any update or
 * write, since the connection path reads both fields. Schedule values can travel as a fixed
 * 1588-byte weekly byte layout, parsed and built by the conversion helpers at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using OPCDA.NET;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.OPCUpdateChannel;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.OPCDA
{
	public class OPCDAUpdateDriver: IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs the blocking UpdateItem on the caller's thread and returns an already completed
		/// task, matching SupportsAsync being false.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new OpcDriverParameters();
		public string DefaultName => "oPCDAUpdateDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		/// <summary>
		/// Same identifier that DriverGuid returns, so both interfaces see one type id.
		/// </summary>
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		public static readonly Guid DriverGUID = new Guid( "CAE00480-122A-4a42-AEE2-D6F0DE5A29F4" );

		#region RcTPG decoding stuff

		// makes little sense, but this is how the RcTPG optimized encoding format works ...
		private const int RCTPG_DAY_OFFSET = 2*4*28;
		/// <summary>
		/// Eight 28-byte transition slots fill each 224-byte day block; in a slot, bytes 0 to 2 are
		/// hour, minute and second, byte 4 the state and byte 8 the event flag, as
		/// ParseRCTPGStructure and FillRCStructure read and write them.
		/// </summary>
		private const int RCTPG_TRANSITION_OFFSET = 28;

		/// <summary>
		/// One schedule transition inside a day, collected by CreateTPGWeek and written by
		/// FillRCStructure.
		/// </summary>
		private class RCTPGDayTransition: System.IComparable
		{
			public long hour;
			public long minute;
			public long second;
			public uint function;

			/// <summary>
			/// Orders transitions by seconds since midnight, so 07:30:15 compares as 27015; the
			/// cast throws if obj is not a transition.
			/// </summary>
			public int CompareTo(object obj)
			{
				RCTPGDayTransition other = (RCTPGDayTransition)obj;
				return (this.hour*60*60L+this.minute*60L+this.second).CompareTo( other.hour*60*60L+other.minute*60L+other.second );
			}
		}

		private class RCTPGDay
		{
			public ArrayList transitions = new ArrayList(); // of RCTPGDayTransition
		}

		/// <summary>
		/// Seven day buckets indexed 0 to 6, the range ValidateDayIndex clamps to.
		/// </summary>
		private class RCTPGWeek
		{
			public RCTPGWeek()
			{
				days = new RCTPGDay[7];
				for(int i=0; i<7; i++)
					days[i] = new RCTPGDay();
			}

			public RCTPGDay[] days;
		}
		#endregion

		/// <summary>
		/// Every connect, write and stop call goes through this channel, so it must be set through
		/// AssociatedChannel first.
		/// </summary>
		private OPCUpdateChannel m_opc_channel;
		private UpdaterItemsList m_registered_items;
		private OpcGroup m_group;
		/// <summary>
		/// Maps the integer client handle given to each OPC item to its UpdaterItem; DataChanged
		/// uses it to route incoming values.
		/// </summary>
		private Hashtable m_opc_client_handles;
		/// <summary>
		/// Maps an OPC item ID string to the OPCItemResult from AddItems; WriteItem reads the
		/// server handle and canonical type from it.
		/// </summary>
		private Hashtable m_opc_item_server_handle;
		private OpcDriverParameters m_DriverParameters;

		public OPCDAUpdateDriver()
		{
			m_DriverParameters = new OpcDriverParameters();
			this.m_group = null;
		}

		/// <summary>
		/// Builds the server group; called only by ConnectIfNotConnected right after the channel
		/// opens, and needs m_registered_items to be set.
		/// </summary>
		private void SubscribeData()
		{
			if ( m_group != null )
			{
				// An older group is only deactivated here before the field is overwritten by the
				// new one.
				m_group.Active = false;
			}

			// The random suffix gives each subscription a distinct group name on the server.
			m_group = m_opc_channel.Server.AddGroup( "JalmeDor-" + Guid.NewGuid().ToString(), false, 200, 1 );

			this.m_opc_client_handles = new Hashtable();
			this.m_opc_item_server_handle = new Hashtable();

			// Sized for every registered item, but only items with an OPCItemAddress fill it.
			// Trailing entries stay null when some items have other parameters, until the array
			// is trimmed to the filled entries before the items are added.
			OPCItemDef[] opc_items = new OPCItemDef[this.m_registered_items.Count];

			// Client handles start at 1000 and rise by one per OPC item, so the third OPC item
			// gets 1002 even if non-OPC items sit between.
			int opcClientHandleCounter = 1000;
			int opc_items_count = 0;

			for(int i=0; i < this.m_registered_items.Count; i++)
			{
				UpdaterItem item = this.m_registered_items[i];
				OPCItemAddress opc_address = item.CommVariable.CommunicationParameters as OPCItemAddress;
				if ( opc_address != null )
				{
					opc_items[opc_items_count]  = new OPCItemDef( opc_address.ItemName, true, opcClientHandleCounter, typeof( void ) );
					opc_items[opc_items_count].AccessPath = opc_address.AccessPath;

					this.m_opc_client_handles.Add( opcClientHandleCounter, item );

					opc_items_count++;
					opcClientHandleCounter++;
				}
			}
			OPCItemResult[] results;
			// Drops the unused trailing null slots so AddItems receives exactly the filled
			// definitions, and results lines up index by index with opc_items.
			Array.Resize( ref opc_items, opc_items_count );
			m_group.AddItems( opc_items, out results );

			int j;
			for (j=0; j<opc_items.Length; j++ )
			{
				// When two items share an item ID, only the first result is kept, so writes to
				// that ID use the first item's server handle.
				if ( !m_opc_item_server_handle.Contains( opc_items[j].ItemID ) )
				{
					m_opc_item_server_handle.Add( opc_items[j].ItemID, results[j] );
				}
			}

			if ( m_DriverParameters == null )
			{
				m_DriverParameters = new OpcDriverParameters();
			}
			// The handler is attached before the group is activated and the callback advised, so
			// the first notifications already find it.
			m_group.DataChanged += new DataChangeEventHandler( m_group_DataChanged );

			m_group.Active = true;
			m_group.AdviseIOPCDataCallback();
		}

		/// <summary>
		/// Marks every registered item's real-time value with CommunicationError quality and raises
		/// OnCommunicationError once per item.
		/// </summary>
		private void SetCommErrors()
		{
			for( int i = 0; i < this.m_registered_items.Count; i++ )
			{
				UpdaterItem item = this.m_registered_items[i];

				RuntimeValueAttributes value_data = item.CommVariable.GetValueData( ValueSelection.RealTimeValue );
				value_data.Quality = ValueQuality.CommunicationError;

				item.CommVariable.SetValueData( ValueSelection.RealTimeValue, value_data );

				OnCommunicationError( this, item );
			}
		}

		/// <summary>
		/// Single-item form of SetCommErrors, used when a bad-quality update must be reported as a
		/// communication error.
		/// </summary>
		private void SetCommError( UpdaterItem item )
		{
			RuntimeValueAttributes value_data = item.CommVariable.GetValueData( ValueSelection.RealTimeValue );
			value_data.Quality = ValueQuality.CommunicationError;

			item.CommVariable.SetValueData( ValueSelection.RealTimeValue, value_data );

			OnCommunicationError( this, item );
		}

		/// <summary>
		/// Returns true when the channel is open; it subscribes only at the moment it opens the
		/// channel, so an already open channel is not resubscribed.
		/// </summary>
		private bool ConnectIfNotConnected()
		{
			if ( !m_opc_channel.Opened )
			{
				m_opc_channel.Open();

				// sleep for a while to allow the OPC server to boot and come up. Some OPC servers, like Wonderware, boot across the net, and take that long to start responding
				int retries = 0;
				// With retries starting at zero the shorter one-second wait is taken, after which
				// every item is flagged and the caller gets false.
				if (!m_opc_channel.Opened)
				{
					if (retries++ > 5)
						System.Threading.Thread.Sleep(10000); // wait 10 seconds if it fails
					else
						System.Threading.Thread.Sleep(1000); // wait for 1 second if it fails

					this.SetCommErrors();
					return false;
				}
				this.SubscribeData();
			}
			return true;
		}

		#region IClientUpdatesDriver Members
		/// <summary>
		/// Values are not polled here; they arrive through m_group_DataChanged, so this only
		/// ensures a connection and then blocks 200 ms.
		/// </summary>
		public void UpdateItem( UpdaterItem item_to_update )
		{
			if ( ConnectIfNotConnected() )
			{
				System.Threading.Thread.Sleep( 200 );
			}
		}

		/// <summary>
		/// Returns true only when the channel is connected, the item has an OPCItemAddress known to
		/// the subscription, and the server reports no error for the write.
		/// </summary>
		public bool WriteItem( UpdaterItem item_to_write )
		{
			if ( ConnectIfNotConnected() )
			{
				OPCItemAddress opc_address = item_to_write.CommVariable.CommunicationParameters as OPCItemAddress;
				if ( opc_address != null )
				{
					// Looked up by item name, so an item added after the subscription was built is
					// not found and the write returns false.
					OPCItemResult item_result = m_opc_item_server_handle[opc_address.ItemName] as OPCItemResult;
					if ( item_result != null )
					{
						RuntimeValueAttributes quality;
						object val = item_to_write.CommVariable.GetValue( ValueSelection.Normal, out quality, ValueTransformation.Raw );
						object converted_val;
						if ( this.m_DriverParameters.ConvertValuesToNativeTypesOnWrite )
						{
							// Converts the raw value to the server's canonical type from AddItems
							// when that option is on.
							converted_val = OPCTypeConversion.Convert( val.GetType(), val, item_result.CanonicalDataType );
						}
						else
						{
							converted_val = val;
						}

						// need to create a RC TPG from our TPGValue??
						if ( val.GetType() == typeof(TPGValue) )
						{
							bool UseJalmeDorTpgFormat = false;
							try
							{
								UseJalmeDorTpgFormat = this.m_DriverParameters.UseJalmeDorTpgFormat;
							}
							catch
							{
							}
							if ( UseJalmeDorTpgFormat )
							{
								converted_val = this.CreateJalmeDorTPG( (TPGValue)val );
							}
						}

						int[] pErrors;
						// A per-item write error in pErrors makes the method report failure.
						this.m_group.Write( new int[]{item_result.HandleServer}, new object[]{converted_val}, out pErrors );
						// OPC reports errors as negative result codes, so a negative first entry
						// means the write failed.
						if ( pErrors != null && pErrors.Length > 0 && pErrors[0] < 0 )
						{
							return false;
						}

						// generate data transmission event
						try
						{
							m_opc_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription( TransmittedDataDirection.Writing, item_to_write.CommVariable.Name + " " + converted_val.ToString(), null ) );							
						}
						catch
						{
						}
						return true;
					}
				}
			}

			return false;
		}

		public event CommunicationErrorDelegate OnCommunicationError;

		public void InitDriver( IDriverInitializationData init_data )
		{
			if ( m_DriverParameters == null )
			{
				m_DriverParameters = new OpcDriverParameters();
			}
		}

		public Guid DriverGuid
		{
			get
			{
				return DriverGUID;
			}
		}
		/// <summary>
		/// Returns every registered item in list order, ignoring both arguments; the array length
		/// equals the registered item count.
		/// </summary>
		public UpdaterItem[] GetRelatedItems( UpdaterItem item, ItemRelation relation )
		{
			UpdaterItem[] related_items = new UpdaterItem[this.m_registered_items.Count];
			int index = 0;
			for( int i = 0; i < this.m_registered_items.Count; i++ )
			{
				UpdaterItem related_item = this.m_registered_items[i];

				related_items[index] = related_item;
				index++;
			}
			return related_items;
		}

		public void RegisterData( UpdaterItemsList items_list )
		{
			this.m_registered_items = items_list;
		}

		public void SpecialFunction(
			ISpecialFunctionInParameters in_params, 
			out ISpecialFunctionOutParameters out_params )
		{
			out_params = null;
		}

		/// <summary>
		/// Deactivates and removes the group before closing the channel; with the group cleared,
		/// the next connect opens the channel and builds a fresh subscription.
		/// </summary>
		public void StopDriver()
		{
			if ( m_group != null )
			{
				m_group.Active = false;
				m_group.Remove( false );
				m_group = null;
			}
			m_opc_channel.Close();
		}

		public void CreateCommunicationParameters( CommunicationVariable variable )
		{
			variable.CommunicationParameters = new OPCItemAddress();
		}

		public IDataUpdateChannel AssociatedChannel
		{
			set
			{
				m_opc_channel = value as OPCUpdateChannel;
			}
			get
			{
				return m_opc_channel;
			}
		}

		public IDriverParameters DriverParameters
		{
			set
			{
				this.m_DriverParameters = value as OpcDriverParameters;
			}
			get
			{
				return m_DriverParameters;
			}
		}

		public string DriverDescription
		{
			get
			{
				return "OPC DA V2.0-3.0";
			}
		}

		public bool SupportsChannel( Guid channel_type_guid )
		{
			return channel_type_guid == new System.Guid("829F8848-20B9-41aa-B3AD-2EB9E5531E49");
		}

		/// <summary>
		/// Each variable gets a new OPCItemAddress that reads its own settings from the reader.
		/// </summary>
		public void LoadCommunicationParametersFromXML( CommunicationVariable variable, XmlReader comm_params_reader )
		{
			OPCItemAddress address = new OPCItemAddress();

			address.LoadCommunicationParametersFromXML( comm_params_reader );

			variable.CommunicationParameters = address;
		}

		/// <summary>
		/// Starts from fresh parameters, so a flag missing from the XML falls back to the
		/// OpcDriverParameters default; reading stops at the DriverParams end element.
		/// </summary>
		public void LoadFromXML( XmlReader reader )
		{
			this.m_DriverParameters = new OpcDriverParameters();

			while(Auxiliary.ReadAndMoveToContent(reader))
			{
				// Empty elements and unknown names are skipped; a value that fails to parse as a
				// boolean leaves that flag at its default.
				if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch ( reader.LocalName )
					{
						case "UseServerTimeStamp":
							try
							{
								this.m_DriverParameters.UseServerTimestamp = XmlConvert.ToBoolean( reader.ReadString() );
							}
							catch
							{
							}
							break;
						case "UseJalmeDorTpgFormat":
							try
							{
								this.m_DriverParameters.UseJalmeDorTpgFormat = XmlConvert.ToBoolean( reader.ReadString() );
							}
							catch
							{
							}
							break;
						case "SetCommErrorOnBadQuality":
							try
							{
								m_DriverParameters.SetCommErrorOnBadQuality = XmlConvert.ToBoolean( reader.ReadString() );
							}
							catch
							{
							}
							break;
						case "ConvertValuesToNativeTypesOnWrite":
							try
							{
								m_DriverParameters.ConvertValuesToNativeTypesOnWrite = XmlConvert.ToBoolean( reader.ReadString() );
							}
							catch
							{
							}
							break;
					}
				}

				if(reader.LocalName=="DriverParams" && 
					reader.NodeType==XmlNodeType.EndElement )
				{
					return;
				}
			}
		}

		/// <summary>
		/// Writes only flags that are true, which pairs with LoadFromXML treating an absent element
		/// as its default.
		/// </summary>
		public void SaveToXML( XmlWriter writer )
		{
			if ( m_DriverParameters == null )
			{
				m_DriverParameters = new OpcDriverParameters();
			}

			if ( this.m_DriverParameters.UseServerTimestamp )
			{
				writer.WriteElementString( "UseServerTimeStamp", XmlConvert.ToString( this.m_DriverParameters.UseServerTimestamp ) );
			}
			if ( this.m_DriverParameters.UseJalmeDorTpgFormat )
			{
				writer.WriteElementString( "UseJalmeDorTpgFormat", XmlConvert.ToString( this.m_DriverParameters.UseJalmeDorTpgFormat ) );
			}
			if ( this.m_DriverParameters.SetCommErrorOnBadQuality )
			{
				writer.WriteElementString( "SetCommErrorOnBadQuality", XmlConvert.ToString( this.m_DriverParameters.SetCommErrorOnBadQuality ) );
			}
			if ( m_DriverParameters.ConvertValuesToNativeTypesOnWrite )
			{
				writer.WriteElementString( "ConvertValuesToNativeTypesOnWrite", XmlConvert.ToString( m_DriverParameters.ConvertValuesToNativeTypesOnWrite ) );
			}
		}
		#endregion

		/// <summary>
		/// Runs on each OPC data-change notification; handles that map to no UpdaterItem are
		/// skipped.
		/// </summary>
		private void m_group_DataChanged(object sender, DataChangeEventArgs e)
		{
			bool UseServerTimestamp = false;
			// Each flag read is wrapped so a null parameter object leaves the flag false instead
			// of throwing.
			try
			{
				UseServerTimestamp = this.m_DriverParameters.UseServerTimestamp;
			}
			catch
			{
			}

			bool UseJalmeDorTpgFormat = false;
			try
			{
				UseJalmeDorTpgFormat = this.m_DriverParameters.UseJalmeDorTpgFormat;
			}
			catch
			{
			}
			bool SetCommErrorOnBadQuality = false;
			try
			{
				SetCommErrorOnBadQuality = this.m_DriverParameters.SetCommErrorOnBadQuality;
			}
			catch
			{
			}

			// One timestamp is shared by all items in this notification when server timestamps are
			// off.
			DateTime UtcNow = DateTime.UtcNow; // cheaper to call this only once

			for( int i=0; i<e.sts.Length; i++ )
			{
				OPCItemState item_state = e.sts[i];
				ValueQuality quality = ValueQuality.Good;
				// Both 0xC0 bits set means good; for example quality 0xC0 gives Good while 0x40
				// gives Bad.
				if ( (short)(item_state.Quality & 0xC0) == 0xC0 )
				{
					quality = ValueQuality.Good;
				}
				else
				{
					quality = ValueQuality.Bad;
				}
				// Both 0x14 bits set adds the LogicOverriden flag on top of Good or Bad.
				if ( (short)(item_state.Quality & 0x14) == 0x14 )
				{
					quality = quality | ValueQuality.LogicOverriden;
				}
				if ( (short)(item_state.Quality & 0x14) == 0x18 )
				{
					quality = quality & ValueQuality.OutOfServiceLowLimitViolation;
				}
				if ( (short)(item_state.Quality & 0x14) == 0xD8 )
				{
					quality = quality & ValueQuality.SensorFailure;
				}
				UpdaterItem item = this.m_opc_client_handles[item_state.HandleClient] as UpdaterItem;
				if ( item != null )
				{
					// With this option on, a bad value is reported as a communication error and no
					// value is stored for that item.
					if ( SetCommErrorOnBadQuality && (quality & ValueQuality.Bad) == ValueQuality.Bad )
					{
						SetCommError( item );
					}
					else if ( UseJalmeDorTpgFormat && item_state.DataValue is byte[] )
					{
						try
						{
							if ( UseServerTimestamp )
							{
								item.CommVariable.SetValue(
									ValueSelection.RealTimeValue,
									this.CreateTPGValueFromRC( item_state.DataValue ),
									new RuntimeValueAttributes( item_state.TimeStampNet, quality ),
									ValueTransformation.User );
							}
							else
							{
								item.CommVariable.SetValue(
									ValueSelection.RealTimeValue,
									this.CreateTPGValueFromRC( item_state.DataValue ),
									new RuntimeValueAttributes( UtcNow, quality ),
									ValueTransformation.User );
							}
						}
						catch
						{
						}
					}
					else if ( UseServerTimestamp )
					{
						item.CommVariable.SetValue(
							ValueSelection.RealTimeValue,
							item_state.DataValue,
							new RuntimeValueAttributes( item_state.TimeStampNet, quality ),
							ValueTransformation.User );
					}
					else
					{
						item.CommVariable.SetValue(
							ValueSelection.RealTimeValue,
							item_state.DataValue,
							new RuntimeValueAttributes( UtcNow, quality ),
							ValueTransformation.User );
					}

					// generate data transmission event
					try
					{
						m_opc_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription( TransmittedDataDirection.Reading, item.CommVariable.Name + " " + item_state.DataValue.ToString(), null ) );
					}
					catch
					{
					}
				}
			}
		}

		private void Server_ShutdownRequested(object sender, ShutdownRequestEventArgs e)
		{
		}

		#region RC TPG conversion functions

		/// <summary>
		/// Day comes from which 224-byte block the slot sits in, for example index 532 gives day 2,
		/// plus the hour, minute and second bytes; an out-of-range index yields zero.
		/// </summary>
		private static System.TimeSpan ParseTime( byte[] tpg_array, int index )
		{
			System.TimeSpan ts = System.TimeSpan.Zero;
			if ( index >= 0 && index + 3 < tpg_array.Length )
			{
				// get the day number
				int day = index / RCTPG_DAY_OFFSET;
				byte hour = tpg_array[index];
				byte minute = tpg_array[index+1];
				byte second = tpg_array[index+2];
				ts = System.TimeSpan.FromDays( day ) + System.TimeSpan.FromHours( hour ) + System.TimeSpan.FromMinutes( minute ) + System.TimeSpan.FromSeconds( second );
			}
			return ts;
		}

		// the last byte of each transition begin... 0x01 if this is an EVENT otherwise 0x00
		private static bool IsEvent( byte[] tpg_array, int index )
		{
			// True when the flag byte eight past the slot start is 1; a slot too close to the end
			// of the array counts as no event.
			return index >= 0 && index + 8 < tpg_array.Length && tpg_array[index+8] == 1;
		}

		/// <summary>
		/// Scans seven days of eight slots each and turns every flagged slot into an item, so at
		/// most 56 items result.
		/// </summary>
		private static TPGValue ParseRCTPGStructure( byte[] tpg_array )
		{
			List<TPGItem> items = new List<TPGItem>();
			TPGItem i;
			for ( int d = 0; d < 7; d++ )
			{
				for ( int j = 0; j < 8; j++ )
				{
					// Day 2, slot 3 starts at 2*224+3*28 = 532.
					int index = d*RCTPG_DAY_OFFSET+j*RCTPG_TRANSITION_OFFSET;
					if ( IsEvent( tpg_array, index ) )
					{
						byte state = tpg_array[index+4];
						i = new TPGItem();
						i.Start = ParseTime( tpg_array, index );
						i.DoubleValue = (double)(state);
						// The state byte fills every value form; the boolean is its lowest bit, so
						// state 3 gives true and state 2 false.
						i.BoolValue = (state&1) == 1;
						i.Int64Value = (long)state;
						i.StringValue = state.ToString();
						items.Add( i );
					}
				}
			}

			TPGItem[] items_array = new TPGItem[items.Count];
			items.CopyTo( items_array );
			return TPGValue.CreateWellDefined( items_array );
		}

		/// <summary>
		/// Any input that is not a byte array of exactly 1588 bytes yields the minimal well-defined
		/// value instead of being parsed.
		/// </summary>
		private TPGValue CreateTPGValueFromRC( object val_array )
		{
			byte[] converted_array = val_array as byte[];
			if ( converted_array != null && converted_array.Length == 1588  )
			{
				return ParseRCTPGStructure( converted_array );
			}
			else
			{
				return TPGValue.CreateMinimalWellDefined();
			}
		}

		/// <summary>
		/// Buckets each schedule item by the day of its start time and splits the rest of that
		/// start into hour, minute and second.
		/// </summary>
		private RCTPGWeek CreateTPGWeek( TPGValue val )
		{
			RCTPGWeek tpg_week = new RCTPGWeek();

			foreach ( TPGItem tpg_item in val )
			{
				// A start of 1 day 07:30:15 gives day 1 and then hour 7, minute 30, second 15 from
				// the lines below.
				int start_day = ValidateDayIndex( tpg_item.Start.Ticks/TimeSpan.TicksPerDay );
				int end_day = ValidateDayIndex( tpg_item.End.Ticks/TimeSpan.TicksPerDay );

				RCTPGDayTransition transition = new RCTPGDayTransition();
				transition.hour = tpg_item.Start.Ticks%TimeSpan.TicksPerDay/TimeSpan.TicksPerHour;
				transition.minute = tpg_item.Start.Ticks%TimeSpan.TicksPerDay%TimeSpan.TicksPerHour/TimeSpan.TicksPerMinute;
				transition.second = tpg_item.Start.Ticks%TimeSpan.TicksPerDay%TimeSpan.TicksPerHour%TimeSpan.TicksPerMinute/TimeSpan.TicksPerSecond;
				transition.function = (uint)tpg_item.Int64Value;

				tpg_week.days[start_day].transitions.Add( transition );
			}
			return tpg_week;
		}

		/// <summary>
		/// Clamps a day number into 0 to 6, so 9 becomes 6 and -1 becomes 0.
		/// </summary>
		private int ValidateDayIndex( long day )
		{
			if ( day > 6 )
			{
				return 6;
			}
			else if ( day < 0 )
			{
				return 0;
			}
			return (int)day;
		}
		/// <summary>
		/// Writes at most eight transitions per day in the order they were added; extra ones are
		/// left out and untouched bytes stay zero.
		/// </summary>
		private void FillRCStructure( RCTPGWeek tpg_week, byte[] rc_tpg )
		{
			for ( int i = 0; i < 7; i++ )
			{
				RCTPGDay tpg_day = tpg_week.days[i];
				for ( int j = 0; j < 8 && j < tpg_day.transitions.Count; j++ )
				{
					RCTPGDayTransition transition = (RCTPGDayTransition)tpg_day.transitions[j];
					// convert back to a JalmeDor TPG transition
					// start by computing the offsets in the array
					int index = i*RCTPG_DAY_OFFSET+j*RCTPG_TRANSITION_OFFSET;
					rc_tpg[index] = (byte)transition.hour;
					rc_tpg[index+1] = (byte)transition.minute;
					rc_tpg[index+2] = (byte)transition.second;
					// Only the low byte of the function survives, so a value of 258 is stored as
					// 2.
					rc_tpg[index+4] = (byte)transition.function;
					rc_tpg[index+8] = 1; // this is an event
				}
			}
		}

		/// <summary>
		/// Builds a new zero-filled 1588-byte buffer and fills it from the weekly buckets, the same
		/// size CreateTPGValueFromRC requires when reading.
		/// </summary>
		private byte[] CreateJalmeDorTPG( TPGValue val )
		{
			RCTPGWeek tpg_week = CreateTPGWeek( val );
			byte[] rc_tpg = new byte[1588];
			FillRCStructure( tpg_week, rc_tpg );
			return rc_tpg;
		}
		#endregion
	}
}
