using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
    /// <summary>
    /// Written from its caller (424's Modbus client deploy): the request of a Modbus variable group.
    /// Layout (chosen here, the caller's argument order): slave address, function code, starting element (0-based),
    /// element count (UInt16 each), the telegram timeout in whole milliseconds (UInt32).
    /// </summary>
    public class ModbusGroupAddress : GroupAddress
    {
        private readonly byte m_SlaveAddress;
        private readonly byte m_Function;
        private readonly ushort m_StartingElement;
        private readonly ushort m_ElementCount;
        private readonly TimeSpan m_Timeout;

        public ModbusGroupAddress(VariableGroup group, byte slaveAddress, byte function, ushort startingElement, ushort elementCount, TimeSpan timeout)
            : base(group)
        {
            m_SlaveAddress = slaveAddress;
            m_Function = function;
            m_StartingElement = startingElement;
            m_ElementCount = elementCount;
            m_Timeout = timeout;
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, m_SlaveAddress, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_Function, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_StartingElement, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_ElementCount, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_Timeout.TotalMilliseconds, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new NotImplementedException();
        }

        public override string ToString()
        {
            return $"Modbus {m_SlaveAddress}: fn {m_Function} [{m_StartingElement}+{m_ElementCount}]";
        }
    }
}
