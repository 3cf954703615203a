/*
 * Extension helpers that walk Parent links. Parents yields the nearest parent first and continues
 * up to the root. ParentsAndSelf puts the item itself in front of those. GetPath returns names
 * from the root down. A null item yields an empty sequence from all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    public static class DialogItemWrapperExtensions
    {
        public static IEnumerable<IDialogItemWrapper> Parents(this IDialogItemWrapper child)
        {
            if (child == null)
                yield break;

            var current = child.Parent;
            while (current != null)
            {
                yield return current;
                current = current.Parent;
            }
        }

        public static IEnumerable<IDialogItemWrapper> ParentsAndSelf(this IDialogItemWrapper child)
        {
            if (child == null)
                yield break;

            yield return child;
            foreach (var parent in child.Parents())
                yield return parent;
        }

        public static IEnumerable<string> GetPath(this IDialogItemWrapper child, bool includeSelf = true)
        {
            if (child == null)
                yield break;

            // Reversing gives root-first order; for C under B under A, the result is A, B, then C
            // when includeSelf is true.
            foreach (var parent in child.Parents().Reverse())
                yield return parent.Name;

            if (includeSelf)
                yield return child.Name;
        }
    }
}
