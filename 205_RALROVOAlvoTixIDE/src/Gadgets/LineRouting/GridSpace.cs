namespace RALROVO.AlvoTix.IDE.Gadgets.LineRouting
{
	/// <summary>
	/// State of a grid cell for line routing: FREE and EMPTY can be passed (EMPTY: no box, no
	/// line), FILLED is covered by a box.
	/// </summary>
	public enum GridSpaceState { FREE, FILLED, EMPTY }

	/// <summary>
	/// The half plane on one side of an axis-parallel line: the line lies at axisPosition and
	/// direction points into the half plane.
	/// </summary>
	public struct HalfSpaceOrtho2D
	{
		public OrthoDirection direction;
		public float axisPosition;

		public HalfSpaceOrtho2D(OrthoDirection dir, float axPos)
		{
			direction = dir;
			axisPosition = axPos;
		}
	}
}
