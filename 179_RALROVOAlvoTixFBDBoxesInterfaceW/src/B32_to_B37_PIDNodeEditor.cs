/*
 * Serves six variants of one function box to the diagram editor, picking the variant from the
 * node's Regulator and Acting properties. The constructor loads six help resource sets and six
 * image/icon pairs once. DrawBox, GetSmallImage and GetTerminalDescription each cast the box to
 * B32_to_B37_PIDNode and run the same six Regulator/Acting tests to choose which cached image,
 * icon or help set to use. Help sets follow the order B32 to B37 across the same six cases as the
 * images. A pair that matches none of the tests produces a blank drawing, a null icon or an empty
 * description.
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
	public class B32_to_B37_PIDNodeEditor : IFBDEditor
	{
		private EditorAccess m_EditorAccess;

		/// <summary>
		/// Six help tables and resource managers, one per Regulator/Acting case;
		/// GetTerminalDescription picks a table and its manager together by suffix.
		/// </summary>
		private Hashtable m_terminal_strings_B32;
		private ResourceManager m_resources_B32;

		private Hashtable m_terminal_strings_B33;
		private ResourceManager m_resources_B33;

		private Hashtable m_terminal_strings_B34;
		private ResourceManager m_resources_B34;

		private Hashtable m_terminal_strings_B35;
		private ResourceManager m_resources_B35;

		private Hashtable m_terminal_strings_B36;
		private ResourceManager m_resources_B36;

		private Hashtable m_terminal_strings_B37;
		private ResourceManager m_resources_B37;

		/// <summary>
		/// Six image/icon pairs, one per Regulator/Acting case, chosen by DrawBox and
		/// GetSmallImage.
		/// </summary>
		private Image m_image_Pdirect;
		private Image m_SMALL_image_Pdirect;

		private Image m_image_Preverse;
		private Image m_SMALL_image_Preverse;

		private Image m_image_PIdirect;
		private Image m_SMALL_image_PIdirect;

		private Image m_image_PIreverse;
		private Image m_SMALL_image_PIreverse;

		private Image m_image_PIDdirect;
		private Image m_SMALL_image_PIDdirect;

		private Image m_image_PIDreverse;
		private Image m_SMALL_image_PIDreverse;

		public B32_to_B37_PIDNodeEditor(EditorAccess m_EditorAccess)
		{
			// Memorizzo l'oggetto per l'accesso all'editor
			this.m_EditorAccess = m_EditorAccess;

			//<Generazione automatica del codice: 06-07-2005 7.38.13>
			//B32_to_B37_PIDNodeEditor
			m_terminal_strings_B32 = new Hashtable();
			m_terminal_strings_B33 = new Hashtable();
			m_terminal_strings_B34 = new Hashtable();
			m_terminal_strings_B35 = new Hashtable();
			m_terminal_strings_B36 = new Hashtable();
			m_terminal_strings_B37 = new Hashtable();
			// Each help set is created in its own try block, so one failure does not stop the
			// others from being attempted.
			try
			{
				m_resources_B32 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B32", Assembly.GetExecutingAssembly());
			}
			catch
			{
				m_resources_B32 = null;
			}
			try
			{
				m_resources_B33 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B33", Assembly.GetExecutingAssembly());
			}
			catch
			{
				m_resources_B32 = null;
			}
			try
			{
				m_resources_B34 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B34", Assembly.GetExecutingAssembly());
			}
			catch
			{
				m_resources_B33 = null;
			}
			try
			{
				m_resources_B35 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B35", Assembly.GetExecutingAssembly());
			}
			catch
			{
				m_resources_B33 = null;
			}
			try
			{
				m_resources_B36 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B36", Assembly.GetExecutingAssembly());
			}
			catch
			{
				m_resources_B34 = null;
			}
			try
			{
				m_resources_B37 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B37", Assembly.GetExecutingAssembly());
			}
			catch
			{
				m_resources_B34 = null;
			}

			// Images load in the same case order as the help sets, each full-size image before its
			// icon; a failed load stores null in that field only.
			try
			{
				m_image_Pdirect = ResourceAccess.GetImageResource("B32_to_B37_PIDNodePdirect.png");
			}
			catch
			{
				m_image_Pdirect = null;
			}

			try
			{
				m_SMALL_image_Pdirect = ResourceAccess.GetImageResource("SMALL_B32_to_B37_PIDNodePdirect.gif");
			}
			catch
			{
				m_SMALL_image_Pdirect = null;
			}

			try
			{
				m_image_Preverse = ResourceAccess.GetImageResource("B32_to_B37_PIDNodePreverse.png");
			}
			catch
			{
				m_image_Preverse = null;
			}

			try
			{
				m_SMALL_image_Preverse = ResourceAccess.GetImageResource("SMALL_B32_to_B37_PIDNodePreverse.gif");
			}
			catch
			{
				m_SMALL_image_Preverse = null;
			}

			try
			{
				m_image_PIdirect = ResourceAccess.GetImageResource("B32_to_B37_PIDNodePIdirect.png");
			}
			catch
			{
				m_image_PIdirect = null;
			}

			try
			{
				m_SMALL_image_PIdirect = ResourceAccess.GetImageResource("SMALL_B32_to_B37_PIDNodePIdirect.gif");
			}
			catch
			{
				m_SMALL_image_PIdirect = null;
			}

			try
			{
				m_image_PIreverse = ResourceAccess.GetImageResource("B32_to_B37_PIDNodePIreverse.png");
			}
			catch
			{
				m_image_PIreverse = null;
			}

			try
			{
				m_SMALL_image_PIreverse = ResourceAccess.GetImageResource("SMALL_B32_to_B37_PIDNodePIreverse.gif");
			}
			catch
			{
				m_SMALL_image_PIreverse = null;
			}

			try
			{
				m_image_PIDdirect = ResourceAccess.GetImageResource("B32_to_B37_PIDNodePIDdirect.png");
			}
			catch
			{
				m_image_PIDdirect = null;
			}

			try
			{
				m_SMALL_image_PIDdirect = ResourceAccess.GetImageResource("SMALL_B32_to_B37_PIDNodePIDdirect.gif");
			}
			catch
			{
				m_SMALL_image_PIDdirect = null;
			}

			try
			{
				m_image_PIDreverse = ResourceAccess.GetImageResource("B32_to_B37_PIDNodePIDreverse.png");
			}
			catch
			{
				m_image_PIDreverse = null;
			}

			try
			{
				m_SMALL_image_PIDreverse = ResourceAccess.GetImageResource("SMALL_B32_to_B37_PIDNodePIDreverse.gif");
			}
			catch
			{
				m_SMALL_image_PIDreverse = null;
			}
			//</Generazione automatica del codice: 06-07-2005 7.38.13>
		}

		#region IFBDEditor Members

		public void DrawBox(object bitmap, RALROVO.EvaluationEngine.FBD.FunctionNode box)
		{
			// The bitmap must be a Bitmap: the cast otherwise yields null and Graphics.FromImage
			// throws before the try.
			Graphics graph = Graphics.FromImage(bitmap as Bitmap);

			// node is null when box is not a B32_to_B37_PIDNode; the property reads below then
			// throw inside the try, so nothing is drawn.
			B32_to_B37_PIDNode node = box as B32_to_B37_PIDNode;

			//<Generazione automatica del codice: 06-07-2005 7.38.13>
			try
			{
				// The first test that matches wins. For example, Regulator PIwindUps with Acting
				// reverse fails the first three tests and draws m_image_PIreverse. If no test
				// matches, the bitmap is left untouched.
				if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDnoWindUps && node.Acting == B32_to_B37_PIDNode.ActingType.direct)
				{
					graph.DrawImage(m_image_Pdirect, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}	
				else if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDnoWindUps && node.Acting == B32_to_B37_PIDNode.ActingType.reverse)
				{
					graph.DrawImage(m_image_Preverse, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}	
				else if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.direct)
				{
					graph.DrawImage(m_image_PIdirect, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}	
				else if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.reverse)
				{
					graph.DrawImage(m_image_PIreverse, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}	
				else if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.direct)
				{
					graph.DrawImage(m_image_PIDdirect, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}	
				else if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.reverse)
				{
					graph.DrawImage(m_image_PIDreverse, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
				}	
			
			}
			catch
			{}
			//</Generazione automatica del codice: 06-07-2005 7.38.13>
			graph.Dispose();
		}

		public object GetSmallImage(RALROVO.EvaluationEngine.FBD.FunctionNode box)
		{
			// Unlike DrawBox, this method has no try block. If box is not a B32_to_B37_PIDNode,
			// node is null and the property access throws to the caller.
			B32_to_B37_PIDNode node = box as B32_to_B37_PIDNode;

			//<Generazione automatica del codice: 06-07-2005 7.38.13>
			if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDnoWindUps && node.Acting == B32_to_B37_PIDNode.ActingType.direct)
			{
				return m_SMALL_image_Pdirect;
			}	
			
			// The tests are independent ifs, but each checks a distinct Regulator/Acting pair, so
			// at most one can return.
			if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDnoWindUps && node.Acting == B32_to_B37_PIDNode.ActingType.reverse)
			{
				return m_SMALL_image_Preverse;
			}	
			
			if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.direct)
			{
				return m_SMALL_image_PIdirect;
			}	
			
			if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.reverse)
			{
				return m_SMALL_image_PIreverse;
			}	
			
			if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.direct)
			{
				return m_SMALL_image_PIDdirect;
			}	
			
			// If none of the six pairs matched, control falls through to the null return below.
			if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.reverse)
			{
				return m_SMALL_image_PIDreverse;
			}	
			//</Generazione automatica del codice: 06-07-2005 7.38.13>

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
				// A box of another type gives a null node, and the resulting exception is caught
				// below, yielding an empty description.
				B32_to_B37_PIDNode node = box as B32_to_B37_PIDNode;

				//<Generazione automatica del codice: 06-07-2005 7.38.13>
				if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDnoWindUps && node.Acting == B32_to_B37_PIDNode.ActingType.direct)
				{
					// Cases map to help sets in order: PIDnoWindUps/direct uses B32,
					// PIDnoWindUps/reverse B33, PIwindUps B34/B35, PIDwindUps B36/B37.
					return EditorHelper.GetTerminalDescription(m_terminal_strings_B32, terminal_name, m_resources_B32);
				}
				if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDnoWindUps && node.Acting == B32_to_B37_PIDNode.ActingType.reverse)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_B33, terminal_name, m_resources_B33);
				}
				if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.direct)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_B34, terminal_name, m_resources_B34);
				}
				if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.reverse)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_B35, terminal_name, m_resources_B35);
				}
				if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.direct)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_B36, terminal_name, m_resources_B36);
				}
				if (node.Regulator == B32_to_B37_PIDNode.RegulatorType.PIDwindUps && node.Acting == B32_to_B37_PIDNode.ActingType.reverse)
				{
					return EditorHelper.GetTerminalDescription(m_terminal_strings_B37, terminal_name, m_resources_B37);
				}

				//</Generazione automatica del codice: 06-07-2005 7.38.13>
			}
			catch
			{}

			// Returned when no case matched or the lookup threw.
			return "";
		}

		public IDisposable CustomDialog(RALROVO.EvaluationEngine.FBD.FunctionNode box, CustomEditorExtendedParams extended_params)
		{
			// No custom dialog is offered for any variant; null is always returned.
			return null;
		}

		#endregion
	}
}
