/*
 * Supplies the diagram editor with the full and small pictures and terminal help text for the Emax
 * node. Each resource is loaded once in the constructor, and its field is left null if loading
 * throws. This node has no settings dialog.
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

	public class T24_EmaxNodeEditor : IFBDEditor
	{
		private EditorAccess		m_EditorAccess;

		private Hashtable			m_terminal_strings;

		private Image				m_image;
		private Image				m_SMALL_image;

		private ResourceManager		m_resources;

		public T24_EmaxNodeEditor(EditorAccess	m_EditorAccess)
		{
			this.m_EditorAccess = m_EditorAccess;

			m_terminal_strings = new Hashtable();
		
			try
			{
				m_image = ResourceAccess.GetImageResource("T24_EmaxNode.png");
			}
			catch	{m_image = null;}

			try
			{
				m_SMALL_image = ResourceAccess.GetImageResource("SMALL_T24_EmaxNode.gif");
			}
			catch	{m_SMALL_image = null;}

			try
			{
				m_resources = new ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T34", Assembly.GetExecutingAssembly());
			}
			catch	{m_resources = null;}
		}

		public void DrawBox(object bitmap, FunctionNode box)
		{
			Graphics g = Graphics.FromImage(bitmap as Bitmap);

			try
			{
				// The image is stretched to fill the whole target bitmap. A null image throws
				// here, the empty catch swallows it, and the bitmap stays as it was.
				g.DrawImage(m_image,	new System.Drawing.RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
			}
			catch { }
			// This runs whether or not drawing failed, because the empty catch absorbs the error.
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
				return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
			}
			catch { }
			
			return "";
		}

		public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
		{
			// No custom dialog is offered for this node, so null is returned for every box.
			return null;
		}
	}
}
