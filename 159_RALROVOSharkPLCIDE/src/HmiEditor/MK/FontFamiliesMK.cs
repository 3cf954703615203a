/*
 * Loads three Gotham font families that are packaged as resources inside another assembly.
 */
using System;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK
{
    public static class FontFamiliesMK
    {
        /// <summary>
        /// The base URI is the Fonts folder in the named assembly, and "./#Gotham" selects the
        /// family by name from the font files in that folder.
        /// </summary>
        public static readonly FontFamily Gotham = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Fonts/"), "./#Gotham");
        public static readonly FontFamily GothamBook = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Fonts/"), "./#Gotham Book");
        public static readonly FontFamily GothamBold = new FontFamily(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Fonts/"), "./#Gotham Bold");
    }
}
