using System;
using RALROVO.Core.Multithreading;

namespace RALROVO.Core.TextProcessing
{
    /// <summary>
    /// Object pro transformaci jména souboru.
    /// </summary>
    public interface IFilter
    {
        /// <summary>
        /// Provede transformaci
        /// </summary>
        /// <param name="renameItem">Item pro transformaci</param>
        void Apply(RenameItem renameItem);
    }

    /// <summary>
    /// Rozbalovač filtru ze jména
    /// </summary>
    public interface IFilterFactory
    {
        /// <summary>
        /// Parsuje filter ze jména filtru
        /// </summary>
        /// <param name="filter">Transformace vystup pokud je true</param>
        /// <param name="mask">Text s filtrem, vystup pokud je true</param>
        /// <returns>True pokud je schopen</returns>
        bool TryParseMask(out IFilter filter, ref string mask);
    }

    /// <summary>
    /// Enginu ktery translatuje z templatu error překlad
    /// </summary>
    public interface ITemplateMarkerReplaceEngine
    {
        /// <summary>
        /// Inicializace enginu
        /// </summary>
        void Init();
        /// <summary>
        /// Metoda pro plnění textu dle marker item
        /// </summary>
        /// <param name="marker">Template item</param>
        /// <returns>Vrati zpet marker item</returns>
        string GetText(TemplateMarker marker);
    }
}
