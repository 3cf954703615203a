/*
 * Handler receiving a transfer id string and its DataTransferResultObsolete outcome.
 */
namespace RALROVO.Core.RemoteAccess
{
    public delegate void DataTransferResultEventHandlerObsolete(string transferId, DataTransferResultObsolete result);
}
