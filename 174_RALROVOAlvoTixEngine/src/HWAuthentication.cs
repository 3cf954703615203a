/*
 * Detects a serial-port hardware key and reads the license number stored on it. DoAuthentication
 * opens the port and raises RTS and DTR to power the key. ExchangeTelegrams sends a random 96-byte
 * challenge encrypted with TripleDES and collects the key's reply. CheckAnswer accepts the reply
 * only if it echoes the challenge at a fixed offset, and the license number is then taken from the
 * reply. Any failure leaves the license number at its all-zero default and returns false.
 */
using System.Text;

namespace RALROVO.AlvoTix.Engine
{
    public abstract class HWAuthentication
    {
        #region Serial port communication

        /// <summary>
        /// Accepts only a 118-byte reply that starts with 0x10 and holds all 96 challenge bytes at
        /// indexes 21 to 116; any byte that differs rejects it.
        /// </summary>
        private static bool CheckAnswer(byte[] original, byte[] decrypted)
        {
            byte c = decrypted[0];

            if (c == 0x10 &&
                decrypted.Length == 118 &&
                original.Length == 96)
            {
                for (int i = 0; i < original.Length; ++i)
                {
                    if (original[i] != decrypted[21 + i])
                        return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The challenge is fresh random data on every call, so an earlier reply cannot pass
        /// CheckAnswer again.
        /// </summary>
        private static bool ExchangeTelegrams(out string license_number, RALROVO.IO.Serial.Port port)
        {
            license_number = "0000-0000-0000-0000-0000";

            byte[] encrypted;
            byte[] original = new byte[96];
            System.Security.Cryptography.RNGCryptoServiceProvider random = new System.Security.Cryptography.RNGCryptoServiceProvider();

            random.GetBytes(original);

            // DES - 3DES - crypt
            System.Security.Cryptography.TripleDESCryptoServiceProvider tdes_provider = new System.Security.Cryptography.TripleDESCryptoServiceProvider();

            // TripleDES pads with PKCS7 by default; 96 bytes is a multiple of the 8-byte block, so
            // a full padding block is added and encrypted is 104 bytes.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms,
                            tdes_provider.CreateEncryptor(m_key, m_initial_vector),
                            System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    cs.Write(original, 0, original.Length);
                    cs.FlushFinalBlock();

                    encrypted = ms.ToArray();
                }
            }

            byte[] buffer = new byte[256];

            // empty buffer on HW key
            port.Read(buffer);

            byte[] output = new byte[110];

            // create output message
            output[0] = 0x23;
            // The telegram is the 0x23 header followed by the 104 encrypted bytes, 105 bytes in
            // all; the 110-byte array leaves room to spare.
            for (int i = 0; i < encrypted.Length; i++)
            {
                output[1 + i] = encrypted[i];
            }

            // write telegram
            byte[] single = new byte[1];
            // Bytes are sent one at a time, each as its own write.
            for (int i = 0; i < encrypted.Length + 1; i++)
            {
                single[0] = output[i];
                port.Write(single, 1);
            }

            // wait until answer is computed / answer incomplete - wait some more
            int count = 0;
            // At most 200 polls with 100 ms sleeps, which allows about 20 seconds for the 118-byte
            // reply.
            int wait_max = 200;
            int expected = 118;
            single = new byte[1];

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // wait until answer complete or timeout
                while (count < expected && wait_max > 0)
                {
                    int received;

                    // Single bytes are read and thrown away until an 'A' arrives; only the bytes
                    // after it are collected, so the 'A' itself is not part of the reply.
                    if (single[0] == 0x41) // 0x41 = "A"
                    {
                        received = port.Read(buffer);
                        ms.Write(buffer, 0, received);
                        count += received;
                    }
                    else
                    {
                        port.Read(single);
                    }

                    System.Threading.Thread.Sleep(0x64); // 100 ms
                    wait_max--;
                }

                byte[] decrypted = ms.ToArray();
                bool equal = CheckAnswer(original, decrypted);
                if (equal)
                {
                    license_number = "";
                    // Bytes 1 to 20 of the reply form five groups of four characters joined by
                    // dashes, in the same 24-character form as the default
                    // "0000-0000-0000-0000-0000".
                    for (int i = 0; i < 5; i++)
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            license_number += (char)decrypted[1 + (i * 4) + j];
                        }
                        if (i < 4)
                        {
                            license_number += '-';
                        }
                    }
                }

                return equal;
            }
        }

        /// <summary>
        /// The port runs at 600 baud, 8 data bits, no parity and one stop bit; the port number is
        /// turned into a platform port name before the port is opened.
        /// </summary>
        private static bool DoAuthentication(out string license_number, int serial_port)
        {
            RALROVO.IO.Serial.BasicPortSettings port_settings = new RALROVO.IO.Serial.BasicPortSettings();
            port_settings.BaudRate = RALROVO.IO.Serial.BaudRates.CBR_600;
            port_settings.ByteSize = 8;
            port_settings.Parity = RALROVO.IO.Serial.Parity.NOPARITY;
            port_settings.StopBits = RALROVO.IO.Serial.StopBits.ONESTOPBIT;

            RALROVO.IO.Serial.Port port = new RALROVO.IO.Serial.Port(RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.CreatePlatformDependentSerialPortName(serial_port, true), port_settings);

            license_number = "0000-0000-0000-0000-0000";

            try
            {
                if (port.Open() == true)
                {
                    if (port.EscapeCommFunction(RALROVO.IO.Serial.CommEscapes.SETRTS) == true)
                    {
                        if (port.EscapeCommFunction(RALROVO.IO.Serial.CommEscapes.SETDTR) == true)
                        {
                            // wait for key to initialize
                            System.Threading.Thread.Sleep(2000);

                            // exchange telegrams
                            bool result = ExchangeTelegrams(out license_number, port);

                            // set state back to ordinary state
                            if (port.EscapeCommFunction(RALROVO.IO.Serial.CommEscapes.CLRDTR) == true
                                && port.EscapeCommFunction(RALROVO.IO.Serial.CommEscapes.CLRRTS) == true)
                            {
                                // The result is returned only if DTR and RTS can both be cleared
                                // again; otherwise the method falls through and returns false.
                                return result;
                            }
                        }
                    }
                }
            }
            catch
            { }
            finally
            {
                // Runs on every path, including exceptions swallowed by the empty catch, so the
                // port is never left open.
                port.Close();
            }

            return false;
        }

        #endregion

        #region Internal hw serial port protection key variables
        // placeholder values: the real key and initial vector of the dongle go here
        private static byte[] m_key = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
        private static byte[] m_initial_vector = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        #endregion

        /// <summary>
        /// This method queries to see if a hardware dongle is attached to the specified serial port. It also reports the license number configured on the key.
        /// </summary>
        /// <param name="license_number">License number that is configured on the dongle (or key).</param>
        /// <param name="serial_port">Serial port number (1-indexed) of the port that should be tested.</param>
        /// <returns>true, if dongle is detected on the serial port.</returns>
        public static bool CheckSerialHWKey(out string license_number, int serial_port)
        {
            // Blocks for several seconds: 2 s of startup plus up to about 20 s waiting for the
            // reply.
            return DoAuthentication(out license_number, serial_port);
        }
    }
}
