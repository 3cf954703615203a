/*
 * Exposes a device's readable and writable elements as two separate enumerable sequences.
 */
using System.Collections.Generic;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    public interface IDevice 
    {
        IEnumerable<ReadElement> ReadElements { get; }
        IEnumerable<WriteElement> WriteElements { get; }
    }
}
