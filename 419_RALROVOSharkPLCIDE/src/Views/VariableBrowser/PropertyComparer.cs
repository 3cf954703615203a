/*
 * Orders VariableView rows by an ordered list of sort descriptions, and acts as a SortBase whose
 * untyped CompareImplementation forwards to the typed Compare. The descriptions are tried in order
 * until one gives a non-zero result. A full tie falls back to AbsoluteOrder, so rows that match on
 * every sorted column still keep a fixed order.
 */
using RALROVO.ApplicationModel.View.Sorting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    public class PropertyComparer : SortBase
    {
        public IEnumerable<SortDescription> SortDescriptions { get; private set; }

        public PropertyComparer(IEnumerable<SortDescription> sortDescriptions)
        {
            // The sequence is copied into an array and wrapped read-only, so later changes to the
            // caller's collection do not change an existing comparer's order.
            this.SortDescriptions = Array.AsReadOnly(sortDescriptions.ToArray());
        }

        public PropertyComparer(bool a, params SortDescription[] sortDescriptions)
            : this((IEnumerable<SortDescription>)sortDescriptions)
        {

        }

        public int Compare(VariableView x, VariableView y)
        {
            int compareResult = 0;
            // The loop stops at the first description that separates the two rows. For example,
            // with [Module ascending, Name ascending] and two rows in the same Module, Module
            // compares to 0 and Name decides.
            for (int i = 0; (i < this.SortDescriptions.Count<SortDescription>()) && compareResult == 0; i++)
            {
                // Ascending maps to +1 and descending to -1, so a column marked descending produces
                // reversed string order. Example: "A" vs "B" compares to -1, and with Descending
                // the result becomes +1.
                int direction = (this.SortDescriptions.ElementAt<SortDescription>(i).Direction == ListSortDirection.Ascending) ? 1 : -1;
                switch (this.SortDescriptions.ElementAt<SortDescription>(i).PropertyName)
                {
                    // Unrecognised property names leave compareResult at 0, so the next
                    // description decides instead.
                    default:
                        continue;

                    case "Name":
                        // Comparer<string>.Default places null before any non-null string, so rows
                        // with a missing Name sort first when ascending and last when descending.
                        compareResult = direction * Comparer<string>.Default.Compare(x.Name, y.Name);
                        continue;

                    case "Namespace":
                        compareResult = direction * Comparer<string>.Default.Compare(x.Namespace, y.Namespace);
                        continue;

                    case "Typename":
                        compareResult = direction * Comparer<string>.Default.Compare(x.Typename, y.Typename);
                        continue;

                    case "Module":
                        compareResult = direction * Comparer<string>.Default.Compare(x.Module, y.Module);
                        continue;
                }
            }
            if (compareResult != 0)
            {
                return compareResult;
            }
            // The tie-breaker ignores every direction and always sorts ascending. For example, two
            // rows with equal Names and AbsoluteOrder 3 and 7 compare to -1.
            return Comparer<int>.Default.Compare(x.AbsoluteOrder, y.AbsoluteOrder);
        }

        protected override int CompareImplementation(object x, object y)
        {
            // Arguments that are not VariableView are passed on as null.
            return this.Compare(x as VariableView, y as VariableView);
        }
    }
}
