/*
 * Adds a group type, property or status, to the integration group address; it is stored as one
 * byte after the base data, and Read takes it from the same position that Write puts it.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin
  {
  using System.IO;

  public class ItcGroupAddress : IntegrationGroupAddress
    {
    public ItcGroupType GroupType { get; set; }

    public ItcGroupAddress(VariableGroup group, ItcGroupType groupType, uint groupId) : base(group, groupId)
      {
      GroupType = groupType;
      }

    public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
      {
      base.Read(br, partInfo);
      GroupType = (ItcGroupType) br.ReadByte();
      }

    public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
      {
      base.Write(bw, partInfo);
      bw.Write((byte) GroupType);
      }
    }
  }
