/*
 * Read-only view offering a membership test and enumeration, with no mutation members.
 */
using System.Collections.Generic;

namespace RALROVO.Service.Shared.Cache
{
    public interface IRalrovoReadOnlySet<T> : IEnumerable<T>
    {
        bool Contains(T item);
    }
}
