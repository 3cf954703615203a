/*
 * Describes one inverter model to the hardware-interface editor through IDeviceTool. It reports
 * fixed identity strings and a tool GUID, and it accepts only the Solutronic driver. It builds its
 * variable set by passing its device address and the shared Solplus25_55 definition table to
 * SolutronicCommon.CreateVariables. Editing goes through a modal Solplus25_55Form, which loads the
 * variables and writes them back only when confirmed. Channels and the associated channel tool are
 * stored as given, while the remaining interface members return fixed values or null.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;


namespace RALROVO.AlvoTix.HW.Interface.Editors.Solutronic
    {
    internal class Solplus25_55 : IDeviceTool
        {
        #region IDeviceTool Members

        /// <summary>
        /// Fixed identity returned by ToolGUID; it is distinct from the Solplus80_120 tool's GUID,
        /// so the two models can be told apart.
        /// </summary>
        public static readonly Guid SolplusToolGUID = new Guid("{ce594ea9-8264-4e99-b0c5-62b83985f41c}");

        private AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;
        /// <summary>
        /// Bus address written into every variable this tool creates; only the constructor sets it,
        /// and VirtualClone copies it.
        /// </summary>
        byte m_DeviceAddress;

        #region Static Accessor
        internal static bool AcceptsDriver(Guid driver_type_guid)
            {
            return (driver_type_guid == SolutronicDriver.DriverGUID);
            }
        #endregion

        #region Constructors
        /// <summary>
        /// The parameterless form starts at device address 0.
        /// </summary>
        public Solplus25_55()
            : this(0)
            {
            }

        public Solplus25_55(byte deviceAddress)
            {
            m_DeviceAddress = deviceAddress;
            }
        #endregion

        #region Properties
        public Guid ToolGUID
            {
            get { return Solplus25_55.SolplusToolGUID; }
            }

        public string DeviceDescription
            {
            get { return "Solar Inverter"; }
            }

        public string DeviceManufacturer
            {
            get { return "Solutronic"; }
            }

        public string DeviceName
            {
            get { return "Solplus 25-55"; }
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
            get { return null; }
            // The setter discards the value, so the getter keeps returning null.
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
        #endregion

        #region Methods
        public bool SupportsDriver(Guid driver_type_guid)
            {
            return Solplus25_55.AcceptsDriver(driver_type_guid);
            }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
            {
            return null;
            }

        public string GetDescription(CommunicationVariable[] variables)
            {
            // Address prefix from the first variable followed by the model name: a variable at
            // address 7 gives "[00007] Solplus 25-55", and null or empty input gives "[] Solplus
            // 25-55".
            return SolutronicCommon.GetDescription(variables) + this.DeviceName;
            }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
            {
            // The byte address widens to ushort, and the result holds one variable per row of the
            // 16-row table in table order, each with a fresh Guid.
            return SolutronicCommon.CreateVariables(this.m_DeviceAddress, SolutronicCommon.Solplus25_55);
            }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
            {
            // The using block disposes the dialog however it is closed.
            using (Solplus25_55Form form = new Solplus25_55Form())
                {
                form.SetControls(variables);
                // Only OK copies the control values back into the passed array; on any other
                // result, GetControls is skipped and the variables keep their prior values.
                if (form.ShowDialog() == DialogResult.OK)
                    {
                    form.GetControls(variables);
                    }
                } 
            }

        public CommunicationVariable[] GetVariables()
            {
            return null;
            }

        public IDeviceTool VirtualClone()
            {
            // Only the address carries over, so the clone starts without channels or an associated
            // channel tool.
            Solplus25_55 clonedBox = new Solplus25_55(this.m_DeviceAddress);
            return clonedBox;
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

        #endregion
        }
    }
