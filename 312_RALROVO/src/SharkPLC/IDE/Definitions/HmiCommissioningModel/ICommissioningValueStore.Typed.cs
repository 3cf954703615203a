namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    /// <summary>
    /// Written from its caller (the Modbus value store): a value store whose root nodes are
    /// <typeparamref name="TNode"/>s, made of <typeparamref name="TSegment"/>s.
    /// </summary>
    public interface ICommissioningValueStore<TNode, TSegment> : ICommissioningValueStore
        where TNode : ICommissioningValueNode
        where TSegment : ICommissioningValueSegment
    {
    }
}
