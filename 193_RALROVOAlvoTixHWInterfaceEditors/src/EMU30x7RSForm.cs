/*
 * Lets the user edit the names of a set of communication variables and their shared station number
 * in one dialog. Each name text box stores in its Tag the index of the variable it edits.
 * DoActionOnTextBox walks the group boxes on the form and calls a delegate for each text box,
 * passing the variable at that index. The constructor fills the boxes from the variables,
 * GetControls writes them back, and the two buttons add or strip an "_" plus device address suffix
 * on every name.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;

namespace RALROVO.AlvoTix.HW.Interface.Editors.IEC62056
{
    internal partial class EMU30x7RSForm : Form
    {
        /// <summary>
        /// Static, so it is set to SetItemTextOnTextBox once and then shared by every instance.
        /// </summary>
        static private ActionOnTextBox action;

        public EMU30x7RSForm(CommunicationVariable[] comm_vars)
        {
            InitializeComponent();
            SetControls(comm_vars);
        }

        private void SetControls(CommunicationVariable[] comm_vars)
        {
            try
            {
                tbDeviceAddress.Text = (comm_vars[0].CommunicationParameters as EMUHWAddress).StationNumber;
            }
            catch
            {
                // Any failure reading the first variable falls back to this default, such as an
                // empty array, a null entry or non-EMU parameters.
                tbDeviceAddress.Text = "001";
            }
            if (action == null)
            {
                action = SetItemTextOnTextBox;
            }
            DoActionOnTextBox(action, comm_vars);
        }

        private void DoActionOnTextBox(ActionOnTextBox action, CommunicationVariable[] comm_vars)
        {
            foreach (Control c in Controls)
            {
                // Only group boxes placed directly on the form are visited, and only their direct
                // text box children.
                if (c.GetType() == typeof(GroupBox))
                {
                    DoActionForGroup(action, c as GroupBox, comm_vars);
                }
            }
        }

        private void DoActionForGroup(ActionOnTextBox action, GroupBox group_box, CommunicationVariable[] comm_vars)
        {
            foreach (Control c in group_box.Controls)
            {
                if (c.GetType() == typeof(TextBox))
                {
                    TextBox tb = c as TextBox;
                    try
                    {
                        if (comm_vars != null)
                        {
                            // For example, tbVoltageL2 has Tag "2" and edits comm_vars[2].
                            // tbDeviceAddress has no Tag, so it throws here and is silently
                            // skipped.
                            int index = XmlConvert.ToInt32(tb.Tag.ToString ());
                            if (index < comm_vars.Length)
                            {
                                action(tb, comm_vars[index]);
                            }
                        }
                        else
                        {
                            // With no array, every text box is passed, tbDeviceAddress included,
                            // together with a null variable.
                            action(tb, null);
                        }
                    }
                    catch { }
                }
            }
        }

        internal void GetControls (CommunicationVariable[] variables)
        {
            DoActionOnTextBox (delegate (TextBox tb, CommunicationVariable comm_var)
            {
                try
                {
                    // If the parameters are not an EMUHWAddress, the next line throws and this
                    // variable keeps its old name.
                    EMUHWAddress hwAdr = comm_var.CommunicationParameters as EMUHWAddress;
                    hwAdr.StationNumber = tbDeviceAddress.Text;
                    comm_var.Name = tb.Text;
                }
                catch { }
            }, variables);
        }

        private void AddDeviceAddress (TextBox tb, CommunicationVariable comm_var)
        {
            // This guard is needed because a null array lets the device address box reach this
            // method.
            if (tb == tbDeviceAddress) return;
            string addr = "_" + tbDeviceAddress.Text;
            // For example, "Voltage" with address "001" becomes "Voltage_001", and clicking again
            // leaves it unchanged.
            if (!tb.Text.EndsWith(addr))
            {
                tb.Text += addr;
            }
        }

        private void btAddDeviceAddressToNames_Click(object sender, EventArgs e)
        {
            DoActionOnTextBox (AddDeviceAddress, null);
        }

        private void RemoveDeviceAddress(TextBox tb, CommunicationVariable comm_var)
        {
            if (tb == tbDeviceAddress) return;
            string addr = "_" + tbDeviceAddress.Text;
            if (tb.Text.EndsWith(addr))
            {
                // Since EndsWith holds, the last occurrence is the suffix, so "Voltage_001"
                // becomes "Voltage".
                tb.Text = tb.Text.Substring(0, tb.Text.LastIndexOf(addr));
            }
        }

        private void btRemoveDeviceAddressFromNames_Click(object sender, EventArgs e)
        {
            DoActionOnTextBox(RemoveDeviceAddress, null);
        }

        private static void SetItemTextOnTextBox(TextBox tb, CommunicationVariable comm_var)
        {
            tb.Text = comm_var.Name;
        }
    }
}
