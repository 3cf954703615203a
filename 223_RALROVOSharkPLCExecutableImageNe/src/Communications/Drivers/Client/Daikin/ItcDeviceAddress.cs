/*
 * Stores a Daikin ITC device's endpoint string and communication timeout, and serializes them
 * after the base device address data. Read and Write must keep the same layout: a 16-bit endpoint
 * length in the image's endianness, then that many UTF-8 bytes, then a 32-bit timeout.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin
  {
  using System.IO;
  using System.Text;
  using RALROVO.Core.Platforms;

  public class ItcDeviceAddress : DeviceAddress
    {
    public ItcDeviceAddress(IntegrationDriverSection driver) : base(driver)
      {
      }

    public string Endpoint { get; set; }
    public uint CommunicationTimeout { get; set; }

    public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
      {
      base.Read(br, partInfo);
      var endpointLength = GenericBitConverter.ReadUInt16(Image.Endianness, br);
      // A zero length stands for no endpoint, so an empty string saved by Write comes back as null
      // rather than as an empty string.
      if(endpointLength == 0)
        {
        Endpoint = null;
        }
      else
        {
        Endpoint = Encoding.UTF8.GetString(br.ReadBytes(endpointLength));
        }

      CommunicationTimeout = GenericBitConverter.ReadUInt32(Image.Endianness, br);
      }

    public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
      {
      base.Write(bw, partInfo);
      if(!string.IsNullOrEmpty(Endpoint))
        {
        var endpointData = Encoding.UTF8.GetBytes(Endpoint);
        var endpointLength = (ushort) endpointData.Length;
        GenericBitConverter.WriteUInt16(Image.Endianness, endpointLength, bw);
        bw.Write(endpointData, 0, endpointLength);
        }
      else
        {
        GenericBitConverter.WriteUInt16(Image.Endianness, 0, bw);
        }

      GenericBitConverter.WriteUInt32(Image.Endianness, CommunicationTimeout, bw);
      }
    }
  }
