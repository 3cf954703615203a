/*
 * Parses Modbus TCP response telegrams into a transaction id, total length, function code, error
 * state and decoded data. ParseResponse reads the MBAP header at fixed offsets. The function byte
 * and the decoding of the data are handed to a CommonMethodsConvert. The property setters are
 * empty, so the values change only through parsing.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
	class ModbusTcpTelegramConvert: ITelegramConvert
	{
		const int TELEGRAMSIZE = 512;
		const int DATA_SIZE = 2000;

		private int m_transaction_id;
		private int m_length;
		private FunctionCode m_function;
		private CommonMethodsConvert m_convert_object;
		private bool m_error;
		private int m_error_code;
		private int[] m_data_received;
		public int Length
		{
			get { return m_length; }
			set { }
		}
		public ModbusTcpTelegramConvert()
		{
			// One buffer of 2000 decoded values is reused by every parse, so values from a longer
			// earlier reply stay past the end of a shorter one.
			m_data_received = new int[DATA_SIZE];
			m_error = false;
			// m_function still holds its default value here, because no telegram has been parsed
			// yet.
			m_convert_object = new CommonMethodsConvert(ModbusType.TCP, m_function);	
		}

		public int TransactionId
		{
			get { return m_transaction_id; }
			set { m_transaction_id = value; }
		}

		public FunctionCode Function
		{
			get { return m_function; }
			set {  }  //Una vez delclarado el function code no se puede modificar 
		}
		
		public bool Error
		{
			get { return m_error; }
			set { }
		}
		public int ErrorCode
		{
			get { return m_error_code; }
			set { }
		}
		public int[] DataReceived
		{
			get { return m_data_received; }
			set { }
		}
		public void ParseResponse(Byte[] receivedTelegram)
		{
			m_transaction_id = m_convert_object.Convert2BytesToInt(receivedTelegram[0], receivedTelegram[1]);
			// Bytes 4 and 5 count everything after the first 6 header bytes, so adding 6 gives the
			// full telegram size; a value of 5 means 11 bytes.
			m_length = m_convert_object.Convert2BytesToInt(receivedTelegram[4], receivedTelegram[5]) + 6;
			// The function byte sits at index 7, after the unit id; the converter reports whether
			// it marks an exception and keeps the decoded function.
			m_error = m_convert_object.CodeFunctionConvert(receivedTelegram[7] & 0xFF);
			m_function = m_convert_object.Function;
			if(m_error)
			{
				// In an exception reply, byte 8 carries the exception code instead of data.
				m_error_code = Convert.ToInt32(receivedTelegram[8]);
			}
			else
			{
				if(m_function == FunctionCode.ReadCoil || m_function == FunctionCode.ReadDiscreteInputs)
				{
					m_convert_object.CoilConvert(receivedTelegram, m_data_received);	
				}
				else if (m_function == FunctionCode.ReadHoldingRegisters || m_function == FunctionCode.ReadInputRegister)
				{
					m_convert_object.RegisterConvert(receivedTelegram, m_data_received);
				}
				else if (m_function == ModbusHWAddress.IngeconPQFunctionCode)
				{
					m_convert_object.IngeconPQWriteConvert(receivedTelegram, m_data_received);
				}
				else
				{
					// Any other function, including writes, is decoded as a write echo.
					m_convert_object.SingleWriteConvert(receivedTelegram, m_data_received);
				}
			}
		}
	}
}
