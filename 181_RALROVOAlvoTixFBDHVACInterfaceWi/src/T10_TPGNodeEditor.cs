using System;
using System.Collections;
using System.Resources;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD;
using System.Drawing;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{
	/// <summary>
	/// This class is a standard IFBDEditor implementation
	/// to provide the correct graphical model for the T10_TPGNode FBD block
	/// </summary>
	public class T10_TPGNodeEditor : IFBDEditor
	{
		/// <summary>
		/// Both images stay null when their resource cannot be loaded, and every caller must
		/// tolerate that.
		/// </summary>
		private Image m_image;		
		private Image m_SMALL_image;		
		private System.Resources.ResourceManager m_resources;
		private EditorAccess m_EditorAccess;			
		private Hashtable m_terminal_strings;
	
		/// <summary>
		/// Constructor class.
		/// </summary>		
		public T10_TPGNodeEditor(EditorAccess m_EditorAccess)
		{						
			this.m_EditorAccess = m_EditorAccess;		
			m_terminal_strings = new Hashtable();
					

			// Each resource is loaded in its own try block, so a missing picture does not prevent
			// the small icon or help texts from loading.
			try
			{
				m_image = RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.ResourceAccess.GetImageResource("T10_TPGNode.png");
			}
			catch
			{
				m_image = null;
			}				

			try
			{
				m_SMALL_image = RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_T10_TPGNode.gif");
			}
			catch
			{
				m_SMALL_image = null;
			}

			try
			{
				// The ResourceManager constructor does not open the resource file, so a missing
				// help resource shows up only later, inside GetTerminalDescription.
				m_resources = new ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T10", System.Reflection.Assembly.GetExecutingAssembly());
			}
			catch
			{
				m_resources = null;
			}
        }

		
		/// <summary>
		/// Override this method to implement own drawing, this method is called each time a block instance
		/// is redrawn. Eg: after a change of it's state.
		/// </summary>
		/// <param name="bitmap">The bitmap to draw the block into (actually System.Drawing.Graphics, but use generic object here to avoid the reference)</param>
		/// <param name="box">The block to draw (use to choose correct image after changing block state)</param>
		public void DrawBox(object bitmap, FunctionNode box)
		{			
// to make the block appear as a scaling box, we'll simply always overwrite the 
// whole background and draw the picture over it enlarged or compressed to the
// current size:
			Graphics g = System.Drawing.Graphics.FromImage(bitmap as Bitmap);
	
			// A null m_image or a bitmap that is not a Bitmap throws here, and the exception is
			// swallowed, leaving the block undrawn instead of breaking the redraw.
			try
			{

				g.DrawImage(m_image, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));	
			}
			catch (Exception)
			{
			}
			g.Dispose();
		}

		/// <summary>
		/// Return a small, 16*16 image for the indicated block.
		/// The value returned is either null or object of type <see cref="System.Drawing.Image"/>.
		/// </summary>
		/// <param name="box"></param>
		/// <returns></returns>
		public object GetSmallImage(FunctionNode box)
		{
			return m_SMALL_image;
		}

		/// <summary>
		/// Return the image to use for the indicated group (or subgroup).
		/// The value returned is either null or object of type <see cref="System.Drawing.Image"/>.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public object GetGroupImage(string name)
		{
			// Group icons are shared by all blocks and come from the EditorAccess that created
			// this editor.
			return m_EditorAccess.GetGroupImage(name);
		}


		/// <summary>
		/// The method returns the description of a certain terminal.
		/// </summary>
		public string GetTerminalDescription(FunctionNode box, string terminal_name)
		{		
			// Any failure in the help lookup, including a null resource manager, falls through to
			// an empty description.
			try
			{
				return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
			}
			catch 
			{			
			}

			return "";
		}

		/// <summary>
		/// Display a custom dialog for the block. This block has no custom dialog, so null is returned.
		/// </summary>
		public IDisposable CustomDialog (FunctionNode box, CustomEditorExtendedParams extended_params)
		{
			return null;
		}
	}	
}
