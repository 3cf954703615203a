/*
 * Holds the address fields of a FenteVoCan device: destination, source and module, one byte each.
 * Read and Write use that same order. CanDeviceAddress creates this class when its type byte is
 * FenteVoCan.
 */
using RALROVO.Core.Platforms;
using System.IO;

// ReSharper disable once CheckNamespace

namespace RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server
{
    public class FenteVoCanAddressParameters : CanAddresParameters
    {
        /// <summary>
        /// Values follow declaration order from 0, so AIN is 0 and AIN32 is 4. This is the byte
        /// written to the stream, and reordering the members would change what existing images
        /// mean.
        /// </summary>
        public enum ModuleType : byte
        {
            AIN,
            AOUT,
            BIN,
            BOUT,
            AIN32,
            // The IDE's default module of a FenteVo CAN device (149); no part gives its code: the next one
            Controller
        };

        public byte DestinationAddress { get; set; }
        public byte SourceAddress { get; set; }
        public ModuleType Module { get; set; }

        public FenteVoCanAddressParameters(SharkExecutableImage image) : base(image)
        {
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            DestinationAddress = GenericBitConverter.ReadUInt8(m_Image.Endianness, br);
            SourceAddress = GenericBitConverter.ReadUInt8(m_Image.Endianness, br);
            // Any byte converts to ModuleType here, including values with no named member.
            Module = (ModuleType)GenericBitConverter.ReadUInt8(m_Image.Endianness, br);
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(m_Image.Endianness, DestinationAddress, bw);
            GenericBitConverter.WriteUInt8(m_Image.Endianness, SourceAddress, bw);
            GenericBitConverter.WriteUInt8(m_Image.Endianness, (byte)Module, bw);
        }

        /// <summary>
        /// An object of any other parameter class never counts as equal, even when its bytes match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is FenteVoCanAddressParameters addrPars))
                return false;

            return DestinationAddress == addrPars.DestinationAddress &&
                   SourceAddress == addrPars.SourceAddress &&
                   Module == addrPars.Module;

        }

        /// <summary>
        /// For example, destination 1, source 2 and module AOUT (1) give 65536 + 10 + 1 = 65547.
        /// </summary>
        public override int GetHashCode()
        {
            return (DestinationAddress << 16) + (SourceAddress + 8) + (byte)Module;
        }
    }
}
