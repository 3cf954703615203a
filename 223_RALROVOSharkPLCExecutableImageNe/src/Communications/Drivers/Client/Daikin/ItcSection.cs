/*
 * Ties the Daikin ITC driver section to its marker, with empty names and offsets. It builds blank
 * addresses: a device with no driver section, a Status group with id 0, and a DWORD variable at
 * address 0 with kind 2 and no mapped variables.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin
  {
  public class ItcSection : IntegrationDriverSection
    {
    public ItcSection(ImagePartBase parent, ulong sectionCustomDataLikeVersion) : base(parent, FqNameAndOffset.Empty, FqNameAndOffset.Empty, sectionCustomDataLikeVersion, Constants.Marker_Net_DaikinItc)
      {
      }

    public override DeviceAddress CreateDeviceAddress()
      {
      return new ItcDeviceAddress(null);
      }

    public override GroupAddress CreateGroupAddress(VariableGroup group)
      {
      return new ItcGroupAddress(group, ItcGroupType.Status, 0);
      }

    public override VariableAddress CreateVariableAddress(VariableGroup group)
      {
      return new ItcVariableAddress(group, FqNameAndOffset.Empty, null, 0, 2, StTargetType.Dword);
      }
    }
  }
