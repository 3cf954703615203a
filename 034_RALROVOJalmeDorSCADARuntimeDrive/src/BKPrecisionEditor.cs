/*
 * Connects the driver's editing hooks to two modal dialogs, one for a variable's communication
 * address and one for the driver-wide parameters. Each method first makes sure a parameter object
 * exists, hands it to its dialog, and reads the dialog back only when the user confirms with OK.
 */
using System;
using System.Windows.Forms;

using Acl = RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using Dac = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using Dat = RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

using Drv = RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using BKP = RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision.Editor
{
    public class BKPrecisionEditor : Drv.IDriverEditor
    {
        public BKPrecisionEditor()
        {
        }
        #region IDriverEditor Members
        /// <summary>
        /// Returns the driver's own GUID, which ties this editor to the BKPrecision driver by
        /// identity.
        /// </summary>
        public System.Guid EditorGUID
        {
            get
            {
                return BKPrecision.BKPrecisionDriver.DriverGUID;
            }
        }
        public bool SetCommunicationParameters(
            Dac.CommunicationVariable comm_params,
            Acl.IDataUpdateChannel channel,
            Dat.IDataUpdatingDriver driver)
        {
            bool result = false;
            // A missing address, or one of another type, is replaced by a new one and attached
            // before the dialog opens, so the variable keeps that new address even if the user
            // cancels.
            BKP.BKPrecisionAddress params_ = comm_params.CommunicationParameters as BKP.BKPrecisionAddress;
            if (params_ == null)
            {
                params_ = new BKPrecisionAddress();
                comm_params.CommunicationParameters = params_;
            }
            using (BKPrecisionAddressEditor fm = new BKPrecisionAddressEditor(params_))
            {
                // Only OK reads the form back and reports true; Cancel or closing the dialog
                // leaves result false.
                if (fm.ShowDialog() == DialogResult.OK)
                {
                    fm.GetData();
                    result = true;
                }
            }
            return result;
        }
        public bool HasDriverParameters
        {
            get { return true; }
        }
        public void SetDriverParameter(
            Dat.IDataUpdatingDriver driver,
            Acl.IDataUpdateChannel channel,
            object evaluation)
        {
            if (driver.DriverParameters == null)
                driver.DriverParameters = new BKPrecisionDriverParameters();
            // The hard cast throws InvalidCastException if DriverParameters already holds an
            // object of another type.
            BKPrecision.BKPrecisionDriverParameters drv_params = (BKPrecisionDriverParameters)driver.DriverParameters;
            using (BKPrecisionDriverParametersForm fm = new BKPrecisionDriverParametersForm(drv_params))
            {
                if (fm.ShowDialog() == DialogResult.OK)
                {
                    fm.GetControls();
                }
            }
        }
        #endregion
    }
}
