/*
 * Supplies the picture, small icon and terminal help for a digital switch box, and gives the same
 * result for every box because no method reads the node's state. The constructor loads each image
 * and the help resources once, each in its own try block, so a failed load leaves just that field
 * null. DrawBox and GetSmallImage reuse those images, and GetTerminalDescription reads help from
 * the resource set named BD9.
 */
#define DEBUG

using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Reflection;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
	/// <summary>
	/// Summary description for BD11_DigitalSwitchNodeEditor.
	/// </summary>
	public class BD11_DigitalSwitchNodeEditor:IFBDEditor
	{
		#region Initialization - Constructor

		private EditorAccess m_EditorAccess;
		private System.Collections.Hashtable m_terminal_strings;
		private System.Drawing.Image m_image;
		private System.Drawing.Image m_SMALL_image;
		private System.Resources.ResourceManager m_resources;

		public BD11_DigitalSwitchNodeEditor(EditorAccess m_EditorAccess)
		{
			this.m_EditorAccess=m_EditorAccess;

			m_terminal_strings=new System.Collections.Hashtable();
			
			try
			{
				m_image = ResourceAccess.GetImageResource("BD11_DigitalSwitchNode.png");
			}
			catch
			{
				m_image = null;
			}

			try
			{
				m_SMALL_image = ResourceAccess.GetImageResource("SMALL_BD11_DigitalSwitchNode.gif");
			}
			catch
			{
				m_SMALL_image = null;
			}

			try
			{
				m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD9", System.Reflection.Assembly.GetExecutingAssembly());				
			}
			catch
			{
				m_resources = null;
			}

		}

		#endregion Initialization - Constructor

		#region Visual Representation

		/// <summary>
		/// Stretches the single preloaded image over the whole bitmap; a failure such as a null
		/// image is swallowed, and the Graphics is disposed either way.
		/// </summary>
		public void DrawBox(object bitmap, EvaluationEngine.FBD.FunctionNode box)
		{
			Graphics draw_board = Graphics.FromImage(bitmap as Bitmap);

			try
			{
				draw_board.DrawImage(this.m_image, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
			}
			catch
			{
			}
			draw_board.Dispose();
		}

		/// <summary>
		/// Returns the same small image whatever box is passed, or null if its load failed.
		/// </summary>
		public object GetSmallImage(EvaluationEngine.FBD.FunctionNode box)
		{
			return this.m_SMALL_image;
		}

		public object GetGroupImage(string name)
		{
			return m_EditorAccess.GetGroupImage(name);
		}

		/// <summary>
		/// Any exception from the lookup yields an empty string instead of reaching the caller.
		/// </summary>
		public string GetTerminalDescription(EvaluationEngine.FBD.FunctionNode box, string terminal_name)
		{
			try
			{
				return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
			}
			catch
			{
			}

			return "";
		}

		#endregion Visual Representation

		#region Custom Dialogs

		public IDisposable CustomDialog( EvaluationEngine.FBD.FunctionNode box, CustomEditorExtendedParams extended_params)
		{
			return null;
		}

		#endregion Custom Dialogs

		#region Maintenance Services


		#endregion Maintenance Services
	}
}
