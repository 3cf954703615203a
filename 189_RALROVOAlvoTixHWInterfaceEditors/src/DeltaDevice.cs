using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta;
using RALROVO.AlvoTix.HW.Interface.Editors;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Delta
{
	/* 
	 * Class DeltaDevice
	 * 
	 * represents well-known devices produced by Delta Electronics
	 * 
	 */ 
	public class DeltaDevice : IDeviceTool
	{

		private AlvoTixChannels m_channels;
		public IChannelTool m_associated_channel_tool;
		private string m_DeviceName;
		private Guid m_DynamicDeviceGuid;
		private byte m_Address;
		private DeviceDefinition m_DeviceDefinition;
		
		private static readonly Guid m_DeltaWellKnownDeviceToolGUID = new Guid( "a3044f3d-8c1f-40a4-8979-c4b4ad40725b" ); 


		/// <summary>
		/// The parameterless form keeps the fixed well-known tool GUID instead of the empty
		/// definition's GUID, so the tool can be recognised before its definition is filled in.
		/// </summary>
		public DeltaDevice( ) : this( String.Empty, new DeviceDefinition( ), (byte)0 )
		{
			// Definitions will be reinitialized as dynamically created tool
			m_DynamicDeviceGuid = m_DeltaWellKnownDeviceToolGUID;
		}


		public DeltaDevice( string deviceName, DeviceDefinition deviceDefinition, byte address )
		{
			m_DeviceDefinition = deviceDefinition;
			// The tool GUID comes from the definition, so each known device kind reports its own
			// GUID.
			m_DynamicDeviceGuid = deviceDefinition.DeviceToolGuid;
			m_DeviceName = deviceName;
			m_Address = address;
		}


		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return m_DynamicDeviceGuid; }
		}

		public string DeviceDescription
		{
			get { return m_DeviceDefinition.Name; }
		}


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


		public string DeviceName
		{
			get { return m_DeviceDefinition.Name; }
		}


		/// <summary>
		/// Provides an access to the associated ChannelTool class instance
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


		public DriverEditorsManager DriverEditorsManager
		{
			get { return null; }
			set { }
		}


		public RALROVO.AlvoTix.HW.Interface.Editors.ISpecialTool SpecialTool
		{
			get { return null; }
		}



		/// <summary>
		/// Delta devices have some variables, so that HoldsVariables is set to true
		/// </summary>
		public bool HoldsVariables
		{
			get { return true; }
		}


		public bool SupportsDriver( Guid driver_type_guid )
		{
			// Only supported by Delta driver
			return ( driver_type_guid == DeltaDriver.DriverGUID );
		}


		public List<RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable> ReplaceVariables( CommunicationVariable[] own_variables, RALROVO.AlvoTix.Engine.Shared.Configuration.CommDataList data_list )
		{
			return null;
		}


		/// <summary>
		/// Gets description string for device
		/// It is shown in tooltop for channel hardware object tree
		/// </summary>
		/// <param name="variables"></param>
		/// <returns></returns>
		public string GetDescription( CommunicationVariable[] variables )
		{
			// The address shown comes from the first variable, so this assumes all variables of
			// the device share it; otherwise "Unknown" is returned.
			if( variables != null && variables.Length > 0 && variables[ 0 ] != null && variables[ 0 ].CommunicationParameters is DeltaHWAddress )
			{
				DeltaHWAddress addr = variables[ 0 ].CommunicationParameters as DeltaHWAddress;
				return String.Format ("[{0}] {1}", addr.Address, DeviceName );
			}
			return "Unknown";
		}


		public CommunicationVariable[] CreateVariables( HelperEditDelegates helperEditMethods )
		{
			return CreateVariablesFromDefinition( m_DeviceDefinition.Variables, m_DeviceName, m_Address );
		}


        /// <summary>
        /// Creates variables from device definition
        /// device address is assigned from associated driver
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="deviceName"></param>
        /// <param name="address"></param>
        /// <returns></returns>
		internal static CommunicationVariable[] CreateVariablesFromDefinition( DeviceVariable[] definition, string deviceName, byte address )
		{
			if( definition != null )
			{
				// The array is filled one slot per definition entry, so its length always equals
				// the definition length, or an exception ends the loop.
				CommunicationVariable[] result = new CommunicationVariable[ definition.Length ];
				int iCounter = 0;
				CommunicationVariable variable;
				DeltaHWAddress hwAddress;
				
				foreach( DeviceVariable devVar in definition )
				{
					switch( devVar.ValueKind )
					{
						case ValueKind.Number:
							// Analog values become read-write doubles scaled by the definition's K
							// and Q transform values.
							variable = new DoubleCommunicationVariable( devVar.Name, devVar.Unit, ValueAccess.ReadWrite, devVar.DefaultValue , Guid.NewGuid() );
							( variable as DoubleCommunicationVariable ).KTransform = devVar.KTransform;
							( variable as DoubleCommunicationVariable ).QTransform = devVar.QTransform;
							if( devVar.ReadBlock)
								variable.CommunicationBlock = CommunicationBlockStatus.ReadBlock;
							break;

						case ValueKind.Text:
						case ValueKind.Version:
							// Discrete and status values become read-only strings starting empty.
							variable = new StringCommunicationVariable( devVar.Name, devVar.Unit, ValueAccess.ReadOnly, string.Empty,Guid.NewGuid() );
							if ( devVar.ReadBlock)
								variable.CommunicationBlock = CommunicationBlockStatus.ReadBlock;
							break;

						default:
							// Any other value kind aborts the whole build, so no partial array is
							// returned.
							throw new ArgumentException("Bad variable type");
					}

					result[ iCounter++ ] = variable;

					hwAddress = new DeltaHWAddress( );

					// A nonzero ForceAddress overrides the device address for this variable; only
					// its low byte is kept by the cast.
					if( devVar.ForceAddress != 0 )
						hwAddress.Address = (byte)devVar.ForceAddress;
					else
						hwAddress.Address = address;
					hwAddress.Length = devVar.Length;
					hwAddress.Offset = devVar.Offset;
					hwAddress.ValueKind = devVar.ValueKind;
					// For non-public requests the command goes in the high byte and the subcommand
					// in the low byte, e.g. command 0x21 and subcommand 0x05 give 0x2105.
					if( devVar.RequestType == RequestType.NonPublic )
						// in this case TCommand and SubCommand are initialized
						hwAddress.CommandCode = (ushort)( ( ( ( devVar.Command & 0xFF ) << 8 ) | ( devVar.SubCommand & 0xFF ) ) );
					else
						hwAddress.CommandCode = DeltaProtocolLayer.ConvertRequestTypeToCommandCode( devVar.RequestType );
					
					variable.CommunicationParameters = hwAddress;
				}
				return result;
			}
			// A null definition yields an empty array, never null.
			return new CommunicationVariable[0];
		}


		public void EditVariables( CommunicationVariable[] variables, HelperEditDelegates helperEditMethods )
		{
			using ( DeltaDeviceEditorForm form = new DeltaDeviceEditorForm( variables ) )
			{
				// Changes are written back only on OK; Cancel leaves the variables untouched.
				if( form.ShowDialog() == DialogResult.OK )
					form.GetControls();// User set the variables
			}
		}


		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		#endregion


		#region IDeviceTool copy support

		/// <summary>
		/// Creates a virtual clone of the Delta device object
		/// </summary>
		/// <returns></returns>
		/// 
		public IDeviceTool VirtualClone()
		{
			// The clone reuses the same definition instance rather than a copy.
			DeltaDevice clone = new DeltaDevice( m_DeviceName, m_DeviceDefinition, m_Address );
			return clone;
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


		/// <summary>
		/// Creates dynamically added instances of well-known device tools
		/// </summary>
		/// <returns></returns>
		public IDeviceTool[] CreateDynamicTools()
		{
			List<IDeviceTool> tools = new List<IDeviceTool>();

			// One tool per known definition, each at address 0, which the driver resolves when
			// checking addresses.
			foreach( DeviceDefinition curTool in DeviceDefinitions.GetDevices() )
				// All tools will have address 0, address check allways performs automatic by driver
				tools.Add( new DeltaDevice( curTool.Name, curTool, 0 ) );

			return tools.ToArray();
		}
	}
}
