/*
 * Provides the editor side of the Luxmate driver: it opens dialogs that edit a variable's hardware
 * address and the driver-wide parameters, and holds the fixed table of variable kinds a user can
 * choose from. Both dialog methods first make sure the object to edit exists, creating a default
 * one and attaching it before the dialog opens. The form then writes changes into that object only
 * when the user confirms with OK. Each variable kind pairs a read command, a write command and a
 * response prefix, with an error type marking which fault an error variable reports.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Luxmate.Editor
{
	public class LuxmateEditor : IDriverEditor
	{
		public LuxmateEditor()
		{
		}

		// --- IDriverEditor
		public Guid EditorGUID
		{
			// Returns the driver's own GUID, so this editor is identified by the same GUID as the
			// Luxmate driver it edits for.
			get { return LuxmateDriver.DriverGUID; }
		}

		public bool SetCommunicationParameters(CommunicationVariable comm_params,
			IDataUpdateChannel channel, IDataUpdatingDriver driver)
		{
			bool result = false;
			LuxmateHWAddress addr = comm_params.CommunicationParameters as LuxmateHWAddress;
			// A missing or differently typed address is replaced by a fresh default and stored
			// before the dialog opens, so the variable keeps that default even if the user
			// cancels.
			if (addr == null)
			{
				addr = new LuxmateHWAddress();
				comm_params.CommunicationParameters = addr;
			}

			using (LuxmateAddressEditorForm frm = new LuxmateAddressEditorForm(addr))
			{
				// Only OK copies the form's edits back through GetData and makes the method return
				// true; cancelling or closing the dialog returns false.
				if (frm.ShowDialog() == DialogResult.OK)
				{
					frm.GetData();
					result = true;
				}
			}

			return result;
		}

		public bool HasDriverParameters
		{
			// Always true, since SetDriverParameter below always has a parameters dialog to show.
			get { return true; }
		}

		public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
		{
			// Parameters are created on first use and attached to the driver, so they stay
			// attached even if the dialog is then cancelled.
			if (driver.DriverParameters == null) driver.DriverParameters = new LuxmateDriverParameters();

			// This cast throws InvalidCastException if the driver already holds parameters of
			// another type.
			LuxmateDriverParameters parameters = (LuxmateDriverParameters)driver.DriverParameters;

			// Input driver parameters
			using (LuxmateDriverParametersForm form = new LuxmateDriverParametersForm(parameters))
			{
				// Edits are read from the form's controls only on OK; on any other result the
				// parameters keep their earlier values.
				if (form.ShowDialog() == DialogResult.OK)
				{
					form.GetControls();
				}
			}
		}
	}

	#region --- LuxmateEditorVariableItem

	/// <summary>
	/// Variable definition for editor
	/// </summary>
	class LuxmateVariableItem
	{
		// Variable name
		private string m_Name;
		// Read command
		private LuxmateReadCommand m_ReadCommand;
		// Write command
		private LuxmateWriteCommand m_WriteCommand;
		// Response data prefix
		private string m_ResponseDataPrefix;
		// Error type - if variable is error
		private LuxmateErrorType m_ErrorType;


		// --- Properties ---
		#region Name
		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		#endregion

		#region ReadCommand
		/// <summary>
		/// Read command
		/// </summary>
		public LuxmateReadCommand ReadCommand
		{
			get { return m_ReadCommand; }
			set { m_ReadCommand = value; }
		}
		#endregion

		#region WriteCommand
		/// <summary>
		/// Write command
		/// </summary>
		public LuxmateWriteCommand WriteCommand
		{
			get { return m_WriteCommand; }
			set { m_WriteCommand = value; }
		}
		#endregion

		#region ResponseDataPrefix
		/// <summary>
		/// Response data prefix
		/// </summary>
		public string ResponseDataPrefix
		{
			get { return m_ResponseDataPrefix; }
			set { m_ResponseDataPrefix = value; }
		}
		#endregion

		#region ErrorType
		/// <summary>
		/// Error type - if variable is error
		/// </summary>
		public LuxmateErrorType ErrorType
		{
			get { return m_ErrorType; }
			set { m_ErrorType = value; }
		}
		#endregion


		// --- Constructor ---
		/// <summary>
		/// Construct
		/// </summary>
		public LuxmateVariableItem(string name, LuxmateReadCommand readCommand, LuxmateWriteCommand writeCommand, string dataPrefix)
		{
			// Items built without an error type get NoError, so only the four error entries carry
			// a real fault kind.
			m_Name = name;
			m_ReadCommand = readCommand;
			m_WriteCommand = writeCommand;
			m_ResponseDataPrefix = dataPrefix;
			m_ErrorType = LuxmateErrorType.NoError;
		}

		/// <summary>
		/// Construct
		/// </summary>
		public LuxmateVariableItem(string name, LuxmateReadCommand readCommand, LuxmateWriteCommand writeCommand, string dataPrefix, LuxmateErrorType errorType)
		{
			m_Name = name;
			m_ReadCommand = readCommand;
			m_WriteCommand = writeCommand;
			m_ResponseDataPrefix = dataPrefix;
			m_ErrorType = errorType;
		}


		// --- Methods ---
		/// <summary>
		/// ToString
		/// </summary>
		public override string ToString()
		{
			// The name is the string form, so anything converting an item to text shows its
			// display name, for example "Scene (Read/Write)".
			return m_Name;
		}
	}
	#endregion

	#region --- LuxmateEditorDefinition

	/// <summary>
	/// Holds the fixed list of eight variable kinds. The three scene entries differ only in which
	/// direction is allowed, with ReadOnly or WriteOnly marking the direction that is missing. The
	/// four error entries all use prefix "E" and are told apart only by their error type.
	/// </summary>
	class LuxmateEditorDefinition
	{
		/// <summary>
		/// Hey, if you need to add new variable for driver, add it here
		/// </summary>
		public static LuxmateVariableItem[] VariablesDefinition = new LuxmateVariableItem[]
		{
			new LuxmateVariableItem("Scene (Read only)", LuxmateReadCommand.PollScene, LuxmateWriteCommand.ReadOnly, "S"),
			new LuxmateVariableItem("Scene (Write only)", LuxmateReadCommand.WriteOnly, LuxmateWriteCommand.CallUpScene, "S"),
			new LuxmateVariableItem("Scene (Read/Write)", LuxmateReadCommand.PollScene, LuxmateWriteCommand.CallUpScene, "S"),
			new LuxmateVariableItem("Adjusment", LuxmateReadCommand.PollScene, LuxmateWriteCommand.ReadOnly, "W"),
			new LuxmateVariableItem("Error - Device error", LuxmateReadCommand.PollScene, LuxmateWriteCommand.ReadOnly, "E", LuxmateErrorType.DeviceCommError),
			new LuxmateVariableItem("Error - Output error", LuxmateReadCommand.PollScene, LuxmateWriteCommand.ReadOnly, "E", LuxmateErrorType.OutputError),
			new LuxmateVariableItem("Error - Sensor error", LuxmateReadCommand.PollScene, LuxmateWriteCommand.ReadOnly, "E", LuxmateErrorType.SensorError),
			new LuxmateVariableItem("Error - TLM error", LuxmateReadCommand.PollScene, LuxmateWriteCommand.ReadOnly, "E", LuxmateErrorType.TlmError)
		};
	}
	#endregion
}
