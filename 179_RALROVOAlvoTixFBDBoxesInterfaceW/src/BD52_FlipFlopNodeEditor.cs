/*
 * Provides the editor with the images and terminal help for a single box kind. The constructor
 * reads each resource inside its own try and keeps null for any that fail. Later calls reuse those
 * cached objects, so resources are never loaded again per call. The editor host reaches group
 * images through EditorAccess.
 */
using System;
using System.Collections;
using System.Resources;
using System.Drawing;

using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.AlvoTix.FBDBoxes;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms {
    public class BD52_FlipFlopNodeEditor : IFBDEditor {
		EditorAccess m_EditorAccess;
        Hashtable m_terminal_strings = null;
		Image m_image = null;
		Image m_SMALL_image = null;
        ResourceManager m_resources = null;

		// Constructor needs the parameter (not empty)
		public BD52_FlipFlopNodeEditor(EditorAccess m_EditorAccess) {
			// The only use of this stored reference is GetGroupImage.
			this.m_EditorAccess = m_EditorAccess;
			
			//constructor instantiates variables

			m_terminal_strings = new Hashtable();
			//get bitmaps for the node
			try{
				m_image = ResourceAccess.GetImageResource("BD52_FlipFlopNode.png");
			}
			catch{
				m_image = null;
			}
            try
            {
                m_SMALL_image = ResourceAccess.GetImageResource("SMALL_BD52_FlipFlopNode.gif");
            }
            catch
            {
                m_SMALL_image = null;
            }
            try
            {
                // The help set is only resolved lazily, so building it here rarely fails. A
                // missing set appears during terminal lookups instead.
                m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD52", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                m_resources = null;
            }
		}

		public void DrawBox(object bitmap, FunctionNode box) {
			// The Graphics draws onto the caller's bitmap. Anything that is not a Bitmap becomes
			// null and throws before the try.
			Graphics gr = Graphics.FromImage(bitmap as Bitmap);
			try{
				// Fills the whole bitmap with the cached picture. For a 32x32 target the rectangle
				// is (0,0,32,32). Drawing errors, including a null picture, are ignored.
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
                // The cached table, terminal name and help set are handed to the shared helper.
                return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
            }
            catch
            {
            }
            // Returned whenever the lookup throws.
            return "";
		}
		public IDisposable CustomDialog (FunctionNode box, CustomEditorExtendedParams extended_params) {
			//return null to indicate no custom editor
			return null;
		}
	}
}
