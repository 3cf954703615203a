using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	#region SpecialFunctions	
	/// <summary>
	/// A device tool that holds no variables. It exists to give the editor a special tool for the
	/// bus scan, which adds found modules.
	/// </summary>
	public class SpecialFunctions : IDeviceTool
	{
		public static readonly Guid SpecialFunctionsToolGUID = new Guid("E772FA2D-D79F-4bed-9CEE-BA24A85B327D");

		private SpecialTool m_special_tool;			// singleton instance of special class
		private AlvoTixChannels m_channels = null;	// channels of the HW project
		public IChannelTool m_associated_channel_tool;
		/// <summary>
		/// Default ctor. Create an instance of Special tool
		/// </summary>
		public SpecialFunctions()
		{
			// Each instance owns its own SpecialTool. The tool refers back to this instance.
			m_special_tool = new SpecialTool(this);
		}

		/// <summary>
		/// Driver editor manager in editor automation.
		/// </summary>
		public DriverEditorsManager DriverEditorsManager
		{
			get { return null; }
			set { }
		}

		/// <summary>
		/// GUID of device type
		/// </summary>
		public Guid ToolGUID
		{
			get { return SpecialFunctionsToolGUID; }
		}

		/// <summary>
		/// Device description text
		/// </summary>
		public string DeviceDescription
		{
			get { return "Caldelio special functions implementation"; }
		}

		/// <summary>
		/// Device channels.
		/// </summary>
		public AlvoTixChannels Channels
		{
			get { return m_channels; }
			set { m_channels = value; }
		}

		/// <summary>
		/// Flag that indicates that the tool will use special tool methods
		/// </summary>
		public ISpecialTool SpecialTool
		{
			get { return m_special_tool; }
		}


		/// <summary>
		/// Device name
		/// </summary>
		public string DeviceName
		{
			get { return "Special tool"; }
		}

		/// <summary>
		/// Check if the device supports certain driver type
		/// </summary>
		/// <param name="driver_type_guid">GUID of driver type</param>
		/// <returns>True if the device supports driver type.</returns>
		public bool SupportsDriver(Guid driver_type_guid)
		{
			return M200.AcceptsDriver(driver_type_guid);
		}

		/// <summary>
		/// Replaces communication variables (own_variables) with the ones contained in the data_list.
		/// </summary>
		/// <param name="own_variables">Predefined communication variables.</param>
		/// <param name="data_list">List of communication variables per device.</param>
		/// <returns>List of variables that are certainly part of the device.</returns>
		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			return null;
		}

		/// <summary>
		/// Indicates if the tool communication variables should be selectable in HW editor.
		/// </summary>
		public bool HoldsVariables
		{
			// False, so the editor does not show this tool's variables for selection.
			get { return false; }
		}

		/// <summary>
		/// Get variables contained in the tool. Work only if new tool was edited in HW editor.
		/// In opposite case return have to return null.
		/// </summary>
		/// <returns>List of variables in the tool.</returns>
		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		/// <summary>
		/// Reference to the channel where tool is placed
		/// </summary>
		public IChannelTool AssociatedChannelTool
		{
			get
			{
				return m_associated_channel_tool;
			}
			set
			{
				m_associated_channel_tool = value;
			}
		}
		/// <summary>
		/// Creates empty list of communication variables having correct driver parameters for this device and default properties.
		/// </summary>
		/// <returns>List of empty variables.</returns>
		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			return null;
		}

		/// <summary>
		/// Returns clone of current tool without 
		/// network relations of channel and slave.
		/// </summary>
		/// <returns></returns>
		public IDeviceTool VirtualClone()
		{
			// A clone gets a new SpecialTool of its own and no channel references.
			SpecialFunctions clone = new SpecialFunctions();
			return clone;
		}

		/// <summary>
		/// Device manufacturer. Used when XML description is generated.
		/// </summary>
		public string DeviceManufacturer
		{
			get { return "Caldelio-Modbus"; }
		}

		/// <summary>
		/// Get device description string, that will be plugged into device name HW editor.
		/// </summary>
		/// <param name="variables">List of variables attached to the tool instance.</param>
		/// <returns>Description string.</returns>
		public string GetDescription(CommunicationVariable[] variables)
		{
			return DeviceName;
		}

		/// <summary>
		/// Edit communication variables selected in HW editor.
		/// </summary>
		/// <param name="variables">List of variables attached to tool instance.</param>
		/// <param name="helperEditMethods">helper methods</param>
		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{

		}


		public bool Obsolete
		{
			get { return false; }
		}

		public IDeviceTool[] CreateDynamicTools()
		{
			return null;
		}

	}

	#endregion
	#region SpecialTool

	/// <summary>
	/// Turns modules found by the bus scan into device tools and adds them to a channel in one
	/// call.
	/// </summary>
	internal class SpecialTool : ISpecialTool
	{
		private SpecialFunctions m_special_functions;

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="special_functions">Reference to the encapsulating tool.</param>
		public SpecialTool(SpecialFunctions special_functions)
		{
			m_special_functions = special_functions;
		}

		/// <summary>
		/// Maps a detected type to its tool, created at the station address found in the scan. It
		/// returns null for UI010 and for any type not listed.
		/// </summary>
		private IDeviceTool CreateDeviceTool(DetectedDevice device_description)
		{
			switch (device_description.DeviceType)
			{
				case DeviceType.M200:
					return new M200(device_description.Address);
				case DeviceType.M210:
					return new M210(device_description.Address);
				case DeviceType.M300:
					return new M300(device_description.Address);
				case DeviceType.M312:
					return new M312(device_description.Address);
				case DeviceType.M313:
					return new M313(device_description.Address);
				case DeviceType.M320:
					return new M320(device_description.Address);
				case DeviceType.M4XX:
					return new M4XX(device_description.Address);
				case DeviceType.M420:
					return new M420(device_description.Address);
				case DeviceType.M430:
					return new M430(device_description.Address);
				case DeviceType.M500:
					return new M500(device_description.Address);
				case DeviceType.M504:
					return new M504(device_description.Address);
				case DeviceType.M550:
					return new M550(device_description.Address);
				case DeviceType.M560:
					return new M560(device_description.Address);
				case DeviceType.M580:
					return new M580(device_description.Address);
				case DeviceType.M610:
					return new M610(device_description.Address);
				case DeviceType.M620:
					return new M620(device_description.Address);
				case DeviceType.M700:
					return new M700(device_description.Address);
				case DeviceType.M710:
					return new M710(device_description.Address);
				case DeviceType.MCIO:
					return new MCIO(device_description.Address);
				case DeviceType.MCIO2:
					return new MCIO2(device_description.Address);
				case DeviceType.MXIO:
					return new MXIO(device_description.Address);
                case DeviceType.MMIO:
                    return new MMIO(device_description.Address);
                case DeviceType.MLIO:
                    return new MLIO(device_description.Address);
				// UI010 is not created automatically. The user is told to add it by hand, and a
				// null entry is returned for it.
				case DeviceType.UI010:
					MessageBox.Show(
						"UI 010 modules cannot be added directly after the autodetection. Add a specialization of the module manually in the HW editor.",
						"JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return null;
				case DeviceType.MA010:
					return new MA010(device_description.Address);
				case DeviceType.R220:
					return new R220(device_description.Address);
				case DeviceType.R330:
					return new R330(device_description.Address);
				default:
					return null;
			}
		}

		///<summary>
		///Invokes special function of the tool
		///</summary>
		///<param name="editor_automation">interface for accessing Editor externally</param>
		///<param name="channel_info">attribute of the channel associated to the tool </param>

		public void LaunchSpecialTool(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info)
		{
			using (CaldelioSpecialFunctionsForm form = new CaldelioSpecialFunctionsForm(editor_automation, channel_info))
			{
				if (form.ShowDialog() == DialogResult.OK)
				{
					// Only the rows the user has checked are turned into tools. Cancelling the
					// dialog adds nothing.
					Janus.Windows.GridEX.GridEXRow[] rows = form.dgFoundBoxes.GetCheckedRows();

					if (rows != null && rows.Length > 0)
					{
						// The array keeps one entry per checked row, in row order. Entries for
						// unsupported types stay null and are passed on as they are.
						IDeviceTool[] tools = new IDeviceTool[rows.Length];

						for (int i = 0; i < rows.Length; i++)
						{
							// The cast gives null if DataRow is not a DetectedDevice.
							// CreateDeviceTool would then throw when it reads DeviceType.
							tools[i] = CreateDeviceTool(rows[i].DataRow as DetectedDevice);
						}

						editor_automation.AddDeviceTools(channel_info, tools);
					}
				}
			}
		}
	}
	#endregion
}
