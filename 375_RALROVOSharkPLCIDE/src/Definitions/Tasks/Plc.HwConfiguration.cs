/*
 * Two task bundles move the controller's hardware configuration file in each direction. Each
 * step's attribute names its own key and the key of the step it follows, and a bundle is defined
 * by its first and last key. Reading connects and logs in, receives the file and parses it as
 * WBXML, copies the ipv4 nodes into the runtime's network properties, and then makes the result
 * the controller's configuration. Writing starts from a bare skeleton, appends the same ipv4
 * nodes, and then either exports the file to disk or sends it and optionally reboots. The steps
 * share state only through the parameter object. Its ContainsError flag latches, so after a
 * failure every later step skips its work and only records the outcome through Failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// (written from its callers: the configuration commands and dialogs, the platform modules' task
    /// steps): the controller's hardware configuration as the controller keeps it, the file /sys/hwcfg in the
    /// hardware-configuration WBXML (319's token table), an &lt;hwconfiguration&gt; root with a &lt;runtime&gt;
    /// element. The base steps map the runtime's network settings (runtime/lwip/ipv4: usedhcp, ip, mask,
    /// gateway, dns); the platform modules add their own steps (…ProcessPlatformConfiguration,
    /// …SetControllerParameters.PlatformConfiguration) and elements. The file name and the element layout are
    /// chosen here: no part gives them.
    /// </summary>
    public static class HwConfigurationFile
    {
        /// <summary>
        /// This one controller path is used for both receiving and sending.
        /// </summary>
        public const string FileName = "/sys/hwcfg";
        /// <summary>
        /// This absolute path is what the download reads; ConstructBaseConfiguration builds exactly
        /// this chain below runtime.
        /// </summary>
        internal const string NetworkPath = "/hwconfiguration/runtime/lwip/ipv4";

        /// <summary>
        /// Records the task outcome from the flag and returns the same flag unchanged.
        /// </summary>
        internal static bool Failed(TaskInstance task, bool containsError)
        {
            task.OperationResult = containsError ? TaskOperationResult.Failed : TaskOperationResult.Succeeded;
            return containsError;
        }
    }

    public static class GetControllerParametersTask
    {
        public const string DownloadKey = "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.Download";
        public const string ProcessBaseConfigurationKey = "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessBaseConfiguration";
        public const string ProcessPlatformConfigurationKey = "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessPlatformConfiguration";
        public const string DownloadFinishedKey = "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.DownloadFinished";

        [TaskBundle]
        public static readonly TaskBundleDefinition<GetParametersTaskParams, ErrorCodes, ApplicationModel.Infrastructure.Void> Bundle =
            new TaskBundleDefinition<GetParametersTaskParams, ErrorCodes, ApplicationModel.Infrastructure.Void>(DownloadKey, DownloadFinishedKey);

        /// <summary>Reads the controller's identification and its configuration file into the parameters' document.</summary>
        [Task(DownloadKey)]
        private static void Download(GetParametersTaskParams param)
        {
            TaskInstance.Current.OperationStatus = GT._("Downloading HW configuration");
            SharkClient<byte> client = null;
            // The address stays 0 until the login returns the real one; the finally block logs out
            // with whatever value it holds by then.
            byte address = 0;
            try
            {
                (client, address) = ClientHelpers.CreateClientAndLogin(param.Controller, param.CancellationToken);
                var group = ControllerProperties.ConnectionParamsGroup.Get(param.Controller);
                param.Info = client.GetBasicInfoSimple(address, -1, ConnectionParametersGroup.User.Get(group), ConnectionParametersGroup.Password.Get(group));
                using (var stream = new MemoryStream())
                {
                    // A failed receive is raised as a CRC error so that the SscpErrorException
                    // handler below reports it.
                    if (!client.ReceiveData(address, HwConfigurationFile.FileName, stream, param.CancellationToken))
                        throw new SscpErrorException(ErrorCodes.InvalidCrc);
                    // The document is created only after a complete receive; on any failure
                    // param.Document is left untouched.
                    param.Document = SerializationHelpers.CreateAndInitializeWbXmlParserForHwConfiguration();
                    param.Document.Load(stream.ToArray());
                }
                // NoError is reached only when the login, the info query, the receive and the
                // parse all succeed.
                param.ErrorCode = ErrorCodes.NoError;
            }
            catch (OperationCanceledException)
            {
                // A cancellation is recorded without an error message. Exceptions other than these
                // two propagate, but the finally block still disconnects.
                param.ErrorCode = ErrorCodes.Cancelled;
                param.ContainsError = true;
            }
            catch (SscpErrorException ex)
            {
                param.ErrorCode = ex.ErrorCode;
                param.ContainsError = true;
                DeployTask.EmitError(param.Controller, null, SH.Format(GT._("Download of HW configuration failed - {0}"), ex.ErrorCode));
            }
            finally
            {
                if (client != null)
                {
                    // A failing logout is ignored so that Disconnect always runs once the client
                    // exists.
                    try { client.Logout(address); } catch (SscpErrorException) { }
                    client.Disconnect();
                }
            }
            HwConfigurationFile.Failed(TaskInstance.Current, param.ContainsError);
            TaskInstance.Current.CompletionStatus = 100;
        }

        /// <summary>The runtime's network settings read into the configuration's runtime part.</summary>
        [Task(ProcessBaseConfigurationKey, DownloadKey)]
        private static void ProcessBaseConfiguration(GetParametersTaskParams param)
        {
            // Mapping is skipped after a failed download, when the document may be missing.
            if (!param.ContainsError)
            {
                var runtime = ControllerConfigurationProperties.RuntimeProperty.Get(param.ConfigurationParameters);
                var network = param.Document.SelectSingleNode(HwConfigurationFile.NetworkPath);
                // A configuration without a runtime part, or a file without the ipv4 node, leaves
                // the current settings untouched.
                if (runtime != null && network != null)
                {
                    // A missing usedhcp node counts as "false". XmlConvert accepts "true",
                    // "false", "1" and "0", and any other text throws FormatException.
                    NetworkServiceParameters.UseDhcpProperty.Set(runtime, XmlConvert.ToBoolean(SafeGetNodeValue(network, "usedhcp", "false")));
                    // Each missing node falls back to the property's own default value.
                    NetworkServiceParameters.IpAddressProperty.Set(runtime, SafeGetNodeValue(network, "ip", NetworkServiceParameters.IpAddressProperty.DefaultValue));
                    NetworkServiceParameters.NetmaskProperty.Set(runtime, SafeGetNodeValue(network, "mask", NetworkServiceParameters.NetmaskProperty.DefaultValue));
                    NetworkServiceParameters.GatewayProperty.Set(runtime, SafeGetNodeValue(network, "gateway", NetworkServiceParameters.GatewayProperty.DefaultValue));
                    NetworkServiceParameters.DnsProperty.Set(runtime, SafeGetNodeValue(network, "dns", NetworkServiceParameters.DnsProperty.DefaultValue));
                }
            }
            HwConfigurationFile.Failed(TaskInstance.Current, param.ContainsError);
            TaskInstance.Current.CompletionStatus = 100;
        }

        /// <summary>The read configuration becomes the controller's (unless a step failed); the bundle's result is the download's code.</summary>
        [Task(DownloadFinishedKey, ProcessBaseConfigurationKey)]
        private static ErrorCodes DownloadFinished(GetParametersTaskParams param)
        {
            // The configuration is set only when it is not already the controller's current one,
            // and never after a failed step.
            if (!param.ContainsError && param.ConfigurationParameters != ControllerProperties_Configuration.Configuration.Get(param.Controller))
                ControllerProperties_Configuration.Configuration.Set(param.Controller, param.ConfigurationParameters);
            HwConfigurationFile.Failed(TaskInstance.Current, param.ContainsError);
            TaskInstance.Current.CompletionStatus = 100;
            // No step after the download changes ErrorCode, so the bundle returns the download's
            // code.
            return param.ErrorCode;
        }

        /// <summary>The text of the node at the path below node, or the default when it isn't there.</summary>
        public static string SafeGetNodeValue(XmlNode node, string path, string defaultValue)
        {
            // A null node or a path that matches nothing gives the default.
            var found = node?.SelectSingleNode(path);
            // An element that is present but empty, for example <ip/>, yields "" rather than the
            // default.
            return found != null ? found.InnerText : defaultValue;
        }

        /// <summary>The attribute of the node at the path below node, or the default when either isn't there.</summary>
        public static string SafeGetNodeAttributeValue(XmlNode node, string path, string attribute, string defaultValue)
        {
            // A missing node, a node without attributes, or a missing attribute all lead to the
            // default through the null-conditional chain.
            var found = node?.SelectSingleNode(path)?.Attributes?[attribute];
            return found != null ? found.Value : defaultValue;
        }
    }

    /// <summary>
    /// (written from its callers: the configuration upload dialog and export command, the platform
    /// modules' steps): the inputs and messages of a configuration upload; ExportOnly writes the file beside the
    /// solution instead of sending it.
    /// </summary>
    public class SetParametersTaskParams : TaskBundleParameters
    {
        /// <summary>
        /// Both AddMessage and ProcessMessages take a lock on this list, so steps can add messages
        /// concurrently.
        /// </summary>
        readonly List<Tuple<SetParametersMessageSeverity, string>> m_Messages = new List<Tuple<SetParametersMessageSeverity, string>>();
        bool m_ContainsError;

        public Item Controller { get; }
        public PlcProbingMethod AccessMethod { get; }
        public WBXmlDocument Document { get; set; }
        public bool ExportOnly { get; set; }
        public bool RebootControllerAfterFinish { get; set; }
        /// <summary>
        /// If neither the export nor the upload assigns a code, this is what is returned. For
        /// example, a controller without a configuration leads InitializationAndCheck to report an
        /// error, Upload skips, and the result is NotImplemented.
        /// </summary>
        public ErrorCodes ErrorCode { get; set; } = ErrorCodes.NotImplemented;

        /// <summary>Latches: once set, assigning false keeps it (as GetParametersTaskParams').</summary>
        public bool ContainsError
        {
            get => m_ContainsError;
            // Assigning false is ignored, so a later success cannot clear an earlier failure.
            set { if (value) m_ContainsError = true; }
        }

        public SetParametersTaskParams(CancellationToken ct, Item controller, PlcProbingMethod probingMethod)
            : base(ct)
        {
            Controller = controller;
            AccessMethod = probingMethod;
        }

        public void AddMessage(SetParametersMessageSeverity severity, string message)
        {
            lock (m_Messages)
                m_Messages.Add(Tuple.Create(severity, message));
            // Adding an error message is what makes every later step skip its work.
            if (severity == SetParametersMessageSeverity.Error)
                ContainsError = true;
        }

        /// <summary>The messages of each severity, one a line; null for a severity without any.</summary>
        public void ProcessMessages(out string warnings, out string errors, out string info)
        {
            string Join(SetParametersMessageSeverity severity)
            {
                lock (m_Messages)
                {
                    // Messages keep the order in which they were added.
                    var lines = m_Messages.Where(m => m.Item1 == severity).Select(m => m.Item2).ToArray();
                    return lines.Length == 0 ? null : string.Join(Environment.NewLine, lines);
                }
            }
            warnings = Join(SetParametersMessageSeverity.Warning);
            errors = Join(SetParametersMessageSeverity.Error);
            // Hint messages are returned as info.
            info = Join(SetParametersMessageSeverity.Hint);
        }
    }

    public static class SetControllerParametersTask
    {
        public const string InitializationAndCheckKey = "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.InitializationAndCheck";
        public const string ConstructBaseConfigurationKey = "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ConstructBaseConfiguration";
        public const string PlatformConfigurationKey = "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.PlatformConfiguration";
        public const string ExportConfigurationKey = "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ExportConfiguration";
        public const string UploadKey = "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.Upload";

        [TaskBundle]
        public static readonly TaskBundleDefinition<SetParametersTaskParams, ErrorCodes, ApplicationModel.Infrastructure.Void> Bundle =
            new TaskBundleDefinition<SetParametersTaskParams, ErrorCodes, ApplicationModel.Infrastructure.Void>(InitializationAndCheckKey, UploadKey);

        /// <summary>An empty document (the root and the runtime element); a controller without a configuration is an error.</summary>
        [Task(InitializationAndCheckKey)]
        private static void InitializationAndCheck(SetParametersTaskParams param)
        {
            // The error is recorded, but the document is still built below, so later steps always
            // have a document even though they skip.
            if (ControllerProperties_Configuration.Configuration.Get(param.Controller) == null)
                param.AddMessage(SetParametersMessageSeverity.Error, GT._("The controller has no HW configuration"));
            param.Document = SerializationHelpers.CreateAndInitializeWbXmlParserForHwConfiguration();
            param.Document.LoadXml("<hwconfiguration><runtime/></hwconfiguration>");
            HwConfigurationFile.Failed(TaskInstance.Current, param.ContainsError);
        }

        /// <summary>The runtime's network settings written under runtime/lwip/ipv4.</summary>
        [Task(ConstructBaseConfigurationKey, InitializationAndCheckKey)]
        private static void ConstructBaseConfiguration(SetParametersTaskParams param)
        {
            if (!param.ContainsError)
            {
                // Without a runtime part, the document stays as the bare skeleton.
                var runtime = ControllerConfigurationProperties.RuntimeProperty.Get(ControllerProperties_Configuration.Configuration.Get(param.Controller));
                if (runtime != null)
                {
                    var document = param.Document;
                    XmlNode parent = document.SelectSingleNode("/hwconfiguration/runtime");
                    // After this loop, parent is the new ipv4 element, giving the
                    // /hwconfiguration/runtime/lwip/ipv4 path that the download reads.
                    foreach (var name in new[] { "lwip", "ipv4" })
                        parent = parent.AppendChild(document.CreateElement(name));
                    // A null value is written as an empty element, which SafeGetNodeValue later
                    // reads back as "" rather than as the property's default.
                    void Add(string name, string value) => parent.AppendChild(document.CreateElement(name)).InnerText = value ?? string.Empty;
                    // XmlConvert writes "true" or "false", which XmlConvert.ToBoolean in
                    // ProcessBaseConfiguration reads back.
                    Add("usedhcp", XmlConvert.ToString(NetworkServiceParameters.UseDhcpProperty.Get(runtime)));
                    Add("ip", NetworkServiceParameters.IpAddressProperty.Get(runtime));
                    Add("mask", NetworkServiceParameters.NetmaskProperty.Get(runtime));
                    Add("gateway", NetworkServiceParameters.GatewayProperty.Get(runtime));
                    Add("dns", NetworkServiceParameters.DnsProperty.Get(runtime));
                }
            }
            HwConfigurationFile.Failed(TaskInstance.Current, param.ContainsError);
        }

        /// <summary>An export writes the file &lt;controller&gt;_hwconfiguration.bin in the controller's definition directory.</summary>
        [Task(ExportConfigurationKey, ConstructBaseConfigurationKey)]
        private static void ExportConfiguration(SetParametersTaskParams param)
        {
            if (!param.ContainsError && param.ExportOnly)
            {
                // For a controller named PLC1 the file is PLC1_hwconfiguration.bin in the
                // controller's nearest definition directory.
                var file = Path.Combine(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(param.Controller), param.Controller.GetName() + "_hwconfiguration.bin");
                // An existing file of the same name is overwritten.
                File.WriteAllBytes(file, param.Document.GetBytes());
                param.AddMessage(SetParametersMessageSeverity.Hint, SH.Format(GT._("HW configuration exported to {0}"), file));
                // The code is set here because Upload skips its work on an export and only returns
                // ErrorCode.
                param.ErrorCode = ErrorCodes.NoError;
            }
            HwConfigurationFile.Failed(TaskInstance.Current, param.ContainsError);
        }

        /// <summary>Sends the file to the controller (not for an export) and restarts it when asked; the bundle's result.</summary>
        [Task(UploadKey, ExportConfigurationKey)]
        private static ErrorCodes Upload(SetParametersTaskParams param)
        {
            if (!param.ContainsError && !param.ExportOnly)
            {
                bool uploaded = ControllerOperationTask.Run(param.Controller, GT._("Uploading HW configuration"), (client, address) =>
                {
                    var data = param.Document.GetBytes();
                    using (var stream = new MemoryStream(data))
                        if (!client.SendData(address, stream, HwConfigurationFile.FileName, (uint)data.Length, DateTime.UtcNow, param.CancellationToken))
                            throw new SscpErrorException(ErrorCodes.Cancelled);
                    if (param.RebootControllerAfterFinish)
                        client.RebootPlc(address, false);
                });
                param.ErrorCode = uploaded ? ErrorCodes.NoError : ErrorCodes.WriteFailed;
                // Because the flag latches, a successful upload cannot clear an error added by an
                // earlier step.
                param.ContainsError = !uploaded;
            }
            else
                HwConfigurationFile.Failed(TaskInstance.Current, param.ContainsError);
            TaskInstance.Current.CompletionStatus = 100;
            return param.ErrorCode;
        }
    }
}
