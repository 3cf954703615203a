/*
 * Turns a received Modbus reply into integer values. The constructor fixes where the byte count
 * and first data byte sit for the serial or TCP frame layout. CodeFunctionConvert records the
 * reply's function code and flags unsupported codes, and one of the Convert methods then unpacks
 * the data into an int array supplied by the caller. Every converter reads the telegram through
 * the same two positions, so the object must be built for the layout the telegram actually uses.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    class CommonMethodsConvert
    {
        private const int BYTESIZE = 8;
        private const int INGECON_FUNCTION_CODE = 148;

        /// <summary>
        /// Index of the byte-count byte, which for write echoes is the first byte after the
        /// function code; m_pos2 is the first data byte. Serial uses 2 and 3, TCP uses 8 and 9
        /// after the seven-byte header and function code, and any other type leaves both at 0.
        /// </summary>
        private int m_pos1;
        private int m_pos2;

        private FunctionCode m_function;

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

        public CommonMethodsConvert(ModbusType modbus_type, FunctionCode function)
        {
            if (modbus_type == ModbusType.Serial)
            {
                m_pos1 = 2;
                m_pos2 = 3;
            }
            else if (modbus_type == ModbusType.TCP)
            {
                m_pos1 = 8;
                m_pos2 = 9;
            }
            m_function = function;
        }

        public bool CodeFunctionConvert(int code_function_int)
        {
            // Stored even when the code is rejected, so Function reports the received code either
            // way.
            m_function = (FunctionCode)code_function_int;
            // Returns true, meaning error, for anything outside 1–7, 15, 16 and 148; for example
            // an exception reply 0x83 = 131 gives true.
            if (code_function_int < 1 || code_function_int > 7)
            {
                if (code_function_int != 16 &&
                    code_function_int != 15 &&
                    code_function_int != INGECON_FUNCTION_CODE)
                {
                    return true;
                }
            }
            return false;
        }

        public void CoilConvert(byte[] telegram_received, int[] data_received)
        {
            // Each data byte yields eight entries, least significant bit first: byte count 1 with
            // data 0x05 gives 1,0,1,0,0,0,0,0, so a whole byte is always unpacked even if fewer
            // bits were requested.
            int bytes_read = telegram_received[m_pos1] & 0xff;
            for (int i = 0; i < bytes_read; i++)
            {
                for (int j = 0; j < BYTESIZE; j++)
                {
                    // bit mask for the coils
                    if ((1 << j & telegram_received[i + m_pos2]) == 0)
                    {
                        data_received[i * BYTESIZE + j] = 0;
                    }
                    else
                    {
                        data_received[i * BYTESIZE + j] = 1;
                    }
                }
            }
        }

        public void RegisterConvert(byte[] telegram_received, int[] data_received)
        {
            // Registers are big-endian: byte count 4 with data 01 02 00 0A gives two entries, 258
            // and 10.
            int registers_read = (telegram_received[m_pos1] & 0xff) / 2;
            int i = 0;
            for (int j = 0; j < registers_read; j++)
            {
                data_received[j] = Convert2BytesToInt(telegram_received[i + m_pos2], telegram_received[i + m_pos2 + 1]);
                i += 2;
            }
        }

        public void SingleWriteConvert(byte[] telegram_received, int[] data_received)
        {
            int j = 0;
            for (int i = 0; i < 2; i++)
            {
                // Reads the two echoed words that follow the function code into entries 0 and 1.
                data_received[i] = Convert2BytesToInt(telegram_received[j + m_pos1], telegram_received[j + m_pos1 + 1]);
                j += 2;
            }
        }

        public void IngeconPQWriteConvert(byte[] telegram_received, int[] data_received)
        {
            for (int i = 0; i < 3; i++)
            {
                // Takes three big-endian words starting three bytes past m_pos1, into entries 0 to
                // 2.
                data_received[i] = Convert2BytesToInt(telegram_received[m_pos1 + 3 + 2 * i], telegram_received[m_pos1 + 4 + 2 * i]);
            }
        }

        public int Convert2BytesToInt(byte hi, byte lo)
        {
            return (((hi & 0xff) << 8) + (lo & 0xff));
        }

    } // fin class CommonMethodsConvert
}
