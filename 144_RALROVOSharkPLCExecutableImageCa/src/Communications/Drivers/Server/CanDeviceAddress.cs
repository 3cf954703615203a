/*
 * Describes a server-side CAN device address. It holds the device type, mode and data length as
 * single bytes, followed by parameters specific to the device type. WriteAddress and ReadAddress
 * lay the fields out in the same order. On reading, the type byte chooses which parameter class to
 * build before that class reads its own bytes, so the type must stay first in the layout.
 */
using RALROVO.Core.Platforms;
using System;
using System.IO;

// ReSharper disable once CheckNamespace
namespace RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server
{
    public class CanDeviceAddress : ServerDeviceAddress
    {
        public CanDeviceType CanDeviceType { get; set; }

        public CanDeviceMode CanDeviceMode { get; set; }


        public byte DataLength { get; set; }

        public CanAddresParameters AddressParameters { get; set; }


        public CanDeviceAddress(SharkExecutableImage image, CanDeviceType canDeviceType, CanDeviceMode canDeviceMode, byte dataLength, CanAddresParameters addressParameters) : base(image)
        {
            CanDeviceType = canDeviceType;
            CanDeviceMode = canDeviceMode;
            DataLength = dataLength;
            AddressParameters = addressParameters;
        }

        /// <summary>
        /// The order here must match ReadAddress exactly, because the type byte is what ReadAddress
        /// uses to pick the parameter class.
        /// </summary>
        protected override void WriteAddress(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)CanDeviceType, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)CanDeviceMode, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, DataLength, bw);
            AddressParameters.Write(bw, uidMapper, partInfo);
        }

        protected override void ReadAddress(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            CanDeviceType = (CanDeviceType)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            CanDeviceMode = (CanDeviceMode)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            // AddressParameters is replaced by a fresh object built from the type just read, not
            // filled in place.
            DataLength = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            // FenteVoCan is the only type handled here; any other type byte throws. A new device
            // type needs a case here as well as its own parameter class.
            switch (CanDeviceType)
            {
                case CanDeviceType.FenteVoCan:
                    AddressParameters = new FenteVoCanAddressParameters(Image);
                    break;

                default:
                    throw new ArgumentException(nameof(CanDeviceType));
            }
            AddressParameters.Read(br, partInfo);
        }

        /// <summary>
        /// The parameters are compared through their own Equals, so for FenteVoCan parameters the
        /// destination, source and module must all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CanDeviceAddress otherAddr))
                return false;

            return CanDeviceType == otherAddr.CanDeviceType &&
                   CanDeviceMode == otherAddr.CanDeviceMode &&
                   DataLength == otherAddr.DataLength &&
                   AddressParameters.Equals(otherAddr.AddressParameters);
        }

        /// <summary>
        /// Mode and data length are left out of the hash. Objects that are equal still hash the
        /// same, and addresses that differ only in those fields simply collide.
        /// </summary>
        public override int GetHashCode()
        {
            return ((byte)CanDeviceType << 24) + AddressParameters.GetHashCode();
        }

        /// <summary>
        /// Variable addresses are always FenteVoCan ones, whatever CanDeviceType holds.
        /// </summary>
        protected override ServerVariableAddress CreateServerVariableAddress()
        {
            return new FenteVoCanVariableAddress(Image);
        }
    }
}
