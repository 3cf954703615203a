/*
 * Supplies the diagram editor with the picture, small icon and terminal help for one node type.
 * The constructor fills the image fields and opens a help resource set once, and each later call
 * only reads those fields. DrawBox stretches the stored picture over the caller's bitmap, and
 * terminal descriptions go through EditorHelper. Failures while loading, drawing or looking up are
 * swallowed, leaving null fields, an unchanged bitmap or an empty string.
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
public class C103_StringToInt64MappingNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
{
	private EditorAccess m_EditorAccess;
	private Hashtable m_terminal_strings;
	private Image m_image;
	private Image m_SMALL_image;
	private ResourceManager m_resources;


	public C103_StringToInt64MappingNodeEditor(EditorAccess m_EditorAccess)
	{
		this.m_EditorAccess = m_EditorAccess;
		m_terminal_strings = new Hashtable();

		try
		{
			m_image = null;
		}
		catch
		{
			m_image = null;
		}

		try
		{
			m_SMALL_image = null;
		}
		catch
		{
			m_SMALL_image = null;
		}

		try
		{
			// The ResourceManager constructor only records the base name and assembly, so a
			// missing help resource set shows up on the first lookup, not here.
			m_resources = new	ResourceManager( "RALROVO.AlvoTix.FBDAdvancedControl.Interface.WinForms.IntegratedHelp.C103", System.Reflection.Assembly.GetExecutingAssembly());
		}
		catch
		{
			m_resources = null;
		}
	}

	public void DrawBox(object bitmap, A.FunctionNode box)
	{
		// If bitmap is not a Bitmap, the as cast yields null and Graphics.FromImage throws outside
		// the try, so that exception reaches the caller.
		Graphics grfx = Graphics.FromImage(bitmap as Bitmap);
		try
		{	grfx.DrawImage(m_image, new RectangleF( 0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height ));	}
		catch	{ }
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
		return null;
	}
}
}
