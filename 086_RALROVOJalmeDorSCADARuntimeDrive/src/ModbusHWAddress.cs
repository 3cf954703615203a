/*
 * Describes one Modbus point: the station, the read and write function codes and start addresses,
 * the read quantity and how analog values are encoded. RealReadQuantity and RealWriteQuantity turn
 * the configured quantity into a count of coils or registers, and the telegram builders put that
 * count on the wire. The address strings show the point in a readable form with one-based
 * addresses. LoadCommunicationParametersFromXML first resets every field to the constructor's
 * values and then overwrites only the elements it finds. Because of this,
 * SaveCommunicationParametersToXML can leave out optional elements whose values are the defaults.
 */
using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
	public class ModbusHWAddress: ICommunicationParameters
	{
		public string DefaultName => "modbusHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		/// <summary>
		/// Registers per value, indexed by the numeric value of AnalogType; for example, a type
		/// whose value is 4 takes 3 registers.
		/// </summary>
		internal static readonly int[] AnalogDataSizes = { 1, 2, 2, 2, 3, 2, 1 }; 

		/// <summary>
		/// A function code is treated as Ingecon only if all bits of this mask are set in it; the
		/// low byte then picks the Ingecon variant.
		/// </summary>
		internal const FunctionCode IngeconFunctionMask = (FunctionCode)0x940000;
		/// <summary>
		/// Byte value that goes on the wire for any code that matches the mask.
		/// </summary>
		internal const FunctionCode IngeconPQFunctionCode = (FunctionCode)0x94;

		private byte m_station_number;
		private int m_read_starting_address;
		private int m_read_quantity_inputs;
		private FunctionCode m_read_function_code;
		private int m_write_starting_address;
		private FunctionCode m_write_function_code;
		private bool m_big_endian;
		private bool m_signed_number;
		private AnalogType m_analog_type;
		private string m_device_box_extension;

		private bool m_RealRW;

		public byte StationNumber
		{
			get { return m_station_number; }
			set { m_station_number = value; }
		}
		public int ReadStartingAddress
		{
			get { return m_read_starting_address; }
			set { m_read_starting_address = value; }
		}
		public int ReadQuantityInputs
		{
			get { return m_read_quantity_inputs; }
			set { m_read_quantity_inputs = value; }
		}
		/// <summary>
		/// Retorna la cantidad de datos reales que se leeran.
		/// </summary>
		public int RealReadQuantity
		{
			get
			{
        if (m_read_function_code < FunctionCode.ReadHoldingRegisters)
        {
          return m_read_quantity_inputs;
        }
        return m_read_quantity_inputs * AnalogDataSizes[(int)m_analog_type];
			}
		}
		/// <summary>
		/// Coil writes always move a single item, whatever the quantity; register writes move one
		/// value's worth of registers.
		/// </summary>
		public int RealWriteQuantity
		{
			get
			{
				if(m_write_function_code == FunctionCode.WriteMultipleCoils || m_write_function_code == FunctionCode.WriteSingleCoil)
				{
					return 1;
				}
        return AnalogDataSizes[(int)m_analog_type];
			}
		}
		public FunctionCode ReadFunctionCode
		{
			get { return m_read_function_code; }
			set { m_read_function_code = value; }
		}
		public int WriteStartingAddress
		{
			get { return m_write_starting_address; }
			set { m_write_starting_address = value; }
		}
		public FunctionCode WriteFunctionCode
		{
			get { return m_write_function_code; }
			set { m_write_function_code = value; }
		}
		public bool BigEndian
		{
			get { return m_big_endian; }
			set { m_big_endian = value; }
		}

		public bool RealRW
		{
			get { return m_RealRW; }
			set { m_RealRW = value; }
		} 

		public bool SignedNumber
		{
			get { return m_signed_number; }
			set { m_signed_number = value; }
		}
		public AnalogType AnalogType
		{
			get { return m_analog_type; }
			set { m_analog_type = value; }
		}
		public string DeviceBoxExtension
		{
			get { return m_device_box_extension; }
			set { m_device_box_extension = value; }
		}

		public ModbusHWAddress()
		{
			m_station_number = 1;
			m_read_starting_address = 0;
			m_read_quantity_inputs = 1;
			m_read_function_code = FunctionCode.ReadCoil;
			m_write_starting_address = 0;
			m_write_function_code = FunctionCode.WriteSingleCoil;
			m_big_endian = false;
			m_signed_number = false;
			m_analog_type = AnalogType.Word16;
			m_device_box_extension = string.Empty;
			m_RealRW = false;
		}

		#region ICommunicationParameters Members

		public Guid DriverGuid
		{
			get { return ModbusUpdateDriver.DriverGUID; }
		}

		/// <summary>
		/// Fills both out parameters from the two address-string properties.
		/// </summary>
		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = this.ReadAddressString;
			write_address = this.WriteAddressString;
		}
		public string ReadAddressString
		{
			get
			{
        // For example, a code whose low byte is 5 gives "#1|Ingecon:05" on station 1, since D2
        // pads to two digits.
        if ((m_read_function_code & IngeconFunctionMask) == IngeconFunctionMask)
        {
          return string.Format("#{0}|Ingecon:{1:D2}", m_station_number, (int)m_read_function_code & 0xFF);
        }
				string t = "#{0}|F{1}:{2}[{3}]";
				// The stored start address is zero-based and is shown plus one, so a read with
				// function code 3, start 0 and quantity 10 on station 1 reads "#1|F3:1[10]".
				object[] p = { m_station_number, (int)m_read_function_code, m_read_starting_address+1, m_read_quantity_inputs }; 
				return string.Format(t,p);								
			}
		}
		public string WriteAddressString
		{
			get
			{
				if((m_write_function_code & IngeconFunctionMask) == IngeconFunctionMask)
				{
					return string.Format("#{0}|Ingecon:{1:D2}", m_station_number, (int)m_write_function_code & 0xFF);
				}
				// Write strings have no quantity part; only the station, the function code and the
				// one-based start address are shown.
				return string.Format("#{0}|F{1}:{2}", m_station_number, (int)m_write_function_code, (m_write_starting_address+1)); 
			}
		}
		public void SaveCommunicationParametersToXML(XmlWriter writer)
		{
			writer.WriteElementString("Station", XmlConvert.ToString(m_station_number));
			writer.WriteStartElement("Read");
			writer.WriteElementString("StartingAddress", XmlConvert.ToString(m_read_starting_address));
			writer.WriteElementString("QuantityInputs", XmlConvert.ToString(m_read_quantity_inputs));
			// Enum names, not numbers, are written; loading turns them back through
			// Shared.Auxiliary.EnumParse.
			writer.WriteElementString("FunctionCode", m_read_function_code.ToString());
			writer.WriteEndElement(); //Cierra 'Read'
			writer.WriteStartElement("Write");
			writer.WriteElementString("StartingAddress", XmlConvert.ToString(m_write_starting_address));
			writer.WriteElementString("FunctionCode", m_write_function_code.ToString());
			writer.WriteEndElement(); //Cierra 'Write'
			writer.WriteElementString("Signed", XmlConvert.ToString(m_signed_number));
			// Word16 is the value loading assumes when the element is absent, so it is left out.
			if(m_analog_type != AnalogType.Word16)
			writer.WriteElementString("AnalogType", m_analog_type.ToString());
			writer.WriteElementString("BigEndian", XmlConvert.ToString(m_big_endian));
			// Only true is written, because a missing element loads as false.
			if (m_RealRW)
				writer.WriteElementString("RealRW", XmlConvert.ToString(m_RealRW));
			// A null or empty extension writes nothing and loads back as string.Empty.
			if (m_device_box_extension != null && m_device_box_extension != "")
				writer.WriteElementString("DeviceBoxExtension", m_device_box_extension);
		}

		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{
			//Asigna valores por defecto a los tags opcionales
			m_station_number = 1;
			m_big_endian = false;
			m_RealRW = false;
			m_signed_number = false;
			m_analog_type = AnalogType.Word16;
			m_device_box_extension = string.Empty;
			m_read_starting_address = 0;
			m_read_quantity_inputs = 1;
			m_read_function_code = FunctionCode.ReadCoil;
			m_write_starting_address = 0;
			m_write_function_code = FunctionCode.WriteSingleCoil;

			while (Shared.Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				// Empty elements such as <Station/> are skipped and keep their default value.
				if(comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
				{
					switch(comm_params_reader.LocalName)
					{
						case "Station":
							m_station_number = XmlConvert.ToByte(comm_params_reader.ReadString());
							break;

						case "BigEndian":
							// ToLower lets "True" or "FALSE" pass XmlConvert, which accepts only
							// lowercase true/false or 1/0.
							m_big_endian = XmlConvert.ToBoolean(comm_params_reader.ReadString().ToLower());
							break;

						case "RealRW":
            m_RealRW = XmlConvert.ToBoolean(comm_params_reader.ReadString().ToLower());
						break;

						case "Signed":
							m_signed_number = XmlConvert.ToBoolean(comm_params_reader.ReadString().ToLower());
							break;
						case "AnalogType":
							m_analog_type = (AnalogType)Shared.Auxiliary.EnumParse(typeof(AnalogType),comm_params_reader.ReadString());
							break;
						case "DeviceBoxExtension":
							m_device_box_extension = comm_params_reader.ReadString();
							break;

						case "Read":
        #region Read Element read
        // The inner loop reads the children of Read and stops at the Read end tag, so a
        // StartingAddress here never reaches the Write fields.
        while (Shared.Auxiliary.ReadAndMoveToContent(comm_params_reader))
        {
          if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
          {
            switch (comm_params_reader.LocalName)
            {
              case "StartingAddress":
                m_read_starting_address = XmlConvert.ToInt32(comm_params_reader.ReadString());
                break;
              case "QuantityInputs":
                m_read_quantity_inputs = XmlConvert.ToInt32(comm_params_reader.ReadString());
                break;
              case "FunctionCode":
                m_read_function_code = (FunctionCode)Shared.Auxiliary.EnumParse(typeof(FunctionCode), comm_params_reader.ReadString());
                break;
            }
          }
          // This end-tag test runs after each node, including nodes inside elements that have just
          // been read.
          if (comm_params_reader.LocalName == "Read" && comm_params_reader.NodeType == XmlNodeType.EndElement)
          {
            break;
          }
        }
        #endregion
							break;

						case "Write":
        #region Read Element write
        while (Shared.Auxiliary.ReadAndMoveToContent(comm_params_reader))
        {
          if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
          {
            switch (comm_params_reader.LocalName)
            {
              case "StartingAddress":
                m_write_starting_address = XmlConvert.ToInt32(comm_params_reader.ReadString());
                break;
              case "FunctionCode":
                m_write_function_code = (FunctionCode)Shared.Auxiliary.EnumParse(typeof(FunctionCode), comm_params_reader.ReadString());
                break;
            }
          }
          if (comm_params_reader.LocalName == "Write" && comm_params_reader.NodeType == XmlNodeType.EndElement)
          {
            break;
          }
        }
        #endregion
							break;
					}
				}
				// Loading stops at the CommParams end tag, so the reader is left on that tag for
				// the caller.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}//Mientras haya datos..
      // An analog value above the highest index the enum can hold falls back to Word16; this keeps
      // the AnalogDataSizes lookups within the table for such values.
      if ((int)m_analog_type > System.Enum.GetValues(typeof(AnalogType)).Length - 1)
      {
        m_analog_type = AnalogType.Word16;
      }
		}

		/// <summary>
		/// Every setting is copied field by field into a new instance; strings are shared, which is
		/// harmless since they do not change.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			ModbusHWAddress clone = new ModbusHWAddress();
			clone.AnalogType = this.AnalogType;
			clone.BigEndian = this.BigEndian;
			clone.ReadFunctionCode = this.ReadFunctionCode;
			clone.ReadQuantityInputs = this.ReadQuantityInputs;
			clone.ReadStartingAddress = this.ReadStartingAddress;
			clone.SignedNumber = this.SignedNumber;
			clone.StationNumber = this.StationNumber;
			clone.WriteFunctionCode = this.WriteFunctionCode;
			clone.WriteStartingAddress = this.WriteStartingAddress;
			clone.DeviceBoxExtension = this.DeviceBoxExtension;
			clone.RealRW = this.RealRW;
			return clone;
		}
		/// <summary>
		/// The type is always reported as analog, and only Float32 is flagged as floating point.
		/// </summary>
		public CommunicationDataTypeDescription GetTypeDescription()
		{
			CommunicationDataTypeDescription res;
			res.Type = CommunicationDataTypeType.Analog;
			res.Signed = this.m_signed_number;
			res.FloatingPoint = (m_analog_type == AnalogType.Float32);
			switch(m_analog_type)
			{
				case AnalogType.Word16:
					res.SizeInBits = 16;
					break;
				case AnalogType.Word32:
        case AnalogType.Word32_NoRotate:
					res.SizeInBits = 32;
					break;
				case AnalogType.Int48:
					res.SizeInBits = 48;
					break;
        case AnalogType.Float32:
					res.SizeInBits = 32;
					break;
				case AnalogType.Toshiba_Float16:
					res.SizeInBits = 16;
					break;
				// Analog types not listed here, for example a value outside the enum that was set
				// directly, are reported as 1 bit wide.
				default:
					res.SizeInBits = 1;
					break;
			}
			return res;
		}
		#endregion
	} //end class ModbusHWAddress


} //end namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
