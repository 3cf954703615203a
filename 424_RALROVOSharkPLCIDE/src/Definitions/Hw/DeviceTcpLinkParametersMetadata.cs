/*
 * Supplies property-grid metadata for DeviceTcpLinkParameters: a group heading for the type, plus
 * display names, ordering and edit rules for four of its properties. Each private static field
 * holds one MetadataDefinition and carries the ItemDefinition and Definition attributes, which key
 * it either by Type or by PropertyDefinitionBase. Nothing in the class reads these fields itself.
 * Labels and hints go through the gettext `_` function, so the grid shows translated text.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
  internal static class DeviceTcpLinkParametersMetadata
  {
    /// <summary>
    /// The Definition key is Type because this entry describes the class as a whole rather than one
    /// property, and it sets the group heading under which the grid shows the properties below.
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [Definition(typeof(Type))]
    private static readonly MetadataDefinition propertymetadata8 =
      MetadataDefinition.Create(typeof(DeviceTcpLinkParameters),
        MetadataProperties.PropertyGridGroupName, _("TCP Parameters"));

    /// <summary>
    /// PropertyGridOrder values 10, 20, 30 and 40 list hostname, port, SSL and certificate
    /// validation in that order. Each of the four entries also sets IsWritableWhenPrototyped to
    /// true.
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition propertymetadata9 =
      MetadataDefinition.Create(DeviceTcpLinkParameters.DeviceIpAddressProperty,
        MetadataProperties.DisplayName, _("Device Hostname"),
        MetadataProperties.Hint, _("Hostname will be resolved to IP address if target platform doesn't support hostnames"),
        MetadataProperties.PropertyGridOrder, 10,
        MetadataProperties.IsWritableWhenPrototyped, true);

    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition propertymetadata10 =
      MetadataDefinition.Create(DeviceTcpLinkParameters.DevicePortProperty,
        MetadataProperties.DisplayName, _("Device Port"),
        MetadataProperties.PropertyGridOrder, 20,
        MetadataProperties.IsWritableWhenPrototyped, true);

    /// <summary>
    /// SSL Enabled and Validate Certificate are separate properties, so certificate validation has
    /// its own switch in the grid.
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition propertymetadataUseSsl =
      MetadataDefinition.Create(DeviceTcpLinkParameters.UseSslProperty,
        MetadataProperties.DisplayName, _("SSL Enabled"),
        MetadataProperties.PropertyGridOrder, 30,
        MetadataProperties.IsWritableWhenPrototyped, true);

    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition propertymetadataValidateCertificate =
      MetadataDefinition.Create(DeviceTcpLinkParameters.ValidateCertificateProperty,
        MetadataProperties.DisplayName, _("Validate Certificate"),
        MetadataProperties.PropertyGridOrder, 40,
        MetadataProperties.IsWritableWhenPrototyped, true);
  }
}
