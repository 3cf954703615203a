/*
 * Loads a signed, encrypted activation record from a stream and answers licensing questions about
 * it. LoadFromStream reads a length-prefixed payload followed by a DSA signature, verifies the
 * signature over the payload, then decrypts the payload with Rijndael into a license string, an
 * expiry date and a list of MAC addresses. The license string is decoded into a bit array, and
 * single bits of it answer the runtime and IDE checks. MACFits compares the machine's MAC
 * addresses, taken from HWInfo, against the allowed list.
 */
using System;
using System.Text;
using System.Collections;
using System.Security.Cryptography;
using System.IO;
using RALROVO.AlvoTix.Licenses.HWInfo;

namespace RALROVO.AlvoTix.Licenses.Check
{
    public class Activation
    {
        /// <summary>
        /// Private, so instances come only from LoadFromStream after the signature has been
        /// verified and the payload decrypted.
        /// </summary>
        private Activation(string license, string[] allowed_mac_addresses, DateTime end_of_validity)
        {
            m_license_number = license;
            m_allowed_mac_addresses = allowed_mac_addresses;
            m_end_of_validity = end_of_validity;
        }

        /// <summary>
        /// DSA public parameters in XML form; there is no private component, so this class can
        /// verify signatures but not create them.
        /// </summary>
        private static string m_dsa_public_key = "<DSAKeyValue><P>4P14Hw04hINYCmY2a7qKER6BPcfQ3SYNxCd1kUx7Gz/e/RI+H5+3yqKcxPi6FzKecXGjbJn7RdWx5oiw9t3cWqHHdWtt26RT1hCID+NnHX4NeieAoLRFe/t2pcSdSdqsFXbFYrqJSmVgEXbtfnm1GPl5h2FAItA5ELrIH7WzdQs=</P><Q>mQUgk4G9/B7uGdAerB25Keil0lk=</Q><G>mU6PytajyY4wQw2m5PTq/ZBBSPb2jBx8b/rh5fPumWCt+jYcoBfN4dTjl4GdHvDVbcg9yWH+bNTbIHQwSfcPdcVE8bva2/AtxhxeXiPXrET4+dEn/a50TCmaMqWxLv5MeFE0renjBwIyUh5MBKvn+36/jGI/nhnJ5mRAsMKo5Q0=</G><Y>ZMIv2TZudYxKtaqmEz7HF632px3Kmz/ZM8vwjFRKkY+HPlaFw1FUB22ynYC51q762CkQUo0IslAW/mj1ehWR7kbrnHUsqA2SfIIRBdA+lD5Z0fA8SQgusBZj8V3dA0A6iXWNF6QtGyzRihubauLuRN8jO5wCEqhhhtcsXhc6FOo=</Y><J>AAAAAXhnn0nLd0si6UpNwd1Wm9RNF01mZqMSZzjjR9C6ONZmXluLOZVZWhLcN3ZlAx+Zb0hgVGzCXeyvXEI2M47iwK1zx9CgDNp1hMxkxiDAmjn8qbtgYFWzZiurXxLD1wK+r4addBVAzoWMsEnYGg==</J><Seed>mP3py3+M91vbWYH3M6OnIt/3iq0=</Seed><PgenCounter>AgM=</PgenCounter></DSAKeyValue>";

        private string m_license_number;
        private string[] m_allowed_mac_addresses;

        private DateTime m_end_of_validity;

        /// <summary>
        /// A fresh provider is built on each call; VerifyData hashes the data itself (SHA-1 for
        /// this provider) and returns false rather than throwing on a mismatch.
        /// </summary>
        private static bool CheckSignature(byte[] data, byte[] signature)
        {
            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
            dsa.FromXmlString(m_dsa_public_key);
            return dsa.VerifyData(data, signature);
        }

