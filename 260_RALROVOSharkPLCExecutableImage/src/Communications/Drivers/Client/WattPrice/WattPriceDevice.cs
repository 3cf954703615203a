/*
 * Stores a WattPrice device's price-source settings in the executable image, after the base device
 * address fields. Write and Read handle the same fields in the same order, each in the image's
 * byte order, so the two methods must change together. The section version decides how many fields
 * follow. Version 1 ends with DateShiftDays, version 2 adds the API type byte, and version 3 adds
 * the ENTSO-E token and area code. Read refuses versions above 3, and Write stores null strings as
 * empty ones.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.WattPrice;

/// <summary>
/// Stored as one byte, so None is 0, Soap is 1 and EntsoeRest is 2; OteSoap shares Soap's value and
/// is written as 1.
/// </summary>
public enum PriceApiType
{
    None,
    Soap,
    EntsoeRest,
    // the WattPrice driver's (251) name for the OTE SOAP service
    OteSoap = Soap,
}

public class WattPriceDevice(ClientDriverSectionBase driver) : DeviceAddress(driver)
{
    /// <summary>
    /// Stays None when a version 1 section is read, since that layout has no type byte.
    /// </summary>
    public PriceApiType PriceApiType { get; set; } = PriceApiType.None;
    public string PriceApiUriTemplate { get; set; }
    public string PriceApiTimeZone { get; set; }
    public double CacheTimeoutSeconds { get; set; }
    public int DateShiftDays { get; set; }
    public string EntsoeSecurityToken { get; set; }
    public string EntsoeAreaEicCode { get; set; }

    public override void Write(BinaryWriter binaryWriter, ImagePartSimpleInfo partInfo)
    {
        base.Write(binaryWriter, partInfo);
        GenericBitConverter.WriteTerminatedString(this.Image.Endianness, this.PriceApiUriTemplate ?? string.Empty, true, binaryWriter);
        GenericBitConverter.WriteTerminatedString(this.Image.Endianness, this.PriceApiTimeZone ?? string.Empty, true, binaryWriter);
        GenericBitConverter.WriteDouble(this.Image.Endianness, this.CacheTimeoutSeconds, binaryWriter);
        GenericBitConverter.WriteInt32(this.Image.Endianness, this.DateShiftDays, binaryWriter);

        // Later fields are appended after earlier ones, so each version's layout is a prefix of
        // the next one's.
        if (partInfo.SectionVersion >= 2)
        {
            GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)this.PriceApiType, binaryWriter);
        }
        if (partInfo.SectionVersion >= 3)
        {
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, this.EntsoeSecurityToken ?? string.Empty, true, binaryWriter);
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, this.EntsoeAreaEicCode ?? string.Empty, true, binaryWriter);
        }
    }

    public override void Read(BinaryReader binaryReader, ImagePartSimpleInfo partInfo)
    {
        if (partInfo.SectionVersion > 3)
        {
            throw new ExecutableImageException("Unsupported Section Version");
        }

        base.Read(binaryReader, partInfo);
        this.PriceApiUriTemplate = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, true, binaryReader);
        this.PriceApiTimeZone = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, true, binaryReader);
        this.CacheTimeoutSeconds = GenericBitConverter.ReadFloat64(this.Image.Endianness, binaryReader);
        this.DateShiftDays = GenericBitConverter.ReadInt32(this.Image.Endianness, binaryReader);

        if (partInfo.SectionVersion >= 2)
        {
            this.PriceApiType = (PriceApiType)GenericBitConverter.ReadUInt8(this.Image.Endianness, binaryReader);
        }
        if (partInfo.SectionVersion >= 3)
        {
            this.EntsoeSecurityToken = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, true, binaryReader);
            this.EntsoeAreaEicCode = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, true, binaryReader);
        }
    }
}
