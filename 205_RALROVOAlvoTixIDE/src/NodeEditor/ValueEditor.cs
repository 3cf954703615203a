using System;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.NodeEditor
{
	/// <summary>
	/// Edits one value of a variable (a default value, a variable on a schema) in the value field
	/// of its type; RawValue is the value entered, for the caller to set.
	/// </summary>
	public class ValueEditor : Form
	{
		private ValueEditField m_field;

		public ValueEditor(IVariable variable, VariablesStorage variables)
		{
			Text = variable.Name;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			m_field = new ValueEditField();
			// the field's full size, with a row for the buttons under it
			ClientSize = new Size(m_field.Width, m_field.Height + 37);
			m_field.Dock = DockStyle.Top;
			Controls.Add(m_field);
			m_field.Value = variable;
			Button btOK = new Button();
			btOK.Text = "OK";
			btOK.SetBounds(ClientSize.Width - 162, ClientSize.Height - 31, 75, 25);
			btOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btOK.Click += delegate
			{
				m_field.RetrieveValue();
				DialogResult = DialogResult.OK;
			};
			Button btCancel = new Button();
			btCancel.Text = "Cancel";
			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.SetBounds(ClientSize.Width - 81, ClientSize.Height - 31, 75, 25);
			btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.Add(btOK);
			Controls.Add(btCancel);
			AcceptButton = btOK;
			CancelButton = btCancel;
		}

		public object RawValue
		{
			get { return m_field.RawValue; }
		}
	}
}
