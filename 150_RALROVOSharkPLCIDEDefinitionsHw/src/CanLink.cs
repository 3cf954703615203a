/*
 * Defines the CAN and redundant CAN ("CAN(r)") link protocols, their configurable port and
 * bit-rate properties, and the property-grid metadata that names, groups and orders those
 * properties. A channel ID generator recognises channels whose link protocol is named "CAN" and
 * derives a 32-bit ID from an FNV-1 hash of the channel name. For a device, the parent channel's
 * name is hashed instead, so a device and its CAN channel get the same ID.
 */
using System.Collections.Generic;
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Can;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw;

internal class CanChannelIdGenerator : IHwChannelIdGenerator
{
    /// <summary>
    /// Protocols are compared by Name, not by reference, so any protocol named "CAN" matches. A
    /// null item, an item with no link protocol, or a "CAN(r)" channel all return false.
    /// </summary>
    public override bool Match(Item? channel)
    {
        if (channel is not null)
        {
            var hwProtocol = ChannelProperties.LinkProtocol.Get(channel);
            if (hwProtocol is not null) return hwProtocol.Name == CanLinkProtocol.Key.Name;
        }

        return false;
    }

    /// <summary>
    /// Returns 0 for null input, for an item that is neither a device nor a channel, and for a
    /// device without a parent or whose parent's protocol is not "CAN".
    /// </summary>
    public override uint ChannelId(Item? channelOrDevice)
    {
        var channelId = (uint)0;

        if (channelOrDevice is not null)
        {
            // Hashing the parent's name gives every device on the same CAN channel that channel's
            // ID.
            if (channelOrDevice.IsItem("device") && channelOrDevice.Parent is not null)
            {
                var hwProtocol = ChannelProperties.LinkProtocol.Get(channelOrDevice.Parent);
                if (hwProtocol is not null && hwProtocol.Name == CanLinkProtocol.Key.Name)
                {
                    var name = channelOrDevice.Parent.GetName();
                    channelId = RealTimeChannelDeployHelper.GetStringFNV1Hash32(name);
                }
            }
            else if (channelOrDevice.IsItem("channel"))
            {
                // This branch hashes the channel name without checking the channel's protocol, so
                // callers are expected to use Match first.
                channelId = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.GetName());
            }
        }

        return channelId;
    }
}

public class CanLinkProtocol : Protocol
{
    /// <summary>
    /// Shared instance whose Name the generator compares against.
    /// </summary>
    public static readonly Protocol Key = new CanLinkProtocol();

    // Properties
    [ItemDefinition]
    [Definition(typeof(CanLinkProtocol))]
    public static readonly PropertyDefinitionBase<ushort> CanPortProperty =
        PropertyDefinitions.DefineAggregable<ushort>($"{nameof(CanLinkProtocol)}.CanPort", 1,
            flags: PropertyFlags.Export | PropertyFlags.Configuration | PropertyFlags.ReadWrite);

    /// <summary>
    /// Property keys are prefixed with the class name, so this protocol's properties stay distinct
    /// from the same-named ones on CanLinkRedundancyProtocol. The default is CBR_125000, just as
    /// the port property defaults to 1.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(CanLinkProtocol))]
    public static readonly PropertyDefinitionBase<CanPortBitRates> BitRateProperty =
        PropertyDefinitions.DefineAggregable<CanPortBitRates>($"{nameof(CanLinkProtocol)}.BitRate", CanPortBitRates.CBR_125000,
            flags: PropertyFlags.Export | PropertyFlags.Configuration | PropertyFlags.ReadWrite);

    public override string Kind { get; } = "link";
    /// <summary>
    /// This is the name the channel ID generator matches on.
    /// </summary>
    public override string Name { get; } = "CAN";

    public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

    /// <summary>
    /// An empty array, so the protocol offers no co-protocols.
    /// </summary>
    private readonly Protocol[] m_SupportedCoProtocols = new Protocol[0];
}

public class CanLinkRedundancyProtocol : Protocol
{
    public static readonly Protocol Key = new CanLinkRedundancyProtocol();

