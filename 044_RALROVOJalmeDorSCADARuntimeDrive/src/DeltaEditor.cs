using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta.Editor
{
    /// <summary>
    /// Opens modal dialogs for a data point address and for the driver global parameters.
    /// </summary>
    public class DeltaEditor : Shared.Drivers.IDriverEditor
    {
        #region Constructors

        /// <summary>
        /// Create new instance of DeltaEditor class.
        /// </summary>
        public DeltaEditor()
        {
        }
        #endregion

        #region Methods
        #endregion

        #region IDriverEditor Members

        /// <summary>
        /// Get driver GUID
        /// </summary>
        public System.Guid EditorGUID
        {
            // The editor reports the driver's own GUID, so it is paired with DeltaDriver by that
            // value.
            get { return Drivers.Delta.DeltaDriver.DriverGUID; }
        }
        /// <summary>
        /// Set Driver communication paramters
        /// </summary>
        /// <param name="comm_params">Communication parameter</param>
        public bool SetCommunicationParameters(Shared.Data.CommunicationVariable comm_params, Shared.Channels.IDataUpdateChannel channel, Shared.DataUpdating.IDataUpdatingDriver driver)
        {
            bool ok = false;
            // A missing or foreign parameter object is replaced by a new DeltaHWAddress and stored
            // back, so comm_params holds a DeltaHWAddress even when the dialog is cancelled.
            DeltaHWAddress hw_params = comm_params.CommunicationParameters as DeltaHWAddress;
            if (hw_params == null)
            {
                hw_params = new RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta.DeltaHWAddress();
                comm_params.CommunicationParameters = hw_params;
            }
            using (DeltaAddressEditorForm dlg = new DeltaAddressEditorForm(hw_params))
            {
                // Only OK copies the dialog values into hw_params through GetData; any other
                // result leaves them as they were and returns false.
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    dlg.GetData();
                    ok = true;
                }
            }
            return ok;
        }

        /// <summary>
        /// Get flag on availability of driver parameters
        /// </summary>
        public bool HasDriverParameters
        {
            // Always true, since this driver has global parameters edited in SetDriverParameter.
            get { return true; }
        }

        /// <summary>
        /// Edit driver global parameters
        /// </summary>
        /// <param name="driver">Driver instance</param>
        /// <param name="channel">Channel which contain this driver</param>
        /// <param name="evaluation">avlauation object</param>
        public void SetDriverParameter(Shared.DataUpdating.IDataUpdatingDriver driver, Shared.Channels.IDataUpdateChannel channel, object evaluation)
        {
            //prepare driver parameters
            if (driver.DriverParameters == null)
                driver.DriverParameters = new DeltaDriverParameters();
            // The hard cast throws InvalidCastException if DriverParameters already holds an
            // object of another type; only null is replaced.
            DeltaDriverParameters driver_params = (DeltaDriverParameters)driver.DriverParameters;
            //create paramters editor 
            using (DeltaDriverParametersForm dlg = new DeltaDriverParametersForm(driver_params))
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    dlg.GetControls();
            }
        }
        #endregion
    }
}
