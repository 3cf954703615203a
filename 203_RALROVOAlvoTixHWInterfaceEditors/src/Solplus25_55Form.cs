/*
 * Dialog for editing the names of the communication variables of one Solplus 25/55 device and
 * their shared device address. SetControls fills each label from the SolutronicCommon.Solplus25_55
 * definition table and each text box from the variable at the same index. GetControls writes the
 * text boxes back into the variables and copies the address into each SolutronicHWAddress.
 * Controls are found by name from a definition's Category and ValueOrder. The two prefix buttons
 * rewrite every text box in place, so their changes reach the variables only through a later
 * GetControls call.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Solutronic
{
    public partial class Solplus25_55Form : Form
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Solplus25_55Form"/> class.
        /// </summary>
        public Solplus25_55Form()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Gets text from a special control
        /// </summary>
        /// <param name="category">SolplusCategory</param>
        /// <param name="variableIndex">Sequential index of variable</param>
        /// <returns>string</returns>
        private string GetControlText(SolplusCategory category, int variableIndex)
        {
            // The tab page is picked by position, category minus one, and the box by name, e.g.
            // category 2 with ValueOrder 0 gives page 1 and "tbValue2_1".
            Control ctrl = tcTabs.Controls[(int)(category -1)].Controls[String.Format("tbValue{0}_{1}", (int)category, variableIndex + 1)];
            if (ctrl != null)
                return ctrl.Text;

            // A missing box yields an empty string, which GetControls then stores as the variable
            // name.
            return String.Empty;
        }

        /// <summary>
        /// Sets text to a special control
        /// </summary>
        /// <param name="category">SolplusCategory</param>
        /// <param name="variableIndex">Sequential index of variable</param>
        /// <param name="text">Control content</param>
        private void SetControlText(SolplusCategory category, int variableIndex, Type controlType, string text)
        {
            Control ctrl = null;

            // Text boxes and labels share the same numbering and differ only in the "tb" or "lb"
            // prefix; any other controlType sets nothing.
            if (controlType == typeof(TextBox))
                ctrl = tcTabs.Controls[(int)(category - 1)].Controls[String.Format("tbValue{0}_{1}", (int)category, variableIndex + 1)];

            if (controlType == typeof(Label))
                ctrl = tcTabs.Controls[(int)(category - 1)].Controls[String.Format("lbValue{0}_{1}", (int)category, variableIndex + 1)];

            if (ctrl != null)
                ctrl.Text = text;
        }

        internal void SetControls(CommunicationVariable[] variables)
        {
            // The address shown is taken from the first variable only.
            if (variables[0] != null && variables[0].CommunicationParameters != null)
            {
                SolutronicHWAddress solutronicAddress = variables[0].CommunicationParameters as SolutronicHWAddress;
                udDeviceAddress.Value = solutronicAddress.Address;
            }

            for (int i = 0; i < SolutronicCommon.Solplus25_55.Length; i++)
            {
                SolplusVariableDefinition solplusVariableDefinition = SolutronicCommon.Solplus25_55[i];
                SetControlText(solplusVariableDefinition.Category, solplusVariableDefinition.ValueOrder, typeof(Label), solplusVariableDefinition.VarName);
                // Variables are matched to definitions by array index, so both arrays must be in
                // the same order.
                SetControlText(solplusVariableDefinition.Category, solplusVariableDefinition.ValueOrder, typeof(TextBox), variables[i].Name);
            }
        }

        internal void GetControls(CommunicationVariable[] variables)
        {
            for (int i = 0; i < variables.Length; i++)
            {
                SolplusVariableDefinition solplusVariableDefinition = SolutronicCommon.Solplus25_55[i];
                variables[i].Name = GetControlText(solplusVariableDefinition.Category, solplusVariableDefinition.ValueOrder);

                SolutronicHWAddress solutronicAddress = variables[i].CommunicationParameters as SolutronicHWAddress;
                if (solutronicAddress != null)
                {
                    // Every variable with a SolutronicHWAddress gets the same address; the
                    // designer caps the up-down at 65535, so the ushort cast fits.
                    solutronicAddress.Address = (ushort)udDeviceAddress.Value;
                }
            }
        }

        private void btAddDevicePrefix_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < SolutronicCommon.Solplus25_55.Length; i++)
            {
                SolplusVariableDefinition solplusVariableDefinition = SolutronicCommon.Solplus25_55[i];
                string ctrlText = GetControlText(solplusVariableDefinition.Category, solplusVariableDefinition.ValueOrder);
                // The address is padded to five digits, e.g. address 12 and "Pump" give
                // "00012_Pump"; pressing twice stacks prefixes.
                ctrlText = String.Format("{0:D5}_{1}", (ushort)udDeviceAddress.Value, ctrlText);

                SetControlText(solplusVariableDefinition.Category, solplusVariableDefinition.ValueOrder, typeof(TextBox), ctrlText);
            }
        }

        private void btRemoveDevicePrefix_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < SolutronicCommon.Solplus25_55.Length; i++)
            {
                SolplusVariableDefinition solplusVariableDefinition = SolutronicCommon.Solplus25_55[i];
                string ctrlText = GetControlText(solplusVariableDefinition.Category, solplusVariableDefinition.ValueOrder);
                // Strips one leading run of digits followed by an underscore, e.g. "00012_Pump"
                // becomes "Pump", but also "5_x" becomes "x" and "_x" becomes "x".
                ctrlText = System.Text.RegularExpressions.Regex.Replace(ctrlText, @"^(\d*_)", "");

                SetControlText(solplusVariableDefinition.Category, solplusVariableDefinition.ValueOrder, typeof(TextBox), ctrlText);
            }
        }

        #endregion Methods
    }
}
