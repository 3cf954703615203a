/*
 * Carries the progress of a data transfer: caller-supplied user data, the bytes transferred so
 * far, and an optional percentage that stays null when not given.
 */
namespace RALROVO.Core.RemoteAccess
{
    public struct DataTransferInfo
    {
        public object UserData;
        public long BytesTransferred;
        public int? TransferredPercentage;

        public DataTransferInfo(object userData, long bytesTransferred, int? transferredPercentage)
        {
            UserData = userData;
            BytesTransferred = bytesTransferred;
            TransferredPercentage = transferredPercentage;
        }
    }
}
