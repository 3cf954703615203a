/*
 * Server worker for TLS connections that loads a certificate from a file path and password and
 * hands the current certificate to each connection it creates. Its maintenance hook runs a check
 * once the 30-second period has passed. The check compares the file's last-write and creation
 * times with those seen last and reloads the certificate when either differs, so a replaced file
 * applies to connections created afterwards. A load failure is logged and leaves the previous
 * certificate in place.
 */
using RALROVO.Core.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace RALROVO.Core.Networking.Tcp.Server
{
    /// <summary>
    /// TCP worker ssl for Async connections.
    /// </summary>
    [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
    class TcpAsyncSslServerWorker : TcpServerWorker<TcpAsyncSslConnection>
    {
        #region Attributes
        /// <summary>
        /// Path to the server certificate with private key to be a ssl server
        /// </summary>
        private readonly String m_ServerCertPath;
        /// <summary>
        /// Password to load the server certificate
        /// </summary>
        private readonly String m_ServerCertPassword;
        /// <summary>
        /// Loaded server certificate with private key
        /// </summary>
        private X509Certificate2 m_ServerCert;
        /// <summary>
        /// File timestamps recorded at the last reload made by the maintenance check. It is null
        /// until then and while the file is missing.
        /// </summary>
        private FileInfo m_ServerCertFileInfo;

        /// <summary>
        /// Period after which the ServerCertificate is checked for changes.
        /// </summary>
        private readonly TimeSpan m_SeverCertCheckPeriod = TimeSpan.FromSeconds(30);
        /// <summary>
        /// UTC time after which CustomMaintenanceAction next examines the file. The constructor
        /// sets it one period ahead.
        /// </summary>
        private DateTime m_NextCertCheckTimeStamp;
        #endregion

        [Obsolete("Use constructor with loggerFactory")]
        public TcpAsyncSslServerWorker(RalrovoTraceSource traceSource, String certPath, String certPass)
            : base(traceSource)
        {
            m_ServerCertPath = certPath;
            m_ServerCertPassword = certPass;

            m_NextCertCheckTimeStamp = DateTime.UtcNow.Add(m_SeverCertCheckPeriod);
            // A load failure here is only logged, and m_ServerCert stays null until a maintenance
            // reload succeeds.
            ReloadCertificate();
        }

        protected override TcpAsyncSslConnection CreateNewConnection(TcpWorkerInitialization initParams, Socket socket)
        {
            // Each connection gets the certificate that is current when it is created.
            return new TcpAsyncSslConnection(initParams, m_Connections_ReqOwnLock, socket, m_ServerCert);
        }

        protected override void RemoveConnection(TcpAsyncSslConnection connection)
        {
            connection.CloseSocket();
        }

        protected override void CustomMaintenanceAction()
        {
            DateTime utcNow = DateTime.UtcNow;
            if (utcNow > m_NextCertCheckTimeStamp)
            {
                try
                {
                    if (File.Exists(this.m_ServerCertPath))
                    {
                        FileInfo currentFileInfo = new FileInfo(this.m_ServerCertPath);
                        // m_ServerCertFileInfo is still null after the constructor's load, so the
                        // first check after the period reloads the file once even if it has not
                        // changed.
                        if (m_ServerCertFileInfo == null ||
                            m_ServerCertFileInfo.LastWriteTimeUtc != currentFileInfo.LastWriteTimeUtc ||
                            m_ServerCertFileInfo.CreationTimeUtc != currentFileInfo.CreationTimeUtc)
                        {
                            m_ServerCertFileInfo = currentFileInfo;
                            ReloadCertificate();
                        }
                    }
                    else
                    {
                        // Clearing the stored info means the file is reloaded as soon as it
                        // reappears, whatever its timestamps.
                        m_ServerCertFileInfo = null;
                    }

                    // Reached only when nothing threw. If the check fails, the timestamp stays as
                    // it was and the next maintenance call tries again.
                    m_NextCertCheckTimeStamp = utcNow.Add(m_SeverCertCheckPeriod);
                }
                catch (Exception)
                {
                    if (m_TraceSource != null)
                        RalrovoTraceSource.TraceEvent(m_TraceSource, System.Diagnostics.TraceEventType.Error, 0, "Server cert check failed");
                    m_Logger?.LogError( "Server cert check failed");
                }
            }
        }

        /// <summary>
        /// Starts or reloads the server certificate from the certPath.
        /// </summary>
        private void ReloadCertificate()
        {
            try
            {
                // The old certificate is disposed only after the new one has loaded, so a failed
                // load keeps the previous certificate.
                X509Certificate2 oldCert = m_ServerCert;
                m_ServerCert = new X509Certificate2(this.m_ServerCertPath, this.m_ServerCertPassword);
                oldCert?.Dispose();

                if (m_TraceSource != null)
                    RalrovoTraceSource.TraceEvent(m_TraceSource, System.Diagnostics.TraceEventType.Information, 0, "Server certificate loaded: {0}", this.m_ServerCertPath);
                m_Logger?.LogInformation( "Server certificate loaded: {0}", this.m_ServerCertPath);
            }
            catch (Exception ex)
            {
                if (m_TraceSource != null)
                    RalrovoTraceSource.TraceEvent(m_TraceSource, System.Diagnostics.TraceEventType.Error, 0, "Error when loading server certificate: {0}", ex.Message);
                m_Logger?.LogError("Error when loading server certificate: {0}", ex.Message);
            }
        }
    }
}
