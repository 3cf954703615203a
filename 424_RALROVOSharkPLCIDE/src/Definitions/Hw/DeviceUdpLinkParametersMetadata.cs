/*
 * Supplies property-grid metadata for DeviceUdpLinkParameters: a group heading for the type and
 * display settings for the remote hostname, remote port and local port. As in the TCP counterpart,
 * each field is a MetadataDefinition tagged with ItemDefinition and Definition attributes, and
 * texts pass through the gettext `_` function. None of these entries sets PropertyGridOrder, so
 * the grid does not get an explicit order for them from here.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
  internal static class DeviceUdpLinkParametersMetadata
  {
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [Definition(typeof(Type))]
    private static readonly MetadataDefinition propertymetadata15 =
      MetadataDefinition.Create(typeof(DeviceUdpLinkParameters),
        MetadataProperties.PropertyGridGroupName, _("UDP Parameters"));

    /// <summary>
    /// Every property entry here sets IsWritableWhenPrototyped to true, matching the TCP link
    /// entries.
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition propertymetadata12 =
      MetadataDefinition.Create(DeviceUdpLinkParameters.DeviceIpAddressProperty,
        MetadataProperties.DisplayName, _("Device Hostname"),
        MetadataProperties.Hint, _("Hostname will be resolved to IP address if target platform doesn't support hostnames"),
        MetadataProperties.IsWritableWhenPrototyped, true);

    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition propertymetadata13 =
      MetadataDefinition.Create(DeviceUdpLinkParameters.DevicePortProperty,
        MetadataProperties.DisplayName, _("Device Port"),
        MetadataProperties.IsWritableWhenPrototyped, true);

    /// <summary>
    /// The hint tells users to enter zero for automatic selection of the listening port on the
    /// controller.
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition deviceLocalPortPropertyMeta =
      MetadataDefinition.Create(DeviceUdpLinkParameters.DeviceLocalPortProperty,
        MetadataProperties.DisplayName, _("Local Port"),
        MetadataProperties.Hint, _("Port used for listen on controller (leave zero for auto select)"),
        MetadataProperties.IsWritableWhenPrototyped, true);
  }
}
