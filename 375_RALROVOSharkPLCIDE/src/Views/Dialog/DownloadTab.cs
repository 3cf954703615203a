/*
 * Fetches the certificate chain that a TLS server presents, turns it into one certificate, encodes
 * it, and then either sends it to the controller or saves it as a .pem file. The command handler
 * drives the whole flow. ParseInput turns the entered text into a host and port, and Download
 * connects through ConnectTcpClientAsync and captures the chain during the handshake. The chain is
 * then encoded and sent or saved, depending on UploadDirectly. Every step runs inside one mediator
 * context whose token cancels the work and whose Notify reports status and errors, and the result,
 * which may be empty, always goes to the inspect command at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.X509;
using Microsoft.Win32;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DownloadTab: ViewModelBase, ILocallyCommandable
    {
        /// <summary>
        /// The controller item serves two purposes: it is the target for login and upload, and it
        /// supplies the initial directory for the save dialog.
        /// </summary>
        private readonly Item m_Controller;
        private readonly IEncodingStrategy m_Encoding;
        
        /// <summary>
        /// Read when the command executes: true sends the encoded certificate to the controller,
        /// false asks for a file to save it to.
        /// </summary>
        private bool m_UploadDirectly;
        private string m_Location;
        
        /// <summary>
        /// Gets the action mediator.
        /// </summary>
        public ActionMediator Mediator { get; }

        /// <summary>
        /// Gets or sets if the certificate should be uploaded directly.
        /// </summary>
        public bool UploadDirectly
        {
            get { return m_UploadDirectly; }
            set { ChangeProperty(ref m_UploadDirectly, value); }
        }

        /// <summary>
        /// Gets or sets the url to download.
        /// </summary>
        public string Location
        {
            get { return m_Location; }
            set { ChangeProperty(ref m_Location, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadTab"/> class.
        /// </summary>
        public DownloadTab(Item controller, ActionMediator mediator, IEncodingStrategy encoding)
        {
            m_Controller = controller;
            Mediator = mediator;
            m_Encoding = encoding;

            // The command can run only while the mediator is idle and the input text is non-empty.
            CommandList.AddRange(new[]
            {
                new RoutedCommandModel<string>(ManageCertificatesCommands.DownloadFromUrl,
                    async input =>
                    {
                        // Starts empty, so after a failure or cancellation the inspect command at
                        // the end receives an empty sequence.
                        var result = Enumerable.Empty<Certificate>();
                        using (var context = Mediator.CreateContext(null, null, true))
                        {
                            try
                            {
                                context.Notify(GT._("Downloading..."), ActionMediator.MessageTag.Status);
                                // Cancellation and errors from here on are caught below and
                                // reported through the same context.
                                var(host, port) = ParseInput(input);

                                var (chain, errors) = await Download(host, port, context.Token);

                                using(chain)
                                {
                                    // Every element of the chain is copied into an array and
                                    // passed to CreateFromChain, so the whole chain becomes a
                                    // single Certificate marked as having an external origin.
                                    var elements = new X509ChainElement[chain.ChainElements.Count];
                                    chain.ChainElements.CopyTo(elements, 0);
                                    result = new Certificate[] { CertificateParser.CreateFromChain(elements, X509AssetOrigin.External) };
                                    // Encoding runs on the thread pool under the context token, so
                                    // a cancellation before it starts skips it.
                                    var encoded = await Task.Run(() => result.First().Encode(m_Encoding), context.Token);

                                    if (UploadDirectly)
                                    {
                                        context.Notify(GT._("Uploading..."), ActionMediator.MessageTag.Status);
                                        await SendCertificate(encoded, context.Token);
                                    }
                                    else
                                    {
                                        var dir = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(m_Controller);
                                        var dlg = new SaveFileDialog
                                        {
                                            Title = GT._("Save certificate file"),
                                            Filter = GT._("Base64 ASCII Certificate File|*.pem"),
                                            InitialDirectory = FilePathHelpers.WithoutExtendedPrefix(dir)
                                        };

                                        var value = await dlg.ShowAsync();
                                        // Closing the dialog without a file throws
                                        // OperationCanceledException, which the handler swallows,
                                        // so nothing is reported.
                                        if (!value.HasValue)
                                            throw new OperationCanceledException();

                                        var info = new FileInfo(value.Value.FileName);
                                        var fileResult = await
                                                Task.Run(() => FileAccessLock.WriteTextSafe(info, encoded));
                                        // A failed write only posts an error; the certificate
                                        // stays in result and is still inspected afterwards.
                                        if (fileResult != FileAccessResult.Sucess)
                                            context.Notify(SH.Format(GT._("Error saving file: {0}"), info.FullName), ActionMediator.MessageTag.Error);
                                    }
                                }
                            }
                            catch (OperationCanceledException)
                            {
                            }
                            catch (SscpErrorException ex)
                            {
                                context.Notify(ex.Message, ActionMediator.MessageTag.Error);
                            }
                            catch (SocketException ex)
                            {
                                // Socket failures report only their numeric error code, not the
                                // exception message.
                                context.Notify(SH.Format(GT._("Network error ({0}) during certificate download"), ex.ErrorCode), ActionMediator.MessageTag.Error);
                            }
                            catch (Exception ex)
                            {
                                context.Notify(ex.Message, ActionMediator.MessageTag.Error);
                            }
                        }

                        // Runs after the context is disposed, whether the command succeeded,
                        // failed or was cancelled.
                        await RALROVO.SharkPLC.IDE.Definitions.Commands.ManageCertificatesCommands.InspectAsset.InvokeIfCan(result).ConfigureAwait(true).Post();
                    },
                    input => !Mediator.IsExecuting && !string.IsNullOrEmpty(input))
            });
        }

        private async Task SendCertificate(string encoded, CancellationToken token)
        {
            // The encoded text is sent as UTF-8 bytes from an in-memory stream whose length is
            // passed as the transfer size.
            var data = Encoding.UTF8.GetBytes(encoded);

            var (client, id) = await ClientHelpers.CreateClientAndLoginAsync(m_Controller, token);

            using (var ms = new MemoryStream(data))
            {
                // Writes to the controller path /certstore/usr_ca stamped with the current UTC
                // time; a false return becomes an SscpErrorException with WriteFailed, which the
                // handler reports.
                if (!client.SendData(id, ms, "/certstore/usr_ca", (uint)ms.Length, DateTime.UtcNow, token))
                    throw new SscpErrorException(ErrorCodes.WriteFailed);
                // The reboot is requested only after the write has succeeded.
                client.RebootPlc(id, false);
            }
        }

        private static (string host, int port) ParseInput(string input)
        {
            if (Uri.TryCreate(input, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                return (uri.Host, uri.Port);
            }
            if (input.Contains(":"))
            {
                var split = input.Split(':');
                return (split[0], int.TryParse(split.ElementAtOrDefault(1), out var val) ? val : 443);
            }

            return (input, 443);
        }

        /// <summary>
        /// The validation callback records the policy errors and keeps the chain. It returns true
        /// so the handshake completes even when the chain fails validation, which lets untrusted or
        /// self-signed chains still be captured. Both the TLS stream and the TCP client are closed
        /// once the handshake ends.
        /// </summary>
        private async Task<(X509Chain chain, SslPolicyErrors errors)> Download(string host, int port, CancellationToken token)
        {
            X509Chain chain = null;
            SslPolicyErrors errors = SslPolicyErrors.None;

            using (var client = new TcpClient())
            {
                await ConnectTcpClientAsync(client, host, port, token);

                using (var sslStream = new SslStream(client.GetStream(),
                    false, (obj, cert, innerChain, innerErrors) =>
                    {
                        errors = innerErrors;
                        // Builds a new X509Chain from the callback chain's context; the caller
                        // owns it and disposes it.
                        chain = new X509Chain(innerChain.ChainContext);
                        return true;
                    }))
                {
                    // The host string is also used as the TLS server name.
                    await sslStream.AuthenticateAsClientAsync(host);
                }
            }

            return (chain, errors);
        }

        /// <summary>
        /// Connect a <see cref="TcpClient" />.
        /// </summary>
        /// <param name="client">
        /// The <see cref="TcpClient" /> to connect.
        /// </param>
        /// <param name="host">
        /// The Host (hostname, ipv4 or ipv6) to connect to.
        /// </param>
        /// <param name="port">
        /// The port to connect to.
        /// </param>
        /// <param name="token">
        /// The CancellationToken
        /// </param>
        /// <returns>
        /// A Task that performs the action (connecting <see cref="TcpClient" />).
        /// </returns>
        private async Task ConnectTcpClientAsync(TcpClient client, string host, int port, CancellationToken token)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // Stops before registering the close callback if cancellation has already been
            // requested.
            token.ThrowIfCancellationRequested();

            // A cancellation closes the client, which aborts a pending ConnectAsync; the
            // registration is removed when this block exits.
            using (token.Register((Action)client.Close))
            {
                try
                {
                    token.ThrowIfCancellationRequested();

                    await client.ConnectAsync(host, port).ConfigureAwait(false);
                }
                catch when(token.IsCancellationRequested)
                {
                    /* ignore this on cancel */
                }
            }
        }
    }
}
