/*
 * Serves one function box type to the diagram editor: the constructor loads an image, an icon and
 * a help resource set once, and the methods reuse them on every call. Drawing stretches the image
 * to the target bitmap, the icon and group image are returned directly, and terminal descriptions
 * go through EditorHelper. Each load that fails leaves a null field, which the methods absorb
 * instead of passing on an exception.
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
	public class B61_TruncationNodeEditor : IFBDEditor
	{
		private EditorAccess m_EditorAccess;

		private Hashtable m_terminal_strings;
		private Image m_image;
		private Image m_SMALL_image;
		private ResourceManager m_resources;

		public B61_TruncationNodeEditor(EditorAccess m_EditorAccess)
		{
			// Memorizzo l'oggetto per l'accesso all'editor
			this.m_EditorAccess = m_EditorAccess;

			//<Generazione automatica del codice: 23-06-2005 12.18.30>
			//B61_TruncationNodeEditor
			m_terminal_strings = new Hashtable();
			try
			{
				m_image = ResourceAccess.GetImageResource("B61_TruncationNode.png");
			}
			catch
			{
				m_image = null;
			}

			try
			{
				m_SMALL_image = ResourceAccess.GetImageResource("SMALL_B61_TruncationNode.gif");
			}
			catch
			{
				m_SMALL_image = null;
			}

			try
			{
				// The help set is created in its own try block; on failure m_resources stays null
				// and that null is what GetTerminalDescription hands to EditorHelper.
				m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B56", Assembly.GetExecutingAssembly());
			}
			catch
			{
				m_resources = null;
			}
			//</Generazione automatica del codice: 23-06-2005 12.18.30>
		}

		#region IFBDEditor Members

		public void DrawBox(object bitmap, RALROVO.EvaluationEngine.FBD.FunctionNode box)
		{
			// The cast yields null when bitmap is not a Bitmap, and Graphics.FromImage then throws
			// before the try is reached.
			Graphics graph = Graphics.FromImage(bitmap as Bitmap);

			//<Generazione automatica del codice: 23-06-2005 12.18.30>
			try
			{
				// A null m_image makes DrawImage throw; the empty catch leaves the box blank.
				graph.DrawImage(m_image, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
			}
			catch
			{}
			// Runs whether or not drawing failed, because the catch above absorbs the failure.
			graph.Dispose();
			//</Generazione automatica del codice: 23-06-2005 12.18.30>
		}

		public object GetSmallImage(RALROVO.EvaluationEngine.FBD.FunctionNode box)
		{
			//<Generazione automatica del codice: 23-06-2005 12.18.30>
			return m_SMALL_image;
			//</Generazione automatica del codice: 23-06-2005 12.18.30>
		}

		public object GetGroupImage(string name)
		{
			return m_EditorAccess.GetGroupImage(name);
		}

		public string GetTerminalDescription(RALROVO.EvaluationEngine.FBD.FunctionNode box, string terminal_name)
		{
			try
			{
				//<Generazione automatica del codice: 23-06-2005 12.18.30>
				return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
				//</Generazione automatica del codice: 23-06-2005 12.18.30>
			}
			catch
			{}

			// Returned only after EditorHelper throws, giving an empty description.
			return "";
		}

		public IDisposable CustomDialog(RALROVO.EvaluationEngine.FBD.FunctionNode box, CustomEditorExtendedParams extended_params)
		{
			return null;
		}

		#endregion
	}
}
