using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.WattPrice;

public class WattPriceVariable(
    VariableGroup group,
    FqNameAndOffset variableAndOffset,
    IEnumerable<string> userMappedVariables,
    StTargetType targetType)
    : IntegrationNetVariableAddress(group, variableAndOffset, userMappedVariables, targetType, 0, 0)
{
    /// <summary>
    /// Written after the base variable fields in every section version.
    /// </summary>
    public string VariableIdentifier { get; set; }

    /// <summary>
    /// A single value (Scalar) or an array (the quarter-hour prices); written after VariableIdentifier as one byte.
    /// </summary>
    public IOBinaryParsingBaseParameters.VariableType VariableType { get; set; }

    /// <summary>
    /// The element count of an array; written after VariableType as a UInt32.
    /// </summary>
    public uint ArrayLength { get; set; }

    /// <summary>
    /// Field order must match Read: base fields first, then VariableIdentifier, VariableType and ArrayLength.
    /// </summary>
    public override void Write(BinaryWriter binaryWriter, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
    {
        base.Write(binaryWriter, uidMapper, partInfo);
        GenericBitConverter.WriteTerminatedString(this.Image.Endianness, this.VariableIdentifier, true, binaryWriter);
        GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)this.VariableType, binaryWriter);
        GenericBitConverter.WriteUInt32(this.Image.Endianness, this.ArrayLength, binaryWriter);
    }

    /// <summary>
    /// The version is checked before the base read, so an unsupported version consumes nothing from
    /// the stream.
    /// </summary>
    public override void Read(BinaryReader binaryReader, ImagePartSimpleInfo partInfo)
    {
        if (partInfo.SectionVersion > 3)
        {
            throw new ExecutableImageException("Unsupported Section Version");
        }

        base.Read(binaryReader, partInfo);
        // The identifier is read in every supported version, because no version condition guards
        // it in Write.
        this.VariableIdentifier = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, true, binaryReader);
        this.VariableType = (IOBinaryParsingBaseParameters.VariableType)GenericBitConverter.ReadUInt8(this.Image.Endianness, binaryReader);
        this.ArrayLength = GenericBitConverter.ReadUInt32(this.Image.Endianness, binaryReader);
    }
}
