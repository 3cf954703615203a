/*
 * A Hauser driver section, tagged with the Hauser marker, that builds the address objects for its
 * devices, groups and variables, each starting from placeholder values.
 */
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;
using JetBrains.Annotations;

namespace RALROVO.SharkPLC.ExecutableImage.Net.Hauser.Communications.Drivers.Client.Hauser;
public class HauserSection : IntegrationDriverSection
{
    /// <summary>
    /// Both FqNameAndOffset arguments are empty and the marker is fixed, so only the parent and the
    /// version value differ between instances; HauserDriverSectionCreator supplies both.
    /// </summary>
    public HauserSection(ImagePartBase? parent, ulong sectionCustomDataLikeVersion)
    : base(
        parent,
        FqNameAndOffset.Empty,
        FqNameAndOffset.Empty,
        sectionCustomDataLikeVersion,
        Constants.Marker_Net_Hauser
    )
    {
    }

    #region ImagePart overrides

    public override DeviceAddress CreateDeviceAddress()
        => new HauserDeviceAddress(null);

    public override GroupAddress CreateGroupAddress(VariableGroup group)
        => new HauserGroupAddress(group, 0);

    /// <summary>
    /// NotAvailable and the zero device address and sensor number are defaults that
    /// HauserVariableAddress.Read overwrites with stored values.
    /// </summary>
    public override VariableAddress CreateVariableAddress(VariableGroup group)
        => new HauserVariableAddress(group, FqNameAndOffset.Empty, null, StTargetType.NotAvailable, 0, 0);

    #endregion
}
