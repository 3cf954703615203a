using System;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix.Editor
{
	/// <summary>
	/// The item dialog the editor opens: lists the variables of an AlvoTix runtime (Load: connect and log
	/// in, as the native HW editor 202 does) in lbAvailableItems, starting with the item the address names;
	/// the editor takes the selected one after OK, and its name too when UseSelectedVariableName is set.
	/// </summary>
	public class AlvoTixItemForm : Form
	{
		internal readonly ListBox lbAvailableItems = new ListBox { Dock = DockStyle.Fill };
		readonly CheckBox cbUseName = new CheckBox { Text = "Use the variable's name", AutoSize = true };
		readonly TextBox tbHost = new TextBox { Text = "127.0.0.1" }, tbUser = new TextBox { Text = "admin" };
		readonly TextBox tbPassword = new TextBox { UseSystemPasswordChar = true };
		readonly NumericUpDown nmPort = new NumericUpDown { Maximum = 65535, Value = 12345 };

		public AlvoTixItemForm(Guid guid, string name)
		{
			Text = "AlvoTix item";
			Width = 560; Height = 420;
			Button btLoad = new Button { Text = "Load" }, btOK = new Button { Text = "OK", DialogResult = DialogResult.OK }, btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			btLoad.Click += delegate { LoadItems(); };
			FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			top.Controls.AddRange(new Control[] { new Label { Text = "Host", AutoSize = true }, tbHost, new Label { Text = "Port", AutoSize = true }, nmPort,
				new Label { Text = "User", AutoSize = true }, tbUser, new Label { Text = "Password", AutoSize = true }, tbPassword, btLoad });
			FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			bottom.Controls.AddRange(new Control[] { cbUseName, btOK, btCancel });
			Controls.Add(lbAvailableItems);
			Controls.Add(top);
			Controls.Add(bottom);
			AcceptButton = btOK;
			CancelButton = btCancel;
			if (guid != Guid.Empty)
				lbAvailableItems.SelectedIndex = lbAvailableItems.Items.Add(new ItemInfo(guid, name));
		}

		public bool UseSelectedVariableName { get { return cbUseName.Checked; } set { cbUseName.Checked = value; } }

		/// <summary>Connects, logs in and lists the runtime's variables; a failed connect or login shows a message.</summary>
		void LoadItems()
		{
			VariableDescriptionList list = RuntimeConnection.GetVariableList(LoginAlgorithm.Normal, tbHost.Text, (int)nmPort.Value, tbUser.Text, tbPassword.Text);
			if (list == null)
			{
				MessageBox.Show("The variables could not be read from " + tbHost.Text + ".");
				return;
			}
			lbAvailableItems.Items.Clear();
			foreach (VariableDescription description in list)
				lbAvailableItems.Items.Add(new ItemInfo(description.GUID, description.Name));
		}
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class AlvoTixDriverParametersForm : DriverSettingsForm
	{
		public AlvoTixDriverParametersForm(AlvoTixDriverParameters settings) : base(settings, "AlvoTix driver") { }

		public void GetControls() { CopyBack(); }
	}
}
