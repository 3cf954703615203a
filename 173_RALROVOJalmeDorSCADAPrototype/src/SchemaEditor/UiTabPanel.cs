using System.ComponentModel;
using Janus.Windows.UI.Tab;
using RALROVO.JalmeDor.SCADA.Prototype.SchemaEditor.PropertyGridImplementation;

namespace RALROVO.JalmeDor.SCADA.Prototype.SchemaEditor
{
	/// <summary>
	/// A tab page of the project form holding one panel editor; the tab shows the panel's name.
	/// The editor is added to the page's controls by the caller.
	/// </summary>
	[TypeConverter(typeof(UiTabPanelTypeConverter))]
	public class UiTabPanel : UITabPage
	{
		private PanelControl m_panel;

		public UiTabPanel(PanelControl panel)
		{
			m_panel = panel;
			Name = panel.PanelName;
			Text = panel.PanelName;
		}

		public PanelControl Panel
		{
			get { return m_panel; }
		}
	}
}
