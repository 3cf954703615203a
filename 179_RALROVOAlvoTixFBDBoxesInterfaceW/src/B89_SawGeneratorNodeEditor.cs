/*
 * Supplies the block-diagram editor with one box type's look and help text. The constructor loads
 * a full picture, a small icon and a help resource set once, and caches them; any of them becomes
 * null if loading throws. The other methods hand back those cached objects, draw the picture, or
 * pass requests on to the stored EditorAccess.
 */
using System;
using System.Collections;
using System.Resources;
using System.Drawing;

using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.AlvoTix.FBDBoxes;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms {
    public class B89_SawGeneratorNodeEditor : IFBDEditor {
		EditorAccess m_EditorAccess;
        Hashtable m_terminal_strings = null;
		Image m_image = null;
		Image m_SMALL_image = null;
        ResourceManager m_resources = null;

		// Constructor needs the parameter (not empty)
		public B89_SawGeneratorNodeEditor(EditorAccess m_EditorAccess) {
			this.m_EditorAccess = m_EditorAccess;
			
			//constructor instantiates variables

			m_terminal_strings = new Hashtable();
			//get bitmaps for the node
			try{
				// Each load has its own try so that one missing resource does not stop the others
				// from loading.
				m_image = ResourceAccess.GetImageResource("B89_SawGeneratorNode.png");
			}
			catch{
				m_image = null;
			}
            try
            {
                m_SMALL_image = ResourceAccess.GetImageResource("SMALL_B89_SawGeneratorNode.gif");
            }
            catch
            {
                m_SMALL_image = null;
            }
            try
            {
                // Building a ResourceManager does not read any resources yet, so a missing set
                // only shows up when a string is looked up.
                m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B4", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                m_resources = null;
            }
		}

		public void DrawBox(object bitmap, FunctionNode box) {
			// The bitmap argument must really be a Bitmap, because this call is outside the try.
			Graphics gr = Graphics.FromImage(bitmap as Bitmap);
			try{
				// Stretches the picture over the whole target. For a 64x48 bitmap the rectangle is
				// (0,0,64,48). A null picture throws here and is swallowed, which leaves the
				// bitmap blank.
				gr.DrawImage(m_image, new RectangleF(0,0,(bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
			}
			catch{}
			gr.Dispose();
		}

		public object GetSmallImage(FunctionNode box) {
			return m_SMALL_image;
		}

		public object GetGroupImage(string name) {
			return m_EditorAccess.GetGroupImage(name);
		}


		public string GetTerminalDescription (FunctionNode box, string terminal_name) {
            try
            {
                // Any failure in the lookup falls through to an empty description.
                return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
            }
            catch
            {
            }
            return "";
		}
		public IDisposable CustomDialog (FunctionNode box, CustomEditorExtendedParams extended_params) {
			//return null to indicate no custom editor
			return null;
		}
	}
}
