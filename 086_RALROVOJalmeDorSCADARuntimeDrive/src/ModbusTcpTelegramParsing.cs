/*
 * Builds Modbus TCP request telegrams and checks that a reply belongs to the last request.
 * ReadRequestToBytes and WriteRequestToBytes each bump the transaction id, put the function code
 * at byte 7 and let SetData fill the request data and set its length. They then build the
 * seven-byte MBAP header from that length, copy it to the front and turn DataLength into the total
 * byte count to send. CheckTelegramReceived compares a reply against the header and function code
 * of the most recent request, so it must be called before the next request is built.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    // Arma el telegrama con el que se hace el pedido
    // al autómata para leer o escribir
    // es encargado de verificar los errores del lado del cliente
    internal class ModbusTcpTelegramParsing : ITelegramParsing
    {
        /// <summary>
        /// MBAP header: transaction id (2 bytes), protocol id (2), length (2), unit id (1).
        /// </summary>
        private const int MBAPSIZE = 7;
        /// <summary>
        /// Function codes containing all these bits are sent as function 0x94, and the Ingecon
        /// reads in SetData carry the low 16 bits of the code as data.
        /// </summary>
        private const FunctionCode INGECON_GROUP_MASK = (FunctionCode)0x940000;
        private const byte INGECON_FUNCTION_CODE = 0x94;
        private ModbusHWAddress m_modbus_hw;

        private ValueToWriteHolder m_value_to_write;

        private int m_data_length;
        private bool m_error;
        private int m_transaction_id;

        private byte[] m_mbap;
        private byte m_function_code;

        private byte[] m_data_to_send;

        public ModbusTcpTelegramParsing()
        {
            m_transaction_id = 0;
            m_mbap = new byte[MBAPSIZE];
            m_function_code = 0;
            // Holds the outgoing telegram; DataToSend returns this same array for every request.
            m_data_to_send = new byte[384];

            m_value_to_write = new ValueToWriteHolder();
        }

        public ModbusHWAddress ModbusHW
        {
            get
            {
                return m_modbus_hw;
            }
            set
            {
                m_modbus_hw = value;
            }
        }

        public ValueToWriteHolder ValueToWrite
        {
            get
            {
                // The holder belongs to this object, and WriteRequestToBytes copies from it, so it
                // must be filled before a write request is built.
                return m_value_to_write;
            }
        }

        public int DataLength
        {
            get
            {
                return m_data_length;
            }
            set
            {
                m_data_length = value;
            }
        }

        public byte[] DataToSend
        {
            get
            {
                return m_data_to_send; 
            }
        }

        public bool Error
        {
            get
            {
                return m_error;
            }
            set
            {
            }
        }

        public void ReadRequestToBytes()
        {
            // Increments once per request, and only its low 16 bits reach the header.
            m_transaction_id++;
            if ((m_modbus_hw.ReadFunctionCode & INGECON_GROUP_MASK) == INGECON_GROUP_MASK)
            {
                m_function_code = INGECON_FUNCTION_CODE;
            }
            else
            {
                m_function_code = (byte)m_modbus_hw.ReadFunctionCode;
            }
            m_data_to_send[MBAPSIZE] = m_function_code;
            // SetData must run before CreateMBAP because the header's length field is taken from
            // m_data_length.
            SetData(true, MBAPSIZE + 1);
            CreateMBAP();
            m_mbap.CopyTo(m_data_to_send, 0);
            // Turns the data length into the total frame size: a holding-register read with 4 data
            // bytes sends 12 bytes.
            m_data_length += MBAPSIZE + 1;
        }

        public void WriteRequestToBytes()
        {
            m_transaction_id++;

            if ((m_modbus_hw.WriteFunctionCode & INGECON_GROUP_MASK) == INGECON_GROUP_MASK)
            {
                m_function_code = INGECON_FUNCTION_CODE;
            }
            else
            {
                m_function_code = (byte)m_modbus_hw.WriteFunctionCode;
            }
            m_data_to_send[MBAPSIZE] = m_function_code;
            SetData(false, MBAPSIZE + 1);
            CreateMBAP();
            m_mbap.CopyTo(m_data_to_send, 0);
            m_data_length += MBAPSIZE + 1;
        }

        private void SetData(bool read_telegram, int offset)
        {
            int starting_address;

            if(read_telegram)
            {
                starting_address = m_modbus_hw.ReadStartingAddress;
            }
            else
            {
                starting_address = m_modbus_hw.WriteStartingAddress;
            }

            if (read_telegram)
            {
                if (m_modbus_hw.ReadFunctionCode == FunctionCode.IngeconReadTan ||
                    m_modbus_hw.ReadFunctionCode == FunctionCode.IngeconReadLimit)
                {
                    // Ingecon read data: sub-function 0x08, the low 16 bits of the function code
                    // and six zero bytes, 9 bytes in all.
                    m_data_to_send[offset] = 0x08;
                    CommonMethodsParsing.ConvertIntTo2Bytes((int)m_modbus_hw.ReadFunctionCode & 0xffff, m_data_to_send, offset + 1);
                    Array.Clear(m_data_to_send, offset + 3, 6);
                    m_data_length = 9;
                    return;
                }
                CommonMethodsParsing.ConvertIntTo2Bytes(starting_address, m_data_to_send, offset);
                CommonMethodsParsing.ConvertIntTo2Bytes(m_modbus_hw.RealReadQuantity, m_data_to_send, offset + 2);
                m_data_length = 4;
            }
            else
            {
                // CopyValueToWrite sets m_data_length to the number of bytes it wrote after the
                // function code.
                CommonMethodsParsing.CopyValueToWrite(m_value_to_write, m_modbus_hw, m_data_to_send, offset, out m_data_length);
            }
        }

        private void CreateMBAP()
        {
            CommonMethodsParsing.ConvertIntTo2Bytes(m_transaction_id, m_mbap, 0);
            CommonMethodsParsing.ConvertIntTo2Bytes(0, m_mbap, 2);
            // The length counts the unit id and function code on top of the data, hence +2.
            CommonMethodsParsing.ConvertIntTo2Bytes(m_data_length + 2, m_mbap, 4);
            m_mbap[6] = (byte)(m_modbus_hw.StationNumber & 0xff); // uid
        }

        public void CheckTelegramReceived(byte[] receivedTelegram)
        {
            if(!CheckMbapHeader(receivedTelegram) ||
                !CheckFunctionCode(receivedTelegram))
            {
                m_error = true;
                return;
            }
            m_error = false;
        }

        private bool CheckMbapHeader(byte[] receivedTelegram)
        {
            // Compares bytes 0–3, the transaction and protocol ids; the length field at 4–5 is
            // skipped because a reply's length differs from the request's.
            for (int i = 0; i < m_mbap.Length - 3; i++)
            {
                if (m_mbap[i] != receivedTelegram[i])
                {
                    return false;
                }
            }

            // The unit id must match as well.
            if (m_mbap[6] != receivedTelegram[6])
            {
                return false;
            }
            return true;
        }

        private bool CheckFunctionCode(byte[] receivedTelegram)
        {
            // An exception reply, with the high bit set on the function code, fails here and so
            // counts as an error.
            return receivedTelegram[7] == m_function_code;
        }
    }
}
