/*
 * Provides the configuration dialogs for the Elcor driver. The editor identifies itself with the
 * driver's GUID. For a communication variable or for the driver itself, it first makes sure an
 * Elcor-specific parameter object is attached, then opens a modal form bound to that object. The
 * form's GetData or GetControls is called only when the user confirms with OK. ElcorEditParams is
 * a plain holder for a group, offset, value type, variable type and description.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94.Editor
{
    public class ElcorEditor : IDriverEditor
    {
        #region Constructor

        public ElcorEditor()
        { }

        #endregion

        #region IDriverEditor Members

        public Guid EditorGUID
        {
            get
            {
                // Editor and driver share one identifier, so the editor's GUID is the driver's
                // own.
                return ElcorDriver.DriverGUID;
            }
        }

        public bool SetCommunicationParameters(CommunicationVariable comm_params, 
            IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool retVal = false;

            // If the parameters are null or of another type, a new ElcorHWAddress replaces them,
            // so the form always gets a non-null address and any other object stored there is
            // dropped.
            ElcorHWAddress hw_a = comm_params.CommunicationParameters as ElcorHWAddress;
            if (hw_a == null)
            {
                hw_a = new ElcorHWAddress();
                comm_params.CommunicationParameters = hw_a;
            }

            using (ElcorAddressEditorForm form = new ElcorAddressEditorForm(hw_a))
            {
                // Cancelling returns false, but an address created above stays assigned to
                // comm_params.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.GetData();
                    retVal = true;
                }
            }

            return retVal;
        }

        public bool HasDriverParameters
        {
            get
            {
                // Always true, so the host always offers driver parameter editing.
                return true;
            }
        }

        public void SetDriverParameter(IDataUpdatingDriver driver,
            IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
                driver.DriverParameters = new ElcorDriverParameters();

            // Only null is replaced with new parameters; a non-null object of another type makes
            // this cast throw InvalidCastException.
            ElcorDriverParameters dp = (ElcorDriverParameters)driver.DriverParameters;

            using (ElcorDriverParametersForm form = new ElcorDriverParametersForm(dp))
            {
                if (form.ShowDialog() == DialogResult.OK)
                    form.GetControls();
            }
        }

        #endregion
    }

    /// <summary>
    /// The constructor stores all five values unchanged, and the byte type limits group and offset
    /// to 0–255.
    /// </summary>
    class ElcorEditParams
    {
        #region Properties
        private byte m_Group;
        public byte Group 
        {
	        get { return m_Group;}
	        set { m_Group = value;}
        }

        private byte m_Offset;
        public byte Offset 
        {
	        get { return m_Offset;}
	        set { m_Offset = value;}
        }
        private ElcorValueTypes m_ElcorValueType;
        public ElcorValueTypes ElcorValueType 
        {
	        get { return m_ElcorValueType;}
	        set { m_ElcorValueType = value;}
        }
        private ElcorVariableTypes m_ElcorVariableType;
        public ElcorVariableTypes ElcorVariableType 
        {
	        get { return m_ElcorVariableType;}
	        set { m_ElcorVariableType = value;}
        }
        private string m_Description;
        public string Description 
        {
	        get { return m_Description;}
	        set { m_Description = value;}
        }
        #endregion

        public ElcorEditParams(byte group, byte offset, ElcorValueTypes valueType,
            ElcorVariableTypes variableType, string description)
        {
            m_Group = group;
            m_Offset = offset;
            m_ElcorValueType = valueType;
            m_ElcorVariableType = variableType;
            m_Description = description;
        }
    }
}
