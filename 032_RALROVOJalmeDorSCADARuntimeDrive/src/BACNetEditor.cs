/*
 * Connects the BACNet driver to the host's driver-editor interface. One method edits a
 * communication variable's BACNet address through a modal address editor. The other opens the
 * driver-parameter dialog, which edits the driver's parameter object in place.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Editor
{
    public class BACNetEditor : IDriverEditor
    {
        /// <summary>
        /// Returns the driver's GUID, matching this editor to BACNetDriverImplementation.
        /// </summary>
        public Guid EditorGUID
        {
            get { return BACNetDriverImplementation.DriverGUID; }
        }
        /// <summary>
        /// Returns true only when the address editor ends with OK. A missing or non-BACNet
        /// parameter object is replaced by a new BACNetHWAddress with UseDevice set. That
        /// replacement stays on comm_params even if the dialog is cancelled.
        /// </summary>
        public bool SetCommunicationParameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_params, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel,
            RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver)
        {
            bool res = false;
            BACNetHWAddress par = comm_params.CommunicationParameters as BACNetHWAddress;
            if (par == null)
            {
                par = new BACNetHWAddress();
                par.UseDevice = true;
                comm_params.CommunicationParameters = par;
            }
            BACNetDriverParameters cPar = driver.DriverParameters as BACNetDriverParameters;
            using (BACNetAddressEditor ed = new BACNetAddressEditor(comm_params, par, cPar))
            {
                if (ed.ShowDialog() == DialogResult.OK)
                {
                    ed.GetData();
                    // After GetData, the address takes its interpretation from the variable's
                    // underlying type.
                    par.BacnetAddress.InterpretAs = comm_params.UnderlyingType;
                    res = true;
                }
            }
            return res;
        }
        public bool HasDriverParameters
        {
            get { return true; }
        }
        /// <summary>
        /// Creates default parameters when the driver has none. The evaluation argument must be an
        /// Evaluation or null, or the cast throws. The dialog's result is not checked because the
        /// dialog writes to the parameters itself.
        /// </summary>
        public void SetDriverParameter(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
                driver.DriverParameters = new BACNetDriverParameters();
            RALROVO.EvaluationEngine.FBD.Evaluation eval = (RALROVO.EvaluationEngine.FBD.Evaluation)evaluation;
            using (fmBacnetDriverEditor ed = new fmBacnetDriverEditor(driver.DriverParameters as BACNetDriverParameters, eval))
            {
                if (ed != null)
                {
                    ed.ShowDialog();
                    ed.Dispose();
                }
            }
        }
    }
}
