/*
 * Identifies a Modbus server device by a one-byte address. It serializes that byte in the image
 * and creates Modbus variable addresses for the device's variables.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus
{
    public class ModbusDeviceAddress : ServerDeviceAddress
    {
        private byte m_Address;

        public byte Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        public ModbusDeviceAddress(SharkExecutableImage image, byte address) : base(image)
        {
            m_Address = address;
        }

        protected override void WriteAddress(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, m_Address, bw);
        }

        protected override void ReadAddress(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            m_Address = GenericBitConverter.ReadUInt8(Image.Endianness, br);
        }

        /// <summary>
        /// Two device addresses are equal when their address bytes match.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.m_Address == ((ModbusDeviceAddress)obj).m_Address;
        }

        protected override ServerVariableAddress CreateServerVariableAddress()
        {
            return new ModbusVariableAddress(Image);
        }
    }
}
