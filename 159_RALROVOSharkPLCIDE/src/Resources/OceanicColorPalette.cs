/*
 * Exports the Oceanic palette, a fixed list of 28 ColorDescription entries that all carry the id
 * "Oceanic". Some entries repeat colors in ColorsMK_Oceanic: the first and fourth entries are its
 * gradient stop and start, and "BG Graphic Elements" is its GadgetBackground. Only three entries
 * have a name; every other entry passes null.
 */
using RALROVO.Controls.Wpf;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Resources
{
    public class OceanicColorPalette
    {
        /// <summary>
        /// The export metadata gives a NaN width, a height of 80 and vertical orientation. Colors
        /// are not unique in the list: pure red (255,0,0) appears three times and (255,5,249)
        /// twice.
        /// </summary>
        [Export, ExportMetadata("Width", double.NaN), ExportMetadata("Height", 80d), ExportMetadata("Orientation", Orientation.Vertical)]
        public static IEnumerable<ColorDescription> m_OceanicColorPalette = new ColorDescription[]
        {
            new(Color.FromRgb(40, 194, 208), null, OceanicId),
            new(Color.FromRgb(0, 145, 213), null, OceanicId),
            new(Color.FromRgb(0, 93, 215), null, OceanicId),
            new(Color.FromRgb(50, 42, 212), null, OceanicId),
            new(Color.FromRgb(255, 0, 0), null, OceanicId),
            new(Color.FromRgb(222, 53, 81), null, OceanicId),
            new(Color.FromRgb(133, 113, 167), null, OceanicId),
            new(Color.FromRgb(63, 169, 245), null, OceanicId),
            new(Color.FromRgb(255, 0, 0), null, OceanicId),
            new(Color.FromRgb(255, 85, 0), null, OceanicId),
            new(Color.FromRgb(255, 170, 0), null, OceanicId),
            new(Color.FromRgb(255, 255, 0), null, OceanicId),
            new(Color.FromRgb(255, 5, 249), null, OceanicId),
            new(Color.FromRgb(255, 3, 166), null, OceanicId),
            new(Color.FromRgb(255, 2, 83), null, OceanicId),
            new(Color.FromRgb(255, 0, 0), null, OceanicId),
            new(Color.FromRgb(10, 255, 0), null, OceanicId),
            new(Color.FromRgb(7, 255, 83), null, OceanicId),
            new(Color.FromRgb(3, 255, 167), null, OceanicId),
            new(Color.FromRgb(0, 255, 250), null, OceanicId),
            new(Color.FromRgb(0, 0, 255), null, OceanicId),
            new(Color.FromRgb(85, 2, 253), null, OceanicId),
            new(Color.FromRgb(170, 3, 251), null, OceanicId),
            new(Color.FromRgb(255, 5, 249), null, OceanicId),
            new(Color.FromRgb(7, 14, 18), "BG Color", OceanicId),
            new(Color.FromRgb(14, 30, 43), "BG Graphic Elements", OceanicId),
            new(Color.FromRgb(255, 7, 120), "Important Point Color", OceanicId),
            new(Color.FromRgb(81, 44, 212), null, OceanicId)
        };

        /// <summary>
        /// Because this is a computed property, the field initializer above can use it even though
        /// it is declared later.
        /// </summary>
        public static string OceanicId => "Oceanic";
        
        /// <summary>
        /// Returns the same array instance as the exported field, not a copy.
        /// </summary>
        public static IEnumerable<ColorDescription> Oceanic => m_OceanicColorPalette;
    }
}
