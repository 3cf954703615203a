using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
    /// <summary>
    /// issue 27: written from its caller (424's Modbus client deploy, one section per TCP endpoint): the Modbus TCP
    /// client driver of an endpoint, its slave devices and variable groups. Like the other client sections here only
    /// the writing is implemented; layout (chosen here): the integration-mode flag byte, the devices (WriteDevices),
    /// then the client driver content.
    /// </summary>
    public class ModbusTcpSection : ModbusSection
    {
        private readonly bool m_IntegrationMode;

        public ModbusTcpSection(SharkExecutableImage image, FqNameAndOffset commErrorVariable, FqNameAndOffset prioRefreshVariable,
            ulong sectionCustomDataLikeVersion, bool integrationMode)
            : base(image, commErrorVariable, prioRefreshVariable, sectionCustomDataLikeVersion, 0x4D444254u)
        {
            m_IntegrationMode = integrationMode;
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            var partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, m_InfrastructureSubPartsVersion, false);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_IntegrationMode ? (byte)1 : (byte)0, bw);
            WriteDevices(bw, partInfo);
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
