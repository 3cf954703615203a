using System;
using System.Collections.Generic;

namespace RALROVO.Core.Utility
{
    /// <summary>A value that may be absent (default: absent).</summary>
    public struct Option<T> : IEquatable<Option<T>>
    {
        private readonly T m_Value;

        public Option(T value)
        {
            m_Value = value;
            HasValue = true;
        }

        public bool HasValue { get; private set; }

        public T Value
        {
            get
            {
                if (!HasValue) throw new InvalidOperationException("The option has no value.");
                return m_Value;
            }
        }

        public T GetValueOrDefault(T defaultValue = default(T)) { return HasValue ? m_Value : defaultValue; }

        public bool Equals(Option<T> other)
        {
            return HasValue == other.HasValue && (!HasValue || EqualityComparer<T>.Default.Equals(m_Value, other.m_Value));
        }

        public override bool Equals(object obj) { return obj is Option<T> && Equals((Option<T>)obj); }

        public override int GetHashCode() { return HasValue ? EqualityComparer<T>.Default.GetHashCode(m_Value) : 0; }

        // 419's archive command casts the awaited dialog result to its value: no value casts to the default (null), as its check expects.
        public static explicit operator T(Option<T> option) { return option.GetValueOrDefault(); }

        // A value given where an option is expected is that value (283's refactor chunks take initial values so)
        public static implicit operator Option<T>(T value) { return new Option<T>(value); }

        public override string ToString() { return HasValue ? Convert.ToString(m_Value) : "<none>"; }
    }

    public static class Option
    {
        public static Option<T> Create<T>(T value) { return new Option<T>(value); }

        public static Option<T> Create<T>() { return default(Option<T>); }
    }
}
