/*
 * Reads and writes Modbus values one variable at a time over whichever of the two supported
 * channels is associated. Setting the channel or the parameters discards the communication
 * process, and the next UpdateItem or WriteItem rebuilds it through InitDriver, which also picks
 * TCP or serial telegram parsing. Each call loads the variable's address into the shared parsing
 * object, sends its request bytes, then checks and decodes the reply. A failed reply raises
 * OnCommunicationError, and the driver pauses between telegrams. Register values are packed and
 * unpacked by AnalogType, and LoadFromXML and SaveToXML keep the driver parameters as millisecond
 * numbers.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
	/// <summary>
	/// Modbus driver over the TCP client channel (MBAP framing) or the serial channel (RTU framing):
	/// one request a variable, built by the telegram parsing classes, sent by CommunicationProcess
	/// and decoded by the telegram convert classes. Written from its callers (ModbusHWAddress,
	/// the AlvoTix HW editors 190/200), which reach it through IClientUpdatesDriver.
	/// </summary>
	public class ModbusUpdateDriver : IClientUpdatesDriver
	{
		public static readonly Guid DriverGUID = new Guid("5B0C3E9E-6A51-4F7B-9C2D-0D7E2A86B3C1");
		/// <summary>
		/// These two channel type ids decide both SupportsChannel and, through IsTcp, which framing
		/// is used.
		/// </summary>
		private static readonly Guid TcpChannelGUID = new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8");
		private static readonly Guid SerialChannelGUID = new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");

		private ModbusDriverParameters m_DriverParameters = new ModbusDriverParameters();
		private IClientDataUpdateChannel m_ClientChannel;
		private CommunicationProcess m_Process;
		private ITelegramParsing m_Parsing;
		private UpdaterItemsList m_RegisteredItems;

		public event CommunicationErrorDelegate OnCommunicationError;

		public Guid DriverGuid { get { return DriverGUID; } }
		public string DriverDescription { get { return "Modbus TCP / RTU"; } }
		public string DefaultName => "modbusUpdateDriver";
		public Guid TypeId => DriverGUID;

		public bool SupportsChannel(Guid channel_type_guid)
		{
			return channel_type_guid == TcpChannelGUID || channel_type_guid == SerialChannelGUID;
		}

		public IDataUpdateChannel AssociatedChannel
		{
			get { return m_ClientChannel; }
			// The as-casts leave null when given an object of another type. Clearing m_Process
			// forces InitDriver on the next read or write, so the new settings are used.
			set { m_ClientChannel = value as IClientDataUpdateChannel; m_Process = null; }
		}

		public IDriverParameters DriverParameters
		{
			get { return m_DriverParameters; }
			set { m_DriverParameters = value as ModbusDriverParameters; m_Process = null; }
		}

		public IDriverParameters CreateDriverParameters() => new ModbusDriverParameters();

		/// <summary>
		/// Requires an associated channel; with none, this throws.
		/// </summary>
		private bool IsTcp { get { return m_ClientChannel.ChannelGuid == TcpChannelGUID; } }

		public void InitDriver(IDriverInitializationData init_data)
		{
			m_Process = new CommunicationProcess(m_ClientChannel, m_DriverParameters);
			m_Parsing = IsTcp ? (ITelegramParsing)new ModbusTcpTelegramParsing() : new ModbusSerialTelegramParsing();
			// Connect runs here, so InitDriver opens the connection as well as building the
			// objects.
			m_Process.Connect();
		}

		public void StopDriver()
		{
			if (m_Process != null)
				m_Process.Disconnect();
		}

		public void RegisterData(UpdaterItemsList items_list) { m_RegisteredItems = items_list; }

		/// <summary>
		/// Every item stands alone: the only related item is the item itself.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation) { return new UpdaterItem[] { item }; }

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params) { out_params = null; }

		public void CreateCommunicationParameters(CommunicationVariable variable) { variable.CommunicationParameters = new ModbusHWAddress(); }

		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			ModbusHWAddress address = new ModbusHWAddress();
			address.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = address;
		}

		public void UpdateItem(UpdaterItem item_to_update)
		{
			if (m_Process == null)
				InitDriver(null);
			ModbusHWAddress address = (ModbusHWAddress)item_to_update.CommVariable.CommunicationParameters;
			m_Parsing.ModbusHW = address;
			m_Parsing.ReadRequestToBytes();
			// m_Parsing still holds the request just built, and Convert later checks the reply
			// against it.
			byte[] reply = m_Process.UpdateItem(item_to_update, m_Parsing.DataToSend, m_Parsing.DataLength);
			ITelegramConvert convert = Convert(reply);
			if (convert == null)
			{
				OnCommunicationError?.Invoke(this, item_to_update);
				// A failed read returns before Pause, so no pause follows it.
				return;
			}
			int[] data = convert.DataReceived;
			// Function codes ordered below ReadHoldingRegisters are bit reads and set a bool from
			// the first received value. The rest are register reads, decoded by AnalogType.
			if (address.ReadFunctionCode < FunctionCode.ReadHoldingRegisters)
				item_to_update.CommVariable.SetBoolValue(ValueSelection.Input, data[0] != 0, RuntimeValueAttributes.NowAndGood, ValueTransformation.Direct);
			else
				item_to_update.CommVariable.SetDoubleValue(ValueSelection.Input, RegistersToValue(address, data), RuntimeValueAttributes.NowAndGood, ValueTransformation.Direct);
			Pause();
		}

		public bool WriteItem(UpdaterItem item_to_write)
		{
			if (m_Process == null)
				InitDriver(null);
			ModbusHWAddress address = (ModbusHWAddress)item_to_write.CommVariable.CommunicationParameters;
			RuntimeValueAttributes attributes;
			ValueToWriteHolder holder = m_Parsing.ValueToWrite;
			if (address.WriteFunctionCode == FunctionCode.WriteSingleCoil || address.WriteFunctionCode == FunctionCode.WriteMultipleCoils)
			{
				bool on = item_to_write.CommVariable.GetBool(ValueSelection.Output, out attributes, ValueTransformation.Reverse);
				// A single coil is written as FF00/0000, a multiple-coil write as one bit.
				holder.Buffer[0] = (byte)(on ? (address.WriteFunctionCode == FunctionCode.WriteSingleCoil ? 0xFF : 1) : 0);
				holder.Buffer[1] = 0;
				holder.DataSize = address.WriteFunctionCode == FunctionCode.WriteSingleCoil ? 2 : 1;
			}
			else
			{
				double value = item_to_write.CommVariable.GetDouble(ValueSelection.Output, out attributes, ValueTransformation.Reverse);
				holder.DataSize = ValueToRegisters(address, value, holder.Buffer);
			}
			// The value already sits in ValueToWrite, the parsing object's own holder, so the
			// request built next carries it.
			m_Parsing.ModbusHW = address;
			m_Parsing.WriteRequestToBytes();
			byte[] reply = m_Process.WriteItem(item_to_write, m_Parsing.DataToSend, m_Parsing.DataLength);
			// Success means only that the reply passed the checks; nothing is read from it.
			bool ok = Convert(reply) != null;
			if (!ok)
				OnCommunicationError?.Invoke(this, item_to_write);
			Pause();
			return ok;
		}

		/// <summary>Checks the reply against the request and decodes it; null on a bad or exception reply.</summary>
		private ITelegramConvert Convert(byte[] reply)
		{
			m_Parsing.CheckTelegramReceived(reply);
			if (m_Parsing.Error)
				return null;
			// A new convert object is made for each reply, using the same framing as the parsing
			// object.
			ITelegramConvert convert = IsTcp ? (ITelegramConvert)new ModbusTcpTelegramConvert() : new ModbusSerialTelegramConvert();
			convert.ParseResponse(reply);
			return convert.Error ? null : convert;
		}

		private void Pause()
		{
			if (m_DriverParameters.PauseBetweenTelegrams > TimeSpan.Zero)
				System.Threading.Thread.Sleep(m_DriverParameters.PauseBetweenTelegrams);
		}

		/// <summary>
		/// Registers of one value, high word first unless the type rotates the words (Word32,
		/// Float32_Rotate).
		/// </summary>
		private static double RegistersToValue(ModbusHWAddress address, int[] regs)
		{
			switch (address.AnalogType)
			{
				case AnalogType.Word32:
				case AnalogType.Word32_NoRotate:
					// Word32 reads the low word first, so registers 0x5678, 0x1234 give
					// 0x12345678; Word32_NoRotate reads them the other way round. With
					// SignedNumber, the 32 bits are taken as an int, so 0xFFFFFFFF gives -1.
					uint u = address.AnalogType == AnalogType.Word32 ? (uint)(regs[1] << 16 | regs[0]) : (uint)(regs[0] << 16 | regs[1]);
					return address.SignedNumber ? (double)(int)u : u;
				case AnalogType.Float32:
				case AnalogType.Float32_Rotate:
					// Float32 takes the high word first and Float32_Rotate the low word first.
					// Under Float32, registers 0x3F80, 0x0000 form the bits 0x3F800000, which is
					// 1.0.
					int bits = address.AnalogType == AnalogType.Float32_Rotate ? regs[1] << 16 | regs[0] : regs[0] << 16 | regs[1];
					return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
				case AnalogType.Int48:
					long l = (long)regs[0] << 32 | (long)regs[1] << 16 | (long)regs[2];
					// Three registers, high first, form 48 bits. Shifting left by 16 and
					// arithmetically back spreads bit 47, so 0xFFFF, 0xFFFF, 0xFFFE gives -2 when
					// signed.
					return address.SignedNumber ? (double)(l << 16 >> 16) : l;
				default:
					// Every other type is one register, read as a short when signed: 0xFFFF gives
					// -1 signed and 65535 otherwise.
					return address.SignedNumber ? (double)(short)regs[0] : regs[0];
			}
		}

		/// <summary>The reverse of RegistersToValue: big-endian register bytes; returns the byte count.</summary>
		private static int ValueToRegisters(ModbusHWAddress address, double value, byte[] buffer)
		{
			int[] regs;
			switch (address.AnalogType)
			{
				case AnalogType.Word32:
				case AnalogType.Word32_NoRotate:
					// The (long) cast drops the fraction, and unchecked wraps negatives, so -1
					// becomes 0xFFFFFFFF. Under Word32, 0x12345678 becomes registers 0x5678,
					// 0x1234.
					uint u = unchecked((uint)(long)value);
					regs = address.AnalogType == AnalogType.Word32 ? new[] { (int)(u & 0xFFFF), (int)(u >> 16) } : new[] { (int)(u >> 16), (int)(u & 0xFFFF) };
					break;
				case AnalogType.Float32:
				case AnalogType.Float32_Rotate:
					int bits = BitConverter.ToInt32(BitConverter.GetBytes((float)value), 0);
					// 1.0f has the bits 0x3F800000, written as 0x3F80, 0x0000 for Float32 and in
					// swapped order for Float32_Rotate.
					regs = address.AnalogType == AnalogType.Float32_Rotate ? new[] { bits & 0xFFFF, (bits >> 16) & 0xFFFF } : new[] { (bits >> 16) & 0xFFFF, bits & 0xFFFF };
					break;
				case AnalogType.Int48:
					long l = (long)value;
					// Only the low 48 bits are kept, so -2 becomes 0xFFFF, 0xFFFF, 0xFFFE.
					regs = new[] { (int)(l >> 32) & 0xFFFF, (int)(l >> 16) & 0xFFFF, (int)l & 0xFFFF };
					break;
				default:
					// One register holds the low 16 bits: 70000 (0x11170) is written as 0x1170,
					// and -1 as 0xFFFF.
					regs = new[] { (int)(long)value & 0xFFFF };
					break;
			}
			for (int i = 0; i < regs.Length; i++)
				CommonMethodsParsing.ConvertIntTo2Bytes(regs[i], buffer, 2 * i);
			// Two bytes per register, so Int48 returns 6 and the single-register types return 2.
			return 2 * regs.Length;
		}

		public void LoadFromXML(XmlReader reader)
		{
			// Starts from default parameters, so any element that is missing, empty or unknown
			// keeps its default. The loop ends at the closing DriverParams element.
			m_DriverParameters = new ModbusDriverParameters();
			while (Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					switch (reader.LocalName)
					{
						case "MaxTelegramDuration": m_DriverParameters.MaxTelegramDuration = TimeSpan.FromMilliseconds(XmlConvert.ToDouble(reader.ReadString())); break;
						case "PauseBetweenTelegrams": m_DriverParameters.PauseBetweenTelegrams = TimeSpan.FromMilliseconds(XmlConvert.ToDouble(reader.ReadString())); break;
						case "CheckResponseAddress": m_DriverParameters.CheckResponseAddress = XmlConvert.ToBoolean(reader.ReadString()); break;
					}
				}
				if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
					break;
			}
			// The next read or write rebuilds the communication process with the loaded values.
			m_Process = null;
		}

		public void SaveToXML(XmlWriter writer)
		{
			// Durations are written as millisecond numbers, the form LoadFromXML reads back.
			writer.WriteElementString("MaxTelegramDuration", XmlConvert.ToString(m_DriverParameters.MaxTelegramDuration.TotalMilliseconds));
			writer.WriteElementString("PauseBetweenTelegrams", XmlConvert.ToString(m_DriverParameters.PauseBetweenTelegrams.TotalMilliseconds));
			writer.WriteElementString("CheckResponseAddress", XmlConvert.ToString(m_DriverParameters.CheckResponseAddress));
		}

		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);

		/// <summary>
		/// SupportsAsync is false; the async members run the synchronous calls and return
		/// already-finished tasks.
		/// </summary>
		public bool SupportsAsync => false;
		public System.Threading.Tasks.Task<bool> WriteItemAsync(UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public System.Threading.Tasks.Task UpdateItemAsync(UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public void CancelAllAsyncOperations() { }
	}
}
