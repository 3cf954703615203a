/*
 * Lets users edit settings for the Sinvert driver and lists the inverter values it can read. The
 * editor opens modal forms for two things: the hardware address stored on a communication
 * variable, and the driver-wide parameters. Before a form opens, any missing settings object is
 * replaced with a new default. Form data is applied only after the dialog returns OK. A static
 * table pairs each value's code and order number with the text shown for it.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Sinvert.Editor
{
    /// <summary>
    /// Standard xy driver editor.
    /// </summary>
    public class SinvertEditor: IDriverEditor
    {
        #region IDriverEditor Members

        public SinvertEditor()
        {
        }

        public Guid EditorGUID
        {
            // Returns the driver's own GUID, which ties this editor to SinvertDriver.
            get { return SinvertDriver.DriverGUID; }
        }

        /// <summary>
        /// Returns true only when the user confirms with OK. On cancel it returns false, but a
        /// default address created below stays attached to comm_params.
        /// </summary>
        public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool result = false;

            // The 'as' cast yields null both when nothing is set and when another type is stored.
            // Either way, a fresh SinvertHWAddress replaces it.
            SinvertHWAddress address = comm_params.CommunicationParameters as SinvertHWAddress;

            if (address == null)
            {
                address = new SinvertHWAddress();
                comm_params.CommunicationParameters = address;
            }

            // The using block disposes the form once the modal dialog closes, whatever the
            // outcome.
            using (SinvertAddressEditorForm form = new SinvertAddressEditorForm(address))
            {
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // GetData runs only after OK, so a cancelled dialog skips it.
                    form.GetData();
                    result = true;
                }
            }

            return result;
        }

        public bool HasDriverParameters
        {
            // Always true, because SetDriverParameter below has a form to show.
            get { return true; }
        }

        /// <summary>
        /// Returns nothing, so callers cannot tell OK from cancel. The channel and evaluation
        /// arguments are not used.
        /// </summary>
        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
                driver.DriverParameters = new SinvertDriverParameters();

            // This direct cast throws InvalidCastException if DriverParameters holds another type,
            // unlike the 'as' cast used for the address.
            SinvertDriverParameters driver_parameters = (SinvertDriverParameters)driver.DriverParameters;

            using (SinvertDriverParametersForm form = new SinvertDriverParametersForm(driver_parameters))
            {
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // GetControls runs only when the dialog returns OK.
                    form.GetControls();
                }
            }
        }

        #endregion
    }
}



namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Sinvert.Editor
{
    /// <summary>
    /// One selectable inverter value. Code and ValueOrder together identify it, and Description is
    /// the text shown for it.
    /// </summary>
    class SinvertVariableItem
    {
        private int m_Code;
        public int Code
        {
            get { return m_Code; }
            set { m_Code = value; }
        }

        private int m_ValueOrder;
        public int ValueOrder
        {
            get { return m_ValueOrder; }
            set { m_ValueOrder = value; }
        }

        private string m_Description;
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        public override string ToString()
        {
            // Returning Description makes list controls show the readable text. It is null if no
            // description was given.
            return Description;
        }

        public SinvertVariableItem(int code, int valueOrder, string description)
        {
            m_Code = code;
            m_ValueOrder = valueOrder;
            m_Description = description;
        }
    }


    class SinvertVariableDefinition
    {
        public SinvertVariableDefinition()
        {
        }


        /// <summary>
        /// Holds 35 entries. Code alone is not unique: code 0 covers orders 1 to 17, code 6 covers
        /// orders 1 to 17, and code 1 has only order 1. The (Code, ValueOrder) pair is unique
        /// across the table, e.g. (6, 8) is the heatsink temperature. Scale factors such as "V*10"
        /// appear only in the descriptions.
        /// </summary>
        public static SinvertVariableItem[] VarItems = {
                      new SinvertVariableItem(1, 1, "Status full (Code 01)"),
                      new SinvertVariableItem(0, 1, "Status part (Code 00)"),
                      new SinvertVariableItem(6, 1, "Status part (Code 06)"),
                      new SinvertVariableItem(0, 2, "Daily energy (kWh*100)"),
                      new SinvertVariableItem(0, 3, "Monthly energy (kWh)"),
                      new SinvertVariableItem(0, 4, "Annual energy (kWh)"),
                      new SinvertVariableItem(0, 5, "Total energy (kWh)"),
                      new SinvertVariableItem(0, 6, "DC power (kW)"),
                      new SinvertVariableItem(0, 7, "DC voltage (V*10)"),
                      new SinvertVariableItem(0, 8, "DC current (A*10)"), 
                      new SinvertVariableItem(0, 9, "AC active power (kW*10)"),
                      new SinvertVariableItem(0, 10, "AC reactive power (kVar)"),
                      new SinvertVariableItem(0, 11, "AC apparent power (kVA*10)"),
                      new SinvertVariableItem(0, 12, "AC current 1 (A*10)"),
                      new SinvertVariableItem(0, 13, "AC current 2 (A*10)"),
                      new SinvertVariableItem(0, 14, "AC current 3 (A*10)"),
                      new SinvertVariableItem(0, 15, "AC voltage 1 (V)"),
                      new SinvertVariableItem(0, 16, "AC voltage 2 (V)"),
                      new SinvertVariableItem(0, 17, "AC voltage 3 (V)"),
                      new SinvertVariableItem(6, 2, "DC current 1 (A*10)"),     
                      new SinvertVariableItem(6, 3, "DC current 2 (A*10)"),
                      new SinvertVariableItem(6, 4, "DC current 3 (A*10)"),
                      new SinvertVariableItem(6, 5, "DC current 4 (A*10)"),
                      new SinvertVariableItem(6, 6, "DC current 5 (A*10)"),
                      new SinvertVariableItem(6, 7, "DC current 6 (A*10)"),
                      new SinvertVariableItem(6, 8, "Heatsink temperature (°C)"),
                      new SinvertVariableItem(6, 9, "Irradiance"),
                      new SinvertVariableItem(6, 10, "Module temperature"), 
                      new SinvertVariableItem(6, 11, "Ambient temperature"), 
                      new SinvertVariableItem(6, 12, "Insulation resistance"),
                      new SinvertVariableItem(6, 13, "Wind direction"),
                      new SinvertVariableItem(6, 14, "Wind speed"),
                      new SinvertVariableItem(6, 15, "Precipitation"),
                      new SinvertVariableItem(6, 16, "Reserved"),
                      new SinvertVariableItem(6, 17, "Reserved"),
                      };
    }
}
