using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.IEC62056
{
    /// <summary>
    /// The ED 310 tool's dialog (written from its EditVariables, as EMU30x7RSForm): the station number
    /// and a name box per variable; GetControls, called on OK, writes both back into every variable.
    /// </summary>
    internal class ZPAED310Form : Form
    {
        TextBox tbDeviceAddress = new TextBox { Name = "tbDeviceAddress", Dock = DockStyle.Top };
        TextBox[] m_names;

        public ZPAED310Form(CommunicationVariable[] comm_vars)
        {
            Text = "ZPA ED 310";
            Width = 480; Height = 560;
            EMUHWAddress address = comm_vars.Length > 0 ? comm_vars[0].CommunicationParameters as EMUHWAddress : null;
            tbDeviceAddress.Text = address != null ? address.StationNumber : "001";
            Panel names = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            m_names = new TextBox[comm_vars.Length];
            for (int i = 0; i < comm_vars.Length; i++)
                names.Controls.Add(m_names[i] = new TextBox { Text = comm_vars[i].Name, Left = 8, Top = 8 + i * 26, Width = 420 });
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(names);
            Controls.Add(tbDeviceAddress);
            Controls.Add(new Label { Text = "Device address", Dock = DockStyle.Top });
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        internal void GetControls(CommunicationVariable[] variables)
        {
            for (int i = 0; i < variables.Length && i < m_names.Length; i++)
            {
                EMUHWAddress address = variables[i].CommunicationParameters as EMUHWAddress;
                if (address != null)
                    address.StationNumber = tbDeviceAddress.Text;
                variables[i].Name = m_names[i].Text;
            }
        }
    }

    /// <summary>
    /// The channel's special-functions dialog (written from SpecialTool, which ignores its result): the
    /// EMU driver answers no special function (SpecialFunction gives null), so it names the channel only.
    /// </summary>
    internal class SpecialFunctionForm : Form
    {
        public SpecialFunctionForm(AlvoTixChannels.ChannelInfo channel_info)
        {
            Text = "IEC 62056 special functions";
            Width = 360; Height = 120;
            Controls.Add(new Label { Text = channel_info.Channel != null ? channel_info.Channel.ToString() : "", Dock = DockStyle.Top });
            Button btClose = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(btClose);
            CancelButton = btClose;
        }
    }
}
