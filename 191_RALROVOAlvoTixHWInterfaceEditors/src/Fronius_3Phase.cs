/*
 * Describes a three-phase solar inverter as a device tool for the Fronius driver and creates and
 * edits its communication variables. Each instance keeps a device address and device type.
 * Variable creation passes the stored address to FroniusCommon. Editing opens a dialog that can
 * overwrite the stored device type. Clones carry both values forward, while channels and the
 * associated channel tool are only stored references set from outside.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Fronius
{
    public class Fronius_3Phase : IDeviceTool
    {
        /// <summary>
        /// Fixed identity that ToolGUID reports for every instance, so all copies of this tool
        /// share one GUID.
        /// </summary>
        public static readonly Guid Fronius_3PhaseGUID = new Guid("3040ac23-fbeb-406d-9117-998e9c46bc06");

        private AlvoTixChannels m_channels;

        public IChannelTool m_associated_channel_tool;

        private byte m_Address;
        private FroniusDeviceType m_DeviceType;

        /// <summary>
        /// Static so the driver match can be tested without an instance. SupportsDriver forwards
        /// here, and only the Fronius driver GUID passes.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            return driver_type_guid == FroniusDriver.DriverGUID;
        }


        /// <summary>
        /// Parameterless form starts with address 0 and device type IG.
        /// </summary>
        public Fronius_3Phase()
            : this(0, FroniusDeviceType.IG)
        {
        }

        public Fronius_3Phase(byte deviceAddress, FroniusDeviceType deviceType)
        {
            m_Address = deviceAddress;
            m_DeviceType = deviceType;
        }

        #region IDeviceTool Members

        public Guid ToolGUID
        {
            get { return Fronius_3PhaseGUID; }
        }

        public string DeviceDescription
        {
            get { return "Solar Inverter"; }
        }

        public string DeviceManufacturer
        {
            get { return "Fronius"; }
        }

        public string DeviceName
        {
            get { return "3-Phase inverter"; }
        }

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
            get
            {
                return null;
            }
            set
            {
            }
        }

        public ISpecialTool SpecialTool
    	{
		    get
		    {
			    return null;
		    }
	    }

        public bool HoldsVariables
        {
            get { return true; }
        }

        public bool SupportsDriver(Guid driver_type_guid)
        {
            return AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            // FroniusCommon's text is joined to DeviceName with no separator added here.
            return FroniusCommon.GetDescription(variables) + DeviceName;
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // Uses the stored address with the three-phase inverter box kind. The helper delegates
            // are not used.
            return FroniusCommon.CreateVariables(m_Address, FroniusDeviceBoxKind.Inverter3Phase, FroniusDeviceType.IG);
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            using(Fronius_3PhaseForm form = new Fronius_3PhaseForm())
            {
                // Loads the variables and the current device type into the form before it is
                // shown.
                form.SetControls(variables, m_DeviceType);
                // The using block disposes the form whether or not the dialog is confirmed.
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The device type is written back only on OK, so Cancel leaves m_DeviceType as
                    // it was.
                    form.GetControls(variables, out m_DeviceType);
                }
            }
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            // Only the address and device type are copied. The clone's channels and associated
            // channel tool start as null until they are set.
            Fronius_3Phase tool = new Fronius_3Phase(m_Address, m_DeviceType);
            return tool;
        }

        public bool Obsolete
        {
            get { return false; }
        }

        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }
        #endregion
    }
}
