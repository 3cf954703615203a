using System;
using System.IO;
using System.ServiceModel;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Remote.Server;
using RALROVO.Core.Access.Server;
using System.Runtime.CompilerServices;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.RemoteAccess
{
    /// <summary>
    /// Delegat pro probihajici prenos dat.
    /// </summary>
    /// <returns>False znamena terminaci probihajiciho prenosu.</returns>
    public delegate bool DataTransferProgressAndCancellationDelegate(DataTransferInfo dataTransferInfo);
    /// <summary>
    /// Delegat pro zachyceni akce zapisu na vzdaleny server.
    /// </summary>
    /// <param name="stream">Stream na objektu</param>
    public delegate void SyncWriteToStreamDelegate(Stream stream);
    /// <summary>
    /// Delegat pro zachyceni akce zapisu na vzdaleny server.
    /// </summary>
    /// <param name="stream">Stream na objektu</param>
    /// <param name="userData">Uzivatelska data</param>
    public delegate void AsyncWriteToStreamDelegate(Stream stream, object userData);
    /// <summary>
    /// Delegat pro zachyceni akce cteni ze vzdaleneho serveru.
    /// </summary>
    /// <param name="stream">Stream nad objektem</param>
    public delegate void SyncReadFromStreamDelegate(Stream stream);
    /// <summary>
    /// Delegat pro zachyceni akce cteni ze vzdaleneho serveru. Umoznuje take vraceni nejakeho objektu jako vysledku onuvky.
    /// </summary>
    /// <param name="stream">Stream na objektu</param>
    /// <param name="userData">Uzivatelska data</param>
    /// <returns>
    /// Objekt z asynchroniho cteni
    /// Jedna se o nalkonovani navratove hodnoty na delegat EndGetContentFromServer.delegate object EndGetContentFromServer(IAsyncResult ar);
    /// v ramci Begin a End async IAsyncResult pattern návrhového vzos. 
    /// </returns>
    public delegate object AsyncReadFromStreamDelegate(Stream stream, object userData);

    /// <summary>
    /// Komprese při přenosu
    /// </summary>
    public enum TransferCompression
    {
        /// <summary>
        /// Bez komprese
        /// </summary>
        None = 0,
        /// <summary>
        /// GZip
        /// </summary>
        GZip = 1,
        /// <summary>
        /// Deflate
        /// </summary>
        Deflate = 2,
        /// <summary>
        /// Nejlepší
        /// </summary>
        Best = Deflate,
    }

    /// <summary>
    /// Notifikuje klienta o výsledku asynchroniního prenosu.
    /// </summary>
    /// <param name="transferId">Transfer ID</param>
    /// <param name="result">Výsledek</param>
    public delegate void DataTransferResultEventHandler(string transferId, DataTransferResult result);
}
