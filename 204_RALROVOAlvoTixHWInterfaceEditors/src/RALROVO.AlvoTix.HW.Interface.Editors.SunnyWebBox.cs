using System;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.AlvoTix.HW.Interface.Editors;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SunnyWebBox;

namespace RALROVO.AlvoTix.HW.Interface.Editors.SunnyWebBox {
    /// <summary>
    /// Class SunnyWellKnownDevice
    /// </summary>
    public class SunnyWellKnownDevice : IDeviceTool
    {
        private static readonly Guid m_SunnyWellKnownDeviceToolGUID = new Guid("7B919D94-22A1-40e0-9757-E176F3DE03CA");
        
        private AlvoTixChannels m_channels = null;
        public IChannelTool m_associated_channel_tool = null;
        private string m_DeviceKeyFromAutodetection;
        private Guid m_DynamicDeviceGuid;
        private DeviceDefinition m_DeviceDefinition;
                                
		/// <summary>
		/// Chains to the main constructor with a default DeviceDefinition, then replaces the GUID
		/// it took from that definition with the fixed tool GUID.
		/// </summary>
		public SunnyWellKnownDevice() : this(null, default(DeviceDefinition))
        {
            m_DynamicDeviceGuid = m_SunnyWellKnownDeviceToolGUID;
        }

        public SunnyWellKnownDevice(string deviceKeyFromAutodetection, DeviceDefinition deviceDefinition)
        {
            m_DeviceDefinition = deviceDefinition;
            m_DeviceKeyFromAutodetection = deviceKeyFromAutodetection;
            // The tool GUID comes from the definition, so each dynamic tool built from a different
            // definition reports its own ToolGUID.
            m_DynamicDeviceGuid = deviceDefinition.DeviceToolGuid;
        }
        #region IDeviceTool Members

        /// <summary>
        /// Gets a tool GUID.
        /// </summary>
        /// <value>The tool GUID.</value>
        public Guid ToolGUID
        {
            get {return m_DynamicDeviceGuid; }
        }

        /// <summary>
        /// Gets a description of the device.
        /// </summary>
        /// <value>The device description.</value>
        public string DeviceDescription
        {
            get { return m_DeviceDefinition.DeviceType; }
        }

        /// <summary>
        /// Gets the manufacturer.
        /// </summary>
        /// <value>The device manufacturer.</value>
        public string DeviceManufacturer
        {
            get {return "SMA"; }
        }

        /// <summary>
        /// Gets the device name.
        /// </summary>
        /// <value>The device name.</value>
        public string DeviceName
        {
            get { return m_DeviceDefinition.DeviceType; }
        }

        /// <summary>
        /// Gets or sets the associated channel tool.
        /// </summary>
        /// <value>The associated channel tool.</value>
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
        /// Gets or sets the channels.
        /// </summary>
        /// <value>The channels.</value>
        public AlvoTixChannels Channels
        {
            get { return m_channels; }
            set { m_channels = value; }
        }
        
        /// <summary>
        /// Gets or sets the driver editors manager.
        /// </summary>
        /// <value>The driver editors manager.</value>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager DriverEditorsManager
        {
            get
            {
                return null;
            }
            set
            {              
            }
        }


        /// <summary>
        /// Gets special tool for device configuration.
        /// </summary>
        /// <value>The special tool.</value>
        public ISpecialTool SpecialTool
        {
			get { return null; }            
        }

        /// <summary>
        /// Gets a value indicating whether device holds variables. Devices holding variables are added to all data lists.
        /// </summary>
        /// <value>true/false</value>
        public bool HoldsVariables
        {
            get { return true; }
        }

        /// <summary>
        /// Function determines, whether tool supports specified driver.
        /// </summary>
        /// <param name="driver_type_guid">The driver_type_guid.</param>
        /// <returns>true/false</returns>
        public bool SupportsDriver(Guid driver_type_guid)
        {
            return driver_type_guid == SunnyDriver.DriverGUID;
        }

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <param name="variables">The variables.</param>
        public string GetDescription(CommunicationVariable[] variables)
        {
            // Only the first variable is inspected; the description assumes all variables of one
            // device share its address.
            if (variables != null && variables.Length > 0 && variables[0] != null)
            {
                 SunnyAddress param = variables[0].CommunicationParameters as SunnyAddress;
                 if (param != null)
                     return string.Format("[{0}] {1}", param.DeviceKey, DeviceName);                 
            }
            return "Unknown";
        }

		

        /// <summary>
        /// Creates the variables.
        /// </summary>
        /// <param name="helperEditMethods">The helper edit methods.</param>
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // Variables made here are always addressed as networked devices, keyed by the key
            // given at construction.
            return CreateVariablesFromDefinition(m_DeviceDefinition.Variables, DeviceType.NetworkedDevice, m_DeviceKeyFromAutodetection);
        }

