/*
 * Presents one inverter model to the hardware-interface editor as an IDeviceTool with a fixed GUID
 * and fixed display strings, and holds the network, subnet and bus address it was built with
 * (1.1.1 by default). CreateVariables fills a list through the static CommLynxCommon builders and
 * then stamps this address into every variable. EditVariables shows a modal form with the
 * measurement and PQ-control tabs and writes edits back on OK.
 */
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using System;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.HW.Interface.Editors.CommLynx
{
    public class TripleLynxPro : IDeviceTool
    {
        /// <summary>
        /// Fixed identity that ToolGUID returns for every instance.
        /// </summary>
        public static readonly Guid TripleLynxProGUID = new Guid("a34c2a66-9d8a-4989-bf06-9b37eefce1b6");

        AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;

        /// <summary>
        /// Address bytes that CreateVariables copies into each variable and VirtualClone into each
        /// clone; only the constructors set them.
        /// </summary>
        private byte m_Network;
        private byte m_Subnet;
        private byte m_Address;

        /// <summary>
        /// True only for the CommLynx update driver's GUID.
        /// </summary>
        internal static bool AcceptsDriver(Guid driver_type_guid)
        {
            return driver_type_guid == CommLynxUpdateDriver.DriverGUID;
        }

        /// <summary>
        /// Default device address is network 1, subnet 1, address 1.
        /// </summary>
        public TripleLynxPro()
            :
                this((byte)1, (byte)1, (byte)1)
        {
        }

        public TripleLynxPro(byte network, byte subnet, byte address)
            :
                base()
        {
            m_Network = network;
            m_Subnet = subnet;
            m_Address = address;
        }

        #region IDeviceTool Members

        public Guid ToolGUID
        {
            get { return TripleLynxProGUID; }
        }

        public string DeviceDescription
        {
            get
            {
                return "Solar inverter";
            }
        }

        public string DeviceManufacturer
        {
            get { return "Danfoss"; }
        }

        public string DeviceName
        {
            get { return "TripleLynx (PQ)"; }
        }

        public IChannelTool AssociatedChannelTool
        {
            get { return this.m_associated_channel_tool; }
            set { this.m_associated_channel_tool = value; }
        }
        
        public AlvoTixChannels Channels
        {
            get { return m_channels; }
            set { m_channels = value; }
        }

        public DriverEditorsManager DriverEditorsManager
        {

            get { return null; }
            set { }
        }

        public ISpecialTool SpecialTool
        {
            get { return null; }
        }

        public bool HoldsVariables
        {
            get { return true; }
        }

        public bool SupportsDriver(Guid driver_type_guid)
        {
            return TripleLynx.AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        /// <summary>
        /// Builds text of the form "[1.1.1] " followed by DeviceName from the first variable's
        /// address. An empty array, a null entry or parameters that are not a CommLynxHWAddress all
        /// throw inside the try and give "?".
        /// </summary>
        public string GetDescription(CommunicationVariable[] variables)
        {
            try
            {
                CommLynxHWAddress HWaddress = variables[0].CommunicationParameters as CommLynxHWAddress;
                return string.Format("[{0}.{1}.{2}] {3}", HWaddress.Network, HWaddress.Subnet, HWaddress.Address, this.DeviceName);
            }

            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// The builders run in a fixed order, so the result lists measurements, then PQ control
        /// variables, then cos phi setpoints. SetDeviceVariablesAddresses changes the shared
        /// variable objects, so the second ToArray already carries the address.
        /// </summary>
        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            List<CommunicationVariable> communicationVariables = new List<CommunicationVariable>();
            CommLynxCommon.AddTripleLynxBasicVariables(communicationVariables);
            CommLynxCommon.AddTripleLynxBasicWritableVariables(communicationVariables);
            CommLynxCommon.AddTripleLynxCosPhiWritableParameters(communicationVariables);
            CommLynxCommon.SetDeviceVariablesAddresses(communicationVariables.ToArray(), m_Network, m_Subnet, m_Address);
            return communicationVariables.ToArray();
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // The flags choose which tabs the form shows; on OK, GetControls writes the edits back
            // into the same variables array, and the using block disposes the form either way.
            using (TripleLynxForm form = new TripleLynxForm(variables, "TripleLynx (PQ Control)",
                TripleLynxVisibleTabs.PVVars | TripleLynxVisibleTabs.GridVars1 | TripleLynxVisibleTabs.GridVars2 |
                TripleLynxVisibleTabs.Production | TripleLynxVisibleTabs.SystemStatus |
                TripleLynxVisibleTabs.Sensors | TripleLynxVisibleTabs.PQWrite |
                TripleLynxVisibleTabs.PQWriteSetPoint))

                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.GetControls(variables);
                }
        }
        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        /// <summary>
        /// Copies only the address bytes; Channels and AssociatedChannelTool start unset on the
        /// clone.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            TripleLynxPro clone = new TripleLynxPro(m_Network, m_Subnet, m_Address);
            return clone;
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
