/*
 * Drives iNELS modules over a client data channel using four-byte packets, with one INELSHWAddress
 * per variable holding a command byte and a data byte. Each packet is the 16-bit sequence number
 * (high byte first), an opcode and the data byte. WriteItem sends switch commands and waits for an
 * acknowledge, while UpdateItem sends a read request and matches the reply by sequence number.
 * Both share the send and receive buffers and mSequenceId, which InitDriver resets to zero after
 * the channel has been assigned through AssociatedChannel.
 */
using System;
using System.Collections;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.INELS
{
	/// <summary>
	/// Per-variable addressing: Command picks how the variable is handled (2 is read, 0 and 1 are
	/// writes, any other value just echoes its output) and Data is sent as the fourth packet byte.
	/// </summary>
	public class INELSHWAddress : ICommunicationParameters
	{
		public string DefaultName => "iNELSHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		private byte mCommand=0;
		private byte mData=0;

		public Guid DriverGuid{ get { return INELSDriverImplementation.DriverGUID;}}
		public byte Command{ get {return mCommand;} set {mCommand=value;} }
		public byte Data{ get {return mData;} set {mData=value;} }

		public void GetAddressStrings(out string read_address,out string write_address)
		{
			read_address=this.ReadAddressString;
			write_address=this.WriteAddressString;	
		}

		/// <summary>
		/// The address strings are empty because the address lives only in the two bytes.
		/// </summary>
		public string ReadAddressString
		{
			get { return "";}
		}

		public string WriteAddressString
		{
			get {return "";}
		}
		
		/// <summary>
		/// Data is stored under the element name ActionAddress, and
		/// LoadCommunicationParametersFromXML reads it back from that same name.
		/// </summary>
		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			text_writer.WriteElementString("Command",XmlConvert.ToString(mCommand) );
			text_writer.WriteElementString("ActionAddress",XmlConvert.ToString(mData) );
		}

		/// <summary>
		/// Returns def when str is null or is not a valid XML integer.
		/// </summary>
		public static int GetInt(string str, int def) {
			int ret;
			if (str!=null) {
				try {
					ret=XmlConvert.ToInt32(str);
				}
				catch {
					ret=def;
				}
			}
			else {
				ret=def;
			}
			return ret;
		}

		/// <summary>
		/// Both bytes are reset first, so an element that is missing, empty or unparsable leaves 0.
		/// The loop stops at the CommParams end element, so the reader is left inside the parent
		/// document.
		/// </summary>
		public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
		{
			mCommand=0;
			mData=0;
			while(Auxiliary.ReadAndMoveToContent(comm_params_reader)) 
			{
				if(comm_params_reader.NodeType == XmlNodeType.Element  &&  !comm_params_reader.IsEmptyElement)
				{
					switch(comm_params_reader.LocalName) 
					{
						
						case "Command":
							mCommand=(byte) GetInt(comm_params_reader.ReadString(),0);
							break;
						case "ActionAddress":
							mData=(byte) GetInt(comm_params_reader.ReadString(),0);
							break;
					}
				}

				if(comm_params_reader.LocalName=="CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement) { break; }
			}
		}

		/// <summary>
		/// Gives a separate object with the same two bytes, so the clone can be changed without
		/// touching the original.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			INELSHWAddress res= new INELSHWAddress();
			res.Command=mCommand;
			res.Data=mData;
			return res;
		}

		public CommunicationDataTypeDescription GetTypeDescription()
		{
			return new CommunicationDataTypeDescription();
		}
	}
	
 
	/// <summary>
	/// Runs synchronously: the async members call the blocking methods and return tasks that have
	/// already completed.
	/// </summary>
	public class INELSDriverImplementation : IClientUpdatesDriver
	{
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => null;
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public string DefaultName => "iNELSDriverImplementation";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);

		public static readonly Guid DriverGUID=new Guid("05913C2E-23D7-487e-BD1F-6FED2DF2BB3A");

		private IClientDataUpdateChannel m_client_channel;
		private UpdaterItemsList m_registered_items;
		/// <summary>
		/// The send buffer is reused for every packet; only the first four bytes are sent.
		/// </summary>
		private byte[] m_packet_to_send;
		private byte[] m_packet_to_receive;
		/// <summary>
		/// Only the low 16 bits go on the wire. The reply check masks the same way, so a value of
		/// 65536 matches reply sequence 0.
		/// </summary>
		private int mSequenceId;

		public INELSDriverImplementation()
		{
			m_packet_to_send=new byte[128];
			m_packet_to_receive=new byte[2048];
		}

		/// <summary>
		/// Acknowledge packet: opcode 0xff with a zero data byte, using up one sequence number.
		/// </summary>
		private void SendAcknowledge() {
			//Acknowledge

			m_packet_to_send[0]=(byte)((mSequenceId>>8) & 0xff);
			m_packet_to_send[1]=(byte)(mSequenceId & 0xff);
			m_packet_to_send[2]=0xff;
			m_packet_to_send[3]=0;
			m_client_channel.Write(m_packet_to_send,0,4);
			mSequenceId++;
		}

		/// <summary>
		/// Returns false for read variables (Command 2) or when there is no variable. Otherwise
		/// success needs a reply of exactly 4 bytes within 500 ms whose opcode is 0xff.
		/// </summary>
		public bool WriteItem(UpdaterItem item_to_write)
		{
			if(item_to_write.CommVariable!=null) 
			{
				INELSHWAddress a=item_to_write.CommVariable.CommunicationParameters as INELSHWAddress;
				if(a.Command!=2) {
					m_packet_to_send[0]=(byte)((mSequenceId>>8) & 0xff);
					m_packet_to_send[1]=(byte)(mSequenceId & 0xff);
					RuntimeValueAttributes attr;
					switch(a.Command) {
						// Command 0 sends opcode 0x01 only for a nonzero or true output. A zero or
						// false output returns true without sending anything, so it acts as a
						// trigger.
						case 0:		if(item_to_write.CommVariable.UnderlyingType==typeof(Int64)) {
										if(item_to_write.CommVariable.GetInt64(ValueSelection.OutputValue,out attr, ValueTransformation.FullTransformation)!=0) {
											 m_packet_to_send[2]=0x01;
										}
										else {
											return true;
										}
									}
									if(item_to_write.CommVariable.UnderlyingType==typeof(bool)) {
										if(item_to_write.CommVariable.GetBool(ValueSelection.OutputValue,out attr, ValueTransformation.FullTransformation)) {
											 m_packet_to_send[2]=0x01;
										}
										else {
											return true;
										}
									}
									break;
						// Command 1 maps the output to on/off: a nonzero or true value sends 0x02,
						// and zero or false sends 0x03.
						case 1:		if(item_to_write.CommVariable.UnderlyingType==typeof(Int64)) {
										 m_packet_to_send[2]=(item_to_write.CommVariable.GetInt64(ValueSelection.OutputValue,out attr, ValueTransformation.FullTransformation)!=0) ? (byte)0x02: (byte)0x03;
									}
									if(item_to_write.CommVariable.UnderlyingType==typeof(bool)) {
										 m_packet_to_send[2]=(item_to_write.CommVariable.GetBool(ValueSelection.OutputValue,out attr, ValueTransformation.FullTransformation)) ? (byte)0x02: (byte)0x03;
									}
									break;
					}
					m_packet_to_send[3]=a.Data;
					m_client_channel.Write(m_packet_to_send,0,4);
					// The sequence number is increased before the reply is read, so it moves
					// forward even when the acknowledge fails.
					mSequenceId++;
					//Receive
					if(m_client_channel.ReadBlock(m_packet_to_receive,0,1500,TimeSpan.FromMilliseconds(500))==4) 
					{
						//Acknowledge
						if(m_packet_to_receive[2]!=0xff) {
							return false;
						}
					}
					else {
						return false;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// For read variables, sends opcode 0x80 and accepts the first reply whose sequence matches
		/// and whose opcode is not 0xfe. Other variables copy their output value to their input. If
		/// nothing is stored, OnCommunicationError is raised for the item.
		/// </summary>
		public void UpdateItem(UpdaterItem item_to_update)
		{
			bool updated=false;
			if(item_to_update.CommVariable!=null) 
			{
				INELSHWAddress a=item_to_update.CommVariable.CommunicationParameters as INELSHWAddress;
				if(a.Command==2) {
					m_packet_to_send[0]=(byte)((mSequenceId>>8) & 0xff);
					m_packet_to_send[1]=(byte)(mSequenceId & 0xff);
					m_packet_to_send[2]=0x80;
					m_packet_to_send[3]=a.Data;
					// Unread bytes are discarded first, so an old reply cannot be taken for this
					// request.
					m_client_channel.ClearInput();
					m_client_channel.Write(m_packet_to_send,0,4);
					// Up to three reads of 50 ms each, so a read gives up after about 150 ms.
					// Replies with the wrong sequence number are skipped.
					for(int i=3;i>0;i--) {
						//Receive
						int cnt=m_client_channel.ReadBlock(m_packet_to_receive,0,1500,TimeSpan.FromMilliseconds(50));
						if(cnt>0) 
						{
							int seq=(m_packet_to_receive[0]<<8) + m_packet_to_receive[1];
							if(seq==(mSequenceId & 0xffff) && m_packet_to_receive[2]!=0xfe) {
								if(item_to_update.CommVariable.UnderlyingType==typeof(Int64)) {

									updated=true;
									// Unsigned little-endian 16-bit value: byte 3 = 0x90 and byte
									// 4 = 0x01 give 400.
									int val=(m_packet_to_receive[4]<<8) + m_packet_to_receive[3];

									item_to_update.CommVariable.SetInt64Value(ValueSelection.InputValue,val,RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformation);
									break;
								}	
								if(item_to_update.CommVariable.UnderlyingType==typeof(Double)) {
									updated=true;
									int val=(short)((m_packet_to_receive[4]<<8) + m_packet_to_receive[3]);
									// The raw value is scaled at 1/16 per count, so 400 gives
									// 25.0. The raw value is sign-extended from 16 bits, so
									// readings below zero stay negative.
									double e=val*0.0625;
									// Only readings strictly between -70 and 150 are stored. Raw
									// 2400 gives 150.0, so the stored input value is written back
									// with fresh good attributes instead.
									if(e>-70 && e<150)
									{
  										item_to_update.CommVariable.SetDoubleValue(ValueSelection.InputValue,e,RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformation);
									}
									else
									{
										RuntimeValueAttributes tmp;
										object tmpval=item_to_update.CommVariable.GetValue(ValueSelection.InputValue,out tmp, ValueTransformation.NoCalc);
										item_to_update.CommVariable.SetValue(ValueSelection.InputValue,tmpval,RuntimeValueAttributes.NowAndGood, ValueTransformation.NoCalc);
									}
									break;
								}
							}
						}
					
					}
					// Increased once per read request, whether or not a reply matched.
					mSequenceId++;
				}
				else {
					// Variables that are not reads have no device read-back, so their output value
					// and attributes are copied to the input as is.
					RuntimeValueAttributes attr;
					object val=item_to_update.CommVariable.GetValue(ValueSelection.OutputValue,out attr, ValueTransformation.NoCalc);
					item_to_update.CommVariable.SetValue(ValueSelection.InputValue,val,attr, ValueTransformation.NoCalc);
					updated=true;
				}
			}
			if(!updated) {
				if(OnCommunicationError !=null) {
					OnCommunicationError(this,item_to_update);
				}
			}
		}

		public Guid DriverGuid { get { return DriverGUID; }}

		public string DriverDescription 
		{
			get { return @"iNELS UDP Modules"; }
		}

		/// <summary>
		/// Only the channel type with this GUID is accepted.
		/// </summary>
		public bool SupportsChannel(Guid channel_type_guid)
		{
			return channel_type_guid == new Guid("E6A0EFBB-22D8-479e-8779-D7631F86B878");
		}
		
	
		public IDataUpdateChannel AssociatedChannel 
		{ 
			get { 
				return m_client_channel; 
			}
			set { 
				// Null is rejected too, since null is not an IClientDataUpdateChannel.
				if(!(value is IClientDataUpdateChannel)) { throw new ArgumentException("iNELS driver: Channel must implment IClientDataUpdateChannel"); }
				m_client_channel=value as IClientDataUpdateChannel;
			}
		}

		public IDriverParameters DriverParameters 
		{ 
			get { return null; }
			set { } 
		}

		public event CommunicationErrorDelegate OnCommunicationError;

		/// <summary>
		/// The channel must be assigned before this call. A ClientDataUpdateChannelException from
		/// Open is reported through OnCommunicationError with a null item instead of being thrown;
		/// other exceptions propagate.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			mSequenceId=0;
			try 
			{
				m_client_channel.Open();
			}
			catch(ClientDataUpdateChannelException) 
			{
				if(OnCommunicationError !=null) {
					OnCommunicationError(this,null);
				}
			}
		}

		public void StopDriver()
		{
			// Safe to call when no channel was ever assigned.
			if(m_client_channel!=null)
				m_client_channel.Close();
		}


		public void RegisterData(UpdaterItemsList items_list)
		{
			m_registered_items=items_list;
				
		}

		/// <summary>
		/// The result is an empty array, because no items are added to items_to_return.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList items_to_return=new ArrayList();
			ICommunicationParameters ccp=item.CommVariable.CommunicationParameters;
			
			
			UpdaterItem[] res=new UpdaterItem[items_to_return.Count];
			items_to_return.CopyTo(res);
			return res;
		}

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params=null;
		}


		/// <summary>
		/// New variables start with Command 0 and Data 0, so they act as trigger writes until
		/// configured.
		/// </summary>
		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if(variable!=null) {
				variable.CommunicationParameters= new INELSHWAddress();
			}
		}

		/// <summary>
		/// The parameters are loaded into a fresh object, so on an empty element the variable gets
		/// zeros rather than keeping its old values.
		/// </summary>
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable,XmlReader comm_params_reader)
		{
			INELSHWAddress ccp=new INELSHWAddress();
			ccp.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters=ccp;
		}

		/// <summary>
		/// The driver has no settings of its own, so both driver-level XML methods do nothing.
		/// </summary>
		public void LoadFromXML(XmlReader reader)
		{
		}

		public void SaveToXML(XmlWriter writer)
		{
		}		

	}
}