    // Properties
    [ItemDefinition]
    [Definition(typeof(CanLinkRedundancyProtocol))]
    public static readonly PropertyDefinitionBase<ushort> CanPortProperty =
        PropertyDefinitions.DefineAggregable<ushort>($"{nameof(CanLinkRedundancyProtocol)}.CanPort", 1,
            flags: PropertyFlags.Export | PropertyFlags.Configuration | PropertyFlags.ReadWrite);

    /// <summary>
    /// Second port for the redundant line. It defaults to 2 so it does not clash with the primary
    /// port's default of 1.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(CanLinkRedundancyProtocol))]
    public static readonly PropertyDefinitionBase<ushort> CanPortRedundancyProperty =
        PropertyDefinitions.DefineAggregable<ushort>($"{nameof(CanLinkRedundancyProtocol)}.CanPortRedundancy", 2,
            flags: PropertyFlags.Export | PropertyFlags.Configuration | PropertyFlags.ReadWrite);

    [ItemDefinition]
    [Definition(typeof(CanLinkRedundancyProtocol))]
    public static readonly PropertyDefinitionBase<CanPortBitRates> BitRateProperty =
        PropertyDefinitions.DefineAggregable<CanPortBitRates>($"{nameof(CanLinkRedundancyProtocol)}.BitRate", CanPortBitRates.CBR_125000,
            flags: PropertyFlags.Export | PropertyFlags.Configuration | PropertyFlags.ReadWrite);

    public override string Kind { get; } = "link";
    /// <summary>
    /// Because this differs from "CAN", channels using this protocol fail
    /// CanChannelIdGenerator.Match.
    /// </summary>
    public override string Name { get; } = "CAN(r)";

    public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

    private readonly Protocol[] m_SupportedCoProtocols = new Protocol[0];
}

/// <summary>
/// The metadata is attached to the protocol types and properties above. Display strings go through
/// _() so the property grid can show translated text.
/// </summary>
internal static class LinkProtocolsMetadata
{
    // CAN
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition canLineParameters =
        MetadataDefinition.Create(typeof(CanLinkProtocol),
            MetadataProperties.PropertyGridGroupName, "CAN Line Parameters"._());

    /// <summary>
    /// Grid order 10 here and 15 for bit rate places the port above the bit rate in the "CAN Line
    /// Parameters" group.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition CanPortPropertyMetadata =
        MetadataDefinition.Create(CanLinkProtocol.CanPortProperty,
            MetadataProperties.DisplayName, "CAN Port"._(),
            MetadataProperties.PropertyGridOrder, 10);

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition BitRatePropertyMetadata =
        MetadataDefinition.Create(CanLinkProtocol.BitRateProperty,
            MetadataProperties.DisplayName, "Bit Rate"._(),
            MetadataProperties.PropertyGridOrder, 15);

    // CAN(r)
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition canRLineParameters =
        MetadataDefinition.Create(typeof(CanLinkRedundancyProtocol),
            MetadataProperties.PropertyGridGroupName, "CAN(r) Line Parameters"._());

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition CanPortProperty2Metadata =
        MetadataDefinition.Create(CanLinkRedundancyProtocol.CanPortProperty,
            MetadataProperties.DisplayName, "CAN Port"._(),
            MetadataProperties.PropertyGridOrder, 10);

    /// <summary>
    /// Orders 10, 20 and 30 list the primary port, then the redundancy port, then the bit rate.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition CanPortProperty3Metadata =
        MetadataDefinition.Create(CanLinkRedundancyProtocol.CanPortRedundancyProperty,
            MetadataProperties.DisplayName, "CAN Port - redundancy"._(),
            MetadataProperties.PropertyGridOrder, 20);

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition BitRateProperty2Metadata =
        MetadataDefinition.Create(CanLinkRedundancyProtocol.BitRateProperty,
            MetadataProperties.DisplayName, "Bit Rate"._(),
            MetadataProperties.PropertyGridOrder, 30);
}
