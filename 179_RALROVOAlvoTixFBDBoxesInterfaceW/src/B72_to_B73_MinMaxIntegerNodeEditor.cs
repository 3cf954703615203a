/*
 * Serves the two modes of one function box to the diagram editor, choosing by the node's Mode
 * property. The constructor loads two help sets and two image/icon pairs, one for each mode.
 * DrawBox, GetSmallImage and GetTerminalDescription cast the box to B72_to_B73_MinMaxIntegerNode
 * and use min or max to pick the matching cached resource. A Mode that is neither value gives a
 * blank drawing, a null icon or an empty description.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using RALROVO.AlvoTix.FBDBoxes;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
	public class B72_to_B73_MinMaxIntegerNodeEditor : IFBDEditor
	{
		private EditorAccess m_EditorAccess;

		/// <summary>
		/// One help table and resource manager per mode: the B72 pair serves min and the B73 pair
		/// serves max.
		/// </summary>
		private Hashtable m_terminal_strings_B72;
		private ResourceManager m_resources_B72;

		private Hashtable m_terminal_strings_B73;
		private ResourceManager m_resources_B73;

		private Image m_image_min;
		private Image m_SMALL_image_min;

		private Image m_image_max;
		private Image m_SMALL_image_max;

		public B72_to_B73_MinMaxIntegerNodeEditor(EditorAccess m_EditorAccess)
		{
			// Memorizzo l'oggetto per l'accesso all'editor
			this.m_EditorAccess = m_EditorAccess;

			//<Generazione automatica del codice: 23-06-2005 12.18.30>
			//B72_to_B73_MinMaxIntegerNodeEditor
			m_terminal_strings_B72 = new Hashtable();
			m_terminal_strings_B73 = new Hashtable();
			// Each help set has its own try block; a failure leaves only that manager null.
			try
			{
				m_resources_B72 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B72", Assembly.GetExecutingAssembly());
			}
			catch
			{
				m_resources_B72 = null;
			}
			try
			{
				m_resources_B73 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B73", Assembly.GetExecutingAssembly());
			}
			catch
			{
				m_resources_B73 = null;
			}
			
			// The image and icon for each mode load separately, so a missing file nulls just that
			// one field.
			try
			{
				m_image_min = ResourceAccess.GetImageResource("B72_to_B73_MinMaxIntegerNodemin.png");
			}
			catch
			{
				m_image_min = null;
			}

			try
			{
				m_SMALL_image_min = ResourceAccess.GetImageResource("SMALL_B72_to_B73_MinMaxIntegerNodemin.gif");
			}
			catch
			{
				m_SMALL_image_min = null;
			}

			try
			{
				m_image_max = ResourceAccess.GetImageResource("B72_to_B73_MinMaxIntegerNodemax.png");
			}
			catch
			{
				m_image_max = null;
			}

			try
			{
				m_SMALL_image_max = ResourceAccess.GetImageResource("SMALL_B72_to_B73_MinMaxIntegerNodemax.gif");
			}
			catch
			{
				m_SMALL_image_max = null;
			}
			//</Generazione automatica del codice: 23-06-2005 12.18.30>
		}

		#region IFBDEditor Members

		public void DrawBox(object bitmap, RALROVO.EvaluationEngine.FBD.FunctionNode box)
		{
			// The bitmap must be a Bitmap; otherwise the cast gives null and Graphics.FromImage
			// throws outside the try.
			Graphics graph = Graphics.FromImage(bitmap as Bitmap);

			// node is null for a box of another type, and the Mode read below then throws inside
			// the try, leaving the box blank.
			B72_to_B73_MinMaxIntegerNode node = box as B72_to_B73_MinMaxIntegerNode;

			//<Generazione automatica del codice: 23-06-2005 12.18.30>
			try
			{
				// The two checks are separate ifs, but Mode cannot equal both values, so at most
				// one image is drawn.
				if (node.Mode == B72_to_B73_MinMaxIntegerNode.ModeType.min)
				{
					graph.DrawImage(m_image_min, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}	
			
				if (node.Mode == B72_to_B73_MinMaxIntegerNode.ModeType.max)
				{
					graph.DrawImage(m_image_max, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}	
			
			}
			catch
			{}
			//</Generazione automatica del codice: 23-06-2005 12.18.30>
			graph.Dispose();
		}

		public object GetSmallImage(RALROVO.EvaluationEngine.FBD.FunctionNode box)
		{
			// This method has no try block, so a box of another type makes the Mode read throw to
			// the caller.
			B72_to_B73_MinMaxIntegerNode node = box as B72_to_B73_MinMaxIntegerNode;

			//<Generazione automatica del codice: 23-06-2005 12.18.30>
			if (node.Mode == B72_to_B73_MinMaxIntegerNode.ModeType.min)
			{
				return m_SMALL_image_min;
			}	
			
			// A Mode that is neither min nor max falls through to the null return.
			if (node.Mode == B72_to_B73_MinMaxIntegerNode.ModeType.max)
			{
				return m_SMALL_image_max;
			}	
			//</Generazione automatica del codice: 23-06-2005 12.18.30>

			return null;
		}

		public object GetGroupImage(string name)
		{
			return m_EditorAccess.GetGroupImage(name);
		}

		public string GetTerminalDescription(RALROVO.EvaluationEngine.FBD.FunctionNode box, string terminal_name)
		{
			try
			{
				// A min box reads help from the B72 pair and a max box from the B73 pair; a null
				// node throws and is caught below.
				B72_to_B73_MinMaxIntegerNode node = box as B72_to_B73_MinMaxIntegerNode;

				//<Generazione automatica del codice: 23-06-2005 12.18.30>
				if (node.Mode == B72_to_B73_MinMaxIntegerNode.ModeType.min)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_B72, terminal_name, m_resources_B72);
				}
				if (node.Mode == B72_to_B73_MinMaxIntegerNode.ModeType.max)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_B73, terminal_name, m_resources_B73);
				}

				//</Generazione automatica del codice: 23-06-2005 12.18.30>
			}
			catch
			{}

			// Returned when Mode matched neither case or the lookup threw.
			return "";
		}

		public IDisposable CustomDialog(RALROVO.EvaluationEngine.FBD.FunctionNode box, CustomEditorExtendedParams extended_params)
		{
			// Neither mode has a custom dialog; null is always returned.
			return null;
		}

		#endregion
	}
}
