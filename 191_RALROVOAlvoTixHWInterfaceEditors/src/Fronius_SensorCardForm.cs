/*
 * Edits the names of up to seven sensor-card variables and one shared device address. SetControls
 * labels each row from the FroniusCommon.FroniusDefinition entries flagged SensorCard and fills
 * the text boxes from the variable array. GetControls walks the same entries in the same order to
 * write the names and address back, so array slots must follow that order. The two buttons add or
 * strip an address prefix on every name.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Text.RegularExpressions;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Fronius
{
    public partial class Fronius_SensorCardForm : Form
    {

        public Fronius_SensorCardForm()
        {
            InitializeComponent();
        }

        internal void SetControls(CommunicationVariable[] variables)
        {
            // The address is read from the first variable only, but GetControls writes it into
            // every variable that has communication parameters.
            if (variables[0] != null && variables[0].CommunicationParameters != null)
            {
                FroniusHWAddress hw = variables[0].CommunicationParameters as FroniusHWAddress;
                udAddress.Value = hw.Address;
            }
            int i = 0;
            foreach (FroniusVariable def in FroniusCommon.FroniusDefinition)
            {
                if (def.DeviceBoxFlag.HasFlag(FroniusDeviceBoxKind.SensorCard))
                {
                    // i counts only SensorCard definitions, so the i-th matching definition pairs
                    // with variables[i - 1]; other definitions use no slot.
                    ++i;
                    // Only seven label and text box pairs exist on the form.
                    if (i > 7) break;
                    if (((gbValues.Controls["lbValue" + i]) is Label) &&
                        ((gbValues.Controls["tbValue" + i] as TextBox) != null))
                    {
                        (gbValues.Controls["lbValue" + i] as Label).Text = def.VariableName;
                        (gbValues.Controls["tbValue" + i] as TextBox).Text = variables[i - 1].Name;
                    }
                }
            }

        }


        internal void GetControls(CommunicationVariable[] variables)
        {
            int i = 0;
            foreach (FroniusVariable def in FroniusCommon.FroniusDefinition)
            {
                if (def.DeviceBoxFlag.HasFlag(FroniusDeviceBoxKind.SensorCard))
                {
                    ++i;
                    if (i > 7) break;
                    if ((gbValues.Controls["tbValue" + i] as TextBox) != null)
                    {
                        variables[i - 1].Name = (gbValues.Controls["tbValue" + i] as TextBox).Text;
                        if (variables[i - 1].CommunicationParameters != null)
                        {
                            FroniusHWAddress hw = variables[i - 1].CommunicationParameters as FroniusHWAddress;
                            // udAddress is limited to 0–99, so the cast to byte always fits.
                            hw.Address = (byte)udAddress.Value;
                        }
                    }
                }
            }
        }

        private void btAddDevice_Click(object sender, EventArgs e)
        {
            for (int i=1;i<=7;i++)
            {
                TextBox tb = gbValues.Controls["tbValue" + i] as TextBox;
                if (tb != null)
                {
                    // Address 5 and text "Power" give "05_Power"; a second click gives
                    // "05_05_Power".
                    tb.Text = string.Format("{0:D2}_{1}", (int)udAddress.Value, tb.Text);
                }
            }
        }

        private void btRemoveAddressPrefix_Click(object sender, EventArgs e)
        {
            for (int i = 1; i <= 7; i++)
            {
                TextBox tb = gbValues.Controls["tbValue" + i] as TextBox;
                if (tb != null)
                {
                    // Strips only one leading prefix of one to three digits, so "05_05_Power"
                    // becomes "05_Power".
                    tb.Text = Regex.Replace(tb.Text,@"^\d{1,3}_","");
                }
            }
        }
    }
}
