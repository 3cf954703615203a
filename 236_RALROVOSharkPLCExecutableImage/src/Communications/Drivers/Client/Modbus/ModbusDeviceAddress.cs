using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
    /// <summary>
    /// Written from its caller (424's Modbus client deploy): a slave of a Modbus client driver, shared by the
    /// devices of one address. Layout (chosen here): the device id and parameter mapping (DeviceAddress), the slave
    /// address, the turnaround timeout in whole milliseconds (UInt32), then the device extension (a 0 byte without).
    /// Then the initialization writes (269's internal-bus module settings): their count (UInt16) and each
    /// as ModbusDeviceInitItem writes it.
    /// </summary>
    public class ModbusDeviceAddress : DeviceAddress
    {
        public System.Collections.Generic.List<ModbusDeviceInitItem> Initialization { get; } = new System.Collections.Generic.List<ModbusDeviceInitItem>();

        public byte Address { get; set; }

        public TimeSpan TurnAroundTimeout { get; set; }

        public IImageDeviceExtension Extension { get; set; }

        public ModbusDeviceAddress(ClientDriverSectionBase driver) : base(driver)
        {
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, partInfo);
            GenericBitConverter.WriteUInt8(Image.Endianness, Address, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)TurnAroundTimeout.TotalMilliseconds, bw);
            if (Extension != null)
                Extension.Write(Image.Endianness, bw);
            else
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)DeviceExtensionType.None, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)Initialization.Count, bw);
            foreach (var item in Initialization)
                item.Write(bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new NotImplementedException();
        }
    }
}
