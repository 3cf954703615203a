using System;
using System.IO;
using RALROVO.AlarmServer.ServerAccess;
using RALROVO.ApplicationModel;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.RemoteAccess;

namespace RALROVO.AlarmServer.ApplicationModel
{
    /// <summary>
    /// A transfer with the alarm server run as a job of the progress dialog (the workers of the
    /// messaging editor 408 never came; written from its calls). Client data travels as the messaging
    /// engine 347 reads it (<see cref="AlarmServerClient.DownloadClientData"/>, gzip), the server's
    /// configuration through <see cref="AlarmServerClient.DownloadConfiguration"/>/<see cref="AlarmServerClient.UploadConfiguration"/>.
    /// </summary>
    public abstract class AlarmServerWorker : WorkItem
    {
        protected AlarmServerWorker(AlarmServerClient client, string workItemName)
            : base(workItemName)
        {
            Client = client;
        }

        public AlarmServerClient Client { get; private set; }

        /// <summary>Downloads the client data at <paramref name="dataId"/> and reads it into <see cref="AlarmServerWorker{T}.Data"/>.</summary>
        public static AlarmServerWorker<T> CreateDownload<T>(AlarmServerClient client, DataId dataId, Func<Stream, T> read, string workItemName)
        {
            return new AlarmServerWorker<T>(client, workItemName,
                w => client.DownloadClientData(dataId, TransferCompression.GZip, stream => w.Data = read(stream)));
        }

        /// <summary>Uploads <paramref name="data"/>, written by <paramref name="write"/>, as the client data at <paramref name="dataId"/>.</summary>
        public static AlarmServerWorker<T> CreateUpload<T>(AlarmServerClient client, DataId dataId, MetadataClientPart metadata, T data,
            Action<T, Stream> write, string workItemName)
        {
            return new AlarmServerWorker<T>(client, workItemName,
                w => client.UploadClientData(dataId, metadata, stream => write(data, stream), TransferCompression.GZip)) { Data = data };
        }
    }

    public class AlarmServerWorker<T> : AlarmServerWorker
    {
        private readonly Action<AlarmServerWorker<T>> m_Work;

        public AlarmServerWorker(AlarmServerClient client, string workItemName, Action<AlarmServerWorker<T>> work)
            : base(client, workItemName)
        {
            m_Work = work;
        }

        public T Data { get; set; }

        protected override void Work()
        {
            m_Work(this);
        }
    }
}
