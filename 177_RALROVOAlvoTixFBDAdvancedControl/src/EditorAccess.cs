/*
 * Registers the node types this package can edit and hands out their editors. ImplementedTypes
 * lists the three node types, and GetEditor builds a new editor for a matching type, passing
 * itself in. Those editors send their group icon requests back to GetGroupImage.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;
using A=RALROVO.EvaluationEngine.FBD;


namespace RALROVO.AlvoTix.FBDAdvancedControl.Interface.WinForms
{
public class EditorAccess : RALROVO.EvaluationEngine.FBD.UI.IFBDEditorAccess
{
	private System.Drawing.Image m_image_C;
	public EditorAccess()
	{
		try
		{
			m_image_C = ResourceAccess.GetImageResource("SMALL_AdvancedControl.gif");		
		}
		catch {}
	}

	public Type[] ImplementedTypes
	{
		get
		{
			return new Type[] {
														typeof(C2_SystemIdentificationNode),
														typeof(C1_SystemSimulationNode),
														typeof(C103_StringToInt64MappingNode)
													};
		}
	}

	public IFBDEditor GetEditor(Type box_type)
	{
		if (box_type == typeof(C2_SystemIdentificationNode))
			return new C2_SystemIdentificationNodeEditor(this);
		if (box_type == typeof(C1_SystemSimulationNode))
			return new C1_SystemSimulationNodeEditor(this);
		if (box_type == typeof(C103_StringToInt64MappingNode))
			return new C103_StringToInt64MappingNodeEditor(this);
		return null;
	}

	public object GetGroupImage(string name)
	{
		// The match is exact and case-sensitive, including the trailing backslash; any other name,
		// or a failed icon load in the constructor, gives null.
		if (name == "Special Control Boxes\\")
			return m_image_C;
		return null;
	}
}
}
