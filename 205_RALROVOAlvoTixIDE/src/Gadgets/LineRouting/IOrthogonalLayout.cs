/*
 * Tracks obstacle rectangles inside a boundary rectangle and answers spatial queries for
 * orthogonal line routing. It reports distances from a point to obstacles, whether a point lies in
 * filled space, the nearest free point, and the continuous free or filled spaces, which are kept
 * as separate horizontal and vertical grids.
 */
using System.Drawing;
using RALROVO.Diagrams.Wpf.Utilities;
using System.Collections;

namespace RALROVO.AlvoTix.IDE.Gadgets.LineRouting
{
	// Keeps track of the obstacles in the current layout
	public interface IOrthogonalLayout
	{
		RectangleF BoundaryRect
		{
			get;
			set;
		}
		/// <summary>
		/// Distance from p to the nearest obstacle when moving in one direction.
		/// </summary>
		float ComputeDistanceToObstacle(PointF p, OrthoDirection dir);
		float[] ComputeDistancesToObstacles(PointF p);
		bool IsInFilledSpace(PointF p, OrthoOrientation o);
		GridSpaceState GetSpaceType(PointF p, OrthoOrientation o);
		PointF ComputeNearestFreePoint(PointF p, float gridDelta);
		int NumberOfHorizontals { get; }
		int NumberOfVerticals { get; }
		/// <summary>
		/// Clears the obstacles tracked in the current layout.
		/// </summary>
		void ResetCurrentLayout();
		void AddToCurrentLayout(IObstacle[] ObjectsToAdd);
		void AddToCurrentLayout(RectangleF[] rectanglesToAdd);
		void AddToCurrentLayout(RectangleF[] rectanglesToAdd, OrthoOrientation o);
		Interval2D GetContinuousSpace(PointF p, OrthoOrientation o);
		Interval2D GetContinuousSpace(PointF p);
		Interval2D GetContinuousSpace(Index2D p, OrthoOrientation o);
		Interval2D GetContinuousSpace(Index2D p);
		/// <summary>
		/// Returns the grid cell index of a point, which the Index2D overloads of
		/// GetContinuousSpace and GetContinuousSpaceType take as input.
		/// </summary>
		Index2D GetContinuousSpaceIndex(PointF p, OrthoOrientation o);
		Index2D GetContinuousSpaceIndex(PointF p);
		GridSpaceState GetContinuousSpaceType(Index2D p, OrthoOrientation o);
		GridSpaceState GetContinuousSpaceType(Index2D p);
		/// <summary>
		/// Returns the whole grid of continuous spaces for one orientation as an untyped list.
		/// </summary>
		IList GetContinuousSpacesGrid(OrthoOrientation o);
	}
}
