/*
 * Describes a routing obstacle as a set of rectangles with orientations, plus overall bounds.
 */
using System.Drawing;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public enum OrthoOrientation {HORIZONTAL=0, VERTICAL=1, HORIZONTAL_VERTICAL=2}
	
	public interface IObstacle
	{
		OrthoOrientation[] GetObstacleShapeOrientation();
		RectangleF[] GetObstacleShape();
		RectangleF Bounds { get; }
	}
}
