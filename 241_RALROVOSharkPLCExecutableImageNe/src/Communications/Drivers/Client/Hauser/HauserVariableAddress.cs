/*
 * Extends the integration net variable address with a 16-bit device address and an 8-bit sensor
 * number, appended after the base record in the image. Write and Read handle the base data first
 * and then these two fields in the same order, so changing either method means changing the other.
 */
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;
using JetBrains.Annotations;

namespace RALROVO.SharkPLC.ExecutableImage.Net.Hauser.Communications.Drivers.Client.Hauser;
public class HauserVariableAddress : IntegrationNetVariableAddress
{
    public HauserVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset,
        IEnumerable<string?>? userMappedVariables,
        StTargetType targetType,
        ushort deviceAddress, byte sensorNumber)
        : base(
            group,
            variableAndOffset,
            userMappedVariables,
            targetType,
            0x00,
            0x00
        )
    {
        DeviceAddress = deviceAddress;
        SensorNumber = sensorNumber;
    }

    [UsedImplicitly] public ushort DeviceAddress { get; set; }
    [UsedImplicitly] public byte SensorNumber { get; set; }

    #region ImagePart overrides

    public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
    {
        base.Write(bw, uidMapper, partInfo);

        // The device address takes two bytes in the image's byte order, so 0x1234 becomes 34 12 on
        // a little-endian image, and the sensor number adds one byte, three bytes in all after the
        // base data.
        GenericBitConverter.WriteUInt16(Image.Endianness, DeviceAddress, bw);
        bw.Write(SensorNumber);
    }

    public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
    {
        base.Read(br, partInfo);

        DeviceAddress = GenericBitConverter.ReadUInt16(Image.Endianness, br);
        SensorNumber = br.ReadByte();
    }

    #endregion
}
