/*
 * Shared static helpers for the Caldelio Modbus device tools. They build a module's variables
 * through a per-device creator, open the editor form so the user can rename them and set one
 * station number for the whole module, and rebind variables to matching ones already in a data
 * list. ApplyAnalogTransformations picks the scaling from the device's runtime type and from the
 * item selected in the form's transformation combo box, and records the chosen range and sensor ID
 * in the Modbus address's DeviceBoxExtension string. GetDeviceExtensionFromTheAddress parses that
 * string back, and SelectMeasurementType uses the result to reselect the same combo item, so the
 * written format and the parser must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using System.Windows.Forms;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.AlvoTix.HW.Interface.Editors.Caldelio;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    internal abstract class CommonFunctions
    {
	    /// <summary>
	    /// Static, so it is shared by every device tool. It is overwritten at the start of each
	    /// EditVariables call with the array passed in.
	    /// </summary>
	    private static CommunicationVariable[] m_edited_variables;

	    /// <summary>
	    /// Edits a module's variables in place through a modal dialog. Nothing changes unless the
	    /// user confirms with OK, and variable_count must not exceed the length of variables or of
	    /// the form's text boxes.
	    /// </summary>
	    public static void EditVariables(IDeviceTool device_tool, CommunicationVariable[] variables, int variable_count, 
            string[] module_description, bool show_write_limitations, bool hysteresis_applicable, 
            bool show_analog_transformation, bool show_digital_transformation,
		    HelperEditDelegates editDelegates, bool applyKq)
	    {
		    // Holds a reference to the caller's array, not a copy, so any later change to the
		    // array is visible through it.
		    m_edited_variables = variables;

            using (CaldelioBoxEditorForm M500FormEditor = new CaldelioBoxEditorForm())
		    {
			    string[] variable_names = new string[variable_count];
			    for (int i = 0; i < variable_count; i++)
			    {
				    variable_names[i] = variables[i].Name;
			    }

                // The first variable's station number seeds the dialog. This step requires at
                // least one variable whose CommunicationParameters is a ModbusHWAddress; otherwise
                // the cast yields null and dereferencing it throws.
                M500FormEditor.nmModuleAddress.Value = (decimal)(((variables[0].CommunicationParameters as ModbusHWAddress).StationNumber));
			    M500FormEditor.FillTexts(device_tool, 
					    GetDeviceType(device_tool),
                        module_description,
					    variable_names, variables, 
					    show_write_limitations, 
					    hysteresis_applicable,
					    show_analog_transformation,
					    show_digital_transformation,
					    editDelegates);

                // Everything below runs only on OK. Cancelling leaves names, station numbers and
                // transformations exactly as they were.
                if (M500FormEditor.ShowDialog() == DialogResult.OK)
			    {
					    // Copy data to all variables
                        for (int i = 0; i < variable_count; i++)
				        {
                            (variables[i].CommunicationParameters as RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress).StationNumber = (byte)M500FormEditor.nmModuleAddress.Value;
					        // Each variable takes the text of the text box at the same index, so
					        // the order of the variables must match the order of the boxes filled
					        // by FillTexts.
					        variables[i].Name = M500FormEditor.m_tbs[i].Text;
                            M500FormEditor.writeLimitationsAndTransforms.SetupTransformations(device_tool, variables[i], i, applyKq);
					    }

				    // This check uses 'is', so subclasses of these types also trigger the
				    // reminder. GetDeviceType, by contrast, requires an exact type match.
				    if ((device_tool is M550) || (device_tool is M560) || (device_tool is M500) || (device_tool is M504 || ((device_tool is M610) || (device_tool is M620))))
				    {
					    ShowAccessToRangeSettings();
				    }
			    }
		    }

	    }

	    /// <summary>
	    /// Maps the tool's exact runtime type to a DeviceType. A subclass of any listed type, or
	    /// any unlisted type, returns DeviceType.Unknown. A null device_tool throws.
	    /// </summary>
	    private static DeviceType GetDeviceType(IDeviceTool device_tool)
	    {
		    if (device_tool.GetType() == typeof(M200)) return DeviceType.M200;
		    if (device_tool.GetType() == typeof(M210)) return DeviceType.M210;
		    if (device_tool.GetType() == typeof(M300)) return DeviceType.M300;
		    if (device_tool.GetType() == typeof(M312)) return DeviceType.M312;
		    if (device_tool.GetType() == typeof(M313)) return DeviceType.M313;
		    if (device_tool.GetType() == typeof(M320)) return DeviceType.M320;
		    if (device_tool.GetType() == typeof(M4XX)) return DeviceType.M4XX;
		    if (device_tool.GetType() == typeof(M420)) return DeviceType.M420;
		    if (device_tool.GetType() == typeof(M430)) return DeviceType.M430;
		    if (device_tool.GetType() == typeof(M500)) return DeviceType.M500;
		    if (device_tool.GetType() == typeof(M504)) return DeviceType.M504;
		    if (device_tool.GetType() == typeof(M550)) return DeviceType.M550;
		    if (device_tool.GetType() == typeof(M560)) return DeviceType.M560;
		    if (device_tool.GetType() == typeof(M580)) return DeviceType.M580;
		    if (device_tool.GetType() == typeof(M610)) return DeviceType.M610;
		    if (device_tool.GetType() == typeof(M620)) return DeviceType.M620;
		    if (device_tool.GetType() == typeof(M700)) return DeviceType.M700;
		    if (device_tool.GetType() == typeof(M710)) return DeviceType.M710;
		    if (device_tool.GetType() == typeof(MCIO)) return DeviceType.MCIO;
		    if (device_tool.GetType() == typeof(MCIO2)) return DeviceType.MCIO2;
		    if (device_tool.GetType() == typeof(MXIO)) return DeviceType.MXIO;
		    if (device_tool.GetType() == typeof(MMIO)) return DeviceType.MMIO;
		    if (device_tool.GetType() == typeof(MLIO)) return DeviceType.MLIO;
		    if (device_tool.GetType() == typeof(MA010)) return DeviceType.MA010;
		    if (device_tool.GetType() == typeof(R220)) return DeviceType.R220;
		    if (device_tool.GetType() == typeof(R330)) return DeviceType.R330;
		    return DeviceType.Unknown;
	    }

	    /// <summary>
	    /// Shows a modal informational reminder with an OK button. It changes no data and returns
	    /// after the user dismisses it.
	    /// </summary>
	    internal static void ShowAccessToRangeSettings()
	    {
		    MessageBox.Show("You must proceed with hardware configuration of the device in case you changed the configuration of the sensor.\r\n" + 
			    "To do so go to\r\n" + 
			    "HW Configuration -> Right click on the channel -> Special functions -> Detect devices -> Check the devices you want to configure -> Press the button to configure the ranges on the selected devices.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
	    }

        /// <summary>
        /// Calls creator once for each index from 0 to variable_number - 1, passing the module
        /// address, the index and the description at that index. module_descriptions must therefore
        /// hold at least variable_number entries. A count of 0 returns an empty array.
        /// </summary>
        public static CommunicationVariable[] CreateVariables(IDeviceTool device_tool, int variable_number, 
            CreateVariableDelegate creator, string[] module_descriptions, bool show_write_limitations, 
            bool hysteresis_applicable, bool show_analog_transformation, bool show_digital_transformation, 
            byte module_address, HelperEditDelegates editDelegates)
	    {
		    CommunicationVariable[] result = new CommunicationVariable[variable_number];
		    for (int i = 0; i < variable_number; i++)
		    {
			    result[i] = creator(module_address, i, module_descriptions[i]);
		    }

		    return result;
	    }

        /// <summary>
        /// Builds the display prefix from the first variable's station number. For example, station
        /// 5 formats with "###000" as "[005] ", and station 123 as "[123] ".
        /// </summary>
        public static string GetDescription(CommunicationVariable[] variables)
        {
	        if (variables != null && variables.Length > 0)
	        {
		        CommunicationVariable v = variables[0];
		        ModbusHWAddress hw_address = v.CommunicationParameters as ModbusHWAddress;
		        if (hw_address != null)
		        {
			        return string.Format("[{0}] ", hw_address.StationNumber.ToString("###000"));
		        }
	        }
	        // Returned when the array is null or empty, or when the first variable has no Modbus
	        // address.
	        return "[] ";
        }


        /// <summary>
        /// Returns one variable per old variable that has a Modbus address, in the old order. Each
        /// entry is either the first other variable in data_list with the same Modbus address or,
        /// when none is found, the old one itself. Old variables whose parameters are not a
        /// ModbusHWAddress are left out of the result altogether.
        /// </summary>
        public static List<CommunicationVariable> ReplaceVariables(
		        RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] old_ones, CommDataList data_list)
        {
            List<CommunicationVariable> result = new List<CommunicationVariable>();
	        ModbusHWAddress old_model_address;
	        for (int i = 0; i < old_ones.Length; i++)
		        {
			        old_model_address = old_ones[i].CommunicationParameters as ModbusHWAddress;
			        if (old_model_address != null)
			        {
				        bool found = false;
		                ModbusHWAddress model_address;
				        foreach (CommunicationVariable v in data_list)
				        {
					        // Skips the old variable itself, so it never counts as its own match.
					        if (v != old_ones[i])
					        {
						        model_address = v.CommunicationParameters as ModbusHWAddress;
						        // Only station, read function, read start, read quantity, write
						        // function, write start and signedness are compared. Addresses
						        // that differ in other fields, such as BigEndian or
						        // DeviceBoxExtension, still match.
						        if (model_address != null && model_address.StationNumber == old_model_address.StationNumber &&
												        model_address.ReadFunctionCode == old_model_address.ReadFunctionCode &&
												        model_address.ReadStartingAddress == old_model_address.ReadStartingAddress &&
												        model_address.ReadQuantityInputs == old_model_address.ReadQuantityInputs &&
												        model_address.WriteFunctionCode == old_model_address.WriteFunctionCode &&
												        model_address.WriteStartingAddress == old_model_address.WriteStartingAddress &&
                                                        model_address.SignedNumber == old_model_address.SignedNumber)
						        {
							        result.Add(v);
							        found = true;
							        // Stops at the first match, so later duplicates in data_list
							        // are never used.
							        break;
						        }
					        }
				        }
				        if (!found)
				        {
					        result.Add(old_ones[i]);
				        }
			        }
		        }
		    return result;
	    }

	    /// <summary>
	    /// Gives the element at index 0 the first period and every other element the next period.
	    /// All elements receive the same access. A null list is ignored.
	    /// </summary>
	    public static void SetUpdatePeriodsAndAccess(List<CommunicationVariable> variables, TimeSpan first, TimeSpan next, ValueAccess access)
	    {
		    if (variables != null)
		    {
			    for (int i = 0; i < variables.Count; i++)
			    {
				    if (i == 0)
				    {
					    variables[i].UpdatePeriod = first;
				    }
				    else
				    {
					    variables[i].UpdatePeriod = next;
				    }
				    variables[i].Access = access;
			    }
		    }
	    }

        /// <summary>
        /// Sets the K/Q scaling and linear interpolation of one variable. M312 and M313 always get
        /// identity scaling plus an AO interpolation table. Variables that are not doubles, or that
        /// belong to any device type outside the listed ones, are reset to identity with no
        /// interpolation. For the remaining devices, the values follow the combo item at
        /// combo_index.
        /// </summary>
        internal static void ApplyAnalogTransformations(IDeviceTool device_tool, ModbusWriteLimitationsAndTransforms modbusWriteLimitationsAndTransforms,
		        CommunicationVariable comm_var, int combo_index, bool apply_kq)
	    {
		    M312 m312_dev = device_tool as M312;
		    M313 m313_dev = device_tool as M313;
		    M500 m500_dev = device_tool as M500;
		    M504 m504_dev = device_tool as M504;
		    M550 m550_dev = device_tool as M550;
		    M560 m560_dev = device_tool as M560;
		    M580 m580_dev = device_tool as M580;
		    M610 m610_dev = device_tool as M610;
		    M620 m620_dev = device_tool as M620;
		    M700 m700_dev = device_tool as M700;
		    M710 m710_dev = device_tool as M710;
		    MCIO mcio_dev = device_tool as MCIO;
		    MCIO2 mcio2_dev = device_tool as MCIO2;
		    MMIO mmio_dev = device_tool as MMIO;
		    MXIO mxio_dev = device_tool as MXIO;
		    MLIO mlio_dev = device_tool as MLIO;

		    // This branch is checked first, so M312 and M313 ignore the combo box and apply_kq.
		    if (m312_dev != null || m313_dev != null)
		    {
			    comm_var.KTransform = 1.0;
			    comm_var.QTransform = 0.0;
			    comm_var.KPostTransform = 1.0;
			    comm_var.QPostTransform = 0.0;
			    comm_var.LinearInterpolationTransform = M312.CreateAOTransform1000();
		    } else
			    if ((m500_dev == null) && (m550_dev == null) && (m560_dev == null) && (m580_dev == null) && (m504_dev == null) && (m610_dev == null) && (m620_dev == null) && (m700_dev == null) && (m710_dev == null) && (mcio_dev == null) && (mcio2_dev == null) && (mmio_dev == null) && (mxio_dev == null) && (mlio_dev == null) ||
				    !(comm_var is DoubleCommunicationVariable))
				    {
					    comm_var.KTransform = 1.0;
					    comm_var.QTransform = 0.0;
					    comm_var.KPostTransform = 1.0;
					    comm_var.QPostTransform = 0.0;
					    comm_var.LinearInterpolationTransform = null;
				    }
			    else
			    {
				    // combo_index must be a valid index into m_trans_combos, or this line throws.
				    // If no TransformationNodeWrapper is selected, the variable is left completely
				    // unchanged.
				    TransformationNodeWrapper transformationNodeWrapper = modbusWriteLimitationsAndTransforms.m_trans_combos[combo_index].SelectedItem as TransformationNodeWrapper; 

				    ModbusHWAddress hw_address = comm_var.CommunicationParameters as ModbusHWAddress;
				    if (comm_var is DoubleCommunicationVariable && transformationNodeWrapper != null && hw_address != null)
				    {
					    // Writes the selection as "#1#range#sensor#". For example, range 3 with
					    // sensor "X" gives "#1#3#X#", which GetDeviceExtensionFromTheAddress
					    // splits back into range 3 and sensor "X".
					    hw_address.DeviceBoxExtension = string.Format("#1#{0}#{1}#", 
							    XmlConvert.ToString(transformationNodeWrapper.MeasurementRange),
							    transformationNodeWrapper.SensorID);

					    // Apply linear interpolation
					    if (transformationNodeWrapper.SensorID != null && transformationNodeWrapper.SensorID != "")
					    {
						    if (transformationNodeWrapper.LinearInterpolationTransform != null)
						    {
							    // Assigns a Clone() of the wrapper's transform rather than the
							    // wrapper's own instance.
							    comm_var.LinearInterpolationTransform = transformationNodeWrapper.LinearInterpolationTransform.Clone();
						    }
						    else
						    {
							    comm_var.LinearInterpolationTransform = null;
						    }
					    }

					    if (transformationNodeWrapper.SensorID != null && transformationNodeWrapper.SensorID != "")
					    {
						    // When apply_kq is false, only the extension and the interpolation
						    // change. M610, M620, M700 and M710 match none of the branches below,
						    // so their K/Q values stay untouched even when apply_kq is true.
						    if (apply_kq)
						    {
							    // Linear transform
							    if (m560_dev != null)
							    {
								    switch (transformationNodeWrapper.MeasurementRange)
								    {
									    case 1:
										    // -100..100 C 
										    comm_var.KTransform = 10.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 2:
										    // -100..900 C 
										    comm_var.KTransform = 1000.0 / 1000.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 3:
										    // 0..200 C 
										    comm_var.KTransform = 100.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 4:
										    // 0..1600 kPa
										    comm_var.KTransform = 1000.0 / 1000.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 5:
										    // 0..1000 Pa
										    comm_var.KTransform = 100.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    default:
										    comm_var.KTransform = 1.0; comm_var.QTransform = 0.0;
										    break;
								    }
							    }
							    else if (m580_dev != null)
							    {
								    comm_var.KTransform = 100.0 / 65535.0; comm_var.QTransform = -50.0;
							    }
							    else if (m550_dev != null)
							    {
								    comm_var.KTransform = 1600.0 / 65535.0; comm_var.QTransform = 0.0;
							    }
							    else if (mcio_dev != null)
							    {
								    switch (transformationNodeWrapper.MeasurementRange)
								    {
									    case 0:
										    comm_var.KTransform = 20.0 / 65535.0; comm_var.QTransform = 0.0;
										    break;
									    case 1:
										    comm_var.KTransform = 180.0 / 65535.0; comm_var.QTransform = 20.0;
										    break;
									    case 2:
										    comm_var.KTransform = 10.0 / 65535.0; comm_var.QTransform = 0.0;
										    break;
									    case 3:
										    comm_var.KTransform = 1580.0 / 65535.0; comm_var.QTransform = 20.0;
										    break;
									    case 4:
										    comm_var.KTransform = 4980.0 / 65535.0; comm_var.QTransform = 20.0;
										    break;
									    default:
										    // Unlike the other devices, MCIO falls back to
										    // 1600/65535 rather than to identity for unlisted
										    // ranges.
										    comm_var.KTransform = 1600.0 / 65535.0; comm_var.QTransform = 0.0;
										    break;
								    }
							    }
							    else if (mcio2_dev != null)
							    {
								    switch (transformationNodeWrapper.MeasurementRange)
								    {
									    case 1:
										    // -100..100 C
										    comm_var.KTransform = 10.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 2:
										    // -100..900 C
										    comm_var.KTransform = 1000.0 / 1000.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 3:
										    // 0..200 C
										    comm_var.KTransform = 100.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 4:
										    // 0..250 C
										    comm_var.KTransform = 1000.0 / 1000.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 5:
										    // 0..25 C
										    comm_var.KTransform = 100.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    default:
										    comm_var.KTransform = 1.0; comm_var.QTransform = 0.0;
										    break;
								    }
							    }
							    else if ((m500_dev != null) || (m504_dev != null))
							    {
								    // Ranges 10 to 15 pair each K with a negative Q equal to half
								    // of K's numerator. For example, range 10 gives K = 20/65535
								    // and Q = -10.
								    switch (transformationNodeWrapper.MeasurementRange)
								    {
									    case 10:
										    comm_var.KTransform = 20.0 / 65535.0; comm_var.QTransform = -10.0;
										    break;
									    case 11:
										    comm_var.KTransform = 10.0 / 65535.0; comm_var.QTransform = -5.0;
										    break;
									    case 12:
										    comm_var.KTransform = 2.0 / 65535.0; comm_var.QTransform = -1.0;
										    break;
									    case 13:
										    comm_var.KTransform = 1.0 / 65535.0; comm_var.QTransform = -0.5;
										    break;
									    case 14:
										    comm_var.KTransform = 0.3 / 65535.0; comm_var.QTransform = -0.15;
										    break;
									    case 15:
										    comm_var.KTransform = 40.0 / 65535.0; comm_var.QTransform = -20.0;
										    break;
									    default:
										    comm_var.KTransform = 1.0; comm_var.QTransform = 0.0;
										    break;
								    }
							    }
							    else if ((mmio_dev != null) || (mxio_dev != null))
							    {
								    switch (transformationNodeWrapper.MeasurementRange)
								    {
									    case 2:
										    // -100..900 C
										    comm_var.KTransform = 1000.0 / 1000.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 3:
										    // 0..200 C
										    comm_var.KTransform = 100.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 4:
										    // 0..1600 kPa
										    comm_var.KTransform = 1000.0 / 1000.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 5:
										    // 0..1000 Pa
										    comm_var.KTransform = 100.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    default:
										    comm_var.KTransform = 1.0; comm_var.QTransform = 0.0;
										    break;
								    }
							    }
							    else if ((mlio_dev != null))
							    {
								    switch (transformationNodeWrapper.MeasurementRange)
								    {
									    case 2:
										    // -100..900 C
										    comm_var.KTransform = 1000.0 / 1000.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    case 3:
										    // 0..200 C
										    comm_var.KTransform = 100.0 / 1000.0; comm_var.QTransform = 0.0;
										    break;
									    default:
										    comm_var.KTransform = 1.0; comm_var.QTransform = 0.0;
										    break;
								    }
							    }
						    } // if (apply_kq)
					    }
				    } // if (comm_var is DoubleCommunicationVariable)
			    }
	    }

	    /// <summary>
	    /// Parses the "#1#range#sensor#" format written by ApplyAnalogTransformations. Any other
	    /// content, or a missing extension, leaves the defaults of range 0 and sensor "".
	    /// </summary>
	    internal static void GetDeviceExtensionFromTheAddress(ModbusHWAddress modbusHWAddress, out int range, out string sensor_id)
	    {
		    range = 0;
		    sensor_id = "";
		    if (modbusHWAddress != null && modbusHWAddress.DeviceBoxExtension != null)
		    {
			    string[] tokens = modbusHWAddress.DeviceBoxExtension.Split('#');
			    // Splitting "#1#3#X#" on '#' gives "", "1", "3", "X", "", so index 1 holds the
			    // format marker, index 2 the range and index 3 the sensor. A non-numeric range
			    // token makes XmlConvert.ToInt32 throw a FormatException.
			    if (tokens.Length > 3 && tokens[1] == "1")
			    {
				    range = XmlConvert.ToInt32(tokens[2]);
				    sensor_id = tokens[3];
			    }
		    }
	    }

	    /// <summary>
	    /// Selects the first combo item whose range and sensor ID both equal those stored in the
	    /// address. If no item matches, the first item stays selected.
	    /// </summary>
	    internal static void SelectMeasurementType(ComboBox comboBox, ModbusHWAddress modbusHWAddress)
	    {
		    if (comboBox.Items.Count > 0)
		    {
			    // Sets the fallback before searching, so a missing or unparsable extension still
			    // leaves a valid selection.
			    comboBox.SelectedIndex = 0;
		    }
		    if (modbusHWAddress != null)
		    {
			    int range;
			    string sensor_id;
			    GetDeviceExtensionFromTheAddress(modbusHWAddress, out range, out sensor_id);
			    for (int i = 0; i < comboBox.Items.Count; i++)
			    {
				    TransformationNodeWrapper nodeWrapper = comboBox.Items[i] as TransformationNodeWrapper;
				    // Without a stored extension, the search looks for range 0 with sensor "". An
				    // item whose SensorID is null does not compare equal to "" here.
				    if (nodeWrapper != null && nodeWrapper.MeasurementRange == range && nodeWrapper.SensorID == sensor_id)
				    {
					    comboBox.SelectedIndex = i;
					    return;
				    }
			    }
		    }
	    }

    };
}
