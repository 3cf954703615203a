/*
 * Describes a user-interface module for the Modbus device editor, reporting itself as obsolete.
 * Unlike the channel modules, it builds its eight variables by hand rather than through
 * CommonFunctions: four writable integer symbol registers, two temperature readings in °C, a
 * push-button coil and a writable latch-enable coil. Editing goes through a WinForms dialog, and
 * GetControls copies the dialog's values back by fixed array index. That means CreateVariables'
 * slot order is a contract the editor relies on. ReplaceVariables gives no replacement list and
 * returns null.
 */
using System;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	public class MUI010Simple : IDeviceTool
	{
		public static readonly Guid MUI010SimpleToolGUID = new Guid("E71F02CF-7732-4f35-A7CB-E8325CADEF1A");

		/// <summary>
		/// Default names for variables 0 to 3, indexed by the first loop in CreateVariables; the
		/// loop expects exactly four entries.
		/// </summary>
		internal static string[] m_IntegerOutputsDescriptions = new string[] {
			"Remote_localSymbols0",
			"Remote_LocalSymbols1",
			"DisplaySymbols0",
			"DisplaySymbols1"
		};
 
		/// <summary>
		/// Default names for variables 4 and 5; the array runs parallel to
		/// m_AnalogInputModbusOffset, and both need at least the two entries the loop reads.
		/// </summary>
		internal static string[] m_AnalogInputDescriptions = new string[] {
			"SetTemp",
			"ActualTemp"
		};
		
		//corresponting offset
		internal static int[] m_AnalogInputModbusOffset = new int[]
		{
			10,
			16
		};


		private AlvoTixChannels m_channels;
		public IChannelTool m_associated_channel_tool;
		private byte m_module_address;

		public MUI010Simple()
			: this(0)
		{
		}
		public MUI010Simple(byte module_address)
		{
			m_module_address = module_address;
		}


		#region IDeviceTool Members

		public Guid ToolGUID
		{
			get { return MUI010SimpleToolGUID;}
		}

		public string DeviceDescription
		{
			get { return "UI010 - simple (Temperature, LCD symbols, knob press)"; }
		}

		public string DeviceManufacturer
		{
			get { return "Caldelio-Modbus"; }
		}

		public string DeviceName
		{
			get { return "UI010 Simple"; }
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


		/// <summary>
		/// Returns null instead of a rebuilt list, unlike the channel-based tools.
		/// </summary>
		public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
		{
			return null;
		}


		public string GetDescription(CommunicationVariable[] variables)
		{
			return CommonFunctions.GetDescription(variables) + DeviceName;
		}

		/// <summary>
		/// Fills a fixed eight-slot array: 0 to 3 are the integer outputs, 4 and 5 the
		/// temperatures, 6 the push button and 7 the latch enable. GetControls assigns names by
		/// these same indices.
		/// </summary>
		public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
		{
			CommunicationVariable[] result = new CommunicationVariable[8];


			byte module_address = this.m_module_address;
			//0-3 ... integer outputs
			for (byte i = 0; i < 4; i++)
			{
				Int64CommunicationVariable Var = new Int64CommunicationVariable(m_IntegerOutputsDescriptions[i], "",
					(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess)RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.ReadWrite, 0, System.Guid.NewGuid());
				ModbusHWAddress address = new ModbusHWAddress();
				address.StationNumber = module_address;
				address.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
				// Reads holding registers from 62 + i through register 65, so i = 0 reads 62 to 65
				// and i = 3 reads 65 alone; writes start at the same register.
				address.ReadStartingAddress = 62 + i;
				address.ReadQuantityInputs = 4 - i;
				address.WriteFunctionCode = FunctionCode.WriteMultipleRegisters;
				address.WriteStartingAddress = 62 + i;
				address.BigEndian = false;
				Var.CommunicationParameters = address;
				// The first symbol register is polled every 5 seconds and the other three every 10
				// seconds.
				if (i == 0)
				{
					Var.UpdatePeriod = TimeSpan.FromSeconds(5);
				}
				else
				{
					Var.UpdatePeriod = TimeSpan.FromSeconds(10);
				}
				result[i] = Var;
			}


			//4-5 ... Analog Inputs
			for (byte i = 0; i < 2; i++)
			{
				DoubleCommunicationVariable Var = new DoubleCommunicationVariable(m_AnalogInputDescriptions[i], "°C",
					(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess)RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.ReadOnly, 0, System.Guid.NewGuid());
				ModbusHWAddress address = new ModbusHWAddress();
				address.StationNumber = module_address;
				address.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
				// SetTemp reads register 10 and ActualTemp reads register 16, one register each.
				address.ReadStartingAddress = m_AnalogInputModbusOffset[i];
				address.ReadQuantityInputs = 1;
				address.WriteFunctionCode = FunctionCode.WriteMultipleRegisters;
				// Both analog entries get write start 10, whatever their read offset.
				address.WriteStartingAddress = 10;
				// Only the first analog input, SetTemp, gets RealRW set.
				if (i == 0)
				{
					address.RealRW = true;
				}
				Var.CommunicationParameters = address;
				// This call has to come after CommunicationParameters is assigned, because the
				// helper reads the address back from the variable.
				SetUIModuleAITransformation(Var);
				Var.UpdatePeriod = TimeSpan.FromSeconds(5);
				result[4 + i] = Var;
			}

			//6 ...this a push button press input
			BoolCommunicationVariable PushButtonVar = new BoolCommunicationVariable(
				"Push button pressed", "",
				(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess)RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.ReadOnly,
				false, System.Guid.NewGuid());

			ModbusHWAddress PushButtonAdress = new ModbusHWAddress();

			PushButtonAdress.StationNumber = module_address;
			PushButtonAdress.ReadFunctionCode = FunctionCode.ReadCoils;
			// The push button is read-only, read from the single coil 154 with an update period of
			// 0.
			PushButtonAdress.ReadStartingAddress = 154;
			PushButtonAdress.ReadQuantityInputs = 1;
			PushButtonAdress.BigEndian = false;
			PushButtonVar.CommunicationParameters = PushButtonAdress;
			PushButtonVar.UpdatePeriod = TimeSpan.FromSeconds(0);
			result[6] = PushButtonVar;

			//7 ... this is a push buttoun - latch enable configuration register - default will be false

			BoolCommunicationVariable PushButtonVarLatchCf = new BoolCommunicationVariable(
			   "Push button latch enable", "",
			   (RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess)RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.ReadWrite,
			   false, System.Guid.NewGuid());

			ModbusHWAddress PushButtonCfAdress = new ModbusHWAddress();
			PushButtonCfAdress.StationNumber = module_address;
			PushButtonCfAdress.ReadFunctionCode = FunctionCode.ReadCoils;
			// The latch setting is read from coil 106 and written back to the same coil with
			// WriteMultipleCoil; it is polled every 5 seconds.
			PushButtonCfAdress.ReadStartingAddress = 106;
			PushButtonCfAdress.ReadQuantityInputs = 1;
			PushButtonCfAdress.BigEndian = false;
			PushButtonCfAdress.WriteFunctionCode = FunctionCode.WriteMultipleCoil;
			PushButtonCfAdress.WriteStartingAddress = 106;
			PushButtonVarLatchCf.CommunicationParameters = PushButtonCfAdress;
			PushButtonVarLatchCf.UpdatePeriod = TimeSpan.FromSeconds(5);
			result[7] = PushButtonVarLatchCf;

			return result;
		}

		/// <summary>
		/// Marks the variable's Modbus address as signed and not big-endian, clears any
		/// interpolation table, and sets KTransform to 0.01 and QTransform to 0. If
		/// CommunicationParameters is not a ModbusHWAddress, the as-cast yields null and setting
		/// SignedNumber throws.
		/// </summary>
		private void SetUIModuleAITransformation(CommunicationVariable commVar)
		{
			//it is an ad hoc solution for temperature integer variables
			ModbusHWAddress addr = commVar.CommunicationParameters as ModbusHWAddress;
			addr.SignedNumber = true;
			addr.BigEndian = false;
			commVar.LinearInterpolationTransform = null;
			commVar.KTransform = 0.01;
			commVar.QTransform = 0;
		}


		public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
		{
			// The using block disposes the form. The variables are changed only when the dialog
			// returns OK; any other result leaves them as they were.
			using (UIEditorForm EditorForm = new UIEditorForm(variables, helperEditMethods))
			{

				if (EditorForm.ShowDialog() == DialogResult.OK)
				{
					GetControls(variables, EditorForm);
				}
			}

		}

		/// <summary>
		/// Expects the eight-entry array in CreateVariables order, because names are assigned by
		/// fixed index; a shorter array throws IndexOutOfRangeException. The decimal-to-byte cast
		/// of the numeric control's value throws OverflowException outside 0 to 255.
		/// </summary>
		private void GetControls(CommunicationVariable[] variables, UIEditorForm frm)
		{
			//change the modbus address
			byte new_modbus_address = (byte)frm.nmModuleAddress.Value;
			// Every variable gets the new station number; an entry whose parameters are not a
			// ModbusHWAddress throws here.
			for (byte i = 0; i < variables.Length; i++)
			{
				(variables[i].CommunicationParameters as ModbusHWAddress).StationNumber = new_modbus_address;
			}
			//change the Symbol names
			variables[0].Name = frm.tbRemoteSymbols0.Text;
			variables[1].Name = frm.tbRemoteSymbols1.Text;
			variables[2].Name = frm.tbDisplaySymbols0.Text;
			variables[3].Name = frm.tbDisplaySymbols1.Text;

			//change AI names
			variables[4].Name = frm.tbSetTemp.Text;
			variables[5].Name = frm.tbActTemp.Text;

			// Re-applies the temperature settings to slots 4 and 5, so their signed flag, byte
			// order and transform values are set again each time the dialog is accepted.
			for (int i = 4; i < 6; i++)
				SetUIModuleAITransformation(variables[i]);

			//change the push button name
			variables[6].Name = frm.tbPushButtonPressed.Text;
			//change the push button latch name
			variables[7].Name = frm.tbPushButtonLatchEnable.Text;


		}


		public CommunicationVariable[] GetVariables()
		{
			return null;
		}

		/// <summary>
		/// The clone keeps only the module address.
		/// </summary>
		public IDeviceTool VirtualClone()
		{
			MUI010Simple tool_virt = new MUI010Simple(m_module_address);
			return tool_virt;
		}

		/// <summary>
		/// Reports true here, while M312, M4XX and M620 report false.
		/// </summary>
		public bool Obsolete
		{
			get { return true; }
		}

		public IDeviceTool[] CreateDynamicTools()
		{
			return null;
		}

		#endregion
	}

}
