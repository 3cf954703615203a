/*
 * Builds a non-generic IComparer from a sequence of SortDescription entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace RALROVO.ApplicationModel
{
    public interface ISortable
    {
        IComparer GetComparer(IEnumerable<SortDescription> descriptions);
    }
}
