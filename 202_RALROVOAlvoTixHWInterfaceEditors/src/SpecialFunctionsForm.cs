/*
 * Lets the user pick variables from a running remote AlvoTix runtime. Load reads host, port and
 * credentials from the boxes, fetches the variable list through RuntimeConnection and shows each
 * entry as a DataDefinition row. This form adds nothing itself; the caller reads the choices after
 * OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using Janus.Windows.GridEX;

namespace RALROVO.AlvoTix.HW.Interface.Editors.AlvoTixNative
{
    /// <summary>
    /// The import dialog of AlvoTixNativeSpecialTool: lists the variables of a remote AlvoTix runtime
    /// as DataDefinition rows in dgAvailableData; the tool adds the ticked rows on OK.
    /// </summary>
    public class SpecialFunctionsForm : Form
    {
        /// <summary>
        /// Internal, together with the two check boxes, so the caller can read the ticked rows and
        /// both options after the dialog closes.
        /// </summary>
        internal GridEX dgAvailableData = new GridEX { Dock = DockStyle.Fill };
        internal CheckBox cbUseSameGuids = new CheckBox { Text = "Use the same GUIDs", AutoSize = true };
        internal CheckBox cbAddSelectedAsReadOnly = new CheckBox { Text = "Add selected as read only", AutoSize = true };
        TextBox tbHost = new TextBox { Text = "127.0.0.1" }, tbUser = new TextBox { Text = "admin" };
        TextBox tbPassword = new TextBox { UseSystemPasswordChar = true };
        /// <summary>
        /// Allows ports up to 65535, the largest TCP port.
        /// </summary>
        NumericUpDown nmPort = new NumericUpDown { Maximum = 65535, Value = 12345 };

        public SpecialFunctionsForm()
        {
            Text = "AlvoTix data import";
            Width = 640; Height = 480;
            Button btLoad = new Button { Text = "Load" }, btOK = new Button { Text = "OK", DialogResult = DialogResult.OK }, btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            btLoad.Click += delegate { LoadVariables(); };
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "Host", AutoSize = true }, tbHost, new Label { Text = "Port", AutoSize = true }, nmPort,
                new Label { Text = "User", AutoSize = true }, tbUser, new Label { Text = "Password", AutoSize = true }, tbPassword, btLoad });
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { cbUseSameGuids, cbAddSelectedAsReadOnly, btOK, btCancel });
            Controls.Add(dgAvailableData);
            Controls.Add(top);
            // The grid, added first, is docked last and fills the space between the two flow
            // panels.
            Controls.Add(bottom);
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        /// <summary>Connects, logs in and shows the runtime's variables; a failed connect or login shows a message.</summary>
        void LoadVariables()
        {
            // Uses the Normal login algorithm; the port up-down's decimal value is cast to int.
            VariableDescriptionList list = RuntimeConnection.GetVariableList(LoginAlgorithm.Normal, tbHost.Text, (int)nmPort.Value, tbUser.Text, tbPassword.Text);
            // A null list covers a failed connect or login; in that case the grid keeps its
            // earlier rows.
            if (list == null)
            {
                MessageBox.Show("The variables could not be read from " + tbHost.Text + ".");
                return;
            }
            List<DataDefinition> rows = new List<DataDefinition>();
            // One row per variable, in the list's order; each successful load replaces all earlier
            // rows.
            foreach (VariableDescription description in list)
                rows.Add(new DataDefinition(description));
            dgAvailableData.DataSource = rows;
        }
    }
}
