/*
 * Adapts the untyped ICommissioningDriver read and write calls to a driver bound to one node type.
 * ReadAsync and WriteAsync pass the incoming node through Expect, then hand it to the abstract
 * core methods. Subclasses implement those core methods together with the transport attach and
 * detach hooks.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel.Modbus
{
    public abstract class CommissioningDriverBase<TNode, TParameters> : ICommissioningDriver where TNode : ICommissioningNode<TParameters> where TParameters : InstanceParameters
    {
        public abstract void AttachTransport(RALROVO.Drivers.SscpClient.SharkClient<byte> transport, byte header);
        public abstract void DetachTransport();

        public Task<Value> ReadAsync(ICommissioningValueNode node, CancellationToken token)
            => ReadCoreAsync(Expect(node), token);
        public Task WriteAsync(ICommissioningValueNode node, Value value, CancellationToken token)
            => WriteCoreAsync(Expect(node), value, token);

        /// <summary>
        /// Throws InvalidOperationException naming both types when it receives a node of another
        /// type or null; a null node is reported as &lt;null&gt;.
        /// </summary>
        private TNode Expect(ICommissioningValueNode node)
        {
            if (node is TNode want) return want;
            throw new InvalidOperationException(
                $"{GetType().Name} received a node of type {node?.GetType().Name ?? "<null>"} but expects {typeof(TNode).Name}.");
        }

        protected abstract Task<Value> ReadCoreAsync(TNode node, CancellationToken token);
        protected abstract Task WriteCoreAsync(TNode node, Value value, CancellationToken token);
    }
}
