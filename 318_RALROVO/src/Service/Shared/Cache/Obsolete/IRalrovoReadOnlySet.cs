/*
 * Read-only set view that allows only enumeration and membership tests.
 */
using System.Collections.Generic;

namespace RALROVO.Service.Shared.Cache.Obsolete;

public interface IRalrovoReadOnlySet<T> : IEnumerable<T>
{
  bool Contains(T item);
}
