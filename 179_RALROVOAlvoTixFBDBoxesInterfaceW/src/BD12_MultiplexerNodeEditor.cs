/*
 * Gives the editor this box type's large picture, small icon and help strings. All three are
 * loaded once in the constructor and kept, with null standing in for any that failed to load.
 * DrawBox paints the picture, the terminal lookup uses the help set, and the group-image request
 * is passed to EditorAccess.
 */
using System;
using System.Collections;
using System.Resources;
using System.Drawing;

using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.AlvoTix.FBDBoxes;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms {
    public class BD12_MultiplexerNodeEditor : IFBDEditor {
		EditorAccess m_EditorAccess;
        Hashtable m_terminal_strings = null;
		Image m_image = null;
		Image m_SMALL_image = null;
        ResourceManager m_resources = null;

		// Constructor needs the parameter (not empty)
		public BD12_MultiplexerNodeEditor(EditorAccess m_EditorAccess) {
			// Kept only so that group-image requests can be passed on.
			this.m_EditorAccess = m_EditorAccess;
			
			//constructor instantiates variables

			m_terminal_strings = new Hashtable();
			//get bitmaps for the node
			try{
				m_image = ResourceAccess.GetImageResource("BD12_MultiplexerNode.png");
			}
			catch{
				m_image = null;
			}
            try
            {
				m_SMALL_image = ResourceAccess.GetImageResource("SMALL_BD12_MultiplexerNode.gif");
            }
            catch
            {
                m_SMALL_image = null;
            }
            try
            {
                m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD10", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                m_resources = null;
            }
		}

		public void DrawBox(object bitmap, FunctionNode box) {
			Graphics gr = Graphics.FromImage(bitmap as Bitmap);
			try{
				// Scales the picture to the target's full width and height, so a 100x40 bitmap is
				// filled from (0,0) to (100,40). If m_image is null the exception is caught, and
				// nothing is drawn.
				gr.DrawImage(m_image, new RectangleF(0,0,(bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
			}
			catch{}
			// Releases the Graphics object after drawing, whether or not drawing succeeded.
			gr.Dispose();
		}

		public object GetSmallImage(FunctionNode box) {
			// Returns null if the icon failed to load in the constructor.
			return m_SMALL_image;
		}

		public object GetGroupImage(string name) {
			return m_EditorAccess.GetGroupImage(name);
		}


		public string GetTerminalDescription (FunctionNode box, string terminal_name) {
            try
            {
                return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
            }
            catch
            {
            }
            // Reached only when the helper throws, so callers never get an exception from here.
            return "";
		}
		public IDisposable CustomDialog (FunctionNode box, CustomEditorExtendedParams extended_params) {
			//return null to indicate no custom editor
			return null;
		}
	}
}
