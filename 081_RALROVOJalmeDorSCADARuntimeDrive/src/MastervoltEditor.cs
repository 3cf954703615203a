/*
 * Lets the host edit settings for the Mastervolt driver through two modal forms. Both entry points
 * first give the driver a default MastervoltDriverParameters if it has none, so the casts and
 * reads that follow always have an object. The address form gets the channel's MastervoltHWAddress
 * and the driver's SerialNumberAddressing flag. The parameters form gets the driver parameters
 * themselves. In each case the form's results are collected only after the user confirms with OK.
 */
using System;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Mastervolt.Editor
{
    /// <summary>
    /// The editor adapter for the MastervoltDriver
    /// </summary>
    public class MastervoltEditor : IDriverEditor
    {
        #region IDriverEditor Members

        /// <summary>
        /// Returns the driver's own GUID, which ties this editor to MastervoltDriver.
        /// </summary>
        public Guid EditorGUID
        {
            get
            {
                return MastervoltDriver.DriverGUID;
            }
        }

        public bool SetCommunicationParameters(
            CommunicationVariable comm_params,
            IDataUpdateChannel channel,
            IDataUpdatingDriver driver
        )
        {
            if (driver.DriverParameters == null)
            {  // make a default parameter set
                driver.DriverParameters = new MastervoltDriverParameters();
            }

            MastervoltDriverParameters driver_params =
                (MastervoltDriverParameters)driver.DriverParameters;


            bool changed = false;
            // The "as" cast yields null both when no address is set and when the channel holds
            // another parameter type; either case is replaced below.
            MastervoltHWAddress mastervolt_address = comm_params.CommunicationParameters as MastervoltHWAddress;

            if (mastervolt_address == null)
            {  // reset the parameters
                mastervolt_address = new MastervoltHWAddress();
                // The fresh default address is stored on the channel before the dialog opens, so
                // it stays even if the user cancels.
                comm_params.CommunicationParameters = (ICommunicationParameters)mastervolt_address;
            }

            using (
                MastervoltAddressEditorForm f = new MastervoltAddressEditorForm(
                    mastervolt_address,
                    driver_params.SerialNumberAddressing
                )
            )
            {
                // On Cancel, GetData is skipped and false is returned.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    f.GetData();
                    changed = true;
                }
            }

            return changed;
        }

        public bool HasDriverParameters
        {
            get
            {
                return true;
            }
        }

        public void SetDriverParameter(
            IDataUpdatingDriver driver,
            IDataUpdateChannel channel,
            object evaluation
        )
        {
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new MastervoltDriverParameters();
            }

            MastervoltDriverParameters driver_params =
                (MastervoltDriverParameters)driver.DriverParameters;

            using (MastervoltDriverParametersForm f = new MastervoltDriverParametersForm(driver_params))
            {
                if (f.ShowDialog() == DialogResult.OK)
                {
                    // Only reached on OK; this method returns nothing, so the caller cannot tell
                    // whether anything changed.
                    f.GetControls();
                }
            }
        }
        #endregion
    }
}
