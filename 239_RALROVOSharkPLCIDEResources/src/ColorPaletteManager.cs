/*
 * Singleton that collects every color palette exported through MEF into the global container. It
 * flattens them into one color list and answers lookups by palette id or by tag. The constructor
 * composes the import array first, and both the flattened palette and the metadata dictionary are
 * built lazily on first use. Neither cache is rebuilt afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Resources
{
    public class ColorPaletteManager
    {
        /// <summary>
        /// Composition is deferred until Current is first read; a default Lazy creates the instance
        /// only once across threads.
        /// </summary>
        private static readonly Lazy<ColorPaletteManager> m_Current = new Lazy<ColorPaletteManager>(() => new ColorPaletteManager());

        /// <summary>
        /// Each entry pairs a palette's color sequence with its export metadata, and the sequence
        /// is only produced when Value is read.
        /// </summary>
        [ImportMany]
        private Lazy<IEnumerable<ColorDescription>, IColorPaletteMetadata>[] m_ImportedColorPalettes;

        private IEnumerable<ColorDescription> m_ComposedPalette;

        private readonly DefaultColorPaletteMetadata m_DefaultColorPaletteMetadata = new DefaultColorPaletteMetadata();

        private Dictionary<string, IColorPaletteMetadata> m_ColorPaletteMetadataDictionary;

        public static ColorPaletteManager Current => m_Current.Value;

        public IEnumerable<ColorDescription> ComposedPalette
        {
            get
            {
                // Cached as an array so later reads do not rerun SelectMany across all imports.
                if (m_ComposedPalette == null)
                    m_ComposedPalette = m_ImportedColorPalettes.SelectMany(palette => palette.Value).ToArray();

                return m_ComposedPalette;
            }
        }

        /// <summary>
        /// Private constructor to disallow instantiating this class.
        /// </summary>
        private ColorPaletteManager()
        {
            // Fills m_ImportedColorPalettes, which every other member reads.
            AttributedModelServices.ComposeParts(GlobalContext.Container, this);
        }

        /// <summary>
        /// Gets the IColorPaletteMetadata object for the specified palette
        /// </summary>
        public IColorPaletteMetadata GetPaletteExportMetadata(string paletteId)
        {
            if (m_ColorPaletteMetadataDictionary == null)
            {
                m_ColorPaletteMetadataDictionary = new Dictionary<string, IColorPaletteMetadata>();
                foreach (var colorPalette in m_ImportedColorPalettes)
                {
                    // A palette's id comes from its first color, so null or empty palettes get no
                    // entry. Dictionary.Add throws if two palettes share that id.
                    var firstColor = colorPalette.Value?.FirstOrDefault();
                    if (firstColor != null)
                        m_ColorPaletteMetadataDictionary.Add(firstColor.PaletteId, colorPalette.Metadata);
                }
            }

            IColorPaletteMetadata colorPaletteMetadata = null;
            if (m_ColorPaletteMetadataDictionary.TryGetValue(paletteId, out colorPaletteMetadata))
                return colorPaletteMetadata;

            // Unknown ids get NaN width, height 20 and horizontal orientation.
            return m_DefaultColorPaletteMetadata;
        }

        public System.Windows.Media.Color GetTaggedColor(string tag)
        {
            // Colors are checked in import order, so the first tagged match wins and no match
            // yields Transparent.
            foreach (var colorDescription in ComposedPalette)
            {
                if (colorDescription.HasTag(tag))
                    return colorDescription.Color;
            }

            return System.Windows.Media.Colors.Transparent;
        }
    }
}
