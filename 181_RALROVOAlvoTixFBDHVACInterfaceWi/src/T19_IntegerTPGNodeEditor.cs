/*
 * Supplies the diagram editor with the pictures, terminal help text and settings dialog for the
 * integer TPG node. The constructor loads the images and the help resource once, and later calls
 * serve them from fields. A failed load leaves its field null instead of stopping construction.
 */
namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{
    using System;
    using System.Drawing;
    using System.Resources;
    using System.Reflection;
    using System.Collections;

    using RALROVO.AlvoTix.FBDHVAC;
	using RALROVO.EvaluationEngine.FBD;
	using RALROVO.EvaluationEngine.FBD.UI;

	using RALROVO.AlvoTix.FBDHVAC.Interface.WinForms;

	public class T19_IntegerTPGNodeEditor : IFBDEditor
	{
		private EditorAccess		m_EditorAccess;

		private Hashtable			m_terminal_strings;

		private Image				m_image;
		private Image				m_SMALL_image;

		private ResourceManager		m_resources;

		public T19_IntegerTPGNodeEditor(EditorAccess	m_EditorAccess)
		{
			this.m_EditorAccess = m_EditorAccess;

			m_terminal_strings = new Hashtable();

			// A missing or unreadable image leaves this field null. DrawBox then draws nothing,
			// because drawing a null image throws inside its empty catch.
			try
			{
				m_image = ResourceAccess.GetImageResource("T19_IntegerTPGNode.png");
			}
			catch	{m_image = null;}

			try
			{
				m_SMALL_image = ResourceAccess.GetImageResource("SMALL_T19_IntegerTPGNode.gif");
			}
			catch	{m_SMALL_image = null;}

			try
			{
				m_resources = new ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T19", Assembly.GetExecutingAssembly());
			}
			catch	{m_resources = null;}
		}

		public void DrawBox(object bitmap, FunctionNode box)
		{
			Graphics g = Graphics.FromImage(bitmap as Bitmap);

			try
			{
				g.DrawImage(m_image,	new System.Drawing.RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
			}
			catch { }
			g.Dispose();
		}	

		public object GetSmallImage(FunctionNode box)
		{
			return m_SMALL_image;
		}			

		public object GetGroupImage(string name)
		{
			return m_EditorAccess.GetGroupImage(name);
		}

		public string GetTerminalDescription(FunctionNode box, string terminal_name)
		{
			try
			{
				// Any exception from the lookup is swallowed, and an empty string is returned
				// instead.
				return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
			}
			catch { }
			
			return "";
		}

		public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
		{
			// This editor builds a dialog for the given box and hands it back as IDisposable.
			return new CustomDialogs.IntegerTPG(box, extended_params);
		}
	}
}
