/*
 * Builds Modbus RTU request frames in a reusable 384-byte buffer and validates the replies.
 * ModbusHW must be set before a request is built, and for writes ValueToWrite must already hold
 * the encoded value. Each request stores the function code it sent, and CheckTelegramReceived
 * compares the reply against that code. A reply should therefore be checked only after its own
 * request. After a request, DataLength gives the number of valid bytes in DataToSend.
 */
using System;
using System.Diagnostics;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
	class ModbusSerialTelegramParsing: ITelegramParsing
	{
		private byte m_function_code;
		private byte[] m_data_to_send;
		private byte[] m_crc;
		private ModbusHWAddress m_modbus_hw;
		private ValueToWriteHolder m_value_to_write;
		private int m_data_length;
		private bool m_error;
		private bool m_CheckResponseAddress;

		public ModbusSerialTelegramParsing()
		{
			// The send buffer is allocated once and reused; each request overwrites it from index
			// 0.
			m_data_to_send = new byte[384];
			m_crc = new byte[2];
			m_value_to_write = new ValueToWriteHolder();
		}
		public ModbusHWAddress ModbusHW
		{
			get { return m_modbus_hw; }
			set { m_modbus_hw = value; }
		}
		public ValueToWriteHolder ValueToWrite
		{
			get { return m_value_to_write; }
		}
		public int DataLength
		{
			get { return m_data_length; }
			set { m_data_length = value; }
		}
		public byte[] DataToSend
		{
			get { return m_data_to_send; }
		}
		public bool Error
		{
			get { return m_error; }
			set { m_error = value; }
		}

		public bool CheckResponseAddress
		{
			get { return m_CheckResponseAddress; }
			set { m_CheckResponseAddress = value; }
		}



		public void ReadRequestToBytes()
		{
			// Ingecon read codes are wider than a byte, so the fixed PQ code is sent and the
			// variant travels in the payload.
			if ((m_modbus_hw.ReadFunctionCode & ModbusHWAddress.IngeconFunctionMask) == ModbusHWAddress.IngeconFunctionMask)
        m_function_code = (byte)ModbusHWAddress.IngeconPQFunctionCode;
      else
				m_function_code = (byte)m_modbus_hw.ReadFunctionCode;
			m_data_to_send[0] = m_modbus_hw.StationNumber;
			m_data_to_send[1] = m_function_code;
			SetData(true, 2);
			// SetData leaves the payload length; adding 2 counts the station and function bytes.
			// For a plain read, 4+2=6, the CRC covers a length of 8 and the frame ends at 8 bytes.
			m_data_length += 2;
			// The length passed includes the two CRC slots that are filled next.
			CRC.CalculateCRC(m_data_to_send, m_data_length+2, m_crc);
			m_data_to_send[m_data_length++] = m_crc[0];
			m_data_to_send[m_data_length++] = m_crc[1];
		}
		public void WriteRequestToBytes()
		{
      if ((m_modbus_hw.WriteFunctionCode & ModbusHWAddress.IngeconFunctionMask) == ModbusHWAddress.IngeconFunctionMask)
        m_function_code = (byte)ModbusHWAddress.IngeconPQFunctionCode;
      else
				m_function_code = (byte)m_modbus_hw.WriteFunctionCode;
			m_data_to_send[0] = m_modbus_hw.StationNumber;
			m_data_to_send[1] = m_function_code;
			SetData(false, 2);
			m_data_length += 2;
			CRC.CalculateCRC(m_data_to_send, m_data_length+2, m_crc);
			m_data_to_send[m_data_length++] = m_crc[0];
			m_data_to_send[m_data_length++] = m_crc[1];
		}

		/// <summary>
		/// Inserta desde el offset la dirección de inicio, la cantidad de elementos y en caso
		/// de una Tan el numero de la tan.
		/// </summary>
		private void SetData(bool read_telegram, int offset)
		{
			int startingAddress;
			if (read_telegram)
				startingAddress = m_modbus_hw.ReadStartingAddress;
			else
				startingAddress = m_modbus_hw.WriteStartingAddress;
			if (read_telegram)
			{
        // Ingecon tan and limit reads send a fixed 9-byte payload: 0x08, the low 16 bits of the
        // function code, then six zero bytes.
        if (m_modbus_hw.ReadFunctionCode == FunctionCode.IngeconReadTan || m_modbus_hw.ReadFunctionCode == FunctionCode.IngeconReadLimit)
        {
          m_data_to_send[offset] = 0x08;
          CommonMethodsParsing.ConvertIntTo2Bytes((int)m_modbus_hw.ReadFunctionCode & 0xFFFF, m_data_to_send, offset + 1);
          Array.Clear(m_data_to_send, offset + 3, 6);
          m_data_length = 9;
        }
        else
        {
				// Plain reads send the start address and the register or coil count, 2 bytes each,
				// as produced by ConvertIntTo2Bytes.
				CommonMethodsParsing.ConvertIntTo2Bytes(startingAddress, m_data_to_send, offset);
				CommonMethodsParsing.ConvertIntTo2Bytes(m_modbus_hw.RealReadQuantity, m_data_to_send, offset+2);
				m_data_length = 4;
				}
			}
			else
			{
				// The write payload and its length come from CopyValueToWrite, which lays out the
				// holder's bytes for the configured function code.
				CommonMethodsParsing.CopyValueToWrite(m_value_to_write, m_modbus_hw, m_data_to_send, offset, out m_data_length);
			}
		}
		
      /// <summary>
		///  Se comprueba que el mensaje recibido es correcto.
        /// </summary>
		public void CheckTelegramReceived(byte[] receivedTelegram)
        {
            // Each check runs only if the one before it passed, and Error is false only when all
            // the checks that run succeed.
            if (this.CheckCRC(receivedTelegram))
            {
                // An exception reply (code plus 0x80) also passes here, so Error stays false for
                // it and the caller has to read the function byte.
                if (this.CheckFunctionCode(receivedTelegram))
                {
                    m_error = false;
                    if (this.CheckResponseAddress)
                    {
                        if (this.CheckAddress(receivedTelegram))
                        {
                            m_error = false;
                        }
                        else
                        {
                            Trace.WriteLine("2Bad response address", "PortMonitor");
                            m_error = true;
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("2Bad function code", "PortMonitor");
                    m_error = true;
                }
            }
            else
            {
                m_error = true; 
            }
		}
		
      /// <summary>
      /// Comprueba el CRC del mensaje recibido al final del mensaje.
      /// </summary>
      private bool CheckCRC(byte[] receivedTelegram)
      {
          bool correct;
          // A null or truncated reply counts as a CRC failure, not as an exception.
          if (receivedTelegram == null || receivedTelegram.Length < 3)
              return false;
          // Exception replies are a fixed 5-byte frame; writes 05, 06, 0F and 10 are answered with
          // a fixed 8-byte frame; all other replies give a byte count at index 2.
          byte functioncode = receivedTelegram[1];
          //Trata los casos de respuesta conocida
          if (functioncode == m_function_code + 0x80)
          {
              if (receivedTelegram.Length < 5)
                  return false;
              correct = CRC.CheckCrc(receivedTelegram, 5);
          }
          else if (functioncode == 0x05 || functioncode == 0x06 || functioncode == 0x10 || functioncode == 0x0F)
          {
              if (receivedTelegram.Length < 8)
                  return false;
              correct = CRC.CheckCrc(receivedTelegram, 8);
          }
          else
          {
              // For example, a byte count of 4 gives 9 bytes to check: 1 address, 1 function, 1
              // count, 4 data and 2 CRC.
              int currentLenght = (int)receivedTelegram[2] + 5; //' 5 = 1+1+1+2 - la direccion+el codigo de funcion+el campo contador+CRC
              if (currentLenght > receivedTelegram.Length)
                  return false;
              correct = CRC.CheckCrc(receivedTelegram, currentLenght);
          }
          return correct;
      }

		/// <summary>
		/// Accepts either the code sent in the last request or its exception form.
		/// </summary>
		private bool CheckFunctionCode(byte[] receivedTelegram)
		{
			//Comprueba que el campo "código de función" es igual que el campo recibido.
			if(receivedTelegram[1] != m_function_code && receivedTelegram[1] != (m_function_code + 0x80))
				return false;
			else
				return true;
		}

		private bool CheckAddress(byte[] receivedTelegram)
		{
			if (m_modbus_hw.StationNumber == receivedTelegram[0])
			{
				return true;
			}
			else
			{
				return false;
			}

		}
	}
}
