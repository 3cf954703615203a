using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix.Editor
{
    /// <summary>
    /// Designer Driver Editor.
    /// </summary>
    public class AlvoTixEditor : IDriverEditor
    {
        #region Fields

        /// <summary>
        /// Remembers the dialog's "use variable name" choice between calls, so the next tag dialog
        /// opens with the last confirmed setting.
        /// </summary>
        private bool m_UseSelectedVariableName;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance of the <see cref="T:RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix.Editor.AlvoTixEditor"/> class.
        /// </summary>
        public AlvoTixEditor()
        {
            m_UseSelectedVariableName = false;
        }

        #endregion

        #region IDriverEditor Members

        /// <summary>
        /// Gets the Driver GUID.
        /// </summary>
        public Guid EditorGUID
        {
            get
            {
                return AlvoTixNativeDriver.DriverGUID;
            }
        }


        /// <summary>
        /// Setups the communication parameters for a specific variable using the designer tag dialog.
        /// </summary>
        /// <param name="comm_params">The communication parameters to update.</param>
        /// <param name="channel">The <see cref="T:RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel"/> for this communication.</param>
        /// <param name="driver">The <see cref="T:RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver"/> used by this communication.</param>
        /// <returns><b>true</b> if the parameters were set successfully; otherwise <b>false</b>.</returns>
        public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool result = false;

            // A missing or foreign address type is replaced by a fresh one and attached before the
            // dialog opens, so the variable keeps the new address even if the dialog is cancelled.
            AlvoTixHWAddress hw_address = comm_params.CommunicationParameters as AlvoTixHWAddress;
            if (hw_address == null)
            {
                hw_address = new AlvoTixHWAddress();
                comm_params.CommunicationParameters = hw_address;
            }

            // After the replacement above, hw_address is never null here, so these fall-backs
            // always take the stored GUID and name.
            using (AlvoTixItemForm form = new AlvoTixItemForm(
                hw_address == null ? Guid.Empty : hw_address.GUID,
                hw_address == null ? String.Empty : hw_address.Name))
            {
                form.UseSelectedVariableName = m_UseSelectedVariableName;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Get Variable Information
                    ItemInfo var_info = form.lbAvailableItems.SelectedItem as ItemInfo;
                    // OK with no variable selected returns false and leaves the address unchanged,
                    // but the checkbox choice is still remembered below.
                    if (var_info != null)
                    {
                        hw_address.GUID = var_info.GUID;
                        hw_address.Name = var_info.Name;

                        if (form.UseSelectedVariableName)
                        {
                            // Renames the tag itself to the variable's name; without the option
                            // only the hardware address changes.
                            comm_params.Name = var_info.Name;
                        }

                        result = true;
                    }

                    // Only stored on OK, so cancelling does not change the remembered choice.
                    m_UseSelectedVariableName = form.UseSelectedVariableName;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets whether this driver has driver-level settings/parameters.
        /// </summary>
        public bool HasDriverParameters
        {
            get { return true; }
        }

        /// <summary>
        /// Sets the driver level parameters using the designer configuration helper.
        /// </summary>
        /// <param name="driver">The driver instance to setup.</param>
        /// <param name="channel">The channel that this driver communicates on.</param>
        /// <param name="evaluation">An instance of IDesignerEvaluation for accessing the overall tag configuration.</param>
        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            // Creates default settings on first use so the cast below has an object to work on.
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new AlvoTixDriverParameters();
            }

            // Throws InvalidCastException if the driver holds settings of another type.
            AlvoTixDriverParameters driver_parameters = (AlvoTixDriverParameters)driver.DriverParameters;

            using (AlvoTixDriverParametersForm driverForm = new AlvoTixDriverParametersForm(driver_parameters))
            {
                if (driverForm.ShowDialog() == DialogResult.OK)
                {
                    // Copies the form's control values into the settings object passed to the
                    // form; on cancel that object keeps its previous values.
                    driverForm.GetControls();
                }
            }
        }

        #endregion
    }
}
