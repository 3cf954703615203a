using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    /// <summary>
    /// Written from its callers (the commissioning drivers' base, the Modbus value node): a
    /// commissioning value node made from the platform parameters of kind <typeparamref name="TParameters"/>
    /// of its dataset instance; a driver takes only the nodes of its own parameter kind.
    /// </summary>
    public interface ICommissioningNode<out TParameters> : ICommissioningValueNode
        where TParameters : InstanceParameters
    {
    }
}
