/*
 * Edits a single-phase Fronius device: up to fifteen variable names, plus one device address and
 * device type shared by all of them. SetControls fills the rows from the variable array, labelling
 * each row with the name of each FroniusCommon.FroniusDefinition entry whose DeviceBoxFlag
 * includes Inverter1Phase. GetControls walks the same filtered sequence, writes the names back and
 * puts the address and type into each variable's FroniusHWAddress. Both assume the array lines up
 * with that filtered order, with slot index-1 for the index-th match.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Text.RegularExpressions;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Fronius
{
    public partial class Fronius_1PhaseForm : Form
    {
        public Fronius_1PhaseForm()
        {
            InitializeComponent();

            // The list holds enum names as strings because GetControls turns SelectedItem back
            // into the enum with Enum.Parse, so each entry must be an exact member name.
            cbDeviceType.DataSource = new string []
                {
                    FroniusDeviceType.Inverter.ToString(),
                    FroniusDeviceType.Meter.ToString()
                };
        }
        internal void SetControls(CommunicationVariable[] variables, FroniusDeviceType deviceType)
        {
            cbDeviceType.SelectedItem = deviceType.ToString();
            if (cbDeviceType.SelectedIndex < 0) cbDeviceType.SelectedIndex = 0; // Mono clears the selection for a name not listed (the tool's default model); .NET keeps the first

            //   First working variable is used for address
            if (variables[0] != null && variables[0].CommunicationParameters != null)
            {
                FroniusHWAddress address = variables[0].CommunicationParameters as FroniusHWAddress;
                udAddress.Value = address.Address;
            }

            // index is the 1-based count of matching definitions; it picks the lbValueN/tbValueN
            // pair and variables[index-1]. If only the first and third definitions match, they
            // fill rows 1 and 2.
            int index = 0;
            for (int i = 0; i < FroniusCommon.FroniusDefinition.Length; i++)
            {
                FroniusVariable v = FroniusCommon.FroniusDefinition[i];
                if ((v.DeviceBoxFlag & FroniusDeviceBoxKind.Inverter1Phase) == FroniusDeviceBoxKind.Inverter1Phase)
                {
                    index++;
                    // The form has exactly fifteen row pairs, so the sixteenth match ends the
                    // loop.
                    if (index <= 15)
                    {
                        Label label = gbValues.Controls["lbValue" + index] as Label;
                        TextBox value = gbValues.Controls["tbValue" + index] as TextBox;
                        if (label != null && value != null)
                        {
                            label.Text = v.VariableName;
                            value.Text = variables[index - 1].Name;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        internal void GetControls(CommunicationVariable[] variables, out FroniusDeviceType deviceType)
        {
            // The combo is a drop-down list filled with enum names, so SelectedItem is expected to
            // be one of them.
            deviceType = (FroniusDeviceType)Enum.Parse(typeof(FroniusDeviceType), (string)cbDeviceType.SelectedItem);

            int index = 0;
            for (int i = 0; i < FroniusCommon.FroniusDefinition.Length; i++)
            {
                FroniusVariable v = FroniusCommon.FroniusDefinition[i];
                if ((v.DeviceBoxFlag & FroniusDeviceBoxKind.Inverter1Phase) == FroniusDeviceBoxKind.Inverter1Phase)
                {
                    index++;
                    if (index <= 15)
                    {
                        TextBox value = gbValues.Controls["tbValue" + index] as TextBox;
                        if (value != null)
                        {
                            variables[index - 1].Name = value.Text;
                            if (variables[index - 1].CommunicationParameters != null)
                            {
                                FroniusHWAddress address = variables[index - 1].CommunicationParameters as FroniusHWAddress;
                                // udAddress allows at most 99, so the byte cast keeps the value.
                                // Every variable that has parameters gets the same address and
                                // type.
                                address.Address = (byte)udAddress.Value;
                                address.DeviceType = deviceType;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        #region [ Event handlers ]
        private void btAddDevice_Click(object sender, EventArgs e)
        {
            for (int i = 1; i <= 15; i++)
            {
                TextBox tb = gbValues.Controls["tbValue" + i] as TextBox;
                if (tb != null)
                {
                    // D2 pads to two digits: address 7 and "Power" give "07_Power". A second click
                    // adds another prefix, giving "07_07_Power".
                    tb.Text = string.Format("{0:D2}_{1}", (int)udAddress.Value, tb.Text);
                }
            }
        }
        private void btRemoveAddressPrefix_Click(object sender, EventArgs e)
        {
            for (int i = 1; i <= 15; i++)
            {
                TextBox tb = gbValues.Controls["tbValue" + i] as TextBox;
                if (tb != null)
                {
                    // The anchored pattern removes one leading group of one to three digits and an
                    // underscore, so each click undoes one prefix: "07_07_Power" becomes
                    // "07_Power".
                    tb.Text = Regex.Replace(tb.Text, @"^\d{1,3}_", "");
                }
            }
        }
        #endregion
    }
}
