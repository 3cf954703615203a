using System.Windows.Forms;

namespace RALROVO.Graphs.Implementation.Base
{
	/// <summary>
	/// Marks what occupies a pixel during layout. GridLine has a bit of its own, so a pixel
	/// can hold a grid line and a label together.
	/// </summary>
	public enum PixelUsage
	{
		None,
		DummyBounds,
		TextLegend,
		GridLine = 4
	}
}
