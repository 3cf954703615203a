/*
 * Flattens an element's children into a lazy sequence of declarations, descending recursively into
 * each Namespace child and yielding every other child in child order.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    public static class LibraryHelpers
    {
        public static IEnumerable<LibraryElement> GetDeclarations(this LibraryElement elem)
        {
            foreach (LibraryElement e in elem.Children)
            {
                // Namespace children themselves are never yielded, only their contents.
                if(e is Namespace)
                {
                    foreach(LibraryElement elem2 in GetDeclarations(e))
                    {
                        yield return elem2;
                    }
                }
                else
                {
                    yield return e;
                }
            }
        }
    }
}
