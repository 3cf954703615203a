using RALROVO.AlvoTix.IDE.Auxiliary;
using System.Xml;
using RALROVO.AlvoTix.IDE.Projects;

namespace RALROVO.AlvoTix.IDE.MDIForms
{
	// Interface class which can be in the future used for all MDI forms
	public interface IAlvoTixMDIForm
	{
        /// <summary>
        /// Project the window belongs to.
        /// </summary>
        PLCProject Project { get; }
        NodeType EditorType { get; }
		/// <summary>
		/// Writes and reads only this window's own settings, such as grid layout.
		/// </summary>
		void SaveWindowSpecificToXML(System.Xml.XmlWriter writer);
		void LoadWindowSpecificFromXML(System.Xml.XmlNode node);
	}

	// Supportive structure for the layout settings storage in the variable grids
	struct PersistentInfo
	{
		/// <summary>
		/// Layout text of the grid and selected row, so both come back on reopen.
		/// </summary>
		public string GridLayout;
		public int CurrentRow;
	}
}
