using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Media;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Resources
{
	/// <summary>
	/// Contains the palette of preferred colors for the Caldelio family of colors.
	/// </summary>
	public class ColorPaletteCaldelio
	{
		/// <summary>
		/// Gets the identifier used to separate Caldelio colors from other color families.
		/// </summary>
		public static string CaldelioId
		{
			// Every Caldelio entry is tagged with this value as its third constructor argument,
			// which marks it as an Caldelio colour. Changing the string changes the family that all
			// sixteen entries report.
			get { return "Caldelio"; }
		}

		/// <summary>
		/// Returns the Caldelio colors.
		/// </summary>
		public static IEnumerable<ColorDescription> Caldelio
		{
			// This returns the same sequence that is exported through MEF, so callers of this
			// property and importers of the export see identical entries in identical order: reds,
			// oranges and yellows, greens, blues, then greys from dark to white.
			get { return m_CaldelioColorPalette; }
		}

		/// <summary>
		/// A collection of 16 RGB colors separated into 5 sets grouped by similar hues.
		/// </summary>
		[Export]
		[ExportMetadata("Width", 200d)]
		[ExportMetadata("Height", double.NaN)]
		[ExportMetadata("Orientation", Orientation.Horizontal)]
		public static IEnumerable<ColorDescription> m_CaldelioColorPalette = new ColorDescription[]
		{
			/* HUE 1*/
			new ColorDescription(Color.FromRgb(215, 25, 32), null, CaldelioId),
			new ColorDescription(Color.FromRgb(221, 73, 38), null, CaldelioId),
			new ColorDescription(Color.FromRgb(255, 115, 87), null, CaldelioId),
			/* HUE 2*/
			new ColorDescription(Color.FromRgb(247, 147, 30), null, CaldelioId),
			new ColorDescription(Color.FromRgb(255, 198, 0), null, CaldelioId),
			new ColorDescription(Color.FromRgb(252, 238, 33), null, CaldelioId),
			/* HUE 3*/
			new ColorDescription(Color.FromRgb(58, 201, 50), null, CaldelioId),
			new ColorDescription(Color.FromRgb(96, 150, 108), null, CaldelioId),
			/* HUE 4*/
			new ColorDescription(Color.FromRgb(0, 192, 240), null, CaldelioId),
			new ColorDescription(Color.FromRgb(0, 113, 188), null, CaldelioId),
			/* GREYS */
			new ColorDescription(Color.FromRgb(43, 43, 43), null, CaldelioId),
			new ColorDescription(Color.FromRgb(74, 79, 83), null, CaldelioId),
			new ColorDescription(Color.FromRgb(96, 106, 109), null, CaldelioId),
			new ColorDescription(Color.FromRgb(110, 110, 110), null, CaldelioId),
			new ColorDescription(Color.FromRgb(147, 156, 159), null, CaldelioId),
			new ColorDescription(Color.FromRgb(255, 255, 255), null, CaldelioId),
		};
	}
}
