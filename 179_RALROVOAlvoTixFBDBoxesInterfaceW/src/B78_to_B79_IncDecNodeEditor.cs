/*
 * Supplies the pictures and terminal help text for a function box whose look depends on its
 * Operation value, INC or DEC. The constructor loads two help resource sets and four images once,
 * and any failed load leaves that field null. DrawBox, GetSmallImage and GetTerminalDescription
 * each read the box's current Operation and pick the INC or the DEC member of the matching pair.
 * An Operation other than INC or DEC gets no drawing, a null small image and an empty description.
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
	/// Summary description for B78_to_B79_IncDecNodeEditor.
	/// </summary>
	public class B78_to_B79_IncDecNodeEditor:IFBDEditor
	{
		#region Initialization - Constructor

		private EditorAccess m_EditorAccess;
		/// <summary>
		/// Terminal string tables are kept per operation: the B78 pair serves INC boxes and the B79
		/// pair serves DEC boxes, and each hashtable is always passed to EditorHelper together with
		/// its matching resource manager.
		/// </summary>
		private System.Collections.Hashtable m_terminal_strings_B78;
		private System.Collections.Hashtable m_terminal_strings_B79;
		private System.Resources.ResourceManager m_resources_B78;
		private System.Resources.ResourceManager m_resources_B79;

		private System.Drawing.Image m_image_inc;
		private System.Drawing.Image m_SMALL_image_inc;

		private System.Drawing.Image m_image_dec;
		private System.Drawing.Image m_SMALL_image_dec;

		public B78_to_B79_IncDecNodeEditor(EditorAccess m_EditorAccess)
		{
			this.m_EditorAccess=m_EditorAccess;

			m_terminal_strings_B78=new System.Collections.Hashtable();
			m_terminal_strings_B79=new System.Collections.Hashtable();
			
			// Each resource is loaded in its own try block, so one failing load leaves only that
			// field null and does not stop the others.
			try
			{
				m_resources_B78 = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B78", System.Reflection.Assembly.GetExecutingAssembly());				
			}
			catch
			{
				m_resources_B78 = null;
			}

			try
			{
				m_resources_B79 = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B79", System.Reflection.Assembly.GetExecutingAssembly());				
			}
			catch
			{
				m_resources_B79 = null;
			}

			try
			{
				m_image_inc = ResourceAccess.GetImageResource("B78_to_B79_IncDecNodeinc.png");
			}
			catch
			{
				m_image_inc = null;
			}

			try
			{
				m_SMALL_image_inc = ResourceAccess.GetImageResource("SMALL_B78_to_B79_IncDecNodeinc.gif");
			}
			catch
			{
				m_SMALL_image_inc = null;
			}


			try
			{
				m_image_dec = ResourceAccess.GetImageResource("B78_to_B79_IncDecNodedec.png");
			}
			catch
			{
				m_image_dec = null;
			}

			try
			{
				m_SMALL_image_dec = ResourceAccess.GetImageResource("SMALL_B78_to_B79_IncDecNodedec.gif");
			}
			catch
			{
				m_SMALL_image_dec = null;
			}

		}

		#endregion Initialization - Constructor

		#region Visual Representation

		/// <summary>
		/// Stretches the full-size INC or DEC image over the whole target bitmap; the Graphics is
		/// created before the try and disposed after it, so it is released even when drawing
		/// throws.
		/// </summary>
		public void DrawBox(object bitmap, EvaluationEngine.FBD.FunctionNode box)
		{
			Graphics draw_board = Graphics.FromImage(bitmap as Bitmap);
			B78_to_B79_IncDecNode incdec=box as B78_to_B79_IncDecNode;
			// Any exception, such as a null image left by a failed load or a box that is not a
			// B78_to_B79_IncDecNode, is swallowed and nothing is drawn.
			try
			{
				if (incdec.Operation==B78_to_B79_IncDecNode.OperationType.INC)
				{
					draw_board.DrawImage(this.m_image_inc, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}

				if (incdec.Operation==B78_to_B79_IncDecNode.OperationType.DEC)
				{
					draw_board.DrawImage(this.m_image_dec, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}
			}
			catch
			{
			}
			draw_board.Dispose();
		}

		/// <summary>
		/// Returns the preloaded small picture for the box's operation, which is null if its load
		/// failed; any other operation yields null.
		/// </summary>
		public object GetSmallImage(EvaluationEngine.FBD.FunctionNode box)
		{
			B78_to_B79_IncDecNode incdec=box as B78_to_B79_IncDecNode;
			if (incdec.Operation==B78_to_B79_IncDecNode.OperationType.INC)
			{
				return this.m_SMALL_image_inc;
			}
			if (incdec.Operation==B78_to_B79_IncDecNode.OperationType.DEC)
			{
				return this.m_SMALL_image_dec;
			}

			return null;
		}

		public object GetGroupImage(string name)
		{
			return m_EditorAccess.GetGroupImage(name);
		}

		/// <summary>
		/// Uses the B78 table and resources for INC and the B79 ones for DEC; an unmatched
		/// operation or any thrown exception falls through to an empty string.
		/// </summary>
		public string GetTerminalDescription(EvaluationEngine.FBD.FunctionNode box, string terminal_name)
		{
			try
			{
				B78_to_B79_IncDecNode incdec=box as B78_to_B79_IncDecNode;
				if (incdec.Operation==B78_to_B79_IncDecNode.OperationType.INC)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_B78, terminal_name, m_resources_B78);
				}

				if (incdec.Operation==B78_to_B79_IncDecNode.OperationType.DEC)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_B79, terminal_name, m_resources_B79);
				}
			}
			catch
			{
			}

			return "";
		}

		#endregion Visual Representation

		#region Custom Dialogs

		/// <summary>
		/// Always returns null, so this box offers no custom dialog.
		/// </summary>
		public IDisposable CustomDialog( EvaluationEngine.FBD.FunctionNode box, CustomEditorExtendedParams extended_params){
			return null;
		}

		#endregion Custom Dialogs

		#region Maintenance Services


		#endregion Maintenance Services
	}
}
