using System;

namespace CommandLine
{
    /// <summary>
    /// Provides an indexed enumerator, keeping trace of all value options scanned, to distinguish
    /// between normal options and matched ones. Designed for internal use.
    /// </summary>
    internal interface IArgumentEnumerator : IDisposable
    {
        /// <summary>
        /// Gets the remaining elements of an expecting value option.
        /// </summary>
        string GetRemainingFromNext();

        /// <summary>
        /// Gets the next argument, null otherwhise.
        /// </summary>
        string Next { get; }

        /// <summary>
        /// Determines whether whether the enumerator's cursor is on last element.
        /// </summary>
        /// <value>True if cursor is last element, false otherwise.</value>
        bool IsLast { get; }
        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        bool MoveNext();
        /// <summary>
        /// Rewinds the enumerator to the previous element of the collection.
        /// </summary>
        bool MovePrevious();
        /// <summary>
        /// Gets the current element of enumeration.
        /// </summary>
        string Current { get; }
    }
}
