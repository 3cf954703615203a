/*
 * Editor-side IDeviceTool for the larger Solplus model. It has the same shape as the Solplus25_55
 * tool but a different GUID, name, dialog and definition table. Its variables come from
 * SolutronicCommon.CreateVariables, applied to its address and the Solplus80_120 table. Its
 * description combines SolutronicCommon.GetDescription with the model name. Edits run through a
 * modal Solplus80_120Form that copies values back only on OK. Channels and the associated channel
 * tool are held as plain stored references.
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
    public class Solplus80_120 : IDeviceTool
        {
        #region IDeviceTool Members

        /// <summary>
        /// Identity returned by ToolGUID; it must stay different from the Solplus25_55 GUID so each
        /// model maps to its own tool.
        /// </summary>
        public static readonly Guid SolplusToolGUID = new Guid("{b7f7d2f6-8b17-4d2f-8fb8-ec9eef8ece77}");

        private AlvoTixChannels m_channels;
        public IChannelTool m_associated_channel_tool;
        /// <summary>
        /// Device address copied into each created variable's hardware address; it is fixed at
        /// construction.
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
        /// Defaults the device address to 0.
        /// </summary>
        public Solplus80_120()
            : this(0)
            {
            }

        public Solplus80_120(byte deviceAddress)
            {
            m_DeviceAddress = deviceAddress;
            }
        #endregion

        #region Properties
        public Guid ToolGUID
            {
            get { return Solplus80_120.SolplusToolGUID; }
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
            get { return "Solplus 80-120"; }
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
            // Assignments are ignored, so the getter always yields null.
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
            return Solplus80_120.AcceptsDriver(driver_type_guid);
            }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
            {
            return null;
            }

        public string GetDescription(CommunicationVariable[] variables)
            {
            // For a first variable at address 42, this gives "[00042] Solplus 80-120"; with no
            // variables or a non-Solutronic address, it gives "[] Solplus 80-120".
            return SolutronicCommon.GetDescription(variables) + this.DeviceName;
            }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
            {
            // Produces 38 variables, one per row of the Solplus80_120 table and in the same order,
            // each with its own new Guid.
            return SolutronicCommon.CreateVariables(this.m_DeviceAddress, SolutronicCommon.Solplus80_120);
			}

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
            {
            // Disposing through using releases the dialog on both OK and cancel.
            using (Solplus80_120Form form = new Solplus80_120Form())
                {
                form.SetControls(variables);
                // Cancelling leaves the passed variables untouched; only OK runs GetControls on
                // them.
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
            // The clone keeps the address but not the channels or the associated channel tool.
            Solplus80_120 clonedBox = new Solplus80_120(this.m_DeviceAddress);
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
