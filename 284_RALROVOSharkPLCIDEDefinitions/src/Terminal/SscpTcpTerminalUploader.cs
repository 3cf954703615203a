/*
 * Uploads files to, and clears directories on, an SSCP terminal over TCP, either directly or
 * through a proxy; it also defines the SSCP terminal channel protocol and its grid metadata.
 * UploadFiles and ClearDirectory run the same steps in the same order. First ConnectionInformation
 * turns the terminal's parameter object into a host, port, credentials and flags, and
 * InitializeConnection builds a client that is not yet connected. Then the operation connects,
 * sets the pre-login timeouts, logs in, sets the normal timeouts, does its work, optionally
 * reboots, logs out and disconnects in finally. Failures come back as an ErrorCodes value and as
 * trace entries from EmitError and EmitWarning. While files are sent, the client's progress events
 * update the current task's status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    public class SscpTerminalUploader : ProtocolUploader
    {
        /// <summary>
        /// These are exactly the two parameter types that
        /// ConnectionInformation.TryCreateForTerminal handles. A protocol added here also needs a
        /// branch there; otherwise the operation ends with the unsupported-protocol error.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols => new[] { SscpTcpTerminalProtocol.Key, Base.Definitions.SscpTcpProxyTerminalProtocol.Key };

        /// <summary>
        /// Subscribed only between login and logout in UploadFiles, and it does nothing when no
        /// task is current. Completion is capped at 99.9, so a reported 100 shows as 99.9 while the
        /// call is still running. The "###" format rounds to a whole number, so 42.6 becomes "43".
        /// userData is the local full path that UploadFiles passes to SendData.
        /// </summary>
        private static void client_OperationProgress(object sender, double percent, object userData)
        {
            if (TaskInstance.Current != null)
            {
                TaskInstance.Current.CompletionStatus = Math.Min(99.9, percent);
                TaskInstance.Current.OperationStatus = SH.Format(GT._("Uploading file: {0} % transferred ({1})"), percent.ToString("###"), userData != null ? (string)userData : string.Empty);
            }
        }

        /// <summary>
        /// The category template for trace entries; EmitWarning and EmitError fill it with the
        /// controller's name.
        /// </summary>
        private static string EmitPrefixText = GT._("Uploading files for {0}");
        /// <summary>
        /// A single zero-length array shared as SubItems by every trace entry, so no entry
        /// allocates its own.
        /// </summary>
        private static readonly Item[] m_Empty = new Item[0];

        /// <summary>
        /// Builds a trace entry tied to the controller and reports it as a warning. msg goes
        /// through string.Format with parameters, so it is treated as a composite format string.
        /// </summary>
        public static void EmitWarning(Item controller, string msg, params object[] parameters)
        {
            var item = new CommonTraceEntryContent()
            {
                Item = controller,
                SubItems = m_Empty,
                Category = string.Format(EmitPrefixText, controller.GetName()),
                Message = string.Format(msg, parameters)
            };
            CommonTaskHelpers.EmitWarning(item);
        }

        /// <summary>
        /// Builds the same entry as EmitWarning but reports it as an error. TryCreateForTerminal
        /// calls it before it returns false, so its callers only need to return a failure code.
        /// </summary>
        public static void EmitError(Item controller, string msg, params object[] parameters)
        {
            var item = new CommonTraceEntryContent()
            {
                Item = controller,
                SubItems = m_Empty,
                Category = string.Format(EmitPrefixText, controller.GetName()),
                Message = string.Format(msg, parameters)
            };
            CommonTaskHelpers.EmitError(item);
        }

        /// <summary>
        /// Connection data that can only be created through TryCreateForTerminal, because the
        /// constructor and all setters are private.
        /// </summary>
        private sealed class ConnectionInformation
        {
            /// <summary>
            /// Reads the terminal's connection parameters and chooses a branch by the concrete type
            /// of their definition. When it returns false, information is null and an error has
            /// already been emitted for the terminal.
            /// </summary>
            public static bool TryCreateForTerminal(Item terminal, out ConnectionInformation information)
            {
                var cp = TerminalProperties.ConnectionParameters.Get(terminal);
                var definition = TerminalConnectionParameters.ConnectionParametersDefinition.Get(cp);

                information = null;

                // A direct terminal uses its host exactly as stored and has an empty ProxyId.
                // EnableSsl, ValidateCertificates and SlowConnection keep their default of false.
                if (definition is SscpTcpTerminalParameters td)
                {
                    information = new ConnectionInformation()
                    {
                        SlaveAddress = SscpTcpTerminalParameters.SlaveAddress.Get(td),
                        Host = SscpTcpTerminalParameters.Host.Get(td),
                        Port = SscpTcpTerminalParameters.TcpPort.Get(td),
                        ProxyId = "",
                        Username = SscpTcpTerminalParameters.User.Get(td),
                        Password = SscpTcpTerminalParameters.Password.Get(td)
                    };
                }
                else if (definition is Base.Definitions.SscpTcpProxyTerminalParameters pd)
                {
                    if (!ConnectionParametersGroup.TryParseProxyConnectionString(Base.Definitions.SscpTcpProxyTerminalParameters.Host.Get(pd), out var parsed))
                    {
                        EmitError(terminal, GT._("Unable to parse Host"));
                        return false;
                    }

                    // SlowConnection is set to true only in this branch, so only proxied terminals
                    // get the longer timeouts in UpdateTimeouts.
                    information = new ConnectionInformation()
                    {
                        SlaveAddress = Base.Definitions.SscpTcpProxyTerminalParameters.SlaveAddress.Get(pd),
                        Host = parsed.Host,
                        Port = Base.Definitions.SscpTcpProxyTerminalParameters.TcpPort.Get(pd),
                        ProxyId = Base.Definitions.SscpTcpProxyTerminalParameters.ProxyId.Get(pd),
                        Username = Base.Definitions.SscpTcpProxyTerminalParameters.User.Get(pd),
                        Password = Base.Definitions.SscpTcpProxyTerminalParameters.Password.Get(pd),
                        EnableSsl = parsed.SslEnabled,
                        ValidateCertificates = parsed.CertificateValidation,
                        SlowConnection = true
                    };
                }
                else
                {
                    // Any other parameter type ends the operation here, with an error that names
                    // its protocol.
                    EmitError(terminal, SH.Format(GT._("Unsupported protocol `{0}`"), definition.DefiningProtocol.Name));
                    return false;
                }

                return true;
            }

            public byte SlaveAddress { get; private set; }

            public string Host { get; private set; }

            public int Port { get; private set; }

            public string ProxyId { get; private set; }

            public string Username { get; private set; }

            public string Password { get; private set; }

            public bool EnableSsl { get; private set; }

            public bool ValidateCertificates { get; private set; }

            public bool SlowConnection { get; private set; }

            private ConnectionInformation()
            {
            }
        }

        /// <summary>
        /// Sets the client's two timeouts for the current stage of the session. The normal value is
        /// 15 s when SlowConnection is set and 5 s otherwise; before login, a slow connection also
        /// raises the first timeout to 30 s. For example, a proxied terminal gets (30, 15) before
        /// login and (15, 15) after it, while a direct terminal gets (5, 5) both times. Both
        /// operations call this after Connect and again after a successful login.
        /// </summary>
        private static void UpdateTimeouts(SharkTcpClient sscpClient, ConnectionInformation information, bool isLoggedIn)
        {
            var normalTimeout = information.SlowConnection ? TimeSpan.FromSeconds(15.0) : TimeSpan.FromSeconds(5.0);

            if (isLoggedIn)// Lower timeout, after login
            {
                sscpClient.ChangeTimeouts(normalTimeout, normalTimeout);
            }
            else // Higher timeout for not yet logged in terminal.
            {
                sscpClient.ChangeTimeouts( information.SlowConnection ? TimeSpan.FromSeconds(30.0) : TimeSpan.FromSeconds(5.0), normalTimeout);
            }
        }

        /// <summary>
        /// Creates the client and the TCP endpoint from the connection data but does not connect.
        /// The client starts with 5 s timeouts, which UpdateTimeouts later replaces, and uses no
        /// checksum. The caller owns the client and disconnects it in finally.
        /// </summary>
        private (SharkTcpClient, TcpConnectionParameters) InitializeConnection(ConnectionInformation information)
        {
            var connectionParameters = new TcpConnectionParameters(information.Host, information.Port, information.EnableSsl, information.ValidateCertificates);
            var sscpClient = new SharkTcpClient(10240, TimeSpan.FromSeconds(5.0), TimeSpan.FromSeconds(5.0), ProtocolParser.ChecksumType.None);
            return (sscpClient, connectionParameters);
        }

        /// <summary>
        /// Returns Ok only when login succeeds and nothing throws; an SscpErrorException returns
        /// the device's error code, and any other failure returns the default error.
        /// </summary>
        public override ErrorCodes UploadFiles(UploadFileParameters param)
        {
            const ErrorCodes defaultError = (ErrorCodes)(4095); // To be FTP like error, assume 0xfff as a default error

            // This fails before any client exists, so there is nothing to disconnect, and the
            // reason has already been emitted.
            if (!ConnectionInformation.TryCreateForTerminal(param.Device, out var information))
            {
                return defaultError;
            }

            var (sscpClient, connectionParameters) = InitializeConnection(information);

            TaskInstance.Current.OperationStatus = GT._("Connecting");

            var lastError = defaultError;

            try
            {
                // Connect
                if (!sscpClient.Connect(connectionParameters))
                {
                    // Returns inside try still run finally, so the client is disconnected on every
                    // path out of the method.
                    return defaultError;
                }


                UpdateTimeouts(sscpClient, information, false);

                // ProxyId goes along with the credentials; it is empty for a direct terminal.
                if (!sscpClient.LoginExtended(information.SlaveAddress, information.Username, information.Password, information.ProxyId))
                {
                    return defaultError;
                }

                UpdateTimeouts(sscpClient, information, true);

                // Set only after login; any later exception replaces it with an error code.
                lastError = ErrorCodes.NoError;

                sscpClient.OperationProgress += client_OperationProgress;

                // Directories are cleared before any file is sent. A null list skips this step,
                // and the clear results are not checked here.
                if (param.DeleteDirectoryIds != null)
                {
                    for (var i = 0; i < param.DeleteDirectoryIds.Length; i++)
                    {
                        sscpClient.ClearDirectory(information.SlaveAddress, param.DeleteDirectoryIds[i]);
                    }
                }

               // Cancellation is checked before each file. Once it is requested, the remaining
               // files are skipped, and unless something threw, the result stays NoError.
               for (var i = 0; i < param.Files.Length && !param.CT.IsCancellationRequested; i++)
                {
                    var finfo = new FileInfo(param.Files[i].LocalName);
                    // The file is opened read-only with shared read access. A null stream is
                    // passed over without a message, and an empty file only produces a warning.
                    finfo.PerformActionSafe(fs =>
                    {
                        if (fs != null)
                        {
                            if (fs.Length > 0)
                            {
                                // The remote name joins the path and the name with a slash, so
                                // "cfg" and "a.bin" give "cfg/a.bin". The length is cast to uint,
                                // and the local full path is passed as userData for the progress
                                // text.
                                sscpClient.SendData(information.SlaveAddress, fs, param.Files[i].RemotePath + "/" + param.Files[i].RemoteName, (uint)fs.Length, DateTime.UtcNow, param.CT, finfo.FullName);
                            }
                            else
                            {
                                EmitWarning(param.Device, SH.Format(GT._("Filename '{0}' has zero size and will be skipped in upload."), param.Files[i].LocalName));
                            }

                        }
                    }, FileMode.Open, FileAccess.Read, FileShare.Read);
                }

                if (param.RestartAfterUpload)
                {
                    // The reboot is requested while still logged in, before the handler is removed
                    // and before logout.
                    sscpClient.RebootPlc(information.SlaveAddress, false);
                }

                sscpClient.OperationProgress -= client_OperationProgress;

                // Logout
                sscpClient.Logout(information.SlaveAddress);
            }
            catch (SscpErrorException ex)
            {
                // The device's numeric error code is cast directly to ErrorCodes and becomes the
                // result.
                lastError = (ErrorCodes)ex.ErrorCode;
            }
            catch
            {
                lastError = defaultError;
            }
            finally
            {
                sscpClient.Disconnect();
            }

            return lastError;
        }

        /// <summary>
        /// Follows the same connect, timeout and login steps as UploadFiles. The result becomes
        /// NoError only when at least one ClearDirectory call returns true; if every call returns
        /// false, or DirectoryIds is empty, the default error stays.
        /// </summary>
        public override ErrorCodes ClearDirectory(ClearDirectoryParameters param)
        {
            const ErrorCodes defaultError = (ErrorCodes)(4095); // To be FTP like error, assume 0xfff as a default error
            var lastError = defaultError;

            if (!ConnectionInformation.TryCreateForTerminal(param.Device, out var information))
            {
                return defaultError;
            }

            var (sscpClient, connectionParameters) = InitializeConnection(information);

            TaskInstance.Current.OperationStatus = GT._("Connecting");

            try
            {
                // Connect
                if (!sscpClient.Connect(connectionParameters))
                {
                    return defaultError;
                }

                UpdateTimeouts(sscpClient, information, false);

                if (!sscpClient.LoginExtended(information.SlaveAddress, information.Username, information.Password, information.ProxyId))
                {
                    return defaultError;
                }

                UpdateTimeouts(sscpClient, information, true);

                //Clearing the directory
                for (var i = 0; i < param.DirectoryIds.Length; i++)
                {
                    if (sscpClient.ClearDirectory(information.SlaveAddress, param.DirectoryIds[i]))
                    {
                        lastError = ErrorCodes.NoError;
                    }
                }

                if (param.RestartAfterDelete)
                {
                    sscpClient.RebootPlc(information.SlaveAddress, false);
                }

                // Logout
                sscpClient.Logout(information.SlaveAddress);
            }
            catch (SscpErrorException ex)
            {
                lastError = (ErrorCodes)ex.ErrorCode;
            }
            catch
            {
            }
            finally
            {
                sscpClient.Disconnect();
            }

            return lastError;
        }
    }

    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Local consistency of "), SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Local consistency of name policy")]
    public class SscpTerminalChannelProtocol : Protocol
    {
        private Protocol[] m_SupportedCoProtocols = new Protocol[]
        {
            Hw.TcpLinkProtocol.Key
        };

        public static readonly Protocol Key = new SscpTerminalChannelProtocol();

        public override string Kind
        {
            get
            {
                return "terminalChannel";
            }
        }

        public override string Name
        {
            get
            {
                return "SSCP";
            }
        }

        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get
            {
                return m_SupportedCoProtocols;
            }
        }

        /// <summary>
        /// Built on first access and reused after that. For the TCP link co-protocol it sets a
        /// default device address and port, but only when the property being initialized is
        /// LinkProtocolParameters; other properties are left as they are.
        /// </summary>
        protected override IEnumerable<ProtocolParametersInitializer> ParametersInitializator
        {
            get
            {
                if (m_ParametersInitializator == null)
                {
                    m_ParametersInitializator = new List<ProtocolParametersInitializer>
                    {
                       new ProtocolParametersInitializer
                       {
                            Protocol = Hw.TcpLinkProtocol.Key,
                            Initializer = (dp, prop) =>
                            {
                                if (prop.Equals(TerminalAssignedDeviceProperties.LinkProtocolParameters))
                                {
                                    Hw.DeviceTcpLinkParameters.DeviceIpAddressProperty.Set(dp, "127.0.0.1");
                                    Hw.DeviceTcpLinkParameters.DevicePortProperty.Set(dp, 12346u);
                                }
                            }
                        }
                    };
                }

                return m_ParametersInitializator;
            }
        }

        private List<ProtocolParametersInitializer> m_ParametersInitializator;
    }

    /// <summary>
    /// Gives the channel protocol type its own property grid group name.
    /// </summary>
    public static class SscpTerminalChannelProtocolMetadata
    {
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_SscpTerminalChannelProtocolMetadata = MetadataDefinition.Create(typeof(SscpTerminalChannelProtocol),

                MetadataProperties.PropertyGridGroupName, GT._("SSCP Protocol Parameters")
                );
    }
}
