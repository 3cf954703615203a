/*
 * Keeps page settings per schema GUID in a static dictionary for the life of the process. Building
 * the dialog for a schema creates that schema's settings on first use and binds the page setup
 * dialog to that same object, so edits made in the dialog persist and GetPageSettings sees them.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows.Forms;
using RALROVO.AlvoTix.IDE.FUPLA;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The page settings of a schema's print-out (paper, orientation, margins), kept per schema
	/// while the IDE runs.
	/// </summary>
	public class FUPLAPrintSettingsDialog : IDisposable
	{
		private static readonly Dictionary<Guid, PageSettings> s_settings = new Dictionary<Guid, PageSettings>();

		private PageSetupDialog m_dialog = new PageSetupDialog();

		public FUPLAPrintSettingsDialog(FUPLAEditor p_editor, Guid p_schema_guid)
		{
			PageSettings settings;
			if (!s_settings.TryGetValue(p_schema_guid, out settings))
				s_settings[p_schema_guid] = settings = new PageSettings();
			m_dialog.PageSettings = settings;
		}

		public static PageSettings GetPageSettings(Guid p_schema_guid)
		{
			PageSettings settings;
			// Returns null until a dialog has been built for that schema.
			return s_settings.TryGetValue(p_schema_guid, out settings) ? settings : null;
		}

		public DialogResult ShowDialog()
		{
			return m_dialog.ShowDialog();
		}

		public void Dispose()
		{
			m_dialog.Dispose();
		}
	}
}
