/*
 * Provides the Delta inverter dialogs: an editor for a device's variable names and address, and a
 * progress window for an address scan. The editor remembers the address the first variable carried
 * when it opened. When GetControls is called, it moves only the variables still at that address to
 * the new one. The progress window only shows position and labels. Its caller drives it through
 * SetStatusValue and the internal labels.
 */
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Delta
{
    /// <summary>
    /// The Delta device tool's dialog (written from its EditVariables): the inverter's address and a name
    /// box per variable; GetControls, called on OK, writes the names back and the address into every
    /// variable that carried the device's address (a variable with a forced address keeps its own).
    /// </summary>
    public class DeltaDeviceEditorForm : Form
    {
        CommunicationVariable[] m_variables;
        TextBox[] m_names;
        /// <summary>
        /// Stays 0 when the first variable has no DeltaHWAddress. In that case only variables at
        /// address 0 are moved on OK.
        /// </summary>
        byte m_address;
        NumericUpDown udAddress = new NumericUpDown { Name = "udAddress", Maximum = byte.MaxValue, Dock = DockStyle.Top };

        public DeltaDeviceEditorForm(CommunicationVariable[] variables)
        {
            m_variables = variables;
            Text = "Delta inverter";
            Width = 480; Height = 560;
            DeltaHWAddress address = variables.Length > 0 ? variables[0].CommunicationParameters as DeltaHWAddress : null;
            if (address != null)
                udAddress.Value = m_address = address.Address;
            Panel names = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            m_names = new TextBox[variables.Length];
            for (int i = 0; i < variables.Length; i++)
                names.Controls.Add(m_names[i] = new TextBox { Text = variables[i].Name, Left = 8, Top = 8 + i * 26, Width = 420 });
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(names);
            Controls.Add(udAddress);
            Controls.Add(new Label { Text = "Address", Dock = DockStyle.Top });
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        public void GetControls()
        {
            // Relies on m_names having one box per variable, which the constructor guarantees.
            for (int i = 0; i < m_variables.Length; i++)
            {
                m_variables[i].Name = m_names[i].Text;
                DeltaHWAddress address = m_variables[i].CommunicationParameters as DeltaHWAddress;
                // Example: opened at 5 and changed to 7. Every variable at 5 moves to 7, while one
                // forced to 9 keeps 9.
                if (address != null && address.Address == m_address)
                    address.Address = (byte)udAddress.Value;
            }
        }
    }

    /// <summary>Progress of the address scan; its Cancel sets DialogResult, which stops the scan.</summary>
    public class ProgressDetectionForm : Form
    {
        ProgressBar pbAddress = new ProgressBar { Dock = DockStyle.Top };
        internal Label lbCount = new Label { Dock = DockStyle.Top }, lbLastFound = new Label { Dock = DockStyle.Top };

        public ProgressDetectionForm(int start_address, int end_address)
        {
            Text = "Detecting devices";
            Width = 360; Height = 160;
            pbAddress.Minimum = start_address;
            // If the end address is below the start, the bar spans just the start value.
            pbAddress.Maximum = System.Math.Max(start_address, end_address);
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.AddRange(new Control[] { lbLastFound, lbCount, pbAddress, btCancel });
            CancelButton = btCancel;
        }

        public void SetStatusValue(int address)
        {
            // Only the upper end is clamped. An address below the start makes ProgressBar throw
            // ArgumentOutOfRangeException, so callers must report addresses from the start upward.
            pbAddress.Value = System.Math.Min(address, pbAddress.Maximum);
        }
    }
}
