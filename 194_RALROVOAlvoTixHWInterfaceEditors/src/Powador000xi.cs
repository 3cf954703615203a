using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO.Editor;

namespace RALROVO.AlvoTix.HW.Interface.Editors.KACO
{
    public class Powador000xi :  IDeviceTool
    {
        /// <summary>
        /// DriverGUID of this tool
        /// </summary>
        public static readonly Guid Powador_000xiToolGUID = new Guid("65c14502-8d8e-4e67-a0cd-2cec7d2bdb9a");

        /// <summary>
        /// Returns the Channels configuration.
        /// </summary>
        private AlvoTixChannels m_channels = null;

        /// <summary>
        /// Channel tool that will be associated to this tool when creating the device.
        /// </summary>
        public IChannelTool m_associated_channel_tool = null;

        /// <summary>
        /// Address of the device.
        /// </summary>
        private byte m_DeviceAddress;

        /// <summary>
        /// Check if the tool device accepts the driver
        /// </summary>
        /// <param name="driver_type_guid">GUID of the driver.</param>
        /// <returns>True if the driver is accepted by the Tool device</returns>
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            // Only the KACO update driver is accepted. Any other driver GUID is rejected.
            return (driver_type_guid == KACOUpdateDriver.DriverGUID);
        }

        /// <summary>
        /// The parameterless form uses device address 0.
        /// </summary>
        public Powador000xi()
            : this(0)
        {
        }
        public Powador000xi(byte deviceAddress)
        {
            this.m_DeviceAddress = deviceAddress;
        }



        #region IDeviceTool Members

        public Guid ToolGUID
        {
            get
            {
                // This GUID is fixed, so every instance reports the same tool identity. Changing
                // it breaks the link to devices already saved with it.
                return Powador000xi.Powador_000xiToolGUID;
            }
        }

        public string DeviceDescription
        {
            get
            {
                return "Solar Inverter";
            }
        }

        public string DeviceManufacturer
        {
            get
            {
                return "KACO";
            }
        }

        public string DeviceName
        {
            get
            {
                return "Powador 000xi";
            }
        }

        /// <summary>
        /// Return or sets the channel tool associated to this device.
        /// </summary>
        public IChannelTool AssociatedChannelTool
        {
            get
            {
                return this.m_associated_channel_tool;
            }
            set
            {
                this.m_associated_channel_tool = value;
            }
        }

        /// <summary>
        /// Returns the Channels configuration.
        /// </summary>
        public AlvoTixChannels Channels
        {
            get
            {
                return this.m_channels;
            }
            set
            {
                this.m_channels = value;
            }
        }

        /// <summary>
        /// Gets or sets the driver editors manager that contains all the Editors
        /// for driver custom configurations.
        /// </summary>
        public DriverEditorsManager DriverEditorsManager
        {
            get
            {
                // This device has no driver editors. The setter ignores its value, so the getter
                // always returns null.
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns the specialized tool functionality.
        /// </summary>
        public ISpecialTool SpecialTool
        {
            get
            {
                return null;
            }
        }


        /// <summary>
        /// It returns a value indicating if this device owns variables. 
        /// </summary>
        public bool HoldsVariables
        {
            get
            {
                // True tells the host that this device builds its own variables through
                // CreateVariables.
                return true;
            }
        }

        /// <summary>
        /// It returns a value indicating if current tool is obsolete
        /// Note:If the tool is obsolete  then it cannot be added by the Wizard
        ///        and if exists on a existing project then it will be marked invalid
        /// </summary>
        public bool Obsolete
        {
            get { return false; }
        }

        /// <summary>
        /// Check if the tool device accepts the driver
        /// </summary>
        /// <param name="driver_type_guid">GUID of the driver.</param>
        /// <returns>True if the driver is accepted by the Tool device</returns>
        public bool SupportsDriver(Guid driver_type_guid)
        {
            return AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            // Returning null means this tool never supplies replacement variables.
            return null;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            // The result is the address prefix followed by the fixed device name, for example
            // "[007] Powador 000xi".
            return PowadorCommon.GetDescription(variables) + this.DeviceName;
        }

        /// <summary>
        /// Creates the variables needed by the device. 
        /// It is called when the device is created and the variables 
        /// are not created yet.
        /// </summary>
        /// <param name="helperEditMethods">Defines the helper methods that the function 
        /// delegate should use and that are within the AlvoTix core.</param>
        /// <returns> CommunicationVariable [] </returns>
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // Because this type maps to three request codes, each readable catalogue entry appears
            // three times in the result.
            return PowadorCommon.CreateVariables(this.m_DeviceAddress, KACODeviceType.POWADOR_000xi);
        }

        /// <summary>
        /// Edit the properties associated to the device variables.
        /// This method will be called when double click on the device variables
        /// or choose the menu option Edit Variables
        /// </summary>
        /// <param name="variables"> Variables to be edited</param>
        /// <param name="helperEditMethods">Defines the helper methods that the function 
        /// delegate should use and that are within the AlvoTix core.</param>
        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // The form is disposed when the block ends, even if the dialog throws.
            using (Powador000xiForm _frm = new Powador000xiForm())
            {
                _frm.SetControls(variables);
                // Values are copied back into the variables only on OK. Cancel or close leaves
                // them untouched.
                if (_frm.ShowDialog() == DialogResult.OK)
                    _frm.GetControls(variables);
            }
        }

        /// <summary>
        /// Gets the variables of the device.
        /// </summary>
        /// <returns></returns>
        public CommunicationVariable[] GetVariables()
        {
            // This tool does not keep the variables it creates, so it always returns null here.
            return null;
        }

        /// <summary>
        /// Gets any tools that need to be dynamically created based upon tool properties
        /// </summary>
        /// <returns>An array of IDeviceTools</returns>
        public IDeviceTool[] CreateDynamicTools()
        {
            // This device never creates extra tools.
            return null;
        }

        /// <summary>
        /// Creates a clone of the IDeviceTool.
        /// </summary>
        /// <returns>IDeviceTool</returns>
        public IDeviceTool VirtualClone()
        {
            // The clone copies only the device address. The channel configuration and the
            // associated channel tool start as null again.
            Powador000xi _clone = new Powador000xi(this.m_DeviceAddress);
            return _clone;
        }
        #endregion

    }
}
