/*
 * Maps Win32-style names onto the managed serial port. Each enum member takes the value the
 * managed API expects, so Port can cast the settings through unchanged. A Port is built with fixed
 * settings and must be opened before Read, Write or line changes. Opening and line changes report
 * failure as false; Write and Read exceptions reach the caller.
 */
using System;
using System.IO.Ports;

// The serial port wrapper the hardware-key check (HWAuthentication) talks through: Win32 comm
// names over System.IO.Ports.SerialPort.
namespace RALROVO.IO.Serial
{
    /// <summary>
    /// The member's value is the baud rate itself and is passed to SerialPort as an int.
    /// </summary>
    public enum BaudRates { CBR_600 = 600 }
    public enum Parity { NOPARITY = System.IO.Ports.Parity.None }
    public enum StopBits { ONESTOPBIT = System.IO.Ports.StopBits.One }
    public enum CommEscapes { SETRTS, CLRRTS, SETDTR, CLRDTR }

    public class BasicPortSettings
    {
        public BaudRates BaudRate;
        public byte ByteSize;
        public Parity Parity;
        public StopBits StopBits;
    }

    public class Port
    {
        SerialPort m_port;

        public Port(string port_name, BasicPortSettings settings)
        {
            // Only configures the port; nothing is opened until Open is called.
            m_port = new SerialPort(port_name, (int)settings.BaudRate, (System.IO.Ports.Parity)settings.Parity, settings.ByteSize, (System.IO.Ports.StopBits)settings.StopBits);
        }

        /// <summary>False when the port can't be opened.</summary>
        public bool Open()
        {
            try
            {
                m_port.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Close()
        {
            m_port.Close();
        }

        /// <summary>Reads what has arrived, at most the buffer's length; 0 when nothing has.</summary>
        public int Read(byte[] buffer)
        {
            // Does not block for data. Example: 5 bytes waiting and a 3-byte buffer read at most
            // 3, leaving 2 for the next call.
            int available = Math.Min(m_port.BytesToRead, buffer.Length);
            // SerialPort.Read may still return fewer bytes than requested, so callers must use the
            // returned count.
            return available > 0 ? m_port.Read(buffer, 0, available) : 0;
        }

        public void Write(byte[] buffer, int count)
        {
            m_port.Write(buffer, 0, count);
        }

        /// <summary>
        /// Only RTS and DTR are handled; a value outside the four members matches no case and still
        /// returns true. An exception from the port, such as setting RTS when the handshake
        /// controls it, is reported as false.
        /// </summary>
        public bool EscapeCommFunction(CommEscapes function)
        {
            try
            {
                switch (function)
                {
                    case CommEscapes.SETRTS: m_port.RtsEnable = true; break;
                    case CommEscapes.CLRRTS: m_port.RtsEnable = false; break;
                    case CommEscapes.SETDTR: m_port.DtrEnable = true; break;
                    case CommEscapes.CLRDTR: m_port.DtrEnable = false; break;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
