/*
 * Identifies an IEC 104 server device by a 16-bit address. It reads and writes that address as two
 * bytes in the image's byte order, and creates IEC 104 variable addresses for the device's
 * variables.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870
{
    public class Iec104ServerDeviceAddress : ServerDeviceAddress
    {
        public ushort Address { get; set; }

        public Iec104ServerDeviceAddress(SharkExecutableImage image, ushort address) : base(image)
        {
            Address = address;
        }

        protected override void WriteAddress(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt16(Image.Endianness, Address, bw);
        }

        protected override void ReadAddress(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            Address = GenericBitConverter.ReadUInt16(Image.Endianness, br);
        }

        protected override ServerVariableAddress CreateServerVariableAddress()
        {
            return new Iec104ServerVariableAddress(Image);
        }

        /// <summary>
        /// Equality and hashing both use only Address, so two instances with address 5 compare
        /// equal and both hash to 5. An object of any other type is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Iec104ServerDeviceAddress;
            return other != null && Address == other.Address;
        }

        public override int GetHashCode()
        {
            return Address;
        }
    }
}
