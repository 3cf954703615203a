/*
 * Collects serial port parameters together with a TCP port number and a keep-alive period, and
 * serializes them as one image section. Ports are appended through AddSerialPort. The section's
 * custom-data version is passed on to each port's own Write and Read, so the port layout follows
 * that version.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications
{
    public class EthSerialConverterSection : ImageSection
    {
        private List<SerialPortParameters> m_AssignedPorts = new List<SerialPortParameters>();
        ushort m_TcpPort = 4000;
        TimeSpan m_KeepAlive = TimeSpan.FromSeconds(60);

        public EthSerialConverterSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, ushort tcpPort, TimeSpan keepAlive)
            : base(image, sectionCustomDataLikeVersion, 0x45534356)
        {
            m_TcpPort = tcpPort;
            m_KeepAlive = keepAlive;
        }

        public void AddSerialPort(SerialPortParameters port)
        {
            m_AssignedPorts.Add(port);
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // The count is stored in one byte, so only the first 255 assigned ports are written.
            byte portCount = (byte)Math.Min(255, m_AssignedPorts.Count);
            GenericBitConverter.WriteUInt8(Image.Endianness, portCount, bw);
            for (int i = 0; i < portCount; ++i)
            {
                m_AssignedPorts[i].Write(Image.Endianness, bw, m_SectionCustomDataLikeVersion);
            }
            GenericBitConverter.WriteUInt16(Image.Endianness, m_TcpPort, bw);
            // Keep-alive is stored as whole milliseconds, so the 60 s default becomes 60000.
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_KeepAlive.TotalMilliseconds, bw);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            // Fields are reset to their defaults first. For any version other than 1, the section
            // therefore ends up with no ports, port 4000 and a 60 s keep-alive.
            m_AssignedPorts.Clear();
            m_TcpPort = 4000;
            m_KeepAlive = TimeSpan.FromSeconds(60);
            if (SectionCustomDataLikeVersion == 1)
            {
                byte portCount = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                for (int i = 0; i < portCount; ++i)
                {
                    var newPort = new SerialPortParameters();
                    newPort.Read(Image.Endianness, br, m_SectionCustomDataLikeVersion);
                    m_AssignedPorts.Add(newPort);
                }
                m_TcpPort = GenericBitConverter.ReadUInt16(Image.Endianness, br);
                m_KeepAlive = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
            }
        } 
    }
}
