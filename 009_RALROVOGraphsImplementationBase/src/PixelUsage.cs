using System.Windows.Forms;

namespace RALROVO.Graphs.Implementation.Base
{
	/// <summary>
	/// Marks what occupies a pixel during layout.
	/// </summary>
	public enum PixelUsage
	{
		None,
		DummyBounds,
		TextLegend,
		GridLine
	}
}
