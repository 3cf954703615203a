/*
 * Creates, edits, labels and swaps arrays of communication variables for modules addressed through
 * an AdvantechHWAddress. CreateVariables builds a group through a caller-supplied factory.
 * EditVariables shows the group in a modal form and, on OK, writes back the station number, the
 * names and the transformations. GetDescription turns the first variable's hexadecimal station
 * number into a bracketed decimal label. ReplaceVariables maps a group onto matching variables
 * that already exist in a data list. SetUpdatePeriodsAndAccess gives the first variable of a list
 * its own update period and every variable the same access.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Advantech4000;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface.Editors;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Galsavel
{
    /// <summary>
    /// Receives a station number, an index and a name; CreateVariables passes the module address,
    /// the loop index and the description at that index.
    /// </summary>
    delegate CommunicationVariable CreateVariableDelegate(byte station_number, int number, string variable_name);
    abstract class CommonFunctions
    {
        /// <summary>
        /// The first variable's station number seeds the address field, so variables[0] must carry
        /// an AdvantechHWAddress or the cast yields null and the property access throws.
        /// </summary>
        public static void EditVariables(CommunicationVariable[] variables, int variable_count, 
            string[] module_description,
            bool show_write_limitations, bool hysteresis_applicable, bool show_analog_transformation, bool show_digital_transformation,
            bool increment_station_number)
        {
            using (GalsavelBoxEditorForm form = new GalsavelBoxEditorForm())
            {
                string[] m_variable_names = new string[variable_count];
                for (int i = 0; i < variable_count; i++)
                {
                    m_variable_names[i] = variables[i].Name;
                }

                // StationNumber is held as a hexadecimal string, so "0A" shows as 10 in the
                // address field.
                form.nmModuleAddress.Value = Convert.ToInt32((variables[0].CommunicationParameters as AdvantechHWAddress).StationNumber, 16);
                form.FillTexts(module_description,
                       m_variable_names,
                       variables,
                       show_write_limitations,
                       hysteresis_applicable,
                       show_analog_transformation,
                       show_digital_transformation);
                // Nothing is written back unless the dialog closes with OK, so cancelling leaves
                // every variable unchanged.
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    for (int i = 0; i < variable_count; i++)
                    {
                        // With increment, variable i gets the entered address plus i, so each
                        // variable sits on its own consecutive station; otherwise all variables
                        // share the entered address.
                        if (increment_station_number)
                        {
                            (variables[i].CommunicationParameters as AdvantechHWAddress).StationNumber = (form.nmModuleAddress.Value + i).ToString("X2");
                        }
                        else
                        {

                            (variables[i].CommunicationParameters as AdvantechHWAddress).StationNumber = form.nmModuleAddress.Value.ToString("X2");
                        }
                        // Text boxes are matched to variables by the same index used for the names
                        // passed to FillTexts.
                        variables[i].Name = form.m_tbs[i].Text;
                        form.writeLimitationsAndTransforms.SetupTransformations(variables[i], i);
                    }
                }
            }
        }

        public static CommunicationVariable[] CreateVariables(int variable_number, CreateVariableDelegate creator,
            string[] module_descriptions,
            bool show_write_limitations, bool hysteresis_applicable, bool show_analog_transformation, bool show_digital_transformation, byte module_address)
        {
            CommunicationVariable[] variables = new CommunicationVariable[variable_number];
            for (int i = 0; i < variable_number; i++)
            {
                // module_descriptions must hold at least variable_number entries, because each
                // index is read.
                variables[i] = creator(module_address, i, module_descriptions[i]);
            }
            return variables;
        }

        public static string GetDescription(CommunicationVariable[] variables)
        {
            // A null or empty array, or a first variable without an AdvantechHWAddress, gives "[]
            // ".
            if (variables != null
                && variables.Length > 0)
            {
                CommunicationVariable def = variables[0];
                AdvantechHWAddress param = def.CommunicationParameters as AdvantechHWAddress;
                if (param != null)
                {
                    string addr = "?";
                    try
                    {
                        // Parses the hexadecimal station number and pads it to three decimal
                        // digits, so "0A" becomes "010" and the label reads "[010] "; a string
                        // that fails to parse leaves "?", giving "[?] ".
                        addr = Convert.ToInt32(param.StationNumber, 16).ToString("###000", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                    }
                    return string.Format("[{0}] ", addr);
                }
            }
            return "[] ";
        }

        /// <summary>
        /// The result follows the order of old_ones; an old variable without an AdvantechHWAddress
        /// is left out entirely.
        /// </summary>
        public static List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] old_ones, CommDataList data_list)
        {
            List<CommunicationVariable> m_variables = new List<CommunicationVariable>();
            for (int i = 0; i < old_ones.Length; i++)
            {
                AdvantechHWAddress old_addr = old_ones[i].CommunicationParameters as AdvantechHWAddress;
                if (old_addr != null)
                {
                    bool found = false;
                    foreach (CommunicationVariable var in data_list)
                    {
                        // Skips the entry that compares equal to the old variable, so the old
                        // variable cannot match itself.
                        if (var != old_ones[i])
                        {
                            AdvantechHWAddress addr = var.CommunicationParameters as AdvantechHWAddress;
                            // Every protocol field must match; StationNumber is compared as a
                            // string, so "0a" and "0A" count as different stations.
                            if (addr != null
                                && addr.StationNumber == old_addr.StationNumber
                                && addr.ValueType == old_addr.ValueType
                                && addr.CommandOut == old_addr.CommandOut
                                && addr.CommandAck == old_addr.CommandAck
                                && addr.DelimiterOut == old_addr.DelimiterOut
                                && addr.DelimiterAck == old_addr.DelimiterAck
                                && addr.ResponseChar == old_addr.ResponseChar
                                && addr.ResponseWithAddr == old_addr.ResponseWithAddr
                                && addr.UseAckCmd == old_addr.UseAckCmd
                                && addr.UseCrc == old_addr.UseCrc)
                            {
                                // Only the first match in data_list is used.
                                m_variables.Add(var);
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        // With no match, the old variable itself is kept.
                        m_variables.Add(old_ones[i]);
                    }
                }
            }
            return m_variables;
        }
        public static void SetUpdatePeriodsAndAccess(List<CommunicationVariable> variables, 
            TimeSpan first, TimeSpan next, ValueAccess access)
        {
            if (variables != null)
            {
                for (int i = 0; i < variables.Count; i++)
                {
                    // Index 0 gets the first period and all later entries get the next period; a
                    // null list does nothing.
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
    }
}
