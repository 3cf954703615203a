using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// The entry, or the entry's view, and those above it in the text menu tree, nearest first (the
    /// editor's paste, copy and drag checks walk them as an item's ParentsAndSelf).
    /// </summary>
    public static class HmiTextTreeExtensions
    {
        public static IEnumerable<HmiTextMenuEntry> ParentsAndSelf(this HmiTextMenuEntry entry)
        {
            for (var current = entry; current != null; current = current.ParentEntry)
                yield return current;
        }

        public static IEnumerable<HmiTextMenuEntryView> ParentsAndSelf(this HmiTextMenuEntryView view)
        {
            for (var current = view; current != null; current = current.ParentEntryView)
                yield return current;
        }
    }
}
