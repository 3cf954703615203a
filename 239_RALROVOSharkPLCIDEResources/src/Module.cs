/*
 * Module entry point that exports the IDE color palette through MEF with layout metadata.
 * ColorPaletteManager picks up this export by import, so Initialize has no work to do.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Resources
{
    class Module : IModule
    {
        /// <summary>
        /// The metadata keys match the IColorPaletteMetadata property names, so importers can read
        /// them through that interface; height 100 and vertical orientation replace the defaults.
        /// </summary>
        [Export]
        [System.ComponentModel.Composition.ExportMetadata("Width", Double.NaN)]
        [System.ComponentModel.Composition.ExportMetadata("Height", 100d)]
        [System.ComponentModel.Composition.ExportMetadata("Orientation", Orientation.Vertical)]
        public static IEnumerable<ColorDescription> m_IdeColorPalette = ColorPalette.Zalnofen;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            ; // Nothing to do here (resources made available through MEF)
        }
    }
}
