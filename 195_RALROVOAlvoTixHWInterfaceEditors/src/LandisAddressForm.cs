/*
 * Lets the user edit one Landis address in a property grid bound to a clone, so Cancel leaves the
 * real address untouched. GetData, called after OK, copies the clone's public settable properties
 * back onto the original.
 */
using System.Reflection;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Landis;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Landis
{
    /// <summary>
    /// Edits a copy of one learned Landis address; GetData, called after OK, writes the copy back.
    /// </summary>
    public class LandisAddressForm : Form
    {
        LandisHWAddress m_address, m_copy;

        public LandisAddressForm(LandisHWAddress address, LandisDriverParameters pars)
        {
            m_address = address;
            // The grid edits only this clone until GetData runs.
            m_copy = (LandisHWAddress)address.CloneCommunicationParameters();
            Text = "Landis address";
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = m_copy });
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        public void GetData()
        {
            // Copies only public, non-indexed properties of LandisHWAddress that have both a
            // getter and a setter. Fields and read-only properties keep the original's values.
            foreach (PropertyInfo property in typeof(LandisHWAddress).GetProperties())
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(m_address, property.GetValue(m_copy, null), null);
        }
    }
}
