/*
 * Driver contract that attaches and detaches a SharkClient transport with a header byte, and reads
 * or writes node values asynchronously with cancellation tokens.
 */
using System.Threading;
using System.Threading.Tasks;

using RALROVO.Drivers.SscpClient;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    public interface ICommissioningDriver
    {
        void AttachTransport(SharkClient<byte> transport, byte header);
        void DetachTransport();
        Task<Value> ReadAsync(ICommissioningValueNode node, CancellationToken token);
        Task WriteAsync(ICommissioningValueNode node, Value value, CancellationToken token);
    }
}
