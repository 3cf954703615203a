/*
 * Exposes the expiration time that cleaning compares against the current time.
 */
using System;

namespace RALROVO.Core.Collections.ExpirableCollections
{
    public interface IExpirableItem
    {
        DateTime Expiration { get; }
    }
}
