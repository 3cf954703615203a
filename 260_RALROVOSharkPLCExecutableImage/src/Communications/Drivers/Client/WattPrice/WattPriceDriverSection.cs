/*
 * Binds the WattPrice marker to an integration driver section with empty name references, and
 * creates new WattPrice device, group and variable address objects when asked.
 */
using RALROVO.SharkPLC.ExecutableImage.Net.WattPrice;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.WattPrice;
public class WattPriceDriverSection(ImagePartBase parent, ulong sectionCustomDataLikeVersion)
    : IntegrationDriverSection(parent, FqNameAndOffset.Empty, FqNameAndOffset.Empty, sectionCustomDataLikeVersion, Constants.Marker_Net_WattPrice)
{
    public override DeviceAddress CreateDeviceAddress() => new WattPriceDevice(null);
    public override GroupAddress CreateGroupAddress(VariableGroup group) => new WattPriceGroup(group, 0);

    /// <summary>
    /// New variables start as String targets with no name and no mapped variables.
    /// </summary>
    public override VariableAddress CreateVariableAddress(VariableGroup group) => new WattPriceVariable(
        group,
        FqNameAndOffset.Empty,
        null,
        StTargetType.String
    );
}
