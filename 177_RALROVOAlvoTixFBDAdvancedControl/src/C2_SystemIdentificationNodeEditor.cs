/*
 * Gives the diagram editor what it needs to show one node type: a full picture painted into a
 * caller-supplied bitmap, a small icon, a group icon and per-terminal help text. Images and the
 * help resource set are loaded once at construction, and any load failure just leaves a null
 * field. Group icons are delegated to the EditorAccess that created this editor.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD.UI;

using A=RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.FBDAdvancedControl.Interface.WinForms
{
public class C2_SystemIdentificationNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
{
	private EditorAccess m_EditorAccess;
	private Hashtable m_terminal_strings;
	private Image m_image;
	private Image m_SMALL_image;
	private ResourceManager m_resources;


	/// <summary>
	/// The passed EditorAccess is kept only to answer GetGroupImage, and m_terminal_strings starts
	/// empty and is handed to EditorHelper on each description lookup.
	/// </summary>
	public C2_SystemIdentificationNodeEditor(EditorAccess m_EditorAccess)
	{
		this.m_EditorAccess = m_EditorAccess;
		m_terminal_strings = new Hashtable();

		try
		{
			m_image = ResourceAccess.GetImageResource("C2_SystemIdentificationNode.png");
		}
		catch
		{
			m_image = null;
		}

		try
		{
			m_SMALL_image = ResourceAccess.GetImageResource("SMALL_C2_SystemIdentificationNode.gif");
		}
		catch
		{
			m_SMALL_image = null;
		}

		try
		{
			m_resources = new	ResourceManager( "RALROVO.AlvoTix.FBDAdvancedControl.Interface.WinForms.IntegratedHelp.C2", System.Reflection.Assembly.GetExecutingAssembly());
		}
		catch
		{
			m_resources = null;
		}
	}

	public void DrawBox(object bitmap, A.FunctionNode box)
	{
		Graphics grfx = Graphics.FromImage(bitmap as Bitmap);
		try
		{	grfx.DrawImage(m_image, new RectangleF( 0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height ));	}
		catch	{ }
		// Dispose runs after the try, releasing the GDI+ graphics object that FromImage created
		// over the caller's bitmap.
		grfx.Dispose();
	}

	public object GetSmallImage(A.FunctionNode box)
	{
		return m_SMALL_image;
	}

	public object GetGroupImage(string name)
	{
		return m_EditorAccess.GetGroupImage(name);
	}

	public string GetTerminalDescription(A.FunctionNode box, string terminal_name)
	{
		try
		{
			return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
		}
		catch
		{}
		return "";
	}	

	public IDisposable CustomDialog(A.FunctionNode box, CustomEditorExtendedParams extended_params)
	{
		// No dialog object is created for any node or parameters; the caller always receives null.
		return null;
	}

}
}
