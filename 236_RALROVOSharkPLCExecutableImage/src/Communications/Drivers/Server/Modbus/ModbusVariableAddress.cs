/*
 * Describes a Modbus range for a server variable: a function code, a start address and an element
 * count. It is written and read as five bytes (1+2+2) in the image's byte order. Equality tests
 * whether two ranges overlap instead of comparing exact values.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus
{
    public class ModbusVariableAddress : ServerVariableAddress
    {
        private ModbusVariableType m_FunctionCode;
        private ushort m_ElementAddress;
        private ushort m_ElementCount;

        public ModbusVariableType FunctionCode
        {
            get { return m_FunctionCode; }
            set { m_FunctionCode = value; }
        }

        public ushort ElementAddress
        {
            get { return m_ElementAddress; }
            set { m_ElementAddress = value; }
        }

        public ushort ElementCount
        {
            get { return m_ElementCount; }
            set { m_ElementCount = value; }
        }

        /// <summary>
        /// A fresh address starts as a coil range at 0 with count 0, and Read then fills in the
        /// real values.
        /// </summary>
        public ModbusVariableAddress(SharkExecutableImage image) : this(image, ModbusVariableType.Coil, 0, 0)
        {
        }

        public ModbusVariableAddress(SharkExecutableImage image, ModbusVariableType functionCode, ushort address, ushort count)
            : base(image)
        {
            m_FunctionCode = functionCode;
            m_ElementAddress = address;
            m_ElementCount = count;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_FunctionCode, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_ElementAddress, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_ElementCount, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            m_FunctionCode = (ModbusVariableType)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_ElementAddress = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            m_ElementCount = GenericBitConverter.ReadUInt16(Image.Endianness, br);
        }

        /// <summary>
        /// Equal means the same function code and overlapping half-open ranges. For example, 10
        /// with count 5 covers 10 to 14 and overlaps 12 with count 2. The ushort sums are computed
        /// in int, so they cannot wrap. Two ranges that both have count 0 never compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = (ModbusVariableAddress)obj;
            return
                ((other.m_ElementAddress < this.m_ElementAddress + this.m_ElementCount)
                && (this.m_ElementAddress < other.m_ElementAddress + other.m_ElementCount))
                && (this.m_FunctionCode == other.m_FunctionCode);
        }
    }
}
