/*
 * Describes a combined Modbus I/O module and builds its 29 variables on one station. Indices 0-7
 * are digital outputs, 8-15 digital inputs, 16-23 analog inputs and 24-28 analog outputs.
 * EditVariables depends on exactly that order. It fills MCIOBoxEditorForm from the variables and,
 * only when the dialog returns OK, writes back the station number, names and write
 * transformations. SetWriteLimitControls loads one variable's write limits into the form's
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	public class MCIO : IDeviceTool
	{
		public static readonly Guid MCIOToolGUID = new Guid("97994A8C-B52E-497e-A33B-4D6AE6A07561");
		AlvoTixChannels m_channels = null;
		public IChannelTool m_associated_channel_tool;
		/// <summary>
		/// Station number given to every variable built by CreateVariables and copied by
		/// VirtualClone; the parameterless constructor uses 0.
		/// </summary>
		byte m_module_address;

		public MCIO() : this(0)
		{
		}

		public MCIO(byte module_address)
		{
			m_module_address = module_address;
		}

		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return MCIOToolGUID; }
		}

		public string DeviceDescription
		{
			get { return "MCIO Combined module (8 DO, 8 DI, 8 AI, 5 AO)"; }
		}

		public string DeviceManufacturer
		{
            get { return "Caldelio-Modbus"; }
		}

		public string DeviceName
		{
			get { return "MCIO"; }
		}

		public IChannelTool AssociatedChannelTool
		{
			get { return m_associated_channel_tool; }
			set { m_associated_channel_tool = value; }
		}

		public AlvoTixChannels Channels
		{
			get { return m_channels; }
			set { m_channels = value; }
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
			get { return null; }
		}

		public bool HoldsVariables
		{
			get { return true; }
		}

		public bool SupportsDriver(Guid driver_type_guid)
		{
			return M200.AcceptsDriver(driver_type_guid);
		}

		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			// Returns null rather than a replacement list, so callers get no variables from this
			// device.
			return null;
		}

		public String GetDescription(CommunicationVariable[] variables)
		{
			return CommonFunctions.GetDescription(variables) + DeviceName;
		}

		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
            // The array size 29 is 8 + 8 + 8 + 5, and each loop writes its block at a fixed
            // offset: 0, 8, 16 and 24.
            CommunicationVariable[] variables = new CommunicationVariable[29];

            byte station_number = m_module_address;

            byte i;

            /////////////////////////////////
            // 8 Digital outputs
            CommunicationVariable var;

            for (i = 0; i < 8; i++)
            {
                // Digital outputs are read/write coils and are read and written at the same
                // address.
                var = new BoolCommunicationVariable("DO " + (i + 1).ToString(), "", ValueAccess.ServerReadWrite,
                  false, Guid.NewGuid());

                ModbusHWAddress mh_addr = new ModbusHWAddress();
                mh_addr.StationNumber = station_number;

                mh_addr.ReadFunctionCode = FunctionCode.READ_COILS;
                // For i = 3 this gives read and write address 0x93 and read quantity 8 - 3 = 5, so
                // the quantity shrinks to 1 at the last output.
                mh_addr.ReadStartingAddress = (UInt16)(0x90 + i);
                mh_addr.ReadQuantityInputs = (UInt16)(8 - i);
     
                mh_addr.WriteFunctionCode = FunctionCode.WRITE_MULTIPLE_OUTPUTS;
                mh_addr.WriteStartingAddress = (UInt16)(0x90 + i);

                mh_addr.BigEndian = false;

                var.CommunicationParameters = mh_addr;

                // The first output is updated every 5 seconds and the others every 10 seconds.
                if (i == 0)
                    var.UpdatePeriod = TimeSpan.FromSeconds(5);
                else
                    var.UpdatePeriod = TimeSpan.FromSeconds(10);

                variables[i] = var;
            }

            /////////////////////////////////
            // 8 Digital inputs
            for (i = 0; i < 8; i++)
            {
                // Digital inputs are server-read only: no write function or write address is set.
                var = new BoolCommunicationVariable("DI " + (i + 1).ToString(), "", ValueAccess.ServerRead,
                  false, Guid.NewGuid());

                ModbusHWAddress mh_addr = new ModbusHWAddress();
                mh_addr.StationNumber = station_number;

                mh_addr.ReadFunctionCode = FunctionCode.READ_COILS;
                // Inputs are read with the coil function from 0xF0 onward; for example, i = 7
                // gives 0xF7 with quantity 1.
                mh_addr.ReadStartingAddress = (UInt16)(0xF0 + i);
                mh_addr.ReadQuantityInputs = (UInt16)(8 - i);
     
                mh_addr.BigEndian = false;

                var.CommunicationParameters = mh_addr;

                // The first input gets a zero period and the rest 10 seconds; the analog inputs
                // below follow the same pattern.
                if (i == 0)
                    var.UpdatePeriod = TimeSpan.FromSeconds(0);
                else
                    var.UpdatePeriod = TimeSpan.FromSeconds(10);

                variables[i + 8] = var;
            }

            /////////////////////////////////
            // 8 Analog inputs
            for (i = 0; i < 8; i++)
            {
                var = new DoubleCommunicationVariable("AI " + (i + 1).ToString(), "", ValueAccess.ServerRead, 0, Guid.NewGuid());

                ModbusHWAddress mh_addr = new ModbusHWAddress();
                mh_addr.StationNumber = station_number;

                mh_addr.ReadFunctionCode = FunctionCode.READ_HOLDING_REGISTERS;
                // Analog inputs use one holding register each (stride 1), from 0x10 to 0x17.
                mh_addr.ReadStartingAddress = (UInt16)(0x10 + i);
                mh_addr.ReadQuantityInputs = (UInt16)(8 - i);
     
                mh_addr.BigEndian = false;

                var.CommunicationParameters = mh_addr;

                if (i == 0)
                    var.UpdatePeriod = TimeSpan.FromSeconds(0);
                else
                    var.UpdatePeriod = TimeSpan.FromSeconds(10);

                variables[i + 16] = var;
            }

            /////////////////////////////////
            // 5 Analog outputs

            for (i = 0; i < 5; i++)
            {
                // Analog outputs are read and written as holding registers starting at 0x0A, so i
                // = 4 gives 0x0E with read quantity 1.
                var = new DoubleCommunicationVariable("AO " + (i + 1).ToString(), "", ValueAccess.ServerReadWrite,
                  0, Guid.NewGuid());

                ModbusHWAddress mh_addr = new ModbusHWAddress();
                mh_addr.StationNumber = station_number;

                mh_addr.ReadFunctionCode = FunctionCode.READ_HOLDING_REGISTERS;
                mh_addr.ReadStartingAddress = (UInt16)(0xA + i);
                mh_addr.ReadQuantityInputs = (UInt16)(5 - i);
     
                mh_addr.WriteFunctionCode = FunctionCode.WRITE_MULTIPLE_REGISTERS;
                mh_addr.WriteStartingAddress = (UInt16)(0xA + i);

                mh_addr.BigEndian = false;

                // The extension string is stored on the address as it stands; only the Modbus
                // layer reads it.
                mh_addr.DeviceBoxExtension = "#1#0#VOLT100_TRANS#";

                // The four points form a flat segment at 0, a rise from 0 to 100 between 0 and
                // 4095 on the first coordinate, and a flat segment at 100 up to 5000.
                var.LinearInterpolationTransform = new LinearInterpolation();
                var.LinearInterpolationTransform.AddPoint(new InterpolationPoint(-100, 0));
                var.LinearInterpolationTransform.AddPoint(new InterpolationPoint(0, 0));
                var.LinearInterpolationTransform.AddPoint(new InterpolationPoint(4095, 100));
                var.LinearInterpolationTransform.AddPoint(new InterpolationPoint(5000, 100));
                    

                var.CommunicationParameters = mh_addr;

                // The first analog output is updated every 5 seconds and the others every 15
                // seconds.
                if (i == 0)
                    var.UpdatePeriod = TimeSpan.FromSeconds(5);
                else
                    var.UpdatePeriod = TimeSpan.FromSeconds(15);

                variables[i + 24] = var;
            }

            return variables;
		}

		/// <summary>
		/// Expects at least 29 variables in the CreateVariables layout, each with a
		/// ModbusHWAddress. Another parameter type makes the cast throw, and a shorter array fails
		/// on indexing. The form is disposed by the using block, and on Cancel nothing is changed.
		/// </summary>
		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
            using (MCIOBoxEditorForm form = new MCIOBoxEditorForm(variables, helperEditMethods, false))
            {
                // The address shown comes only from variables[0], so all 29 variables are taken to
                // share one station.
                form.nmModuleAddress.Value = Convert.ToByte(
                    ((ModbusHWAddress)variables[0].CommunicationParameters).StationNumber);
                for (byte i = 0; i < 8; ++i)
                {
                    // DO variables
                    form.m_do_tbs[i].Text = variables[i].Name;
                    SetWriteLimitControls(variables[i],
                        form.writeLimitsDO, i);
                }
                for (byte i = 0; i < 8; ++i)
                {
                    // DI variables
                    form.m_di_tbs[i].Text = variables[8 + i].Name;
                    SetWriteLimitControls(variables[8 + i],
                        form.writeLimitsDI, i);
                }
                for (byte i = 0; i < 8; ++i)
                {
                    // AI variables
                    form.m_ai_tbs[i].Text = variables[16 + i].Name;
                    SetWriteLimitControls(variables[16 + i],
                        form.writeLimitsAI, i);

                }
                for (byte i = 0; i < 5; ++i)
                {
                    // AO variables
                    form.m_ao_tbs[i].Text = variables[24 + i].Name;
                    SetWriteLimitControls(variables[24 + i],
                        form.writeLimitsAO, i);
                }

                // Only on OK is the chosen address applied to all 29 variables, together with the
                // edited names and transformations.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // The dialog's decimal value is cast straight to byte for every variable's
                    // station number.
                    byte new_address = (byte)form.nmModuleAddress.Value;
                    // setup hardware addresses
                    for (byte i = 0; i < 8; ++i)
                    {
                        // DO
                        ((ModbusHWAddress)variables[i].CommunicationParameters).StationNumber = new_address;
                        variables[i].Name = form.m_do_tbs[i].Text;
                        form.writeLimitsDO.SetupTransformations(this, variables[i], i, false);
                    }
                    for (byte i = 0; i < 8; ++i)
                    {
                        // DI
                        ((ModbusHWAddress)variables[8 + i].CommunicationParameters).StationNumber = new_address;
                        variables[8 + i].Name = form.m_di_tbs[i].Text;
                        form.writeLimitsDI.SetupTransformations(this, variables[8 + i], i, false);
                    }
                    for (byte i = 0; i < 8; ++i)
                    {
                        // AI
                        ((ModbusHWAddress)variables[16 + i].CommunicationParameters).StationNumber = new_address;
                        variables[16 + i].Name = form.m_ai_tbs[i].Text;
                        // Analog inputs pass true as the last argument to SetupTransformations;
                        // the other three groups pass false.
                        form.writeLimitsAI.SetupTransformations(this, variables[16 + i], i, true);
                    }
                    for (byte i = 0; i < 5; ++i)
                    {
                        // AO
                        ((ModbusHWAddress)variables[24 + i].CommunicationParameters).StationNumber = new_address;
                        variables[24 + i].Name = form.m_ao_tbs[i].Text;
                        form.writeLimitsAO.SetupTransformations(this, variables[24 + i], i, false);
                    }
                    CommonFunctions.ShowAccessToRangeSettings(); // accessible tranformations for read/write variables
                }
            }
		}

		/// <summary>
		/// Copies one variable's maximal write frequency, hysteresis, measurement type and negation
		/// into the controls at index. A null variable leaves those controls as they are.
		/// </summary>
		void  SetWriteLimitControls(CommunicationVariable comm_var,
            ModbusWriteLimitationsAndTransforms write_limits,
            int index)
		{
			if (comm_var != null)
			{
				write_limits.m_nm_frequencies[index].Value = (decimal)
					comm_var.MaximalWriteFrequency.TotalSeconds;
				// The frequency check box is ticked only when the maximal write frequency is above
				// zero seconds.
				write_limits.m_chk_freq[index].Checked =
					(comm_var.MaximalWriteFrequency.TotalSeconds > 0);

				write_limits.m_nm_hysteresies[index].Value = (decimal)comm_var.WriteHysteresis;
				// The hysteresis check box is cleared only when the stored hysteresis is exactly
				// -1.
				write_limits.m_chk_hysteresis[index].Checked =
					(comm_var.WriteHysteresis != -1);

                if (comm_var != null)
                    CommonFunctions.SelectMeasurementType(write_limits.m_trans_combos[index],
                        comm_var.CommunicationParameters as ModbusHWAddress);

                write_limits.m_chk_negate[index].Checked = comm_var.BoolNegated;
			}
		}

		#endregion

		#region IDeviceTool Members


		public CommunicationVariable[] GetVariables()
		{
			return null;
		}
		#endregion

        #region IDeviceTool Members


        /// <summary>
        /// Only the module address is copied; channels and the associated channel tool start unset
        /// on the clone.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            MCIO clone = new MCIO((byte)m_module_address);
            return clone;
        }

        #endregion

        #region IDeviceTool Members

        public bool Obsolete { get { return false; } }
        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }

        #endregion
	}
}
