using System;
using System.Drawing.Drawing2D;
using System.Drawing;

using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses
{
	/// <summary>
	/// Represents visual image of Decoration
	/// </summary>
	public class PLCDecorationPath : GoShape
	{
		private GraphicsPath path;
    protected Matrix m_matrix;

    public Matrix Matrix
    {
      get { if(m_matrix ==null) m_matrix = new Matrix(); return m_matrix; }
    }

		public override RectangleF Bounds
		{
			get
			{ 
				if(path!=null) 
					return path.GetBounds(); 
				return RectangleF.Empty; 
			}

			set 
			{
				if(path!=null)
				{
					RectangleF pbnds = path.GetBounds();
					// Scales the path into the new rectangle, e.g. a path spanning (0,0)-(10,5)
					// set to (20,20,30,10) scales by 3 and 2, then translates by (20,20). A path
					// with zero width or height keeps a scale of 1 on that axis.
					float f_dx = pbnds.Width != 0 ? value.Width / pbnds.Width : 1f;
					float f_dy = pbnds.Height != 0 ? value.Height / pbnds.Height : 1f;

					this.Matrix.Reset();
					this.Matrix.Scale(f_dx, f_dy);
					this.Matrix.Translate(value.X - pbnds.X *f_dx, value.Y - pbnds.Y * f_dy, MatrixOrder.Append);
					// The transform is applied to the path itself, so every later Bounds get
					// returns the new extent.
					path.Transform(this.Matrix);
				}
			}
		}

		public GraphicsPath Path
		{ 
			get 
			{
				return path; 
			} 
			set
			{ 
				if(value!=null)
				{
					path = value; 
					ResetPath(); 
					// Setting Bounds to its own value runs the setter once, which applies an
					// identity transform to the new path.
					Bounds = Bounds; 
				} 
			}
		}

		public PLCDecorationPath(GraphicsPath p)
		{
			if(p == null)
			{
				// A null path is refused at construction. The Path setter also ignores null, so
				// path stays set.
				throw new ApplicationException("null pointer in argument");
			}

			path = p;
		}

		public override GraphicsPath MakePath()
		{ 
			return path; 
		}

		public override void Paint(Graphics g, GoView view)
		{
			if (path != null) g.DrawPath(this.Pen, path);
		}
	}
}
