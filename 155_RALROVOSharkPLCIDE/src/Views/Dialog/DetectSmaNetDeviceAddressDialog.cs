/*
 * Collects the detection options for a SmaNet channel: detection type, expected device count and
 * whether to readdress. Each setter copies all three options into a DetectSmaNetDeviceResult, so
 * the result stays current and the dialog always reports having one.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DetectSmaNetDeviceAddressDialog : DialogLogicBase<DetectSmaNetDeviceResult>
    {
        private SmaNetDetectionType m_DetectionType;
        public SmaNetDetectionType DetectionType { get { return m_DetectionType; } set { m_DetectionType = value; UpdateResult(); } }

        private ushort m_ExpectedDeviceCount;
        public ushort ExpectedDeviceCount { get { return m_ExpectedDeviceCount; } set { m_ExpectedDeviceCount = value; UpdateResult(); } }

        private bool m_Readdress;
        public bool Readdress { get { return m_Readdress; } set { m_Readdress = value; UpdateResult(); } }

        public DetectSmaNetDeviceAddressDialog(Item channel) :
            base()
        {
            // Result must exist before the property setters below run, since each of them writes
            // into it.
            Result = new DetectSmaNetDeviceResult();
            Result.Channel = channel;
            // The defaults are an expected count of 0, detection of all devices, and readdressing
            // switched on.
            ExpectedDeviceCount = 0;
            DetectionType = SmaNetDetectionType.AllDevices;
            Readdress = true;
            UpdateResult();
        }

        private void UpdateResult()
        {
            HasResult = true;
            Result.ExpectedDeviceCount = ExpectedDeviceCount;
            Result.DetectionType = m_DetectionType;
            Result.Readdress = m_Readdress;
        }
    }
}
