using System;
using System.Windows.Forms;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta;
using RALROVO.AlvoTix.HW.Interface.Editors;


namespace RALROVO.AlvoTix.HW.Interface.Editors.Delta
{
	/*
	 * Class DeltaSpecialFunctions
	 * 
	 * is a special device for Delta special functions
	 * 
	 */ 

	public class DeltaSpecialFunctions : IDeviceTool
	{
		public static readonly Guid SpecialFunctionsToolGUID = new Guid( "1AD75280-24AB-49d8-B027-C75E49639299" ); //Delta special functions Tool
		private DeltaSpecialTool m_special_tool;
		private AlvoTixChannels m_channels;
		public IChannelTool m_associated_channel_tool;

		/// <summary>
		/// Each instance owns its own special tool, which keeps a back reference to this object.
		/// </summary>
		public DeltaSpecialFunctions()
		{
			m_special_tool = new DeltaSpecialTool( this );
		}

		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return SpecialFunctionsToolGUID; }
		}

		public DriverEditorsManager DriverEditorsManager
		{
			get { return null; }
			set { }
		}

		public string DeviceDescription
		{
			get { return "Delta special functions implementation"; }
		}

		public AlvoTixChannels Channels
		{
			get
			{
				return m_channels;
			}
			set
			{
				m_channels = value;
			}
		}

		public ISpecialTool SpecialTool
		{
			get { return m_special_tool; }
		}

		public string DeviceName
		{
			get { return "Special tool"; }
		}

		/// <summary>
		/// Accepts only the Delta driver; any other driver GUID returns false.
		/// </summary>
		public bool SupportsDriver( Guid driver_type_guid )
		{
			// Only supported by Delta driver
			return ( driver_type_guid == DeltaDriver.DriverGUID );
		}


		/// <summary>
		/// Delta special functions does not have variables
		/// </summary>
		/// <param name="own_variables"></param>
		/// <param name="data_list"></param>
		/// <returns></returns>
		public List<CommunicationVariable> ReplaceVariables( CommunicationVariable[] own_variables, CommDataList data_list )
		{
			return null;
		}


		/// <summary>
		/// Delta special functions does not have variables
		/// </summary>
		public bool HoldsVariables
		{
			get { return false; }
		}


		/// <summary>
		/// Delta special functions does not have variables
		/// </summary>
		/// <returns></returns>
		public CommunicationVariable[] GetVariables()
		{
			return null;
		}


		/// <summary>
		/// Provides an access to the associated IChannelTool object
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
		/// Delta special functions does not have variables
		/// default variables will not be generated
		/// </summary>
		/// <param name="helperEditMethods"></param>
		/// <returns></returns>
		public CommunicationVariable[] CreateVariables( HelperEditDelegates helperEditMethods )
		{
			return null;
		}

		#endregion

		#region IDeviceTool copy support

		/// <summary>
		/// Creates a virtual clone of the Delta special functions object
		/// </summary>
		/// <returns></returns>
		/// 
		public IDeviceTool VirtualClone()
		{
			// The clone starts with a new special tool and no channels or associated channel tool;
			// those are not copied.
			DeltaSpecialFunctions clone = new DeltaSpecialFunctions( );
			return clone;
		}

		#endregion

		#region IDeviceTool Editors

		/// <summary>
		/// Manufacturer
		/// </summary>
		public string DeviceManufacturer
		{
			get
			{
				return "Delta";
			}
		}


		/// <summary>
		/// Gets the description of device
		/// </summary>
		/// <param name="variables"></param>
		/// <returns></returns>
		public string GetDescription( CommunicationVariable[] variables )
		{
			return DeviceName;
		}


		/// <summary>
		/// Edits variables
		/// </summary>
		/// <param name="variables"></param>
		/// <param name="helperEditMethods"></param>
		public void EditVariables( CommunicationVariable[] variables, HelperEditDelegates helperEditMethods )
		{
		}
		
		#endregion


        /*
         * Obsolete
         */
         
        public bool Obsolete
        {
            get
            {
                return false;
            }
        }


        public IDeviceTool[] CreateDynamicTools()
        {
            // The tool is not used yet
            return null;
        }
    }


	/*
	 * class DeltaSpecialTool
	 * 
	 * will search for Delta devices and connects all the variables 
	 * to the Delta device tool
	 * 
	 */ 
	internal class DeltaSpecialTool : ISpecialTool
	{
		private DeltaSpecialFunctions m_special_functions;

		public DeltaSpecialTool( DeltaSpecialFunctions special_functions )
		{
			m_special_functions = special_functions;
		}

		/// <summary>
		/// Returns null for an unknown device after telling the user, so the array passed on may
		/// contain null entries.
		/// </summary>
		private IDeviceTool CreateDeviceTool( DetectedDevice deviceDescription )
		{
			bool isKnownDevice;
			DeviceDefinition deviceDefinition = deviceDescription.GetDeviceDefinition( out isKnownDevice );
			if ( isKnownDevice )
			{
				// Create the DeltaDevice tool
				return new DeltaDevice( deviceDescription.Name, deviceDefinition, deviceDescription.Address );
			}
			else
			{
				// Unknown device can not be added
				MessageBox.Show( String.Format( "You cannot add an unknown device \"{0}\" to the channel",
												deviceDescription.Name ),
								 "JalmeDor AlvoTix",
								 MessageBoxButtons.OK,
								 MessageBoxIcon.Stop,
								 MessageBoxDefaultButton.Button1 );
			}
			return null;
		}

		#region ISpecialTool Members

		public void LaunchSpecialTool( IHWEditorAutomation editor_automation, RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels.ChannelInfo channel_info )
		{
			// The using block disposes the form after the dialog closes, so the checked rows must
			// be read inside it.
			using ( DeltaSpecialFunctionsForm pcForm = new DeltaSpecialFunctionsForm( editor_automation, channel_info ) )
			{
				if( pcForm.ShowDialog() == DialogResult.OK )
				{
					// CreateDevices
					Janus.Windows.GridEX.GridEXRow[] checkedRows = pcForm.dgFoundBoxes.GetCheckedRows();

					// Nothing is added when the dialog closes with OK but no rows are checked.
					if( checkedRows != null && checkedRows.Length > 0 )
					{
						IDeviceTool[] tools_to_add = new IDeviceTool[checkedRows.Length];
						for( int i = 0; i < checkedRows.Length; i++ )
						{
							// The cast gives null if a row is not a DetectedDevice, and
							// GetDeviceDefinition would then throw on the null reference.
							tools_to_add[i] = CreateDeviceTool( checkedRows[i].DataRow as DetectedDevice );
						}
						// All checked rows go to the channel in one call, including null slots
						// left by unknown devices.
						editor_automation.AddDeviceTools( channel_info, tools_to_add );
					}
				}
			}
		}

		#endregion
	}
}
