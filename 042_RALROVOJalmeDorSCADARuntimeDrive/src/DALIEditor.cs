/*
 * Opens modal dialogs to edit a variable's DALI hardware address and the driver-wide parameters,
 * creating default parameter objects when none exist. Dialog values are read back through
 * GetControls only when the user confirms with OK.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.DALI.Editor
{
    public class DALIEditor : IDriverEditor
    {
        #region Constructor

        public DALIEditor()
        {
        }
        #endregion

        #region IDriverEditor Members

        /// <summary>
        /// Returns the driver's own GUID, which ties this editor to that driver.
        /// </summary>
        public Guid EditorGUID { get { return DALIUpdateDriver.DriverGUID; } }

        public bool SetCommunicationParameters(
            CommunicationVariable comm_params,
            IDataUpdateChannel channel,
            IDataUpdatingDriver driver)
        {
            bool rslt = false;

            // Parameters of any other type are treated as missing and replaced.
            DALIHWAddress pars = comm_params.CommunicationParameters as DALIHWAddress;

            if (pars == null)
            {
                pars = new DALIHWAddress();
                // The new address is attached before the dialog opens, so it stays on the variable
                // even if the dialog is cancelled.
                comm_params.CommunicationParameters = pars;
            }

            using (DALIAddressEditor ed = new DALIAddressEditor(pars))
            {
                if (ed.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ed.GetControls(pars);
                    rslt = true;
                }
            }
            return rslt;
        }

        public bool HasDriverParameters { get { return true; } }

         public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new DALIDriverParams();
            }

            // This cast throws if evaluation is not an Evaluation.
            Evaluation eval = (Evaluation)evaluation;

            // Existing parameters must be DALIDriverParams, or this cast throws.
            DALIDriverParams pars = (DALIDriverParams)driver.DriverParameters;

            using (DALIDriverParamsEditor ed = new DALIDriverParamsEditor(pars, eval))
            {
                if (ed.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Unlike address editing, nothing reports to the caller whether OK was
                    // pressed.
                    ed.GetControls();
                }
            }
        }

        #endregion
    }
}
