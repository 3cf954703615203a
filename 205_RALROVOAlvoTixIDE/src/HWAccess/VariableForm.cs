using System;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
	/// <summary>
	/// A software variable's name, unit and value type, as the new variable dialog edits them;
	/// the type chosen last is offered next time.
	/// </summary>
	public class VariableProperties : UserControl
	{
		private static readonly Type[] VariableTypes = { typeof(double), typeof(bool), typeof(long), typeof(string), typeof(DateTime) };
		public static int LastSelectedVariableType;

		private TextBox tbName;
		private TextBox tbUnit;
		internal ComboBox cmbVariableType;

		public VariableProperties()
		{
			tbName = new TextBox();
			tbUnit = new TextBox();
			cmbVariableType = new ComboBox();
			cmbVariableType.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (Type t in VariableTypes)
				cmbVariableType.Items.Add(t.Name);
			cmbVariableType.SelectedIndex = LastSelectedVariableType;
			Control[] fields = { tbName, tbUnit, cmbVariableType };
			string[] captions = { "Name", "Unit", "Type" };
			for (int i = 0; i < fields.Length; i++)
			{
				Label lb = new Label();
				lb.Text = captions[i];
				lb.SetBounds(0, 3 + i * 28, 80, 20);
				fields[i].SetBounds(88, i * 28, 200, 20);
				Controls.Add(lb);
				Controls.Add(fields[i]);
			}
			Size = new Size(290, 84);
		}

		public void SetSWVariableControls(IVariable variable, bool write_allowed)
		{
			SetSWVariableControls(variable.Name, variable.Unit, variable.UnderlyingType, write_allowed);
		}

		/// <summary>write_allowed false shows the values read only.</summary>
		public void SetSWVariableControls(string name, string unit, Type underlying_type, bool write_allowed)
		{
			tbName.Text = name;
			tbUnit.Text = unit;
			int index = Array.IndexOf(VariableTypes, underlying_type);
			if (index >= 0)
				cmbVariableType.SelectedIndex = index;
			tbName.Enabled = tbUnit.Enabled = cmbVariableType.Enabled = write_allowed;
		}

		/// <summary>The variable the controls describe: a new one, or one with the GUID of the given variable.</summary>
		public void GetSWVariableControls(IVariable variable, out IVariable new_variable)
		{
			new_variable = IVariable.CreateVariable(tbName.Text, tbUnit.Text, variable != null ? variable.GUID : Guid.NewGuid(),
				VariableTypes[cmbVariableType.SelectedIndex], null);
		}
	}
}

namespace RALROVO.AlvoTix.IDE.HWAccess
{
	/// <summary>
	/// The new variable dialog: its properties, and the communication parameters of a hardware
	/// variable (none for a software variable, which hides them).
	/// </summary>
	public class VariableForm : Form
	{
		internal RALROVO.AlvoTix.IDE.VariablesAccess.VariableProperties cmProperties;
		private bool m_communication_parameters = true;

		public VariableForm()
		{
			Text = "Variable";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(320, 310);
			cmProperties = new RALROVO.AlvoTix.IDE.VariablesAccess.VariableProperties();
			cmProperties.Location = new Point(12, 12);
			Button btOK = new Button();
			btOK.Text = "OK";
			btOK.DialogResult = DialogResult.OK;
			btOK.SetBounds(152, 274, 75, 25);
			btOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Button btCancel = new Button();
			btCancel.Text = "Cancel";
			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.SetBounds(233, 274, 75, 25);
			btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.AddRange(new Control[] { cmProperties, btOK, btCancel });
			AcceptButton = btOK;
			CancelButton = btCancel;
		}

		/// <summary>false: a software variable, without communication parameters.</summary>
		public bool CommunicationParameters
		{
			get { return m_communication_parameters; }
			set { m_communication_parameters = value; }
		}
	}
}
