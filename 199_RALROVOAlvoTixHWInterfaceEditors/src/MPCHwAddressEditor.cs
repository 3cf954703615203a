/*
 * Edits the Identification text of one MPC hardware address. The constructor copies it into a text
 * box, and GetData writes the box back into the same object, so the caller calls GetData only
 * after OK.
 */
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC;

namespace RALROVO.AlvoTix.HW.Interface.Editors.MPC
{
    /// <summary>
    /// The MPC tool's dialog (written from its EditVariables): the task start address's identification;
    /// GetData, called on OK, writes it into that address.
    /// </summary>
    public class MPCHwAddressEditor : Form
    {
        /// <summary>
        /// The caller's object, changed in place by GetData.
        /// </summary>
        MPCHwAddress m_address;
        TextBox tbIdentification = new TextBox { Name = "tbIdentification", Dock = DockStyle.Top };

        public MPCHwAddressEditor(MPCHwAddress address)
        {
            m_address = address;
            Text = "MPC";
            Width = 360; Height = 130;
            // The box shows the current value; the address stays unchanged until GetData is
            // called.
            tbIdentification.Text = address.Identification;
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(tbIdentification);
            Controls.Add(new Label { Text = "Identification", Dock = DockStyle.Top });
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        public void GetData()
        {
            m_address.Identification = tbIdentification.Text;
        }
    }
}
