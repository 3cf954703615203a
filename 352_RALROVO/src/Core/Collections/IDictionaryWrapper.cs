/*
 * Exposes a wrapper's backing dictionary; the generic form hides the untyped Wrapped with a typed
 * one.
 */
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Core.Collections
{
    public interface IDictionaryWrapper
    {
        IDictionary Wrapped { get; set; }
    }

    public interface IDictionaryWrapper<Tkey, Tvalue> : IDictionaryWrapper
    {
        new IDictionary<Tkey, Tvalue> Wrapped { get; set; }
    }
}
