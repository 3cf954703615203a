using System.IO;
using RALROVO.Core.RemoteAccess;
using RALROVO.Service.Shared.Persistence;

namespace RALROVO.Service.Shared.RemoteAccess
{
    /// <summary>
    /// Used as callback output parameter
    /// </summary>
    /// <param name="stream">Network stream with binary framed data</param>
    public delegate void SyncReadFromStreamDelegate(Stream stream);
    /// <summary>
    /// Used as callback output parameter
    /// </summary>
    /// <param name="stream">Network stream with binary framed data</param>
    /// <param name="userData">User data - identifier for callback</param>
    public delegate object AsyncReadFromStreamDelegate(Stream stream, object userData);
    /// <summary>
    /// Used as callback input parameter
    /// </summary>
    /// <param name="stream">Network stream with binary framed data</param>
    public delegate void SyncWriteToStreamDelegate(Stream stream);
    /// <summary>
    /// Used as callback input parameter
    /// </summary>
    /// <param name="stream">Network stream with binary framed data</param>
    /// <param name="userData">User data - identifier for callback</param>
    public delegate void AsyncWriteToStreamDelegate(Stream stream,  object userData);
    /// <summary>
    /// Used as callback input parameter
    /// </summary>
    /// <param name="dataTransferInfo">complex</param>
    public delegate bool DataTransferProgressAndCancellationDelegate(DataTransferInfo dataTransferInfo);
    /// <summary>
    ///  Used as callback output parameter
    /// </summary>
    /// <param name="transferId">transfer unique identificator</param>
    /// <param name="result">result of the transfer</param>
    public delegate void DataTransferResultEventHandler(string transferId, DataTransferResult result);

    /// <summary>
    /// Enumaration of compression methods
    /// </summary>
    public enum TransferCompression
    {
        /// <summary>
        /// No compression
        /// </summary>
        None = 0,
        /// <summary>
        /// GZip compression
        /// </summary>
        GZip = 1,
        /// <summary>
        /// Deflate compression
        /// </summary>
        Deflate = 2,
        /// <summary>
        /// Best method
        /// </summary>
        Best = Deflate
    }

}
