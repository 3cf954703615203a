/*
 * Defines the connection settings a controller carries and turns them into a connected, logged-in
 * client. Stored properties hold the credentials, the slave address, the connection type string
 * and a nested ConnectionParameters object. Computed properties derive from these an
 * IConnectionParameters value and a matching SharkClient. CreateClientAndLogin runs the steps in a
 * fixed order: validate the group, read the credentials, build the client, connect, set login
 * timeouts, log in, then retune the timeouts. Validation messages go to error and warning
 * callbacks, and any error stops the process before a client is created.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class ConnectionParametersGroup : ItemParameters
    {
        [ItemDefinition, Definition(typeof(ConnectionParametersGroup))]
        public static readonly PropertyDefinitionBase<string> User =
            PropertyDefinitions.DefineAggregable("Controller.Group.user", "admin");

        [ItemDefinition, Definition(typeof(ConnectionParametersGroup))]
        public static readonly PropertyDefinitionBase<string> Password =
            PropertyDefinitions.DefineAggregable("Controller.Group.password", "rw");

        [ItemDefinition, Definition(typeof(ConnectionParametersGroup))]
        public static readonly PropertyDefinitionBase<byte> SlaveAddress =
            PropertyDefinitions.DefineAggregable("Controller.Group.slaveaddress", (byte)1);

        /// <summary>
        /// The factory passes the group's current connection type string to each new nested
        /// parameters object it creates.
        /// </summary>
        [ItemDefinition, Definition(typeof(ConnectionParametersGroup))]
        public static readonly PropertyDefinitionBase<ConnectionParameters> ConnectionParametersDefinition =
            PropertyDefinitions.DefineAggregable<ConnectionParameters>("Controller.Group.ConnectionParametersDefinition", null,
                x => new ConnectionParameters(ConnectionTypeProperty.Get(x)));

        [ItemDefinition, Definition(typeof(ConnectionParametersGroup))]
        public static readonly PropertyDefinitionBase<string> ConnectionTypeProperty =
            PropertyDefinitions.DefineAggregable("Controller.Group.ConnectionType", "Tcp");

        /// <summary>
        /// Derived from the nested parameters. "Tcp" and "Serial" map directly to their parameter
        /// types, "Proxy" goes through TryParseProxyConnectionString, and any other type id throws
        /// NotImplementedException.
        /// </summary>
        [ItemDefinition, Definition(typeof(ConnectionParametersGroup))]
        public static readonly PropertyDefinitionBase<IConnectionParameters> ConnectionParameters =
            PropertyDefinitions.DefineGet<IConnectionParameters>("Controller.Group.ConnectionParameters",
                x =>
                {
                    var cp = ConnectionParametersDefinition.Get(x);

                    switch (cp.TypeId)
                    {
                        case "Tcp":
                            return new TcpConnectionParameters(ConnectionProperties.Host.Get(cp), ConnectionProperties.TcpPort.Get(cp),
                                ConnectionProperties.SslEnabled.Get(cp), ConnectionProperties.CertificateValidation.Get(cp));
                        case "Serial":
                            return new SerialConnectionParameters(ConnectionProperties.SerialPort.Get(cp), ConnectionProperties.BaudRate.Get(cp),
                                ConnectionProperties.Parity.Get(cp), (int)ConnectionProperties.DataBits.Get(cp), ConnectionProperties.StopBits.Get(cp));
                        case "Proxy":
                            // A proxy is reached over a plain TCP parameter object built from
                            // ProxyUri, with plain or SSL transport chosen by the URI scheme.
                            if (TryParseProxyConnectionString(ConnectionProperties.ProxyUri.Get(cp), out var conn))
                            {
                                return conn;
                            }
                            // An unparsable proxy string leaves the switch and yields a TCP
                            // parameter object with an empty host and port 0 instead of throwing.
                            break;
                        default:
                            throw new NotImplementedException();
                    }

                    // in case of parse error of proxy connection string
                    return new TcpConnectionParameters(string.Empty, 0, false, false);
                });

        /// <summary>
        /// The client class follows the runtime type of the derived parameters, so a proxy
        /// connection also gets the TCP client. The TCP client is built with 10240 and 30-second
        /// timeouts, the serial client with 128, 2-second timeouts and Modbus CRC16 checksums. Any
        /// other parameter type throws.
        /// </summary>
        [ItemDefinition, Definition(typeof(ConnectionParametersGroup))]
        public static readonly PropertyDefinitionBase<SharkClient<byte>> ClientInstance =
            PropertyDefinitions.DefineGet<SharkClient<byte>>("Controller.Group.ClientInstance",
                x =>
                {
                    var cp = ConnectionParameters.Get(x);

                    if (cp is TcpConnectionParameters)
                    {
                        return new SharkTcpClient(10240, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
                    }
                    if (cp is SerialConnectionParameters)
                    {
                        return new SharkSerialClient(128, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2), ProtocolParser.ChecksumType.ModbusCrc16);
                    }

                    throw new NotImplementedException();
                });

        /// <summary>
        /// Overload for callers that do not need to know whether the connection counts as slow.
        /// </summary>
        public static SharkClient<byte> CreateClientAndLogin(Item controller, out byte slaveAddress)
        {
            return CreateClientAndLogin(controller, out slaveAddress, out var _);
        }

        public static SharkClient<byte> CreateClientAndLogin(Item controller, out byte slaveAddress, out bool slowConnection)
        {
            var csProp = (ConnectionParametersGroup)ControllerProperties.ConnectionParamsGroup.Get(controller);

            // Messages become trace entries on the controller under the runtime engine tag. If any
            // error was reported, SscpErrorException with InternalError is thrown before a client
            // is built.
            if (!ValidateConnectionParameters(csProp,
                msg => CommonTaskHelpers.EmitError(new CommonTraceEntryContent { Category = controller.GetName(), Item = controller, Message = msg, SubItems = Array.Empty<Item>() }, SharkIdeInfTraceTags.RuntimeEngine),
                msg => CommonTaskHelpers.EmitWarning(new CommonTraceEntryContent { Category = controller.GetName(), Item = controller, Message = msg, SubItems = Array.Empty<Item>() }, SharkIdeInfTraceTags.RuntimeEngine)))
            {
                throw new SscpErrorException(ErrorCodes.InternalError);
            }

            var user = (string)User.Get(csProp);
            var password = (string)Password.Get(csProp);
            slaveAddress = SlaveAddress.Get(csProp);
            var connectionParameters = ConnectionParametersDefinition.Get(csProp);
            // Only proxy connections send a proxy id at login and count as slow. Other connection
            // types pass an empty id.
            var proxyId = (connectionParameters.TypeId == "Proxy") ? ConnectionProperties.ProxyId.Get(connectionParameters) : string.Empty;
            slowConnection = (connectionParameters.TypeId == "Proxy");

            var client = (SharkClient<byte>)ClientInstance.Get(csProp);

            // Any exception from Connect is replaced by SscpErrorException with InternalError and
            // the original exception is discarded. Callers therefore see the same error type for
            // validation and connect failures.
            try
            {
                client.Connect(ConnectionParameters.Get(csProp));
            }
            catch (Exception)
            {
                throw new SscpErrorException(ErrorCodes.InternalError);
            }

            // set timeouts for login
            var sendTimeout = slowConnection ? TimeSpan.FromSeconds(30) : TimeSpan.FromSeconds(05);
            // Example: a proxy gets 30 s to send and 15 s to receive during login, while a direct
            // connection gets 5 s for each.
            var receiveTimeout = slowConnection ? TimeSpan.FromSeconds(15) : TimeSpan.FromSeconds(05);
            client.ChangeTimeouts(sendTimeout, receiveTimeout);

            // After a successful login both timeouts take the receive value, so a proxy ends at 15
            // s/15 s. If login returns false, the login timeouts stay and the client is still
            // returned, so a returned client is not necessarily logged in.
            if (client.LoginExtended(slaveAddress, user, password, proxyId))
            {
                // set timeouts for regular communication after login
                client.ChangeTimeouts(receiveTimeout, receiveTimeout);
            }

            return client;
        }

        /// <summary>
        /// Reads only the slave address, without validating or connecting.
        /// </summary>
        public static byte GetSlaveAddress(Item controller)
        {
            var csProp = (ConnectionParametersGroup)ControllerProperties.ConnectionParamsGroup.Get(controller);
            return SlaveAddress.Get(csProp);
        }


        public static bool TryParseProxyConnectionString(string connectionString, out TcpConnectionParameters connectionParameters)
        {
            if (connectionString != null)
            {
                if (connectionString.IndexOf("://") < 0)
                {
                    connectionString = "tcp://" + connectionString;
                }

                if (Uri.TryCreate(connectionString, UriKind.Absolute, out var uri))
                {
                    var useSsl = uri.Scheme == "tcps";

                    if (uri.Scheme == "tcp" || useSsl)
                    {
                        var port = uri.Port;
                        if (port == -1)
                        {
                            if (uri.Scheme == "tcp") { port = 12348; }
                            else if (uri.Scheme == "tcps") { port = 12349; }
                        }

                        connectionParameters = new TcpConnectionParameters(uri.Host, port, useSsl, useSsl);
                        return true;
                    }
                }
            }

            connectionParameters = null;
            return false;
        }

        /// <summary>
        /// Lazily yields results for the group's own properties first, then for the nested
        /// parameters. A null group or a null nested object ends the sequence early, which counts
        /// as no errors. Both passes use Levels.Warning and the same validator group name.
        /// </summary>
        private static IEnumerable<(PropertyDefinitionBase property, ValidationResult result)> ValidateConnectionParameters(ConnectionParametersGroup connectionParametersGroup)
        {
            if (connectionParametersGroup == null) yield break;

            foreach (var result in connectionParametersGroup.CommonPropertyValidation(ValidationResult.Levels.Warning, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup"))
            {
                yield return result;
            }

            var cp = ConnectionParametersDefinition.Get(connectionParametersGroup);
            if (cp == null) yield break;

            foreach (var result in cp.CommonPropertyValidation(ValidationResult.Levels.Warning, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup"))
            {
                yield return result;
            }
        }

        /// <summary>
        /// Formats each non-null result as "display name - message" and routes it by level. Error
        /// and above goes to errorEmitter and marks failure, warning up to error goes to
        /// warningEmitter, and lower levels are dropped. Either emitter may be null. Returns true
        /// when no error was found, including for a null group.
        /// </summary>
        public static bool ValidateConnectionParameters(ConnectionParametersGroup connectionParametersGroup, Action<string> errorEmitter, Action<string> warningEmitter)
        {
            bool anyError = false;

            foreach (var (property, vres) in ValidateConnectionParameters(connectionParametersGroup))
            {
                if (vres != null)
                {
                    var msg = SH.Format(GT._("{0} - {1}"), property.GetMetadataDisplayName(), vres.Message);
                    if (vres.Level >= ValidationResult.Levels.Error)
                    {
                        anyError = true;
                        errorEmitter?.Invoke(msg);
                    }
                    else if (vres.Level >= ValidationResult.Levels.Warning)
                    {
                        warningEmitter?.Invoke(msg);
                    }
                }
            }

            return !anyError;
        }

        public ConnectionParametersGroup() : base("connectionparametersgroup")
        {
        }
    }
}
