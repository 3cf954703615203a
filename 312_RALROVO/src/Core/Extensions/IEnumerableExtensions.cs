/*
 * Lists every node of a tree lazily: the given level first, then each element's subtree flattened
 * the same way.
 */
namespace RALROVO.Core.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

	public static class IEnumerableExtensions
	{
		public static IEnumerable<T> FlattenTree<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> f)
			=> e.Concat(e.SelectMany(c => f(c).FlattenTree(f)));
	}
}
