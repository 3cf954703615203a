/*
 * Holds the Modbus commissioning value trees for one hardware target, with one root node per first
 * entry of an instance's parent chain, keyed by that entry's full-name identifier. Construction
 * resolves the target's channel id and reads the device address from the target item's device
 * parameters, so the target must resolve to an item whose parameters are ModbusDeviceParameters.
 * Segments are found by taking an instance's parent chain, getting or creating the node for the
 * chain's first entry, and resolving the whole chain from that root.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;

#nullable enable

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;

public sealed class ModbusCommissioningValueStore(ItemReference target, DeployPlatform platform)
    : ICommissioningValueStore<ModbusValueNode, ModbusValueSegment>
{
    public ItemReference Target { get; } = target ?? throw new ArgumentNullException(nameof(target));

    /// <summary>
    /// Computed once at construction; Generate throws for a target that is neither a channel nor a
    /// device item.
    /// </summary>
    public uint ChannelId { get; } = Generate(target);

    public DeployPlatform Platform { get; } = platform ?? throw new ArgumentNullException(nameof(platform));

    public byte DeviceAddress { get; } = ((ModbusDeviceParameters)DeviceProperties.DeviceParameters.Get(target.Element!)!).DeviceAddress;

    private readonly Dictionary<IIdentifier, ModbusValueNode> m_RootNodes = new();
    private readonly object m_NodesLock = new();

    public ICommissioningValueSegment? GetCreateValueSegment(InstanceModel model)
    {
        Span<InstanceModel> chain = InstanceModel.GetParentChainAndSelf(model);

        // An empty chain, or a root that could not be obtained, yields null; otherwise the root
        // resolves the full chain and may create missing segments.
        return !chain.IsEmpty && TryGetCreateRootValueNode(chain[0], out ICommissioningValueNode? root)
            ? root.ResolveSegment(chain, createIfNotPresent: true)
            : null;
    }

    /// <summary>
    /// Looks up the model's own identifier, not its chain root, so only a model that is itself a
    /// root is found; nothing is created.
    /// </summary>
    public bool TryGetRootValueNode(InstanceModel model, out ICommissioningValueNode? root)
    {
        if (m_RootNodes.TryGetValue(model.FullNameIdentifier, out ModbusValueNode? value))
        {
            root = value;
            return true;
        }

        root = null;
        return false;
    }

    public bool TryGetCreateRootValueNode(InstanceModel model, out ICommissioningValueNode? root)
    {
        Span<InstanceModel> chain = InstanceModel.GetParentChainAndSelf(model);
        if (chain.IsEmpty)
        {
            root = null;
            return false;
        }

        InstanceModel rootModel = chain[0];
        // Keyed by the root's identifier, so every instance under the same root shares one node,
        // bound to this store.
        root = m_RootNodes.GetCreate(rootModel.FullNameIdentifier, () => new ModbusValueNode(rootModel, this));

        return root is not null;
    }

    /// <summary>
    /// Drops every root node, so later lookups build fresh nodes.
    /// </summary>
    public void Clear() => m_RootNodes.Clear();

    private static uint Generate(ItemReference target)
    {
        Item? element = target.Element;

        switch (element?.TypeId)
        {
            case "channel":
                return HwChannelIdGenerators.Current.Get(element).ChannelId(element);
            case "device":
                // A device's id comes from the generator of its enclosing channel, but is computed
                // for the device item itself.
                Item? channel = element.ParentsFirstOrDefault("channel");
                return HwChannelIdGenerators.Current.Get(channel).ChannelId(element);
        }

        // Also reached when the target does not resolve, which the message shows as <unresolved>.
        throw new InvalidOperationException($"Unexpected target type: '{element?.TypeId ?? "<unresolved>"}'");
    }
}
