using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Control;

namespace RALROVO.Core.Archives
{
    /// <summary>
    /// Struktura pro definici jaké soubory se mají zazipovat a v jakém adresář zipu je uložit.
    /// </summary>
    public struct ZipDefinitionItem
    {
        /// <summary>
        /// Plná cesta a name vstupního souboru.
        /// </summary>
        public String FullPathFileName;
        /// <summary>
        /// Cesta souboru v zipu. Použije se relativní cesta.
        /// </summary>
        public String PathInZip;
    }
}
