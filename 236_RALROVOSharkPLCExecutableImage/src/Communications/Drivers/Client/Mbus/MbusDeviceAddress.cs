using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus
{
    /// <summary>
    /// Written from its callers (323's M-Bus deploy, MbusSection's device list, MbusGroupAddressV2's device
    /// index): a meter of an M-Bus driver (section version 7 and later), shared by the devices of one address. Layout
    /// (chosen here, the address fields in the order the older MbusGroupAddress wrote them inline): the device id and
    /// parameter mapping (DeviceAddress), the primary address (UInt8), the secondary address (UInt32, BCD), the response
    /// timeout in whole milliseconds (UInt32), flags (UInt8, bit 0 = secondary addressing), then the device extension
    /// (a 0 byte without).
    /// </summary>
    public class MbusDeviceAddress : DeviceAddress
    {
        public byte PrimaryAddress { get; set; }

        public uint SecondaryAddress { get; set; }

        public bool UseSecondaryAddress { get; set; }

        public TimeSpan ResponseTimeout { get; set; }

        public IImageDeviceExtension Extension { get; set; }

        public MbusDeviceAddress(ClientDriverSectionBase driver) : base(driver)
        {
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, partInfo);
            GenericBitConverter.WriteUInt8(Image.Endianness, PrimaryAddress, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, SecondaryAddress, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)ResponseTimeout.TotalMilliseconds, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)(UseSecondaryAddress ? 1 : 0), bw);
            if (Extension != null)
                Extension.Write(Image.Endianness, bw);
            else
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)DeviceExtensionType.None, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);
            PrimaryAddress = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            SecondaryAddress = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            ResponseTimeout = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
            UseSecondaryAddress = (GenericBitConverter.ReadUInt8(Image.Endianness, br) & 1) != 0;
            // no extension is the single None byte; an extension starts with its own type byte
            if (GenericBitConverter.ReadUInt8(Image.Endianness, br) != (byte)DeviceExtensionType.None)
            {
                br.BaseStream.Seek(-1, SeekOrigin.Current);
                Extension = IImageDeviceExtension.Read(Image.Endianness, br);
            }
        }

        public override string ToString()
        {
            return UseSecondaryAddress ? $"Secondary {SecondaryAddress:X8}" : $"Primary {PrimaryAddress}";
        }
    }
}
