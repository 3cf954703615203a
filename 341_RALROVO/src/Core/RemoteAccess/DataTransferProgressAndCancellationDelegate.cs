/*
 * Callback signature that receives a DataTransferInfo and returns a bool to its caller.
 */
namespace RALROVO.Core.RemoteAccess
{
    public delegate bool DataTransferProgressAndCancellationDelegate(
        DataTransferInfo dataTransferInfo);
}
