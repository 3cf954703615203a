/*
 * Decodes a Modbus reply in the serial frame layout, with the function code at byte 1, into
 * integer values. ParseResponse hands the telegram to a CommonMethodsConvert built for the serial
 * layout, which validates the function code, and then picks the conversion routine from that code.
 * The results go into a 2000-entry array reused across calls, and Error, ErrorCode, Function and
 * DataReceived expose the result of the latest ParseResponse.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    internal class ModbusSerialTelegramConvert : ITelegramConvert
    {
        private const int TELEGRAMSIZE = 512;
        private const int DATA_SIZE = 2000;
        private const FunctionCode INGECON_FUNCTION = (FunctionCode)0x94;

        private FunctionCode m_function;
        private bool m_error;
        private int m_error_code;

        private int[] m_data_received;

        private CommonMethodsConvert m_convert_object;

        public ModbusSerialTelegramConvert()
        {
            // Reused for every reply; entries beyond what a shorter reply writes keep earlier
            // values.
            m_data_received = new int[DATA_SIZE];
            m_error = false;
            // m_function is still its default here; CodeFunctionConvert replaces the convert
            // object's function on every parse.
            m_convert_object = new CommonMethodsConvert(ModbusType.Serial, m_function);
        }

        public int TransactionId
        {
            get
            {
                return 0; // not used
            }
            set
            {
            }
        }

        public FunctionCode Function
        {
            get
            {
                return m_function;
            }
            set
            {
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

        public int ErrorCode
        {
            get
            {
                return m_error_code;
            }
            set
            {
            }
        }

        public int[] DataReceived
        {
            get
            {
                return m_data_received;
            }
            set
            {
            }
        }


        public void ParseResponse(byte[] receivedTelegram)
        {
            // Byte 1 is the function code in this layout; an unsupported value, including the 255
            // left by a failed read, sets m_error.
            m_error = m_convert_object.CodeFunctionConvert(receivedTelegram[1] & 0xff);
            m_function = m_convert_object.Function;

            if (m_error)
            {
                // On error byte 2 is taken as the error code, and DataReceived keeps its previous
                // contents.
                m_error_code = receivedTelegram[2];
                return;
            }

            if (m_function == FunctionCode.ReadCoil ||
                m_function == FunctionCode.ReadDiscreteInputs)
            {
                m_convert_object.CoilConvert(receivedTelegram, m_data_received);
            }
            else if ((m_function & INGECON_FUNCTION) == INGECON_FUNCTION)
            {
                m_convert_object.IngeconPQWriteConvert(receivedTelegram, m_data_received);
            }
            else if (m_function == FunctionCode.ReadHoldingRegisters ||
                m_function == FunctionCode.ReadInputRegister)
            {
                m_convert_object.RegisterConvert(receivedTelegram, m_data_received);
            }
            else
            {
                // Any other code is treated as a write echo, with two words taken from byte 2.
                m_convert_object.SingleWriteConvert(receivedTelegram, m_data_received);
            }
        }

    }
}
