/*
 * Lets a user edit Modbus communication settings for one variable, and driver-wide parameters,
 * through modal dialogs. SetCommunicationParameters attaches a ModbusHWAddress to the variable if
 * it has none, hands it and the variable's access mode to ModbusEditorForm, and records whether
 * the form reported changes. SetDriverParameter likewise makes sure the driver has parameters,
 * then edits them in DriverParametersForm. Changed reflects only the most recent communication
 * dialog.
 */
using System;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.Editor
{
    public class ModbusEditor : IDriverEditor
    {

        #region Member Variables
       
        /// <summary>
        /// Address object used only by SetReadAddress; it is separate from the addresses edited
        /// through the dialogs.
        /// </summary>
        ModbusHWAddress m_element_struct;
        
        RuntimeValueAttributes m_communication_value;

        /// <summary>
        /// Overwritten each time a communication dialog closes, whatever its result.
        /// </summary>
        bool m_changed;

        #endregion //E Member variables

        #region Constructors/Destructors

        public ModbusEditor()
        {
            m_element_struct = new ModbusHWAddress();
        }

        #endregion //E Constructors/Destructors
        #region Internal Methods

        internal bool SetReadAddress(string type, string address, string quantity)
        {
            // Enum.Parse throws ArgumentException if type names no FunctionCode member. The parsed
            // code is stored only on the editor's own address, not on any variable, and address
            // and quantity are not read.
            m_element_struct.ReadFunctionCode = (FunctionCode)Enum.Parse(typeof(FunctionCode), type);
           
            return false;
        }

       #endregion //E Internal Methods

        #region Properties
        internal bool Changed
        {
            get
            {
                return m_changed;
            }
        }
       
        #endregion //E Properties

        #region IDriverEditor Members

        public Guid EditorGUID
        {
            get
            {
                // returns guid of driver
                return ModbusUpdateDriver.DriverGUID;
            }
        }

        public bool SetCommunicationParameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_variable, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver)
        {
            bool dialogOk = false;
            
            using (ModbusEditorForm modbusForm = new ModbusEditorForm())
            {
                // Create a new ModbusHWAddress - if one already exists, do not overwrite it
                modbusForm.HWAddress = comm_variable.CommunicationParameters as ModbusHWAddress;
                
                // The new address is attached to the variable before the dialog opens, so it stays
                // attached even if the user cancels.
                if (modbusForm.HWAddress == null)
                {
                    //create and add comm params
                    modbusForm.HWAddress = new ModbusHWAddress();
                    comm_variable.CommunicationParameters = modbusForm.HWAddress;                    
                }
                
                //load stuff
                modbusForm.ValueAccess = comm_variable.Access;

                // Only OK makes the method return true; Cancel or closing the window leaves
                // dialogOk false.
                if (modbusForm.ShowDialog() == DialogResult.OK)
                {
                    dialogOk = true;
                }
                // Read after the dialog closes, whatever its result.
                m_changed = modbusForm.ChangedParameters;
            }
           
            return dialogOk;
        }

        public bool HasDriverParameters
        {
            get
            {
                // Constant, so the host is told SetDriverParameter has something to edit.
                return true;
            }
        }

        public void SetDriverParameter(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, object evaluation)
        {
            // Create a new ModbusDriverParameters - if one already exists, do not overwrite it
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new ModbusDriverParameters();
            }

            // Throws InvalidCastException if the driver already holds parameters of another type.
            ModbusDriverParameters driverParameters = (ModbusDriverParameters)driver.DriverParameters;

            using (DriverParametersForm driverParametersForm = new DriverParametersForm(driverParameters))
            {
                // GetControls runs only on OK. No result is returned to the caller either way.
                if (driverParametersForm.ShowDialog() == DialogResult.OK)
                {
                    //save data in the form and call any  verifications
                    driverParametersForm.GetControls();                   
                }
            }
        }

        #endregion
    }
}
