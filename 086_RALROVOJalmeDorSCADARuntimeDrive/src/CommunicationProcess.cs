/*
 * Runs the request and reply exchange over a client data-update channel. The constructor picks the
 * reply layout from the channel's GUID: one specific GUID puts the function code at byte 7 and the
 * byte count at byte 8 with no trailing CRC, and every other channel uses positions 1 and 2 plus a
 * two-byte CRC. UpdateItem and WriteItem each clear pending input, send the request, read the
 * reply header and then as many further bytes as the function code implies. All replies land in
 * one 512-byte buffer that is returned to the caller and overwritten by the next call.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    internal class CommunicationProcess
    {
        private const int WRITE_BYTES = 4;
        private const int INGECON_FUNCTION_CODE = 148;

        private ModbusDriverParameters mDriverParameters;

        private IClientDataUpdateChannel m_client_channel;

        private int m_function_pos;

        private int m_byte_count_pos;

        private int m_crc_len;

        private byte[] m_read_bytes;

        public ModbusDriverParameters DriverParameters
        {
            set
            {
                // A null value is replaced by defaults: 70 ms maximum per telegram and no pause
                // between telegrams.
                mDriverParameters = value;
                if (mDriverParameters == null)
                {
                    mDriverParameters = new ModbusDriverParameters();
                    mDriverParameters.MaxTelegramDuration = TimeSpan.FromMilliseconds(70);
                    mDriverParameters.PauseBetweenTelegrams = TimeSpan.FromSeconds(0.0);
                }
            }
        }

        public CommunicationProcess(IClientDataUpdateChannel client_channel, ModbusDriverParameters driverParameters)
        {
            // constructor body
            m_client_channel = client_channel;
            DriverParameters = driverParameters;

            // For this channel the positions follow a seven-byte header and no CRC is read.
            if (m_client_channel.ChannelGuid.Equals(new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8")))
            {
                m_function_pos = 7;
                m_byte_count_pos = 8;
                m_crc_len = 0;
            }
            else
            {
                m_function_pos = 1;
                m_byte_count_pos = 2;
                m_crc_len = 2;
            }
            
            m_read_bytes = new byte[512]; // max telegram size + bytecount +2
        }

        public void Connect()
        {
            // open channel
            try
            {
                // Open failures are not rethrown: the message is reported when the port monitor is
                // active and the channel is closed, so callers see no exception.
                m_client_channel.Open();
            }
            catch (Exception ex)
            {
                if (m_client_channel.PortMonitorActive)
                {
                    m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Connection exception:" + ex.Message + ". Inner exception:" + ex.InnerException));
                }

                m_client_channel.Close();
            }
        }

        public void Disconnect()
        {
            // close channel
            m_client_channel.Close();
        }

        public byte[] UpdateItem(UpdaterItem item_to_update, byte[] data_to_send, int data_length)
        {
            bool bad_read = true;
            int byte_count_pos_wrt;

            // Clears stale input so a late earlier reply is not read as this one.
            m_client_channel.ClearInput();
            m_client_channel.Write(data_to_send, 0, data_length);

            // The header read ends with the byte count: 3 bytes in the CRC layout and 9 in the
            // other.
            byte_count_pos_wrt = m_byte_count_pos + 1;
            if (m_client_channel.ReadBlock(m_read_bytes, 0, byte_count_pos_wrt, mDriverParameters.MaxTelegramDuration) == byte_count_pos_wrt)
            {
                int function_code = m_read_bytes[m_function_pos] & 0xff;
                int byte_count = m_read_bytes[m_byte_count_pos] & 0xff;
                // Only read replies (codes 1–4) and 148 carry a byte count, since && binds before
                // ||; exception replies, with the high bit set, are treated as bad reads.
                if((function_code > 0) && (function_code < 5) || 
                    function_code == INGECON_FUNCTION_CODE)
                {
                    // read function: holding, input, coil, discrete...
                    int bytesToRead = byte_count + m_crc_len;

                    // Example: in the CRC layout a byte count of 4 reads 6 more bytes starting at
                    // index 3.
                    if (m_client_channel.ReadBlock(m_read_bytes, m_byte_count_pos + 1, bytesToRead, mDriverParameters.MaxTelegramDuration) == bytesToRead)
                    {
                        bad_read = false;
                    }
                    else
                    {
                        bad_read = true;
                    }
                }
                else
                {
                    bad_read = true;
                }
            }
            else
            {
                bad_read = true;
            }

            if (bad_read)
            {
                // In the CRC layout byte 1 is the function position, so the serial parser sees 255
                // and reports an error; byte 7 is the function position in the other layout.
                m_read_bytes[0] = 0xff;
                m_read_bytes[1] = 0xff;
                m_read_bytes[7] = 0;
            }
            return m_read_bytes;
        }

        public byte[] WriteItem(UpdaterItem item_to_write, byte[] data_to_send, int data_length)
        {
            // discard input in buffer
            m_client_channel.ClearInput();
            m_client_channel.Write(data_to_send, 0, data_length);
            // A short header read is marked like a failed read; later read return values are not
            // checked, so a short reply there leaves older bytes in the buffer.
            if (m_client_channel.ReadBlock(m_read_bytes, 0, m_function_pos + 1, mDriverParameters.MaxTelegramDuration) != m_function_pos + 1)
            {
                m_read_bytes[0] = 0xff;
                m_read_bytes[1] = 0xff;
                m_read_bytes[7] = 0;
            }

            // The function code in the header decides how many bytes remain to be read.
            int function_code = m_read_bytes[m_function_pos] & 0xff;
            // Codes 5, 6, 15 and 16 echo a 2-byte address and a 2-byte value or quantity.
            if (function_code == 5 || function_code == 6 || function_code == 15 || function_code == 16)
            {
                // offset + function code
                m_client_channel.ReadBlock(m_read_bytes, m_function_pos + 1, WRITE_BYTES + m_crc_len, mDriverParameters.MaxTelegramDuration);
            }
            else if (function_code == 133 || function_code == 134)
            {
                // Codes 133 and 134 are exception replies to 5 and 6 (0x80 added) and carry one
                // exception-code byte.
                m_client_channel.ReadBlock(m_read_bytes, m_function_pos + 1, 1 + m_crc_len, mDriverParameters.MaxTelegramDuration);
            }
            else if (function_code == INGECON_FUNCTION_CODE)
            {
                // Replies to 148 read nine bytes plus CRC after the function code; any other code
                // reads nothing more, and the buffer is returned with only the header filled.
                m_client_channel.ReadBlock(m_read_bytes, m_function_pos + 1, WRITE_BYTES + 5 + m_crc_len, mDriverParameters.MaxTelegramDuration);
            }

            return m_read_bytes;
        }

    } // fin de la clase CommunicationProcess
}
