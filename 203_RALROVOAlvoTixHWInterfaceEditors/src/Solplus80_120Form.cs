/*
 * Binds an array of communication variables to a tabbed dialog. Each variable's definition
 * supplies a category and a zero-based order, which together pick the label and text box that show
 * it. SetControls fills labels, names and the device address. GetControls writes the edited names
 * and address back. The two buttons add or strip a numeric address prefix on every name.
 */
using System;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic;
using System.Text.RegularExpressions;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Solutronic
{
    public partial class Solplus80_120Form : Form
    {
        #region Constructor

        public Solplus80_120Form()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        #endregion


        #region Form helpers

        /// <summary>
        /// The tab page is the category minus one, and the text box is found by name. For example,
        /// category 2 with order 0 gives the second tab and "tbValue2_1". An empty string is
        /// returned when no control of that name is on the tab.
        /// </summary>
        private string GetControlText(SolplusCategory category, Int32 variableIndex)
        {
            Control ctrl = tcTabs.Controls[(Int32)category - 1].   // ... of the TabControl
                Controls[String.Format("tbValue{0}_{1}", (Int32)category, variableIndex + 1)];

            if (ctrl != null)
            {
                return ctrl.Text;
            }

            return String.Empty;
        }

        /// <summary>
        /// This uses the same lookup as GetControlText, with the name prefix chosen by controlType.
        /// Any other type leaves ctrl null, so nothing is written.
        /// </summary>
        private void SetControlText(SolplusCategory category, Int32 variableIndex, Type controlType, string text)
        {
            Control ctrl = null;

            if (controlType == typeof (TextBox))
            {
                ctrl = tcTabs.Controls[(Int32)category - 1].   // ... of the TabControl
                    Controls[String.Format("tbValue{0}_{1}", (Int32)category, variableIndex + 1)];
            }

            if (controlType == typeof (Label))
            {
                ctrl = tcTabs.Controls[(Int32)category - 1].   // ... of the TabControl
                    Controls[String.Format("lbValue{0}_{1}", (Int32)category, variableIndex + 1)];
            }

            if (ctrl != null)
            {
                ctrl.Text = text;
            }
        }

        #endregion


        #region Interface toward HardwareEditor

        /// <summary>
        /// Variables are matched to definitions by array position, so variables needs at least as
        /// many entries as Solplus80_120. The device address is read from the first variable only.
        /// </summary>
        internal void SetControls(CommunicationVariable[] variables)
        {
            if (variables[0] != null && variables[0].CommunicationParameters != null)
            {
                 SolutronicHWAddress solutronicHwAddress = variables[0].CommunicationParameters as SolutronicHWAddress;

                udDeviceAddress.Value = (Decimal)solutronicHwAddress.Address;
            }

            for (Int32 i = 0; i < SolutronicCommon.Solplus80_120.Length; i++)
            {
                SolplusVariableDefinition pvd = SolutronicCommon.Solplus80_120[i];

                // The label shows the definition's name, and the text box holds the variable's
                // current name.
                SetControlText(pvd.Category, pvd.ValueOrder, typeof(Label), pvd.VarName);
                SetControlText(pvd.Category, pvd.ValueOrder, typeof(TextBox), variables[i].Name);
            }
        }

        /// <summary>
        /// Every variable carrying a SolutronicHWAddress receives the one address from the up-down
        /// control.
        /// </summary>
        internal void GetControls(CommunicationVariable[] variables)
        {
            for (Int32 i = 0; i < variables.Length; i++)
            {
                SolplusVariableDefinition pvd = SolutronicCommon.Solplus80_120[i];

                variables[i].Name = GetControlText(pvd.Category, pvd.ValueOrder);

                SolutronicHWAddress solutronicHwAddress = variables[i].CommunicationParameters as SolutronicHWAddress;

                if (solutronicHwAddress != null)
                {
                    solutronicHwAddress.Address = (UInt16)udDeviceAddress.Value;
                }
            }
        }

        #endregion

        private void btAddDevicePrefix_Click(object sender, EventArgs e)
        {
            for (Int32 i = 0; i < SolutronicCommon.Solplus80_120.Length; i++)
            {
                SolplusVariableDefinition pvd = SolutronicCommon.Solplus80_120[i];

                string s = GetControlText(pvd.Category, pvd.ValueOrder);

                // D5 pads to five digits, so address 42 and "Temp" give "00042_Temp". Clicking
                // twice adds the prefix twice.
                s = string.Format("{0:D5}_{1}", (UInt16)udDeviceAddress.Value, s);

                SetControlText(pvd.Category, pvd.ValueOrder, typeof(TextBox), s);
            }
        }

        private void btRemoveDevicePrefix_Click(object sender, EventArgs e)
        {
            for (Int32 i = 0; i < SolutronicCommon.Solplus80_120.Length; i++)
            {
                SolplusVariableDefinition pvd = SolutronicCommon.Solplus80_120[i];

                string s = GetControlText(pvd.Category, pvd.ValueOrder);

                // The pattern is anchored at the start, so only one leading digits-and-underscore
                // run is removed: "00042_00042_Temp" becomes "00042_Temp". Because \d* may match
                // nothing, a bare leading underscore is removed too.
                s = Regex.Replace(s, @"^(\d*_)", "");

                SetControlText(pvd.Category, pvd.ValueOrder, typeof(TextBox), s);
            }
        }
    }
}
