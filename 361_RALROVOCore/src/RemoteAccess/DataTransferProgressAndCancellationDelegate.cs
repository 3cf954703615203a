/*
 * Progress and cancellation hook taking a DataTransferInfoObsolete and returning a bool.
 */
namespace RALROVO.Core.RemoteAccess
{
    public delegate bool DataTransferProgressAndCancellationDelegate(DataTransferInfoObsolete dataTransferInfo);
}
