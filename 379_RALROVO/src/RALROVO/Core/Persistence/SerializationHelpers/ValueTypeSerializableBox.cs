/*
 * Wraps a single value of any T so that it can pass through IRalrovoSerializable readers and
 * writers, stored as the attribute "val". Implicit conversions in both directions let lists be
 * boxed and unboxed one element at a time, which PersistentValueList uses for item types that are
 * not serializable. Equality and hashing follow the wrapped value, so in collections boxes behave
 * like their contents.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Persistence.SerializationHelpers
{
    public class ValueTypeSerializableBox<T> : IRalrovoSerializable
    {
        /// <summary>
        /// Gets or sets the wrapped value
        /// </summary>
        public T Value
        {
            get;
            set;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ValueTypeSerializableBox()
        { }

        /// <summary>
        /// Constructs the box with the given value already assigned
        /// </summary>
        /// <param name="val">The value to manually assign to this box</param>
        public ValueTypeSerializableBox(T val)
        {
            Value = val;
        }

        /// <summary>
        /// Overriden equals.
        /// </summary>
        /// <param name="obj">Object to compare against.</param>
        /// <returns>True if equal. False if not.</returns>
        public override bool Equals(object obj)
        {
            // Exact runtime types must match, so a box never equals an instance of a derived type
            // or a bare T.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var thatValueBox = (ValueTypeSerializableBox<T>)obj;

            // object.Equals treats two null values as equal and otherwise calls Value.Equals.
            return object.Equals(Value, thatValueBox.Value);
        }

        /// <summary>
        /// Overriden GetHashCode
        /// </summary>
        /// <returns>Hash code of the wrapped value</returns>
        public override int GetHashCode()
        {
            // Null maps to 0, consistent with Equals treating two nulls as equal.
            return Value == null ? 0 : Value.GetHashCode();
        }

        /// <summary>
        /// Unwraps the values of the given boxes into a list
        /// </summary>
        public static IEnumerable<T> ToList(IEnumerable<ValueTypeSerializableBox<T>> vals)
        {
            var retVal = new List<T>();
            foreach (var val in vals)
            {
                // The implicit operator to T unwraps each box here, and a null element throws
                // NullReferenceException because the operator reads val.Value.
                retVal.Add(val);
            }

            return retVal;
        }

        /// <summary>
        /// Wraps each of the given values into a box
        /// </summary>
        public static IEnumerable<ValueTypeSerializableBox<T>> FromList(IEnumerable<T> vals)
        {
            var retVal = new List<ValueTypeSerializableBox<T>>();
            foreach (var val in vals)
            {
                // The implicit operator from T creates a new box for each value, and both helpers
                // copy into a fresh List at once instead of deferring.
                retVal.Add(val);
            }

            return retVal;
        }

        /// <summary>
        /// Implicit cast to the underlying value of the box
        /// </summary>
        /// <param name="val"></param>
        public static implicit operator T(ValueTypeSerializableBox<T> val)
        {
            return val.Value;
        }


        /// <summary>
        /// Implicit cast of the given value
        /// </summary>
        /// <param name="val"></param>
        public static implicit operator ValueTypeSerializableBox<T>(T val)
        {
            return new ValueTypeSerializableBox<T>(val);
        }

        string IRalrovoSerializable.DefaultName
        {
            get
            {
                return "value";
            }
        }

        Guid IRalrovoSerializable.TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Writes type to writer
        /// </summary>
        /// <param name="writer">The writer to write to</param>
        void IRalrovoSerializable.WriteTo(Persistence.Serialization.IWriter writer)
        {
            writer.WriteValueAsAttribute<T>("default", "val", Value);
        }

        /// <summary>
        /// Reads type from reader
        /// </summary>
        /// <param name="reader">The reader to read from</param>
        void IRalrovoSerializable.ReadFrom(Persistence.Serialization.IReader reader)
        {
            // A missing "val" attribute leaves default(T), such as 0 for int or null for string.
            Value = reader.ReadValueAsAttribute<T>("default", "val", default(T));
        }
    }
}
