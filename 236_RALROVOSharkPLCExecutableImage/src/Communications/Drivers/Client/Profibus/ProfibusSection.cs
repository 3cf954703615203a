/*
 * A Profibus client driver section that writes its slave device list ahead of the data written by
 * the base ClientDriverSection. The device count is one byte, followed by each device's content in
 * array order; a null array writes a zero count and no devices.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Profibus
{
    public class ProfibusSection : ClientDriverSection
    {
        private ProfibusDevice[] m_Devices;

        public ProfibusSection(SharkExecutableImage image, string commErrorVariableFqName, string prioRefreshVariableFqName, ProfibusDevice[] devices, ulong sectionCustomDataLikeVersion)  : base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 1146114626)
        {
            m_Devices = devices;
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            if(m_Devices != null)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Devices.Length, bw);
                for(int k = 0; k < m_Devices.Length; ++k)
                {
                    // Each device writes its own fixed fields plus its counted extended
                    // configuration bytes, back to back with no separator.
                    m_Devices[k].WriteContent(bw, uidMapper);
                }
            }
            else
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)0, bw);
            }
            // Base content comes after the devices, so this section's layout starts with the
            // device list.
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
