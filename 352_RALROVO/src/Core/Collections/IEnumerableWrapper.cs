using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// Interface used when wrapping some enumerable container (like IList or ICollection)
    /// in another, reactive, container.
    /// Wrapper is said to control wrappped, hiding it from the world. The wrapper is main thereof,
    /// and it uses the wrapped as a backing storage.
    /// </summary>
    public interface IEnumerableWrapper
    {
        IEnumerable Wrapped { get; set; }
    }

    public interface IEnumerableWrapper<T> : IEnumerableWrapper
    {
        new IEnumerable<T> Wrapped { get; set; }
    }
}
