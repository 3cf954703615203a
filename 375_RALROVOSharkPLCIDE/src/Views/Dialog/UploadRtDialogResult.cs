using System.Linq;
using System.Threading;
using RALROVO.Drivers.SscpParser;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Controller operation result
    /// </summary>
    public class UploadRtDialogResult : ControllerOperationResultBase
    {
        /// <summary>
        /// Fixed at construction; the selection below is picked from this list.
        /// </summary>
        private readonly IControllerPlatform[] m_AvailablePlatforms;

        /// <summary>
        /// All compatible platforms.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IControllerPlatform> AvailablePlatforms
        {
            get
            {
                return m_AvailablePlatforms;
            }
        }

        /// <summary>
        /// Check controller cancellation token
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Check controller error code
        /// </summary>
        public ErrorCodes CheckErrorCode { get; set; }

        /// <summary>
        /// Basic controller information retrieved from controller
        /// </summary>
        public PlcBasicInfo PlcInfo { get; set; }

        /// <summary>
        /// Specify whether the chosen platform has runtime file association.
        /// </summary>
        public bool RuntimeImageOk { get; set; }

        /// <summary>
        /// Currently selected controller platform
        /// </summary>
        public IControllerPlatform SelectedPlatform { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadRtDialogResult"/> class.
        /// </summary>
        /// <param name="controller">Target contoller item</param>
        public UploadRtDialogResult(Item controller)
            : base(controller)
        {
            // Compatible platforms are resolved once, when the result is created, from the
            // controller item.
            m_AvailablePlatforms = PlatformsManager.Current.GetCompatiblePlatforms(controller, false);

            //Initialize optional values
            CancellationToken = CancellationToken.None;
            // Stays NotProcessed until the check dialog sets a real outcome, so the decision
            // dialog treats an unrun check as an error.
            CheckErrorCode = ErrorCodes.StatusInit;
            // Defaults to the first compatible platform, or null when none is compatible, which
            // the decision dialog rejects.
            SelectedPlatform = m_AvailablePlatforms.FirstOrDefault();
        }
    }
}
