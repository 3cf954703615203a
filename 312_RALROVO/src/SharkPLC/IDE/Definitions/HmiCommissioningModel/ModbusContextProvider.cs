/*
 * Registers Modbus commissioning support under the key modbuscommissioning. Each call creates a
 * new ModbusCommissioningDriver, or a new ModbusCommissioningValueStore for the given target and
 * platform.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel.Modbus;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;

[CommissioningContextProviderExport("modbuscommissioning")]
public sealed class ModbusContextProvider
    : ICommissioningContextProvider
{
    public ICommissioningDriver CreateDriver() => new ModbusCommissioningDriver();

    /// <summary>
    /// The store's constructor throws ArgumentNullException for a null target or platform.
    /// </summary>
    public ICommissioningValueStore CreateStore(ItemReference target, DeployPlatform platform)
        => new ModbusCommissioningValueStore(target, platform);
}
