using System.Threading;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// (written from its callers, the runtime-upload command and wizard and UploadRtTask): the
    /// parameters of a runtime upload bundle. The upload task fills the versions and the version error
    /// text; the wait task and the command read them after the upload.
    /// </summary>
    public class UploadRtParams : TaskBundleParameters
    {
        public Item Controller { get; }
        public IControllerPlatform ActivePlatform { get; }
        /// <summary>False when the upload runs inside the upload wizard (which shows the outcome itself).</summary>
        public bool Interactive { get; }
        public PlcBasicInfoVersion OldVersion { get; set; }
        public PlcBasicInfoVersion UploadedVersion { get; set; }
        public string VersionErrorMessage { get; set; }

        public UploadRtParams(CancellationToken ct, Item controller, IControllerPlatform platform, bool interactive = true)
            : base(ct)
        {
            Controller = controller;
            ActivePlatform = platform;
            Interactive = interactive;
        }
    }
}
