using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

/// <summary>
/// Base class for communication specific per instance parameters.
/// Each concrete subclass declares which protocol it belongs to via
/// DefiningProtocol so the InstanceModel can store at most one parameter
/// object per protocol.
/// </summary>
[InheritedExport]
public abstract class InstanceParameters : PropertyChangedNotifierBase, IRalrovoSerializable
{
    /// <summary>The protocol these parameters apply to (identified by its Name).</summary>
    public abstract Protocol DefiningProtocol { get; }

    public abstract string DefaultName { get; }

    public abstract void ReadFrom(IReader reader);
    public abstract void WriteTo(IWriter writer);

    /// <summary>Deep copy, used by InstanceModel.Clone().</summary>
    public abstract InstanceParameters Clone();

    // ----------- IRalrovoSerializable -----------------
    public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());
}

/// <summary>
/// Instantiates per instance parameters for a protocol and maps deploy
/// platforms to their protocol.
/// </summary>
[Export]
public sealed class InstanceParametersFactory
{
    /// <summary>
    /// Keyed case-insensitively, whereas InstanceModel uses default (case-sensitive) string keys.
    /// </summary>
    private readonly Dictionary<string, InstanceParameters> m_Prototypes;
        private Dictionary<DeployPlatform, Protocol> m_PlatformsToProtocol;

    [ImportingConstructor]
    public InstanceParametersFactory(
        [ImportMany] IEnumerable<InstanceParameters> prototypes)
    {
        // Every MEF-exported InstanceParameters subclass becomes a prototype, which is why the
        // base class carries InheritedExport.
        m_Prototypes = new Dictionary<string, InstanceParameters>(StringComparer.OrdinalIgnoreCase);

        foreach (InstanceParameters p in prototypes)
        {
            string protocolName = p.DefiningProtocol?.Name;
            // Prototypes without a protocol name are skipped silently.
            if (string.IsNullOrEmpty(protocolName))
            {
                continue;
            }

            // A second prototype for the same protocol fails composition instead of replacing the
            // first.
            if (m_Prototypes.TryGetValue(protocolName, out InstanceParameters existing))
            {
                throw new InvalidOperationException(
                    $"Protocol '{protocolName}' is already registered for " +
                    $"'{existing.GetType().Name}'");
            }
            m_Prototypes[protocolName] = p;
        }

        // Only the Modbus commissioning platform has a mapping. Any other platform gets null from
        // GetProtocol.
        m_PlatformsToProtocol = new()
        {
            {
                DeployPlatformsCommissioning.ModbusCommissioningPlatform,
                ModbusProtocol.Key
            }
        };
    }

    /// <summary>Creates a fresh parameter object for an explicit protocol, or null if none is registered.</summary>
    public InstanceParameters Create(Protocol protocol) =>
        string.IsNullOrEmpty(protocol?.Name) ||
        !m_Prototypes.TryGetValue(protocol.Name, out InstanceParameters prototype)
            ? null
            : prototype.Clone();

    public Protocol GetProtocol(DeployPlatform platform)
    {
        return
            platform is null ||
            !m_PlatformsToProtocol.TryGetValue(platform, out Protocol protocol)
                ? null
                : protocol;
    }

    /// <summary>
    /// Resolved once from the global MEF container on first use; the lazy mode makes concurrent
    /// first calls share one instance.
    /// </summary>
    public static InstanceParametersFactory Instance => s_Instance.Value;

    private static readonly Lazy<InstanceParametersFactory> s_Instance =
        new(
            () => GlobalContext.Container
                .GetExportedValue<InstanceParametersFactory>(),
            System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
}
