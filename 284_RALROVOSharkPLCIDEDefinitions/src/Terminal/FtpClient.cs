using System;
using System.Net;
using System.Threading.Tasks;
using RALROVO.FtpClient;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    /// <summary>
    /// The result of one FTP operation of the terminal's uploader.
    /// </summary>
    public enum FtpErrorCode
    {
        NoError,
        FailedToConnect,
        OperationFailed,
        Unspecified
    }

    /// <summary>
    /// The FTP client the terminal's FTP uploader (284) creates, written from that caller over the
    /// product's FTP client (007's RALROVOFtpClient, which transfers in binary mode): the server's host and port,
    /// passive mode, and a result code for each operation.
    /// </summary>
    public class FtpClient
    {
        readonly string m_Host;
        readonly int m_Port;
        readonly bool m_Passive;

        public string Username { get; set; }

        public string Password { get; set; }

        public FtpClient(string host, int port, bool passive, bool binaryTransfer)
        {
            m_Host = host;
            m_Port = port;
            m_Passive = passive;
        }

        RALROVOFtpClient Create() => new RALROVOFtpClient($"ftp://{m_Host}:{m_Port}", Username, Password, m_Passive);

        /// <summary>
        /// Deletes a remote file; a file that isn't there counts as deleted (as 007's client reports it).
        /// </summary>
        public FtpErrorCode DeleteFile(string remoteDirectory, string remoteName)
        {
            return Create().DeleteFile(remoteDirectory, remoteName) ? FtpErrorCode.NoError : FtpErrorCode.OperationFailed;
        }

        /// <summary>
        /// Uploads a local file; completes when the server confirmed it or the transfer failed (no connection:
        /// FailedToConnect, any other error: OperationFailed).
        /// </summary>
        public Task<FtpErrorCode> UploadFileToFtpAsync(string localName, string remoteDirectory, string remoteName)
        {
            var done = new TaskCompletionSource<FtpErrorCode>();
            var client = Create();
            client.OnUploadCompleted += (sender, error) => done.TrySetResult(ToErrorCode(error));
            client.UploadFile(localName, remoteDirectory, remoteName);
            return done.Task;
        }

        static FtpErrorCode ToErrorCode(Exception error)
        {
            if (error == null)
                return FtpErrorCode.NoError;
            var status = (error as WebException)?.Status;
            return status == WebExceptionStatus.ConnectFailure || status == WebExceptionStatus.NameResolutionFailure
                ? FtpErrorCode.FailedToConnect
                : FtpErrorCode.OperationFailed;
        }
    }
}
