/*
 * Sorts library elements by module name first and, on a tie, by their name identifier text. The
 * static Compare does the work, so other comparers can call it directly while the singleton
 * Instance serves sorted collections.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class LibraryElementNameComparer : IComparer<LibraryElement>
    {
        public static IComparer<LibraryElement> Instance { get; } = new LibraryElementNameComparer();

        int IComparer<LibraryElement>.Compare(LibraryElement x, LibraryElement y) => Compare(x, y);

        public static int Compare(LibraryElement x, LibraryElement y)
        {
            string moduleX = x.GetModuleName();
            string moduleY = y.GetModuleName();

            // String.CompareTo is culture-sensitive, not ordinal; the element name is read only
            // when both modules compare equal.
            int result = moduleX.CompareTo(moduleY);
            if (result != 0)
                return result;

            string nameX = x.NameIdentifier.Value;
            string nameY = y.NameIdentifier.Value;

            return nameX.CompareTo(nameY);
        }
    }
}
