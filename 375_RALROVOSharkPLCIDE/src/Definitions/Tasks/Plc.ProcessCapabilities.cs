using System.IO;
using System.Threading;
using System.Xml;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>(written from its callers): a controller's capabilities read from it (RawData) and parsed.</summary>
    public class ProcessCapabilitiesParams : TaskBundleParameters
    {
        public Item Controller { get; }
        public byte[] RawData { get; set; }
        /// <summary>The decoder of RawData; the modules' Init2 steps add their tokens to it.</summary>
        public WBXmlDocument Document { get; set; }
        public bool ParseResult { get; set; }

        public ProcessCapabilitiesParams(CancellationToken ct, Item controller)
            : base(ct)
        {
            Controller = controller;
        }
    }

    /// <summary>
    /// (written from its callers: the attach and runtime-upload commands, the platforms' own capability
    /// files, 147's Init2 step): the controller's capabilities, the file /sys/hwcaps in WBXML with the
    /// hardware-configuration token table (a name chosen here), are downloaded (BundleDownload), then decoded
    /// and set on the controller (BundleParse: Init, the modules' Init2 steps, ParseConfigurationFile). The
    /// capabilities document has a &lt;capabilities&gt; root; its &lt;terminal&gt; and &lt;terminalplatform&gt;
    /// parts are the terminal's capabilities.
    /// </summary>
    public static class ProcessCapabilitiesTask
    {
        public const string FileName = "/sys/hwcaps";
        public const string GetKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.Get";
        public const string InitKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.Init";
        public const string ParseConfigurationFileKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.ParseConfigurationFile";

        [TaskBundle]
        public static readonly TaskBundleDefinition<ProcessCapabilitiesParams, ErrorCodes, Void> BundleDownload =
            new TaskBundleDefinition<ProcessCapabilitiesParams, ErrorCodes, Void>(GetKey, GetKey);

        [TaskBundle]
        public static readonly TaskBundleDefinition<ProcessCapabilitiesParams, bool, Void> BundleParse =
            new TaskBundleDefinition<ProcessCapabilitiesParams, bool, Void>(InitKey, ParseConfigurationFileKey);

        [Task(GetKey)]
        private static ErrorCodes Get(ProcessCapabilitiesParams param)
        {
            var result = ErrorCodes.Unknown;
            ControllerOperationTask.Run(param.Controller, GT._("Downloading capabilities"), (client, address) =>
            {
                using (var stream = new MemoryStream())
                {
                    if (!client.ReceiveData(address, FileName, stream, param.CancellationToken))
                        throw new SscpErrorException(ErrorCodes.InvalidCrc);
                    param.RawData = stream.ToArray();
                }
                result = ErrorCodes.NoError;
            });
            return result;
        }

        [Task(InitKey)]
        private static void Init(ProcessCapabilitiesParams param)
        {
            param.Document = SerializationHelpers.CreateAndInitializeWbXmlParserForHwConfiguration();
            TaskInstance.Current.OperationResult = TaskOperationResult.Succeeded;
        }

        [Task(ParseConfigurationFileKey, InitKey, 100)]
        private static bool ParseConfigurationFile(ProcessCapabilitiesParams param)
        {
            var hwCapabilities = new ControllerHwCapabilities();
            var terminalCapabilities = new ControllerHwCapabilities();
            try
            {
                param.Document.Load(param.RawData);
                ProcessCapabilitiesXmlFile(hwCapabilities, terminalCapabilities, param.Document);
                hwCapabilities.ProcessSerialPortMapping();
                ControllerProperties.HwCapabilities.Set(param.Controller, hwCapabilities);
                TerminalProperties.HwCapabilities.Set(param.Controller, terminalCapabilities);
                param.ParseResult = hwCapabilities.Loaded;
            }
            catch (XmlException ex)
            {
                DeployTask.EmitError(param.Controller, null, SH.Format(GT._("Capabilities parsing failed - {0}"), ex.Message));
                param.ParseResult = false;
            }
            TaskInstance.Current.OperationResult = param.ParseResult ? TaskOperationResult.Succeeded : TaskOperationResult.Failed;
            TaskInstance.Current.CompletionStatus = 100;
            return param.ParseResult;
        }

        /// <summary>
        /// The capabilities document as keys (ControllerHwCapabilities.WalkCapabilitiesXml): its terminal parts
        /// (&lt;terminal&gt;, &lt;terminalplatform&gt;) go to the terminal's capabilities, the rest to the controller's.
        /// </summary>
        public static void ProcessCapabilitiesXmlFile(ControllerHwCapabilities hwCapabilities, ControllerHwCapabilities terminalCapabilities, XmlDocument document)
        {
            var root = document.DocumentElement;
            if (root == null)
                return;
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;
                bool terminal = node.Name == "terminal" || node.Name == "terminalplatform";
                (terminal ? terminalCapabilities : hwCapabilities).WalkCapabilitiesXml(node, root.Name);
            }
        }
    }
}
