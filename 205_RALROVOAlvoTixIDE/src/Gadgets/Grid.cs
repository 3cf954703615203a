using System;
using System.Drawing;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The schema's snapping grid (the same idea as the WPF diagrams' Grid, on System.Drawing):
	/// points are aligned to the nearest grid node counted from the origin.
	/// </summary>
	public class Grid
	{
		public readonly PointF GridOrigin;
		public readonly float GridCellSize;

		public Grid(PointF origin, float cell_size)
		{
			GridOrigin = origin;
			GridCellSize = cell_size;
		}

		public PointF AlignPointWithGrid(PointF p)
		{
			float x = (float)Math.Round((p.X - GridOrigin.X) / GridCellSize) * GridCellSize;
			float y = (float)Math.Round((p.Y - GridOrigin.Y) / GridCellSize) * GridCellSize;
			return new PointF(GridOrigin.X + x, GridOrigin.Y + y);
		}
	}
}
