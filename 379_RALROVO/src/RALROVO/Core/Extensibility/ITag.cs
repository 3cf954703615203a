using RALROVO.Core.Collections.Tree;

namespace RALROVO.Core.Extensibility
{ 
    /// <summary>
    /// Tag interface.
    /// </summary>
    public interface ITag
    {
        /// <summary>
        /// Zmerguje tag s jiným tagem
        /// </summary>
        /// <param name="other">Tag ktery se merguje</param>
        /// <returns>Výsledek mergování</returns>
        bool Merge(ITag other);
    }
}
