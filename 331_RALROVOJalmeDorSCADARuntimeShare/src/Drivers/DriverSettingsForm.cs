using System;
using System.Reflection;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers
{
	/// <summary>
	/// The dialog the driver editors (IDriverEditor) open for a variable's hardware address or for
	/// the driver's parameters: the settings object's properties in a grid, OK and Cancel. The grid
	/// edits a copy; CopyBack, which the editors call after OK (GetData/GetControls), writes the
	/// copy's fields into the object, so Cancel leaves it as it was.
	/// </summary>
	public class DriverSettingsForm : Form
	{
		private readonly object m_Settings;
		private readonly object m_Copy;
		protected readonly PropertyGrid Grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };

		public DriverSettingsForm(object settings, string title)
		{
			m_Settings = settings;
			m_Copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(settings, null);
			Text = title;
			Grid.SelectedObject = m_Copy;
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
			var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
			buttons.Controls.Add(ok);
			buttons.Controls.Add(cancel);
			Controls.Add(Grid);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new System.Drawing.Size(360, 320);
		}

		protected void CopyBack()
		{
			for (Type t = m_Settings.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					field.SetValue(m_Settings, field.GetValue(m_Copy));
		}
	}
}
