using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
    /// <summary>
    /// Written from its caller (269's internal-bus Modbus deploy): a value the driver writes to its device
    /// when it starts, when (Activation) and where (Target kind, Address) as the caller gives them. Layout (chosen
    /// here): activation and target (a byte each), then address and value (UInt16 each).
    /// </summary>
    public class ModbusDeviceInitItem
    {
        private readonly SharkExecutableImage m_Image;

        public ModbusDeviceInitActivation Activation { get; set; }
        public ModbusDeviceInitTarget Target { get; set; }
        public ushort Address { get; set; }
        public ushort Value { get; set; }

        public ModbusDeviceInitItem(SharkExecutableImage image)
        {
            m_Image = image;
        }

        public void Write(BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt8(m_Image.Endianness, (byte)Activation, bw);
            GenericBitConverter.WriteUInt8(m_Image.Endianness, (byte)Target, bw);
            GenericBitConverter.WriteUInt16(m_Image.Endianness, Address, bw);
            GenericBitConverter.WriteUInt16(m_Image.Endianness, Value, bw);
        }
    }
}