        /// <summary>
        /// Builds one read-only variable per definition entry, in definition order, each carrying
        /// its own SunnyAddress. A null definition yields an empty array, not null. An unknown
        /// VariableType throws ArgumentException and discards the variables built so far.
        /// </summary>
        internal static CommunicationVariable[] CreateVariablesFromDefinition(DeviceVariable[] definition, DeviceType deviceType, string deviceKeyFromAutodetection)
        {
            string suffix;
            // With no device key, names stay exactly as defined and the address key is set to
            // empty rather than null. With key "5" a variable "Power" becomes "Power_5", which
            // keeps names from different devices on one gateway distinct.
            if(deviceKeyFromAutodetection == null || deviceKeyFromAutodetection == string.Empty)
            {
                suffix = string.Empty;
                deviceKeyFromAutodetection = string.Empty;
            }
            else
            {
                suffix = '_' + deviceKeyFromAutodetection;
            }

            if (definition != null)
            {
               CommunicationVariable[] variables = new CommunicationVariable[definition.Length];
               int i = 0;
               foreach (DeviceVariable varDef in definition)
               {
                   CommunicationVariable newVar;
                   switch(varDef.Type)
                   {
                       case VariableType.Number:
                           // Starts at 0 with a fresh Guid per variable, so every call produces
                           // new, distinct variables even for the same definition.
                           newVar = new DoubleCommunicationVariable(varDef.UserFriendlyName + suffix, varDef.Unit, ValueAccess.ReadOnly, 0, Guid.NewGuid());
                           // K and Q transforms are copied only for numbers; text variables never
                           // receive them.
                           newVar.KTransform = varDef.KTransform;
                           newVar.QTransform = varDef.QTransform;
                           break;
                       case VariableType.Text:
                           newVar = new StringCommunicationVariable(varDef.UserFriendlyName + suffix, varDef.Unit, ValueAccess.ReadOnly, string.Empty, Guid.NewGuid());
                           break;
                       default:
                           throw new ArgumentException("Bad variable type");
                   }

                   // The index advances once per definition entry, so the array is always fully
                   // filled when no exception occurs.
                   variables[i++] = newVar;

                   SunnyAddress address = new SunnyAddress();
                   address.DeviceType = deviceType;
                   address.DeviceKey = deviceKeyFromAutodetection;
                   address.Meta = varDef.Meta;
                   address.NoValueAction = varDef.NoValueAction;
                   newVar.CommunicationParameters = address;
               }
               return variables;
            }            
            
            return new CommunicationVariable[0];
        }

        /// <summary>
        /// Edits the variables.
        /// </summary>
        /// <param name="helperEditMethods">The helper edit methods.</param>
        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // Changes are read back from the form only when the dialog ends with OK; cancelling
            // leaves the variables as they were.
            using (var deviceForm = new SunnyDeviceEditorForm(variables, true))
            {
                if (deviceForm.ShowDialog() == DialogResult.OK)
                    deviceForm.GetControls();
            }
        }

        /// <summary>
        /// Gets the comm variables.
        /// </summary>
        /// <returns>CommunicationVariable []</returns>
        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        // Holds no variables of its own, so the host keeps the ones it has.
        public System.Collections.Generic.List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        /// <summary>
        /// Get unique virtual clone from existing copy device for setting it into channels tool.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            // The clone shares the same key and definition, so it reports the same ToolGUID and
            // creates the same variable set.
            var device = new SunnyWellKnownDevice(m_DeviceKeyFromAutodetection, m_DeviceDefinition);
            return device;
        }
       
        /// <summary>
        /// Indicates whether tool is obsolete
        /// </summary>
        public bool Obsolete
        {
            get { return false; }
        }
        #endregion              

        /// <summary>
        /// Creates the dynamic tools.
        /// </summary>
        public IDeviceTool[] CreateDynamicTools()
        {
            var tools = new List<IDeviceTool>();
            foreach (var definition in DeviceDefinitions.GetAvailablePlantDevices())
            {
                // The definition's DeviceType doubles as the device key, so variables of these
                // tools get that type as their name suffix and address key.
                tools.Add(new SunnyWellKnownDevice(definition.DeviceType, definition));
            }

            return tools.ToArray();
        }
	}

    /// <summary>
    /// Class DetectedDevice
    /// </summary>
    public class DetectedDevice
    {                   
        private string m_DeviceKey;
        private string m_Name;
        private DeviceType m_DeviceType;
      
        public string DeviceKey { get { return m_DeviceKey; } }
        public string Name { get { return m_Name; } }
        public DeviceType DeviceType { get { return m_DeviceType; } }

        public DetectedDevice(string deviceKey, string name)
        {
            m_DeviceKey = deviceKey;
            bool isKnownDevice;
            // Only the known flag is used here; the returned definition is ignored.
            DeviceDefinitions.GetDeviceDefinition(deviceKey, out isKnownDevice);
            m_Name = name;
            if (!isKnownDevice)
            {
                // Unknown devices keep their given name with a marker appended, so they still
                // appear but are set apart.
                m_Name += " (unknown)";
            }
            m_DeviceType = DeviceType.NetworkedDevice;
        }

        /// <summary>
        /// Represents the gateway itself: empty key and the DiscoveredDevice type, unlike devices
        /// found behind it, which are always NetworkedDevice.
        /// </summary>
        public DetectedDevice()
        {
            m_DeviceKey = String.Empty;
            m_Name = "WebBox";
            m_DeviceType = DeviceType.DiscoveredDevice;
        }

        public DeviceDefinition GetDeviceDefinition(out bool isKnownDevice)
        {
            return DeviceDefinitions.GetDeviceDefinition(m_DeviceKey, out isKnownDevice);
        }
    }

    /// <summary>
    /// Marked serializable so the values can be stored with definitions; reordering or renaming
    /// members may change stored values.
    /// </summary>
    [Serializable]
    public enum VariableType
    {
        Text,
        Number,
    }

}
