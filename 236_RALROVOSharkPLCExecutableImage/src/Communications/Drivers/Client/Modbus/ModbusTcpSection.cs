using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
    /// <summary>
    /// Written from its caller (424's Modbus client deploy, one section per TCP endpoint): the Modbus TCP
    /// client driver of an endpoint, its slave devices and variable groups. Like the other client sections here only
    /// the writing is implemented; layout (chosen here): the integration-mode flag byte, the devices (WriteDevices),
    /// then the client driver content.
    /// </summary>
    public class ModbusTcpSection : ModbusSection
    {
        private readonly bool m_IntegrationMode;

        public ModbusTcpSection(SharkExecutableImage image, FqNameAndOffset commErrorVariable, FqNameAndOffset prioRefreshVariable,
            ulong sectionCustomDataLikeVersion, bool integrationMode)
            : base(image, commErrorVariable, prioRefreshVariable, sectionCustomDataLikeVersion, SharkExecutableImage.Marker_ModbusTcp)
        {
            m_IntegrationMode = integrationMode;
        }

        protected override void WriteDriverFields(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, m_IntegrationMode ? (byte)1 : (byte)0, bw);
        }
    }
}
