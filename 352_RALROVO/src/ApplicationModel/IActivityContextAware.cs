/*
 * Exposes the ActivityContextBase instances an object is aware of, as Contexts.
 */
using System.Collections.Generic;

namespace RALROVO.ApplicationModel
{
    public interface IActivityContextAware
    {
        IEnumerable<ActivityContextBase> Contexts { get; }
    }
}
