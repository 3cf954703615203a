/*
 * Exports a two-color palette of the ColorsMK blue and red, each entry tagged with the id
 * "Embedded Standard".
 */
using RALROVO.Controls.Wpf;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Resources
{
    public class EmbeddedStandardColorPalette
    {
        /// <summary>
        /// The export metadata gives a NaN width, a height of 20 and horizontal orientation.
        /// </summary>
        [Export, ExportMetadata("Width", double.NaN), ExportMetadata("Height", 20d), ExportMetadata("Orientation", Orientation.Horizontal)]
        public static IEnumerable<ColorDescription> m_EmbeddedStandardColorPalette = new ColorDescription[]
        {
            new(HmiEditor.MK.ColorsMK.Blue, "Stadard Blue", EmbeddedStandardId),
            new(HmiEditor.MK.ColorsMK.Red, "Stadard Red", EmbeddedStandardId)
        };

        /// <summary>
        /// Because this is a computed property, the field initializer above can use it.
        /// </summary>
        public static string EmbeddedStandardId => "Embedded Standard";

        /// <summary>
        /// Despite its name, this returns this class's own two-entry list.
        /// </summary>
        public static IEnumerable<ColorDescription> Oceanic => m_EmbeddedStandardColorPalette;
    }
}
