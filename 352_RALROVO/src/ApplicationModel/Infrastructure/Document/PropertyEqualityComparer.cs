/*
 * Builds equality comparers that treat two objects as equal when one property, read through
 * PropertyDefinitionBase<J>.Get, gives equal values. The hash comes from that same value. The
 * objectType argument only lets the compiler infer T, and its value is never read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public static class PropertyEqualityComparer
    {
        public static IEqualityComparer<T> Create<T, J>(T objectType,
            PropertyDefinitionBase<J> property)
        {
            return new _Comparer<T, J>(property);
        }

        private class _Comparer<T, J> : IEqualityComparer<T>
        {
            private readonly PropertyDefinitionBase<J> m_Property;

            public _Comparer(PropertyDefinitionBase<J> property)
            {
                m_Property = property;
            }

            public bool Equals(T x, T y)
            {
                // Uses J's default comparer, so null property values compare equal to each other.
                return EqualityComparer<J>.Default.Equals(m_Property.Get(x), m_Property.Get(y));
            }

            public int GetHashCode(T obj)
            {
                return EqualityComparer<J>.Default.GetHashCode(m_Property.Get(obj));
            }
        }
    }
}
