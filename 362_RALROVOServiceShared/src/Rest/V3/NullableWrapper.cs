/*
 * Boxes a value of type T in a class with a settable Value, a readable ToString and value-based
 * equality through IEquatable.
 */
using System;

namespace RALROVO.Service.Shared.Rest.V3
{
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class NullableWrapper<T> : IEquatable<NullableWrapper<T>>
    {
        public T Value { get; set; }

        // con/destructors

        public NullableWrapper() : this(default(T))
        {
        }

        public NullableWrapper(T value)
        {
            Value = value;
        }

        public override string ToString()
        {
            // A null Value prints as 'null-value'.
            return Value != null ? Value.ToString() : "null-value";
        }

        // equals

        public bool Equals(NullableWrapper<T>? other)           // must override        if    "IEquatable<NullableWrapper<T>>"
        {
            // A null other is never equal and two null Values are equal; otherwise this Value must
            // be non-null and equal to the other's, so null against 3 gives false.
            return other != null ? ((Value != null || other.Value != null) ? Value != null && Value.Equals(other.Value) : 
                                                                             true) : 
                                                                             false;
        }
    }
}
