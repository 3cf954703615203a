using System.Drawing;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// NO_DIR_SPEC leaves the end direction open.
	/// </summary>
	public enum OrthoDirection { EAST=0, WEST, SOUTH, NORTH, NO_DIR_SPEC	}
}

namespace RALROVO.AlvoTix.IDE.Gadgets.LineRouting
{
	// Attention: routing algorithms do not move points in partially filled spaces,
	// they consider ALL spaces as filled, like in the base layout
	public interface ILineRoutingAlgorithm
	{
		/// <summary>
		/// Returns the corner points of the route, with both ends included.
		/// </summary>
		PointF[] ComputeRouteInCurrentLayout(OrthoDirection fromDir, OrthoDirection toDir, PointF from, PointF to);

		/// <summary>
		/// Routes from the edge of the given obstacles to point to.
		/// </summary>
		PointF[] ComputeRouteInCurrentLayout(OrthoDirection toDir, IObstacle[] from, PointF to);

		IOrthogonalLayout CurrentSchemaLayout
		{
			get;
			set;
		}
	}
}