        /// <summary>
        /// IV and key for the Rijndael decryptor, shared by every LoadFromStream call.
        /// </summary>
        private static byte[] m_iv = { 0xe2, 0xdb, 0x9e, 0x34, 0x76, 0xce, 0xdf, 0x6c, 0x2c, 0x1a, 0x44, 0x62, 0x34, 0xf2, 0x44, 0xb };
        private static byte[] m_key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Returns null both when the signature does not match and when anything throws, such as a
        /// truncated stream, a bad length or a padding error during decryption, so callers cannot
        /// tell these cases apart.
        /// </summary>
        public static Activation LoadFromStream(Stream stream)
        {
            try
            {
                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
                {
                    int signature_length = reader.ReadInt32();
                    byte[] signature_data = reader.ReadBytes(signature_length);
                    // The signature takes whatever follows the payload: for a 100-byte stream with
                    // a payload length of 60, it is 100 - 60 - 4 = 36 bytes. Reading Length needs
                    // a seekable stream; otherwise the exception is caught and the method returns
                    // null.
                    byte[] signature = reader.ReadBytes((int)stream.Length - signature_length - 4);
                    if (!CheckSignature(signature_data, signature))
                    {
                        return null;
                    }
                    RijndaelManaged Crypto = new RijndaelManaged();

                    Crypto.IV = m_iv;
                    Crypto.Key = m_key;
                    // The Key and IV properties are set above, but the decryptor is built from the
                    // explicit arguments.
                    ICryptoTransform transform = Crypto.CreateDecryptor(m_key, m_iv);

                    using (System.IO.MemoryStream lic_data_stream = new System.IO.MemoryStream(signature_data))
                    // signature is actually the license data
                    {
                        using (BinaryReader lic_data_reader =
                                                               new BinaryReader(
                           new CryptoStream(lic_data_stream, transform, CryptoStreamMode.Read)))
                        {

                            // Payload layout, which must match its writer: Int32, a
                            // length-prefixed BinaryReader string, Int64 ticks, an Int32 count,
                            // then that many strings.
                            int cur_time = lic_data_reader.ReadInt32();
                            string license_string = lic_data_reader.ReadString();
                            DateTime end_date = new DateTime(lic_data_reader.ReadInt64());
                            // A negative count makes the array allocation throw, which the catch
                            // turns into null.
                            int allowed_mac_len = lic_data_reader.ReadInt32();
                            string[] allowed_mac = new string[allowed_mac_len];
                            for (int i = 0; i < allowed_mac_len; i++)
                            {
                                allowed_mac[i] = lic_data_reader.ReadString();
                            }
                            return new Activation(license_string, allowed_mac, end_date);
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Maps a character to a value through its ASCII code, subtracting 49 below 65 and 59
        /// otherwise: '1' (49) gives 0 and 'A' (65) gives 6. Byte arithmetic wraps, so '0' (48)
        /// gives 255; a non-ASCII character becomes '?' (63) and gives 14.
        /// </summary>
        private static byte DecodeChar(char ch)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(new char[] { ch });
            byte result = bytes[0];
            if (result < 65)
            {
                result -= 49;
            }
            else
            {
                result -= 59;
            }
            return result;
        }

        /// <summary>
        /// Character i fills bits 5i to 5i+4, lowest bit first, so 20 characters cover bits 0–99
        /// and bits 100–103 stay false. A string shorter than 20 characters throws.
        /// </summary>
        private static BitArray CreateBitArrayFromString(string license_string)
        {
            BitArray result = new BitArray(104);
            for (int i = 0; i < 20; i++)
            {
                byte b = DecodeChar(license_string[i]);
                for (int j = 0; j < 5; j++)
                {
                    result[5 * i + j] = ((1 << j) & b) > 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Requires at least 20 characters and shows the first 20 as five dash-separated groups of
        /// four.
        /// </summary>
        public string LicenseNumber
        {
            get
            {
                return string.Format("{0}-{1}-{2}-{3}-{4}",
                    m_license_number.Substring(0, 4),
                    m_license_number.Substring(4, 4),
                    m_license_number.Substring(8, 4),
                    m_license_number.Substring(12, 4),
                    m_license_number.Substring(16, 4));
            }
        }

        public bool CheckForAlvoTixRuntime()
        {
            return CheckForAlvoTixRuntime(m_license_number);
        }

        public bool CheckForAlvoTixIDE()
        {
            return CheckForAlvoTixIDE(m_license_number);
        }

        public static bool CheckForAlvoTixRuntime(string license_number)
        {
            // Bit 87 is bit 2 (value 4) of the decoded character at index 17.
            BitArray tmp = CreateBitArrayFromString(license_number);
            return tmp[87];
        }

        public static bool CheckForAlvoTixIDE(string license_number)
        {

            // Bit 79 is bit 4 (value 16) of the decoded character at index 15.
            BitArray tmp = CreateBitArrayFromString(license_number);
            return tmp[79];
        }

        public string[] AllowedMACAddresses
        {
            get { return m_allowed_mac_addresses; }
        }

        public DateTime EndOfValidity
        {
            get { return m_end_of_validity; }
        }

        /// <summary>
        /// Returns true at the first machine address that passes AllowedAddress and equals an
        /// allowed entry exactly, so letter case and separators must match. It returns false when
        /// either list is null or empty.
        /// </summary>
        public bool MACFits()
        {
            string[] mac_addresses = HWInfo.MACAddresses.GetAllMACAddresses();
            if (mac_addresses != null && m_allowed_mac_addresses != null)
            {
                for (int i = 0; i < mac_addresses.Length; i++)
                {
                    if (AllowedAddress(mac_addresses[i]))
                    {
                        for (int j = 0; j < m_allowed_mac_addresses.Length; j++)
                        {
                            if (mac_addresses[i] == m_allowed_mac_addresses[j])
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rejects only the all-ones broadcast address, written in uppercase with dashes.
        /// </summary>
        private bool AllowedAddress(string mac_address)
        {
            if (mac_address == "FF-FF-FF-FF-FF-FF")
                return false;
            return true;
        }
    }
}
