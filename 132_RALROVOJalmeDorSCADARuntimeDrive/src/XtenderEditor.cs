/*
 * Provides the configuration-editor side of the Xtender driver. It holds a fixed catalogue of
 * object ids, each with a display name and a value format, and an IDriverEditor implementation
 * that edits per-variable hardware addresses and driver-wide parameters. Both editing methods
 * follow the same path: look for an existing parameter object on the variable or driver, create
 * and attach a default one if none is found, then pass it to a modal form. The form's GetData or
 * GetControls is called only when the dialog returns OK. The default object is attached before the
 * dialog opens, so it stays in place even if the user cancels.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Xtender.Editor
{
    /// <summary>
    /// One catalogue entry, pairing a numeric object id with a human-readable name and the
    /// XtenderDataFormat used for its value.
    /// </summary>
    internal class XtenderVariableItem
    {
        uint m_ObjectId;
        string m_Name;
        XtenderDataFormat m_DataFormat;

        public uint ObjectId
        {
            get { return m_ObjectId; }
            set { m_ObjectId = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public XtenderDataFormat DataFormat
        {
            get { return m_DataFormat; }
            set { m_DataFormat = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public XtenderVariableItem(uint objectId, string name, XtenderDataFormat dataFormat)
        {
            // Assigns through the property setters rather than the fields; the setters only store
            // the value, so both routes give the same result.
            ObjectId = objectId;
            Name = name;
            DataFormat = dataFormat;
        }

        /// <summary>
        /// Returns a string represnetation of the object
        /// </summary>
        public override string ToString()
        {
            // Returns only the name, so any control or string conversion that relies on ToString
            // shows the label and not the id or format.
            return m_Name;
        }
    }

    /// <summary>
    /// Holds the static VariablesDefinition catalogue of selectable variables. Entry 0 has id 0x0,
    /// Bool format and the label "User defined". The other entries are listed in ascending id
    /// order, for example 0xBB8 "Battery voltage [V]" as Float and 0x1B75 "Battery temperature Tbat
    /// [°C]" as Float. Some labels keep trailing spaces, which appear as they stand wherever
    /// ToString is displayed.
    /// </summary>
    class XtenderEditorDefinition
    {
        #region Variables definition

        /// <summary>
        /// Define what variables can be easelly configured in the editor.
        /// </summary>
        public static XtenderVariableItem[] VariablesDefinition = new XtenderVariableItem[] {
			new XtenderVariableItem(0x0, "User defined", XtenderDataFormat.Bool),
			new XtenderVariableItem(0xBB8, "Battery voltage [V]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBB9, "Battery temperature [°C]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBBD, "Battery charge current [A]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBBE, "Battery voltage ripple [V]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBC2, "Battery cycle phase ",  XtenderDataFormat.Int32),
			new XtenderVariableItem(0xBC3, "Input voltage AC-In [V]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBC4, "AC input current ACIn [A]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBC5, "Input power AC-In [kVA]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBC6, "Input frequency [Hz]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBCA, "Power sharing active ",  XtenderDataFormat.Bool),
			new XtenderVariableItem(0xBCB, "Boost active ",  XtenderDataFormat.Bool),
			new XtenderVariableItem(0xBCC, "State of transfer relay ",  XtenderDataFormat.Int32),
			new XtenderVariableItem(0xBCD, "Output voltage ACOut [V]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBCE, "Output current ACOut [A]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBCF, "Output power ACOut [kVA]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBD0, "Output frequency [Hz]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBD4, "Operating state ",  XtenderDataFormat.Int32),
			new XtenderVariableItem(0xBD6, "State of output relay ",  XtenderDataFormat.Int32),
			new XtenderVariableItem(0xBD7, "State of auxiliary relay I ",  XtenderDataFormat.Int32),
			new XtenderVariableItem(0xBD8, "State of auxiliary relay II ",  XtenderDataFormat.Int32),
			new XtenderVariableItem(0xBE9, "State of the system  ",  XtenderDataFormat.Int32),
			new XtenderVariableItem(0xBEB, "Search mode state ",  XtenderDataFormat.Int32),
			new XtenderVariableItem(0xBF4, "Discharge of battery previous day [kWh]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBF6, "Discharge of battery current day [kWh]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBF8, "Energy from AC-In previous day [kWh]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBF9, "Energy from AC-In current day [kWh]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBFA, "Consumers energy previous day [kWh]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0xBFB, "Consumers energy current day [kWh]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B58, "Battery voltage Ubat [V]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B59, "Battery current Ibat [A]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B5A, "State of Charge SOC [%]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B5B, "Power C_cons [%]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B5C, "Remaining autonomy Trem [minutes]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B5E, "Relative capacity Crel [%]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B5F, "Ah charged today 0d< [Ah]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B60, "Ah discharged today 0d> [Ah]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B61, "Ah charged yesterday -1d< [Ah]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B62, "Ah discharged yesterday -1d> [Ah]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B63, "Total kAh charged tot< [kAh]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B64, "Total kAh discharged tot> [kAh]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B65, "Total time Ttot [days]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B69, "Custom charge Ah counter cus> [Ah]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B6A, "Custom discharge Ah counter cus< [Ah]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B6B, "Custom counter duration Tcus [h]",  XtenderDataFormat.Float),
			new XtenderVariableItem(0x1B75, "Battery temperature Tbat [°C]",  XtenderDataFormat.Float)
		};

        #endregion
    }

    /// <summary>
    /// Class defining the interface for the Xtender configuration editor.
    /// </summary>
    /// <remarks>
    /// This class is automatically called when the user wants to configure any variable
    /// that has a dependency to this software channel.
    /// </remarks>
    public class XtenderEditor : IDriverEditor
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public XtenderEditor()
		{
		}

        #region IDriverEditor Members

        /// <summary>
        /// Returns XtenderDriver's own GUID, so the editor and the driver share one identifier.
        /// </summary>
        public Guid EditorGUID
        {
            get { return XtenderDriver.DriverGUID; }
        }

        /// <summary>
        /// Returns true only when the user confirms the address dialog with OK. In every other case
        /// it returns false, even though comm_params may already have received a new default
        /// address object.
        /// </summary>
        public bool SetCommunicationParameters(CommunicationVariable comm_params,
            IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool retVal = false;
            
            XtenderHWAddress hwAddr;
            // The `as` cast gives null both when no parameters exist and when they are some other
            // type. In either case they are replaced by a fresh XtenderHWAddress below.
            hwAddr = comm_params.CommunicationParameters as XtenderHWAddress;
            if (hwAddr == null)
            {
                hwAddr = new XtenderHWAddress();
                // The new address is attached before the dialog opens, so the form edits the same
                // instance that comm_params holds.
                comm_params.CommunicationParameters = hwAddr;
            }
            // The using block disposes the form once the dialog closes, whichever button ended it.
            using (XtenderAddressEditorForm form = new XtenderAddressEditorForm(hwAddr))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Called only on OK, so a cancelled dialog never reaches GetData.
                    form.GetData();
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Always true, telling the caller that this driver has driver-level settings for
        /// SetDriverParameter to edit.
        /// </summary>
        public bool HasDriverParameters
        {
            get { return true; }
        }

        /// <summary>
        /// Edits the settings shared by the whole driver rather than a single variable. It returns
        /// nothing, so the caller cannot tell whether the user confirmed or cancelled.
        /// </summary>
        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, Object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                // A default XtenderDriverParameters is created only when none exists. It remains
                // attached even if the dialog is cancelled.
                driver.DriverParameters = new XtenderDriverParameters();
            }
            // A direct cast, unlike the `as` check in SetCommunicationParameters. A non-null
            // DriverParameters of another type throws InvalidCastException here instead of being
            // replaced.
            XtenderDriverParameters parameters = (XtenderDriverParameters)driver.DriverParameters;
            using (XtenderDriverParametersForm form = new XtenderDriverParametersForm(parameters))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // GetControls runs only after OK, so a cancelled dialog never reaches it.
                    form.GetControls();
                }
            }
        }

        #endregion
    }
}
