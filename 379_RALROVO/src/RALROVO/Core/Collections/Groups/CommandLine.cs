using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Extensibility;
using System;
using RALROVO.Core.Collections.Tree;

namespace RALROVO.Core.Collections.Groups
{
    /// <summary>
    /// equals pro generic
    /// </summary>
    /// <typeparam name="T">Typ prvku skupiny</typeparam>
    public interface ITaggableGroupSimpleElementMergeManager<T>
    {
        /// <summary>
        /// Decides whether two elements count as the same element when groups are merged.
        /// </summary>
        bool EqualsForMerge(T x, T y);
        /// <summary>
        /// Builds a new element from an element of the other group, so the merged result does not
        /// share that instance.
        /// </summary>
        T CreateItemFromOtherItem(T other);
    }

    /// <summary>
    /// Specifiuje možné uspořádání prvků ve skupině.
    /// </summary>
    public enum EnumeratorKind
    {
        /// <summary>
        /// Prefixové uspořádání ... dítě je vrácen za svým otcem.
        /// </summary>
        Pre,
        /// <summary>
        /// Postfixové uspořádání ... dítě je vráceno před svým otcem.
        /// </summary>
        Post
    }

    /// <summary>
    /// Ořezávací mechanismus
    /// </summary>
    public enum PruneBehavior
    {
        /// <summary>
        /// Bez ořezu
        /// </summary>
        None,
        /// <summary>
        /// Prune větve bez jednoduchých prvků
        /// </summary>
        PruneBranchesWithoutSimpleElems,
        /// <summary>
        /// Prune prázdné větve pouze když je to povoleno tagy
        /// </summary>
        PruneEmptyBranchesOnlyWhenAllowedByTag
    }

    /// <summary>
    /// Delegat pro vytváření nového prvku ve skupině
    /// </summary>
    /// <typeparam name="T">Typ položky skupiny</typeparam>
    /// <typeparam name="K">Contains data </typeparam>
    /// <param name="item">Aktuálně iterovaný prvek</param>
    /// <param name="pathSegment">Cesta</param>
    /// <param name="depth">Hloubka uspořádání</param>
    /// <param name="order">Pořadí</param>
    /// <returns>Tuple kde první element je K a druhý je bool použito pro přeskakování</returns>
    public delegate Tuple<K, bool> CreateNewItemToOrderedListDelegate<T, K>(T item, string pathSegment, int depth, int order);
}
