using System;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO.Editor
{
    /// <summary>
    /// The KACO address dialog (written from KACOEditor): the fields of a KACOHWAddress; GetControls,
    /// called on OK, writes them into the address.
    /// </summary>
    public class KACOAddressEditor : Form
    {
        NumericUpDown udDeviceAddress = new NumericUpDown { Maximum = byte.MaxValue, Dock = DockStyle.Top };
        ComboBox cbDeviceType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        NumericUpDown udValueOrder = new NumericUpDown { Minimum = short.MinValue, Maximum = short.MaxValue, Dock = DockStyle.Top };
        NumericUpDown udRequestCode = new NumericUpDown { Maximum = byte.MaxValue, Dock = DockStyle.Top };
        CheckBox chbWritable = new CheckBox { Text = "Writable", Dock = DockStyle.Top };

        public KACOAddressEditor(KACOHWAddress address)
        {
            Text = "KACO address";
            Width = 360; Height = 320;
            foreach (KACODeviceType type in Enum.GetValues(typeof(KACODeviceType)))
                if (!cbDeviceType.Items.Contains(type))
                    cbDeviceType.Items.Add(type);
            udDeviceAddress.Value = address.DeviceAddress;
            cbDeviceType.SelectedItem = address.DeviceType;
            udValueOrder.Value = address.ValueOrder;
            udRequestCode.Value = address.RequestCode;
            chbWritable.Checked = address.IsWritable;
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.AddRange(new Control[] { chbWritable, udRequestCode, new Label { Text = "Request code", Dock = DockStyle.Top },
                udValueOrder, new Label { Text = "Value order", Dock = DockStyle.Top }, cbDeviceType, new Label { Text = "Device type", Dock = DockStyle.Top },
                udDeviceAddress, new Label { Text = "Device address", Dock = DockStyle.Top }, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        public void GetControls(KACOHWAddress address)
        {
            address.DeviceAddress = (byte)udDeviceAddress.Value;
            if (cbDeviceType.SelectedItem != null)
                address.DeviceType = (KACODeviceType)cbDeviceType.SelectedItem;
            address.ValueOrder = (short)udValueOrder.Value;
            address.RequestCode = (byte)udRequestCode.Value;
            address.IsWritable = chbWritable.Checked;
        }
    }

    /// <summary>
    /// The KACO driver parameters dialog (written from KACOEditor): response timeout and delay between
    /// telegrams; GetControls, called on OK, writes them into the parameters it was given.
    /// </summary>
    public class ParamsEditor : Form
    {
        KACODriverParams m_params;
        NumericUpDown udResponseTimeout = new NumericUpDown { Maximum = int.MaxValue, Dock = DockStyle.Top };
        NumericUpDown udDelayBetweenTelegrams = new NumericUpDown { Maximum = int.MaxValue, Dock = DockStyle.Top };

        public ParamsEditor(KACODriverParams parameters)
        {
            m_params = parameters;
            Text = "KACO driver parameters";
            Width = 360; Height = 200;
            udResponseTimeout.Value = parameters.ResponseTimeout;
            udDelayBetweenTelegrams.Value = parameters.DelayBetweenTelegrams;
            Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.AddRange(new Control[] { udDelayBetweenTelegrams, new Label { Text = "Delay between telegrams", Dock = DockStyle.Top },
                udResponseTimeout, new Label { Text = "Response timeout", Dock = DockStyle.Top }, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        public void GetControls()
        {
            m_params.ResponseTimeout = (int)udResponseTimeout.Value;
            m_params.DelayBetweenTelegrams = (int)udDelayBetweenTelegrams.Value;
        }
    }
}
