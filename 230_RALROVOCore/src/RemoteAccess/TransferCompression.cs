/*
 * Declares delegates for synchronous and asynchronous stream reads and writes, for transfer
 * progress and result callbacks, and the compression choices for transfers.
 */
using System.IO;

namespace RALROVO.Core.RemoteAccess
{
    public delegate void SyncWriteToStreamDelegate(Stream stream);
    public delegate void SyncReadFromStreamDelegate(Stream stream);
    public delegate void AsyncWriteToStreamDelegate(Stream stream, object userData);
    public delegate object AsyncReadFromStreamDelegate(Stream stream, object userData);

    public delegate bool DataTransferProgressAndCancellationDelegate(DataTransferInfo dataTransferInfo);
    public delegate void DataTransferResultEventHandler(string transferId, DataTransferResult result);


    public enum TransferCompression
    {
        None = 0,
        GZip = 1,
        Deflate = 2,
        /// <summary>
        /// Best is an alias of Deflate, so both hold value 2.
        /// </summary>
        Best = Deflate
    }
}
