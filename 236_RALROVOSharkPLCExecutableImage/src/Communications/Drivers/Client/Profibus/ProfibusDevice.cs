/*
 * Holds one Profibus slave's settings and writes them into the image in this order: slave address,
 * configuration mode, a watchdog interval encoded as factor and base bytes, an identification
 * word, a group ident byte and a counted block of extended configuration bytes. The values come
 * only from the constructor.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Profibus
{
    public class ProfibusDevice : ImagePartBase
    {
        private byte m_SlaveAddress = 3;
        private ProfibusDeviceCfgMode m_Config;
        private TimeSpan m_WdtInterval;
        private ushort m_Identification;
        private byte m_GroupIdent;
        private byte[] m_ExtConfiguration;

        public ProfibusDevice(SharkExecutableImage image, 
            byte slaveAddress, 
            ProfibusDeviceCfgMode config, 
            TimeSpan wdtInterval, 
            ushort identification, 
            byte groupIdent, 
            byte[] extConfiguration
        ) : base(image)
        {
            m_SlaveAddress = slaveAddress;
            m_Config = config;
            m_WdtInterval = wdtInterval;
            m_Identification = identification;
            m_GroupIdent = groupIdent;
            m_ExtConfiguration = extConfiguration;
        }

        public void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, m_SlaveAddress, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Config, bw);
            // The watchdog is encoded as factor times base times 10 ms and starts from 10 and 22
            // (2.2 s). The search tries every pair from 1 to 255 and replaces the current pair
            // only on a strictly smaller relative error, so the first exact pair wins: 1 s gives 1
            // and 100. The largest value it can encode is 650.25 s. With a zero interval every
            // error is infinite, nothing replaces the start, and 10 and 22 are written.
            byte wdtTimeFactor = 10;
            byte wdtTimeBase = 22;
            for(int k = 1; k < 256; ++k)
            {
                for(int j = 1; j < 256; ++j)
                {
                    double newSeconds = 0.01 * wdtTimeFactor * wdtTimeBase;
                    double seconds = 0.01 * k * j;
                    if(Math.Abs(newSeconds - m_WdtInterval.TotalSeconds) / m_WdtInterval.TotalSeconds > Math.Abs(seconds  -m_WdtInterval.TotalSeconds) / m_WdtInterval.TotalSeconds)
                    {
                        wdtTimeFactor = (byte)k;
                        wdtTimeBase = (byte)j;
                    }
                }
            }
            GenericBitConverter.WriteUInt8(Image.Endianness, wdtTimeFactor, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, wdtTimeBase, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_Identification, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_GroupIdent, bw);
            // A null extended configuration writes a zero length, the same bytes as an empty
            // array. The length is 16 bits.
            if(m_ExtConfiguration != null)
            {
                GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_ExtConfiguration.Length, bw);
                GenericBitConverter.WriteBytes(m_ExtConfiguration, bw);
            }
            else
            {
                GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)0, bw);
            }
        }
    }
}
