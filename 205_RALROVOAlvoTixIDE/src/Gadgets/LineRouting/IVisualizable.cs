using System;
using System.Drawing;

namespace RALROVO.AlvoTix.IDE.Gadgets.LineRouting
{
	// Objects (when implementing this interface) make it possible to provide debug info for the Routing Algorithms
	public interface IVisualizable
	{
		/// <summary>
		/// Area the debug drawing covers, for redraw.
		/// </summary>
		RectangleF Bounds { get; }

		void Paint(Graphics g);

		/// <summary>
		/// Raised when the drawing should be redone.
		/// </summary>
		event EventHandler Changed;

		/// <summary>
		/// When true, Paint also shows the state of each grid space.
		/// </summary>
		bool DrawStates
		{
			get;
			set;
		}
	}
}
