/*
 * Presents the devices found by detection, sorted by name, and lets the user mark each one for
 * import. When readdressing was chosen, it also shows a hint with how many devices already under
 * the channel match a detected serial number.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DetectSmaNetDeviceFoundDialog : DialogLogicBase<DetectSmaNetDeviceResult>, ICommandable
    {
        private string m_Hint = null;
        public string Hint { get { return m_Hint; } set { DoPropertyChange(ref m_Hint, "Hint", value); } }
        private string m_ErrorMessage = null;
        public string ErrorMessage { get { return m_ErrorMessage; } set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); } }

        private ushort m_NewAddress;

        private bool m_SelectAll = false;
        /// <summary>
        /// Sets Import on every device, then stores the flag. Devices is re-sorted on each
        /// enumeration, but its items are the same objects held in Result.Devices, so the change
        /// reaches them.
        /// </summary>
        public bool SelectAll { get { return m_SelectAll; } set { foreach (DetectedSmaNetDevice d in Devices) { d.Import = value; RaisePropertyChanged("Import"); } DoPropertyChange(ref m_SelectAll, "SelectAll", value); } }

        /// <summary>
        /// Sorted view over Result.Devices, which must already be set.
        /// </summary>
        public IEnumerable<DetectedSmaNetDevice> Devices { get { return Result.Devices.OrderBy(x => x.Name); } }
        
        public DetectSmaNetDeviceFoundDialog(DetectSmaNetDeviceResult result) :
            base()
        {
            Result = result;
            UpdateResult();

            // Counts channel children whose SmaNet serial number appears among the detected
            // devices. The break counts each child once even if several detected devices share its
            // serial, and children without SmaNet parameters are skipped. For example, children
            // with serials 10, 20 and 30 and detected serials 20, 30 and 40 give a count of 2.
            if (result.Readdress)
            {
                int cnt = 0;
                foreach (var i in result.Channel.Children)
                {
                    SmaNetDeviceParameters modelParameters = DeviceProperties.DeviceParameters.Get(i) as SmaNetDeviceParameters;
                    if (modelParameters != null)
                    {
                        uint sn = SmaNetDeviceParameters.SerialNumber.Get(modelParameters);

                        foreach (var j in result.Devices)
                        {
                            if (j.SerialNumber == sn)
                            {
                                cnt++;
                                break;
                            }
                        }
                    }
                }
                Hint = SH.Format(GT._("Count of readdressed devices: {0}"), cnt);
            }
        }

        private void UpdateResult()
        {
            HasResult = true;
        }
    }
}
