/*
 * Describes a Modbus multi-I/O module as a device tool: it builds the module's 88 communication
 * variables, opens the editor form on them and writes the user's edits back. CreateVariables lays
 * the variables out in a fixed order, DO at indices 0–31, DI at 32–63, AI at 64–79 and AO at
 * 80–87, each with a ModbusHWAddress carrying the module's station number. EditVariables and
 * SetWriteLimitControls read that same layout, so the array passed to EditVariables must come from
 * CreateVariables or match it index by index. The station number starts as the constructor's
 * module address and is later taken from the first variable when editing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;

using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    /// <summary>
    /// Most members return fixed values; the variable creation and editing methods hold the logic.
    /// </summary>
    public class MXIO : IDeviceTool
    {
        /// <summary>
        /// Shared by every instance through ToolGUID, so it identifies the tool type and not any
        /// one module address.
        /// </summary>
        public static readonly Guid MXIOToolGUID = new Guid("16F38E6F-F7CB-49d7-89C1-462DF22E020B");
        private AlvoTixChannels m_channels = null;
        public IChannelTool m_associated_channel_tool = null;
        /// <summary>
        /// Station number stamped into each variable's ModbusHWAddress by CreateVariables; set only
        /// by the constructor and copied by VirtualClone.
        /// </summary>
        byte m_module_address;

        /// <summary>
        /// Defaults the station number to 0 until the editor changes it on the variables.
        /// </summary>
        public MXIO() : this(0)
        {
        }
        public MXIO(byte module_address)
        {
            this.m_module_address = module_address;
        }

        #region IDeviceTool Members

        public Guid ToolGUID
        {
            get { return MXIO.MXIOToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "Maxi multi IO (32 DO, 32 DI, 16 AI, 8 AO)";}
        }

        public string DeviceManufacturer
        {
            get { return "Caldelio-Modbus"; }
        }

        public string DeviceName
        {
            get { return "MXIO/RXIO"; }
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
                this.m_channels = value;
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
            get
            {
                return true;
            }
        }


        /// <summary>
        /// MXIO accepts exactly the driver GUIDs that M200.AcceptsDriver accepts.
        /// </summary>
        public bool SupportsDriver(Guid driver_type_guid)
        {
            return M200.AcceptsDriver(driver_type_guid);
        }

        public List<CommunicationVariable> ReplaceVariables( CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            // Appends the fixed device name to the shared description text, with no separator
            // added here.
            return CommonFunctions.GetDescription(variables) + this.DeviceName;
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // 88 slots: 32 DO, 32 DI, 16 AI and 8 AO; the offsets 32, 64 and 80 used below follow
            // from these counts.
            CommunicationVariable[] vars = new CommunicationVariable[32 + 32 + 16 + 8];
            byte mod_addr = m_module_address;
            for (byte i = 0; i < 32; i++) // DO
            {
                BoolCommunicationVariable tmpv = new BoolCommunicationVariable("DO " + (i+1).ToString(), "", ValueAccess.ReadWrite, false, Guid.NewGuid());
                ModbusHWAddress tmp_hw = new ModbusHWAddress();

                tmp_hw.StationNumber = mod_addr;
                tmp_hw.ReadFunctionCode = FunctionCode.ReadOutputStatus;
                // Each output reads from its own coil to the end of the 32-coil block: DO 5 (i =
                // 4) starts at 372 with quantity 28, so every read ends at coil 399.
                tmp_hw.ReadStartingAddress = (UInt16)(368 + i);
                tmp_hw.ReadQuantityInputs = (UInt16)(32 - i);
                tmp_hw.WriteFunctionCode = FunctionCode.ForceMultipleCoils;
                tmp_hw.WriteStartingAddress = (UInt16)(368 + i);
                tmp_hw.BigEndian = false;
                tmpv.CommunicationParameters = tmp_hw;
                // Only DO 1 polls every 5 seconds; its read starts at 368 with quantity 32 and so
                // spans the whole block, while the other outputs use 20 seconds.
                if (i == 0)
                {
                    tmpv.UpdatePeriod = TimeSpan.FromSeconds(5);
                }
                else
                {
                    tmpv.UpdatePeriod = TimeSpan.FromSeconds(20);
                }
                
                vars[i] = tmpv;
            }
             // Digital inputs follow the DO pattern at 560–591, read-only and with no write
             // function code set; DI 1 gets a zero update period.
             for (byte i = 0; i < 32; i++) // DI
            {
                BoolCommunicationVariable tmpv = new BoolCommunicationVariable("DI " + (i + 1).ToString(), "", ValueAccess.ReadOnly, false, Guid.NewGuid());
                ModbusHWAddress tmp_hw = new ModbusHWAddress();

                tmp_hw.StationNumber = mod_addr;
                tmp_hw.ReadFunctionCode = FunctionCode.ReadOutputStatus;
                tmp_hw.ReadStartingAddress = (UInt16)(560 + i);
                tmp_hw.ReadQuantityInputs = (UInt16)(32 - i);
                tmp_hw.BigEndian = false;
                tmpv.CommunicationParameters = tmp_hw;
                if (i == 0)
                {
                    tmpv.UpdatePeriod = TimeSpan.FromSeconds(0);
                }
                else
                {
                    tmpv.UpdatePeriod = TimeSpan.FromSeconds(20);
                }
                
                // Offset 32 puts DI n at index 31 + n, the slot EditVariables reads back.
                vars[i + 32] = tmpv;
            }
            
        
             for (byte i = 0; i < 16; i++) // AI
            {
                DoubleCommunicationVariable tmpv = new DoubleCommunicationVariable("AI " + (i + 1).ToString(), "", ValueAccess.ReadOnly, 0d, Guid.NewGuid());
                ModbusHWAddress tmp_hw = new ModbusHWAddress();

                tmp_hw.StationNumber = mod_addr;
                tmp_hw.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
                // Analog inputs read from 37 + i through register 52; AI 16 (i = 15) reads a
                // single register.
                tmp_hw.ReadStartingAddress = (UInt16)(37 + i);
                tmp_hw.ReadQuantityInputs = (UInt16)(16 - i);
                tmp_hw.BigEndian = false;
                tmpv.CommunicationParameters = tmp_hw;
                if (i == 0)
                {
                    tmpv.UpdatePeriod = TimeSpan.FromSeconds(0);
                }
                else
                {
                    tmpv.UpdatePeriod = TimeSpan.FromSeconds(20);
                }
                
                vars[i + 64] = tmpv;
            }
             for (byte i = 0; i < 8; i++) // AO
            {
                DoubleCommunicationVariable tmpv = new DoubleCommunicationVariable("AO " + (i + 1).ToString(), "", ValueAccess.ReadWrite, 0d, Guid.NewGuid());
                ModbusHWAddress tmp_hw = new ModbusHWAddress();

                tmp_hw.StationNumber = mod_addr;
                tmp_hw.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
                // Outputs sit at registers 25–32 and are written from the same start address they
                // are read from.
                tmp_hw.ReadStartingAddress = (UInt16)(25 + i);
                tmp_hw.ReadQuantityInputs = (UInt16)(8 - i);
                tmp_hw.WriteFunctionCode = FunctionCode.PresetMultipleRegisters;
                tmp_hw.WriteStartingAddress = (UInt16)(25 + i);
                tmp_hw.BigEndian = false;
                
                tmp_hw.DeviceBoxExtension = "#1#0#VOLT100_TRANS#";

                // A new transform object per variable, so changing one output's points does not
                // reach the others.
                tmpv.LinearInterpolationTransform = new LinearInterpolation();

                // The inner points pair 0 with 0 and 4095 with 100; the outer points at -100 and
                // 5000 repeat the end values 0 and 100.
                tmpv.LinearInterpolationTransform.AddPoint(new InterpolationPoint(-100.0f, 0.0f));// for PC
                tmpv.LinearInterpolationTransform.AddPoint(new InterpolationPoint(0.0f, 0.0f)); // for PLC
                
                

                tmpv.LinearInterpolationTransform.AddPoint(new InterpolationPoint(4095.0f, 100.0f)); // for PLC
                tmpv.LinearInterpolationTransform.AddPoint(new InterpolationPoint(5000.0f, 100.0f)); // for PC

                
                tmpv.CommunicationParameters = tmp_hw;
                // AO 1 polls every 5 seconds, the remaining outputs every 20.
                if (i == 0)
                {
                    tmpv.UpdatePeriod = TimeSpan.FromSeconds(5);
                }
                else
                {
                    tmpv.UpdatePeriod = TimeSpan.FromSeconds(20);
                }
                
                // Indices 80–87 close the array; with the other three loops every slot 0–87 is
                // filled.
                vars[80 + i] = tmpv;
            }
            
            
            return vars;
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            
            // The using block disposes the form whether or not the dialog is accepted.
            using (MXIOBoxEditorForm mbef = new MXIOBoxEditorForm(variables, helperEditMethods))
            {
                // Station number is read only from variables[0]; its parameters must be a
                // ModbusHWAddress, as CreateVariables makes them, and the value must fit in a byte
                // for Convert.ToByte.
                mbef.nmModuleAddress.Value = Convert.ToByte((variables[0].CommunicationParameters as ModbusHWAddress).StationNumber);
                
                #region set form content from common array
                // Fill the form from the array in the CreateVariables layout before showing it, so
                // the dialog opens with the current names and write limits.
                for (byte i = 0; i < 32; i++)  // DO
                {
                    mbef.m_DOTbs[i].Text = variables[i].Name;

                    // write limits
                    if (i < 16)
                    {
                        // DO write-limit rows are split into two panels of 16, so DO 17 (i = 16)
                        // goes to row 0 of the second panel.
                        MXIO.SetWriteLimitControls(variables[i], mbef.writeLimitsDO_1_16, i);
                    }
                    else
                    {
                        MXIO.SetWriteLimitControls(variables[i], mbef.writeLimitsDO_17_32, i - 16);
                    }
                }

                for (byte i = 0; i < 32; i++)  // DI
                {
                    mbef.m_DITbs[i].Text = variables[32 + i].Name;

                    // write limits
                    if (i < 16)
                    {
                        // DI uses the same 16-row split as DO, offset by 32 in the array.
                        MXIO.SetWriteLimitControls(variables[32 + i], mbef.writeLimitsDI_1_16, i);
                    }
                    else
                    {
                        MXIO.SetWriteLimitControls(variables[32 + i], mbef.writeLimitsDI_17_32, i - 16);
                    }
                }

                for (byte i = 0; i < 16; i++)  // AI
                {
                    mbef.m_AITbs[i].Text = variables[64 + i].Name;
                    // write limits
                    MXIO.SetWriteLimitControls(variables[64 + i], mbef.writeLimitsAI, i);
                }
                for (byte i = 0; i < 8; i++)  // AO
                {
                    mbef.m_AOTbs[i].Text = variables[80 + i].Name;
                    // write limits
                    MXIO.SetWriteLimitControls(variables[80 + i], mbef.writeLimitsAO, i);
                }
                #endregion

                // Nothing is written back unless the dialog returns OK; Cancel leaves every
                // variable as it was.
                if (mbef.ShowDialog() == DialogResult.OK)
                {
                    // One address from the form is applied to all 88 variables, so the module
                    // keeps a single station number.
                    Byte new_mod_ad = (Byte)mbef.nmModuleAddress.Value;
                    #region UPDATE variables when OK button was pressed
                    for (int i = 0; i < 32; ++i)
                    {
                        (variables[i].CommunicationParameters as ModbusHWAddress).StationNumber = new_mod_ad;
                        
                        variables[i].Name = mbef.m_DOTbs[i].Text;

                        // write limits
                        if (i < 16)
                        {
                            // Copies the panel row back into the variable; the row index mirrors
                            // the 16-row split used when filling the form.
                            mbef.writeLimitsDO_1_16.SetupTransformations(this, variables[i], (byte)i, false);
                        }
                        else
                        {
                            mbef.writeLimitsDO_17_32.SetupTransformations(this, variables[i], (byte)(i - 16), false);
                        }
                    }

                    for (int i = 0; i < 32; ++i)
                    {
                        (variables[32 + i].CommunicationParameters as ModbusHWAddress).StationNumber = new_mod_ad;
                        
                        variables[32 + i].Name = mbef.m_DITbs[i].Text;

                        // write limits
                        if (i < 16)
                        {
                            mbef.writeLimitsDI_1_16.SetupTransformations(this, variables[32 + i], (byte)i, false);
                        }
                        else
                        {
                            mbef.writeLimitsDI_17_32.SetupTransformations(this, variables[32 + i], (byte)(i - 16), false);
                        }
                    }

                    for (int i = 0; i < 16; ++i)
                    {
                        (variables[64 + i].CommunicationParameters as ModbusHWAddress).StationNumber = new_mod_ad;
                        
                        variables[64 + i].Name = mbef.m_AITbs[i].Text;
                        // write limits
                        mbef.writeLimitsAI.SetupTransformations(this, variables[64 + i], (byte)i, true);
                    }

                    for (int i = 0; i < 8; ++i)
                    {
                        (variables[80 + i].CommunicationParameters as ModbusHWAddress).StationNumber = new_mod_ad;
                        
                        variables[80 + i].Name = mbef.m_AOTbs[i].Text;
                        // write limits
                        mbef.writeLimitsAO.SetupTransformations(this, variables[80 + i], (byte)i, false);
                    }
                    #endregion

                    // Called only after an accepted edit, once all four groups have been updated.
                    CommonFunctions.ShowAccessToRangeSettings();
                }
            }
            
            
        }

        /// <summary>
        /// Loads one row of a write-limit panel from a variable; a null variable leaves the row as
        /// it was. Example: a maximal write frequency of 2.5 s sets the numeric box to 2.5 and
        /// checks its box, while 0 s leaves the box unchecked.
        /// </summary>
        internal static void SetWriteLimitControls(CommunicationVariable comm_var, ModbusWriteLimitationsAndTransforms write_limits, int index)
        {
            if (comm_var != null)
            {
                write_limits.m_nm_frequencies[index].Value = (decimal)comm_var.MaximalWriteFrequency.TotalSeconds;
                write_limits.m_chk_freq[index].Checked = comm_var.MaximalWriteFrequency.TotalSeconds > 0 ? true : false;
                write_limits.m_nm_hysteresies[index].Value = (decimal)comm_var.WriteHysteresis;
                // Hysteresis -1 leaves the box unchecked; any other value, including 0, checks it.
                write_limits.m_chk_hysteresis[index].Checked = (comm_var.WriteHysteresis == -1 ? false : true);
                if (comm_var != null)
                {
                    // Picks the transform combo entry from the variable's Modbus address; a
                    // parameter object of another type reaches the helper as null.
                    CommonFunctions.SelectMeasurementType(write_limits.m_trans_combos[index], comm_var.CommunicationParameters as ModbusHWAddress);
                }
                write_limits.m_chk_negate[index].Checked = comm_var.BoolNegated;
            }
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        /// <summary>
        /// Copies only the module address; the new instance starts with no channels and no
        /// associated channel tool.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            MXIO new_inst = new MXIO(this.m_module_address);
            return new_inst;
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
