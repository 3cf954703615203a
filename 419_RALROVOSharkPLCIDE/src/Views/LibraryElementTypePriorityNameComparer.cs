/*
 * Sorts library elements by a fixed type-kind priority, putting higher priorities first, and falls
 * back to the module-then-name order of LibraryElementNameComparer when priorities match.
 * GetPriority maps each element to a rank from 11 down to 0.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class LibraryElementTypePriorityNameComparer : IComparer<LibraryElement>
    {
        public static IComparer<LibraryElement> Instance { get; } = new LibraryElementTypePriorityNameComparer();

        int IComparer<LibraryElement>.Compare(LibraryElement x, LibraryElement y) => Compare(x, y);

        public static int GetPriority(LibraryElement element)
        {
            // Patterns are tested top to bottom, so an element matching several cases gets the
            // first match's rank; any other Type gets 1 and non-Type elements get 0.
            switch (element)
            {
                case ElementaryType et: return 11;
                case EnumeratedType et: return 10;
                case StringType st: return 9;
                case StructureType st: return 8;
                case ArrayType at: return 7;
                case SubrangeType st: return 6;
                case ReferenceType st: return 5;
                case PointerType st: return 4;
                case DerivedType st: return 3;
                case GenericType st: return 2;
                case Type t: return 1;
                default: return 0;
            }

        }

        public static int Compare(LibraryElement x, LibraryElement y)
        {
            int px = GetPriority(x);
            int py = GetPriority(y);

            // Higher rank sorts earlier: ElementaryType (11) against StructureType (8) has px >
            // py, so the result is -1 and the elementary type comes first.
            if (px == py)
                return LibraryElementNameComparer.Compare(x, y);
            else if (px < py)
                return +1;
            else
                return -1;
        }
    }
}
