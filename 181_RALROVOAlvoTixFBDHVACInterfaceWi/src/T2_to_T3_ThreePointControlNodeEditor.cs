/*
 * Supplies the diagram editor with pictures and terminal help text for a three-point control node
 * that has two modes, normal and synchronized. The constructor loads one help resource and one
 * pair of full and small images per mode, and leaves each null if loading throws. Every later call
 * reads the box's Mode and picks the matching resources, so the picture and help shown follow a
 * mode change without rebuilding the editor. No custom dialog is offered.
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

	public class T2_to_T3_ThreePointControlNodeEditor : IFBDEditor
	{
		private EditorAccess		m_EditorAccess;

		/// <summary>
		/// There is one description table and one help resource per mode: the T2 pair serves normal
		/// mode and the T3 pair serves synchronized mode.
		/// </summary>
		private Hashtable			m_terminal_strings_T2;
		private Hashtable			m_terminal_strings_T3;

		private ResourceManager		m_resources_T2;
		private ResourceManager		m_resources_T3;

		private Image				m_image_normal;
		private Image				m_SMALL_image_normal;
		private Image				m_image_synchronized;
		private Image				m_SMALL_image_synchronized;

		public T2_to_T3_ThreePointControlNodeEditor(EditorAccess	m_EditorAccess)
		{
			this.m_EditorAccess = m_EditorAccess;

			m_terminal_strings_T2 = new Hashtable();
			m_terminal_strings_T3 = new Hashtable();

			try
			{
				m_resources_T2 = new ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T2", Assembly.GetExecutingAssembly());
			}
			catch	{m_resources_T2 = null;}

			try
			{
				m_resources_T3 = new ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T3", Assembly.GetExecutingAssembly());
			}
			catch	{m_resources_T3 = null;}

			try
			{
				m_image_normal = ResourceAccess.GetImageResource("T2_to_T3_ThreePointControlNodenormal.png");
			}
			catch	{m_image_normal = null;}

			try
			{
				m_SMALL_image_normal = ResourceAccess.GetImageResource("SMALL_T2_to_T3_ThreePointControlNodenormal.gif");
			}
			catch	{m_SMALL_image_normal = null;}

			try
			{
				m_image_synchronized = ResourceAccess.GetImageResource("T2_to_T3_ThreePointControlNodesynchronized.png");
			}
			catch	{m_image_synchronized = null;}

			try
			{
				m_SMALL_image_synchronized = ResourceAccess.GetImageResource("SMALL_T2_to_T3_ThreePointControlNodesynchronized.gif");
			}
			catch	{m_SMALL_image_synchronized = null;}
		}

		public void DrawBox(object bitmap, FunctionNode box)
		{
			Graphics g = Graphics.FromImage(bitmap as Bitmap);

			// The box is expected to be of this node type, and its Mode decides which of the two
			// full images is drawn.
			T2_to_T3_ThreePointControlNode	m_box = box as T2_to_T3_ThreePointControlNode;

			try
			{
				// The two checks are independent, so a mode other than normal or synchronized
				// draws nothing and leaves the bitmap unchanged.
				if(m_box.Mode == T2_to_T3_ThreePointControlNode.ModeType.normal)
				{
					g.DrawImage(m_image_normal,	new System.Drawing.RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}
				if(m_box.Mode == T2_to_T3_ThreePointControlNode.ModeType.synchronized)
				{
					g.DrawImage(m_image_synchronized,	new System.Drawing.RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}
			}
			catch { }
			g.Dispose();
		}	

		public object GetSmallImage(FunctionNode box)
		{
			T2_to_T3_ThreePointControlNode	m_box = box as T2_to_T3_ThreePointControlNode;

			// For example, a box in synchronized mode skips this branch and gets the small
			// synchronized image. Any other mode falls through to null.
			if(m_box.Mode == T2_to_T3_ThreePointControlNode.ModeType.normal)
			{
				return m_SMALL_image_normal;
			}			
			if(m_box.Mode == T2_to_T3_ThreePointControlNode.ModeType.synchronized)
			{
				return m_SMALL_image_synchronized;
			}

			return null;
		}			

		public object GetGroupImage(string name)
		{
			return m_EditorAccess.GetGroupImage(name);
		}

		public string GetTerminalDescription(FunctionNode box, string terminal_name)
		{
			try
			{
				// Because the mode lookup sits inside the try, any exception while reading Mode or
				// describing the terminal ends in the empty string below. A mode that matches
				// neither branch also ends there.
				T2_to_T3_ThreePointControlNode	m_box = box as T2_to_T3_ThreePointControlNode;
				if(m_box.Mode == T2_to_T3_ThreePointControlNode.ModeType.normal)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_T2, terminal_name, m_resources_T2);
				}			
				if(m_box.Mode == T2_to_T3_ThreePointControlNode.ModeType.synchronized)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_T3, terminal_name, m_resources_T3);
				}
			}
			catch { }
			
			return "";
		}

		public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
		{
			return null;
		}
	}
}
