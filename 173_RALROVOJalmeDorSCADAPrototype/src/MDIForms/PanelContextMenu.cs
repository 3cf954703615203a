/*
 * Context menu for a schema tab that offers to swap that schema with its left or right neighbour.
 * An item is added only when that neighbour exists. A swap exchanges the two entries in Schemas
 * and then has the project form reload every tab from the container.
 */
using System;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Application.Shared.Schemas;


namespace RALROVO.JalmeDor.SCADA.Prototype.MDIForms
{
	class PanelContextMenu: ContextMenu
	{
		private SchemasContainer m_schemas_cont;
		private int              m_selected_index;
		private ProjectForm      m_project_form;
		/// <summary>
		/// With three schemas, index 0 gets only the "--&gt;" item, index 2 only "&lt;--", and
		/// index 1 both; a null container or schema gives an empty menu.
		/// </summary>
		public PanelContextMenu(ProjectForm project_form, SchemasContainer schemas_cont,
			int selected_index)
		{
			m_schemas_cont   = schemas_cont;
			m_selected_index = selected_index;
			m_project_form   = project_form;

			if(schemas_cont != null && schemas_cont[selected_index] != null)
			{
				string temp_string = schemas_cont[selected_index].PanelName;
				if(m_selected_index > 0)
					this.MenuItems.Add(new MenuItem(String.Format("<-- (switch {0} and {1})", 
						temp_string, schemas_cont[selected_index - 1].PanelName),
						new EventHandler(MoveLeft)));

				if(m_selected_index < m_schemas_cont.Count - 1)
					this.MenuItems.Add(new MenuItem(String.Format("--> (switch {0} and {1})", 
						temp_string, schemas_cont[selected_index + 1].PanelName),
						new EventHandler(MoveRight)));
			}
		}
		private void MoveLeft(object o, System.EventArgs e)
		{
			if(m_selected_index > 0)
			{
				Application.Shared.Gadgets.GadgetsContainer temp_gc = m_schemas_cont[m_selected_index - 1];
				// Swaps through a temporary: it reads the neighbour through the container's
				// indexer and writes both slots through Schemas.
				m_schemas_cont.Schemas[m_selected_index - 1] = m_schemas_cont.Schemas[m_selected_index];
				m_schemas_cont.Schemas[m_selected_index]     = temp_gc;
				ReloadTabs();
			}
		}
		private void MoveRight(object o, System.EventArgs e)
		{
			if(m_selected_index < m_schemas_cont.Count - 1)
			{
				Application.Shared.Gadgets.GadgetsContainer temp_gc = m_schemas_cont[m_selected_index + 1];
				m_schemas_cont.Schemas[m_selected_index + 1] = m_schemas_cont.Schemas[m_selected_index];
				m_schemas_cont.Schemas[m_selected_index]     = temp_gc;
				ReloadTabs();
			}
		}
		/// <summary>
		/// Shows a wait cursor while LoadSchemas rebuilds the tabs, since the new order appears
		/// only after that reload.
		/// </summary>
		private void ReloadTabs()
		{
			m_project_form.Cursor = Cursors.WaitCursor;
			m_project_form.LoadSchemas(m_schemas_cont);
			m_project_form.Cursor = Cursors.Default;
		}
	}
}
