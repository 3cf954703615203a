/*
 * Event handler signature that receives a transfer id string and its DataTransferResult.
 */
namespace RALROVO.Core.RemoteAccess
{
    public delegate void DataTransferResultEventHandler(string transferId, DataTransferResult result);
}
