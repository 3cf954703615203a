/*
 * Holds a slave address, a username, a password and a proxy id for a client driver section, and
 * writes them into the executable image. WriteContent emits these driver-specific fields first and
 * then hands off to the base ClientDriverSection, so the shared base data follows them in the
 * image. The password is never written as text; only its MD5 digest is stored. A proxy id field
 * appears only when the section's custom-data version is 2 or higher.
 */
using System;
using RALROVO.Core.Platforms;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RALROVO.SharkPLC.ExecutableImage.Communication.Drivers.Client.Sscp
{
    public class SscpTcpSection : ClientDriverSection
    {
        /// <summary>
        /// Default slave address, used until the property is set. It is written as a single byte.
        /// </summary>
        byte m_SlaveAddress = 1;
        string m_Username = "xxx";
        string m_Password = "yyy";
        string m_ProxyId = "";


        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = value;
            }
        }

        public string ProxyId
        {
            get
            {
                return m_ProxyId;
            }
            set
            {
                m_ProxyId = value;
            }
        }

        public byte SlaveAddress
        {
            get
            {
                return m_SlaveAddress;
            }
            set
            {
                m_SlaveAddress = value;
            }
        }

        public string Username
        {
            get
            {
                return m_Username;
            }
            set
            {
                m_Username = value;
            }
        }

        /// <summary>
        /// Passes all arguments on to the base, together with this section's fixed marker value.
        /// </summary>
        public SscpTcpSection(SharkExecutableImage image, FqNameAndOffset commErrorVariable, FqNameAndOffset prioRefreshVariable, ulong sectionCustomDataLikeVersion)
            : base(image, commErrorVariable, prioRefreshVariable, sectionCustomDataLikeVersion, 1396920404)
        {
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, m_SlaveAddress, bw);
            // Each string is written as a one-byte length followed by its UTF-8 bytes. For the
            // default username "xxx" that is 0x03 followed by three bytes. A null username makes
            // GetBytes throw.
            byte[] userBytes = Encoding.UTF8.GetBytes(m_Username);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)userBytes.Length, bw);
            for (int i = 0; i < userBytes.Length; i++)
            {
                bw.Write(userBytes[i]);
            }
            // Only the MD5 digest of the UTF-8 password goes into the image. Its length prefix is
            // therefore always 16, and the plain password cannot be read back from the image.
            var md5 = new MD5CryptoServiceProvider();
            var passBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(m_Password));
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)passBytes.Length, bw);
            for (int i = 0; i < passBytes.Length; i++)
            {
                bw.Write(passBytes[i]);
            }
            // Sections at version 1 carry no proxy field at all. From version 2 on, a length byte
            // is always present, and both a null and an empty proxy id produce a single zero byte.
            if (m_SectionCustomDataLikeVersion >= 2)
            {
                if (null != m_ProxyId && m_ProxyId != "")
                {
                    byte[] proxyIdBytes = Encoding.UTF8.GetBytes(m_ProxyId);
                    GenericBitConverter.WriteUInt8(Image.Endianness, (byte)proxyIdBytes.Length, bw);
                    for (int i = 0; i < proxyIdBytes.Length; i++)
                    {
                        bw.Write(proxyIdBytes[i]);
                    }
                }
                else
                {
                    GenericBitConverter.WriteUInt8(Image.Endianness, 0, bw);
                }
            }
            // Base content is appended last, after all driver-specific fields.
            base.WriteContent(bw, uidMapper);
        }

        public override DeviceAddress CreateDeviceAddress()
        {
            throw new NotImplementedException();
        }

        public override GroupAddress CreateGroupAddress(VariableGroup group)
        {
            throw new NotImplementedException();
        }

        public override VariableAddress CreateVariableAddress(VariableGroup group)
        {
            throw new NotImplementedException();
        }
    }
}
