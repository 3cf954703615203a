/*
 * Builds and edits a fixed set of 30 Modbus communication variables for one combined I/O module: 8
 * digital outputs, 8 digital inputs, 8 analog inputs and 6 analog outputs. CreateVariables puts
 * the groups in fixed array slots (0–7, 8–15, 16–23, 24–29), each variable carrying a
 * ModbusHWAddress stamped with the module's station number. EditVariables relies on that same slot
 * layout to fill a dialog and, on OK, to write names, station numbers and write limits back into
 * the same objects. The constructor's module address is the only state that VirtualClone carries
 * over, and driver support is decided by M200's rule.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	public class MCIO2 : IDeviceTool
	{
		/// <summary>
		/// Returned by ToolGUID for every instance, so all MCIO2 tools share one identity whatever
		/// their module address.
		/// </summary>
		public static readonly Guid MCIO2ToolGUID = new Guid("A55614B6-A946-4b89-BE2D-2C45A2CEA1B9");
		private AlvoTixChannels m_channels = null;
		public IChannelTool m_associated_channel_tool = null;
		/// <summary>
		/// Station number given to each created variable; the parameterless constructor leaves it
		/// at 0.
		/// </summary>
		private byte m_module_address;

		public MCIO2() : this(0)
		{
		}

		public MCIO2(byte module_address)
		{
			m_module_address = module_address;
		}

		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return MCIO2ToolGUID; }
		}

		public string DeviceDescription
		{
			get { return "MCIO 2 Combined module (8 DO, 8 DI, 8 AI, 6 AO)"; }
		}

		public string DeviceManufacturer
		{
			get { return "Caldelio-Modbus"; }
		}

		public string DeviceName
		{
			get { return "MCIO 2/RCIO"; }
		}

		public IChannelTool AssociatedChannelTool
		{
			get { return m_associated_channel_tool; }
			set { m_associated_channel_tool = value; }
		}

		public RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels Channels
		{
			get { return m_channels; }
			set { m_channels = value; }
		}

		/// <summary>
		/// The setter discards its value, so the getter stays null.
		/// </summary>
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
			// Driver compatibility follows M200's static rule, so both tools accept the same
			// drivers.
			return M200.AcceptsDriver(driver_type_guid);
		}

		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			return null;
		}

		public string GetDescription(CommunicationVariable[] variables)
		{
			// DeviceName is appended directly after the shared description text, with no separator
			// added here.
			return CommonFunctions.GetDescription(variables) + this.DeviceName;
		}

		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			// 30 slots = 8 DO + 8 DI + 8 AI + 6 AO; EditVariables indexes by these exact offsets,
			// so changing the order or counts here means changing it there too.
			CommunicationVariable[] variables = new CommunicationVariable[30];

			byte module_address = this.m_module_address;

			/////////////////////////////
			// DO's section
			/////////////////////////////
			for (byte i = 0; i < 8; i++)
			{
				// create comm variable with HW address
				BoolCommunicationVariable new_var = new BoolCommunicationVariable(
					"DO " + (i + 1), "", ValueAccess.ReadWrite, false, Guid.NewGuid());
				ModbusHWAddress hw_address = new ModbusHWAddress();
				hw_address.StationNumber = module_address;
				hw_address.ReadFunctionCode = FunctionCode.READ_DO;
				// Each read starts at its own coil and runs to the end of the 144..151 block: DO 1
				// reads 8 coils from 144, DO 8 reads 1 coil at 151. Writes target the single coil
				// 144+i.
				hw_address.ReadStartingAddress = (ushort)(144 + i);
				hw_address.ReadQuantityInputs = (ushort)(8-i);
				hw_address.WriteFunctionCode = FunctionCode.WRITE_DOS;
				hw_address.WriteStartingAddress = (ushort)(144 + i);
				hw_address.BigEndian = false;
				new_var.CommunicationParameters = hw_address;
				// DO 1 is polled every 5 s and the other outputs every 10 s.
				if (i == 0)
				{
					new_var.UpdatePeriod = TimeSpan.FromSeconds(5);
				}
				else
				{
					new_var.UpdatePeriod = TimeSpan.FromSeconds(10);
				}
                variables[i] = new_var;
			}

			/////////////////////////////
			// DI's section
			/////////////////////////////
			for (byte i = 0; i < 8; i++)
			{
				// create comm variable with HW address
				BoolCommunicationVariable new_var = new BoolCommunicationVariable(
					"DI " + (i + 1), "", ValueAccess.ReadOnly, false, Guid.NewGuid());
				ModbusHWAddress hw_address = new ModbusHWAddress();
				hw_address.StationNumber = module_address;
				// Inputs use the same read function code as the outputs, but on the 256..263 block
				// with the same shrinking quantity; no write settings are given, matching the
				// ReadOnly access.
				hw_address.ReadFunctionCode = FunctionCode.READ_DO;
				hw_address.ReadStartingAddress = (ushort)(256 + i);
				hw_address.ReadQuantityInputs = (ushort)(8-i);
				hw_address.BigEndian = false;
				new_var.CommunicationParameters = hw_address;

				if (i == 0)
				{
					new_var.UpdatePeriod = TimeSpan.FromSeconds(0);
				}
				else
				{
					new_var.UpdatePeriod = TimeSpan.FromSeconds(10);
				}
                variables[i + 8] = new_var;
			}

			/////////////////////////////
			// AI's section
			/////////////////////////////
			for (byte i = 0; i < 8; i++)
			{
				// create comm variable with HW address
				DoubleCommunicationVariable new_var = new DoubleCommunicationVariable(
					"AI " + (i + 1), "", ValueAccess.ReadOnly, 0, Guid.NewGuid());
				ModbusHWAddress hw_address = new ModbusHWAddress();
				hw_address.StationNumber = module_address;

				hw_address.ReadFunctionCode = FunctionCode.READ_AI;
				// Analog inputs cover registers 17..24: AI 1 reads 8 registers from 17, AI 8 reads
				// 1 at 24.
				hw_address.ReadStartingAddress = (ushort)(17 + i);
				hw_address.ReadQuantityInputs = (ushort)(8-i);
				hw_address.BigEndian = false;
				new_var.CommunicationParameters = hw_address;

				if (i == 0)
				{
					new_var.UpdatePeriod = TimeSpan.FromSeconds(0);
				}
				else
				{
					new_var.UpdatePeriod = TimeSpan.FromSeconds(10);
				}
                variables[i + 16] = new_var;
			}

			/////////////////////////////
			// AO's section
			/////////////////////////////
			for (byte i = 0; i < 6; i++)
			{
				// create comm variable with HW address
				DoubleCommunicationVariable new_var = new DoubleCommunicationVariable(
					"AO " + (i + 1), "", ValueAccess.ReadWrite, 0, Guid.NewGuid());
				ModbusHWAddress hw_address = new ModbusHWAddress();
				hw_address.StationNumber = module_address;

				hw_address.ReadFunctionCode = FunctionCode.READ_AI;
				// Analog outputs use registers 10..15 for both reading and writing, with quantity
				// 6-i, so AO 1 reads 6 and AO 6 reads 1.
				hw_address.ReadStartingAddress = (ushort)(10 + i);
				hw_address.ReadQuantityInputs = (ushort)(6-i);
				hw_address.WriteFunctionCode = FunctionCode.WRITE_AO;
				hw_address.WriteStartingAddress = (ushort)(10 + i);
				hw_address.BigEndian = false;
				hw_address.DeviceBoxExtension = "#1#0#VOLT100_TRANS#";
				// The curve maps the first coordinate 0..4095 linearly onto 0..100 and stays flat
				// at 0 from -100 and at 100 up to 5000; for example 819 maps to 819/4095*100 = 20.
				new_var.LinearInterpolationTransform = new LinearInterpolation();
				new_var.LinearInterpolationTransform.AddPoint(new InterpolationPoint(-100, 0));
				new_var.LinearInterpolationTransform.AddPoint(new InterpolationPoint(0, 0));
				new_var.LinearInterpolationTransform.AddPoint(new InterpolationPoint(4095, 100));
				new_var.LinearInterpolationTransform.AddPoint(new InterpolationPoint(5000, 100));
				new_var.CommunicationParameters = hw_address;

				if (i == 0)
				{
					new_var.UpdatePeriod = TimeSpan.FromSeconds(5);
				}
				else
				{
					new_var.UpdatePeriod = TimeSpan.FromSeconds(15);
				}
                variables[i + 24] = new_var;
			}

			return variables;
		}

		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			// The dialog is disposed when the using block ends. The address shown comes from
			// variables[0] alone, since CreateVariables and the OK branch give all 30 variables
			// the same station number. The array must hold at least 30 entries, with a
			// ModbusHWAddress at index 0.
			using (MCIOBoxEditorForm frm = new MCIOBoxEditorForm(variables, helperEditMethods, true))
			{
				// read parameters of the tool and show them in the form
				frm.nmModuleAddress.Value = Convert.ToByte((variables[0].CommunicationParameters as ModbusHWAddress).StationNumber);

				// i indexes the form's per-group controls while the variable index adds the group
				// offset.
				for (byte i = 0; i < 8; i++)
				{
					frm.m_do_tbs[i].Text = variables[i].Name;
					SetWriteLimitControls(variables[i], frm.writeLimitsDO, i);
				}

				for (byte i = 0; i < 8; i++)
				{
					frm.m_di_tbs[i].Text = variables[i + 8].Name;
					SetWriteLimitControls(variables[i + 8], frm.writeLimitsDI, i);

				}

				for (byte i = 0; i < 8; i++)
				{
					frm.m_ai_tbs[i].Text = variables[i + 16].Name;
					SetWriteLimitControls(variables[i +16], frm.writeLimitsAI, i);
				}

				for (byte i = 0; i < 6; i++)
				{
					frm.m_ao_tbs[i].Text = variables[i + 24].Name;
					SetWriteLimitControls(variables[i + 24], frm.writeLimitsAO, i);
				}

				// edit variables while dialog OK button is pressed
				if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// Read once and written to every variable so that all groups keep one station
					// number.
					byte module_address = (byte) frm.nmModuleAddress.Value;

					// Every variable must carry a ModbusHWAddress; otherwise the as-cast yields
					// null and the assignment throws NullReferenceException.
					for (byte i = 0; i < 8; i++)
					{
						(variables[i].CommunicationParameters as ModbusHWAddress).StationNumber = module_address;
						variables[i].Name = frm.m_do_tbs[i].Text;
						frm.writeLimitsDO.SetupTransformations(this, variables[i], i, false);
					}

					for (byte i = 0; i < 8; i++)
					{
						(variables[8 + i].CommunicationParameters as ModbusHWAddress).StationNumber = module_address;
						variables[8 + i].Name = frm.m_di_tbs[i].Text;
						frm.writeLimitsDI.SetupTransformations(this, variables[8 + i], i, false);
					}

					for (byte i = 0; i < 8; i++)
					{
						(variables[16 + i].CommunicationParameters as ModbusHWAddress).StationNumber = module_address;
						variables[16 + i].Name = frm.m_ai_tbs[i].Text;
						frm.writeLimitsAI.SetupTransformations(this, variables[16 + i], i, true);
					}

					for (byte i = 0; i < 6; i++)
					{
						(variables[24 + i].CommunicationParameters as ModbusHWAddress).StationNumber = module_address;
						variables[24 + i].Name = frm.m_ao_tbs[i].Text;
						frm.writeLimitsAO.SetupTransformations(this, variables[24 + i], i, false);
					}

					// Reached only after an OK result, once all four groups have been written
					// back.
					CommonFunctions.ShowAccessToRangeSettings();
				}
			}
		}

		/// <summary>
		/// Copies one variable's write settings into row index of the given limits panel: the
		/// frequency in seconds, with its checkbox on when above 0; the hysteresis, with its
		/// checkbox on unless it is -1; the measurement type chosen from the Modbus address; and
		/// the negation flag. A null variable leaves the row unchanged.
		/// </summary>
		private void SetWriteLimitControls(CommunicationVariable comm_var, ModbusWriteLimitationsAndTransforms write_limits, int index)
		{
			if (comm_var != null)
			{
				write_limits.m_nm_frequencies[index].Value = comm_var.MaximalWriteFrequency.TotalSeconds;
				write_limits.m_chk_freq[index].Checked = comm_var.MaximalWriteFrequency.TotalSeconds > 0;
				write_limits.m_nm_hysteresies[index].Value = comm_var.WriteHysteresis;
				// -1 is the value that marks hysteresis as unset, so any other value ticks the
				// box.
				write_limits.m_chk_hysteresis[index].Checked = !(comm_var.WriteHysteresis == -1);
				if ((comm_var != null))
				{
					CommonFunctions.SelectMeasurementType(
						write_limits.m_trans_combos[index],
						comm_var.CommunicationParameters as ModbusHWAddress);
				}
                write_limits.m_chk_negate[index].Checked = comm_var.BoolNegated;
			}
		}

		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		public IDeviceTool VirtualClone()
		{
			// Only the module address is copied; Channels and AssociatedChannelTool start as null
			// on the clone.
			MCIO2 new_clone = new MCIO2(this.m_module_address);
			return new_clone;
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
