/*
 * Edits a three-phase inverter's communication variables in a dialog. SetControls fills the form
 * from a variable array and a device type, and GetControls writes the edited names, the address
 * and the type back into the same array. Both methods walk the shared definition table and count
 * only the entries flagged for three-phase inverters, so the k-th flagged entry maps to the k-th
 * label and text box pair and to variables[k-1]. The two methods rely on that shared ordering. The
 * two prefix buttons add or strip an address prefix on every name box.
 */
using System.Windows.Forms;
using System.Text.RegularExpressions;
using RALROVO.AlvoTix.HW.Interface.Editors.Fronius;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Fronius
{
    public partial class Fronius_3PhaseForm : Form
    {
        public Fronius_3PhaseForm()
        {
            InitializeComponent();
            // Only these two models are offered, and GetControls parses whichever of these names
            // is selected.
            cbDeviceType.DataSource = new string[] { FroniusDeviceType.Symo.ToString(), 
                                                     FroniusDeviceType.Symo_Plus.ToString() };
        }

        internal void SetControls(CommunicationVariable[] variables, FroniusDeviceType deviceType)
        {

            cbDeviceType.SelectedItem = deviceType.ToString();
            if (cbDeviceType.SelectedIndex < 0) cbDeviceType.SelectedIndex = 0; // Mono clears the selection for a name not listed (the tool's default model); .NET keeps the first

            // The address is read from the first variable only. GetControls writes the same
            // address into every variable that has parameters, so they agree after a save.
            if (variables[0] != null && variables[0].CommunicationParameters != null)
            {
                FroniusHWAddress address = variables[0].CommunicationParameters as FroniusHWAddress;
                udAddress.Value = address.Address;
            }

            int k = 0;
            for (int i = 0; i < FroniusCommon.FroniusDefinition.Length; i++)
            {
                FroniusVariable var = FroniusCommon.FroniusDefinition[i];
                if ((var.DeviceBoxFlag & FroniusDeviceBoxKind.Inverter3Phase) == FroniusDeviceBoxKind.Inverter3Phase)
                {
                    k++;
                    // The form has 21 label and text box pairs. Once a 22nd flagged entry is
                    // reached, the method returns.
                    if (k <= 21)
                    {
                        Label lbControl = gbValues.Controls["lbValue" + k] as Label;
                        TextBox tbControl = gbValues.Controls["tbValue" + k] as TextBox;

                        if (lbControl != null && tbControl != null)
                        {
                            lbControl.Text = var.VariableName;
                            // The array needs at least as many entries as flagged definitions, up
                            // to 21.
                            tbControl.Text = variables[k - 1].Name;
                        }
                    }
                    else
                        return;
                }
            }
        }

        internal void GetControls(CommunicationVariable[] variables, out FroniusDeviceType deviceType)
        {
            int k = 0;

            // SelectedItem is an enum name from the constructor's list, so Enum.Parse turns it
            // back into the value.
            deviceType = (FroniusDeviceType)Enum.Parse(
                typeof(FroniusDeviceType), (string)cbDeviceType.SelectedItem);

            for (int i = 0; i < FroniusCommon.FroniusDefinition.Length; i++)
            {
                FroniusVariable var = FroniusCommon.FroniusDefinition[i];
                if ((var.DeviceBoxFlag & FroniusDeviceBoxKind.Inverter3Phase) == FroniusDeviceBoxKind.Inverter3Phase)
                {
                    k++;
                    if (k <= 21)
                    {
                        TextBox tbControl = gbValues.Controls["tbValue" + k] as TextBox;
                        if (tbControl != null)
                        {
                            variables[k - 1].Name = tbControl.Text;
                            if (variables[k - 1].CommunicationParameters != null)
                            {
                                FroniusHWAddress address = variables[k - 1].CommunicationParameters as FroniusHWAddress;
                                // udAddress has a maximum of 99, so the value fits in a byte.
                                address.Address = (byte)udAddress.Value;
                                address.DeviceType = deviceType;
                            }
                        }
                    }
                    else
                        return;
                }
            }
        }
        private void btAddDevice_Click(object sender, EventArgs e)
        {
            for (int k = 1; k <= 21; k++)
            {
                TextBox tbControl = gbValues.Controls["tbValue" + k] as TextBox;
                if (tbControl != null)
                {
                    // With address 5, "Power" becomes "05_Power", and a second click gives
                    // "05_05_Power".
                    tbControl.Text = String.Format("{0:D2}_{1}", (int)udAddress.Value, tbControl.Text);
                }
            }
        }

        private void btRemoveAddressPrefix_Click(object sender, EventArgs e)
        {
            for (int k = 1; k <= 21; k++)
            {
                TextBox tbControl = gbValues.Controls["tbValue" + k] as TextBox;
                if (tbControl != null)
                {
                    // Each click strips one leading group of one to three digits and an
                    // underscore, so "05_05_Power" becomes "05_Power".
                    tbControl.Text = Regex.Replace(tbControl.Text, @"^\d{1,3}_", "");
                }
            }
        }
    }
}
