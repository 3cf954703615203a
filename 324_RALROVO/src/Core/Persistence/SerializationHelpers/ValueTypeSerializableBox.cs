/*
 * Boxes a single value of any T as a serializable object, stored as the attribute "val" in
 * namespace "default". The implicit conversions to and from T let FromList and ToList turn whole
 * sequences into boxes and back. PersistentValueList uses them to write and read lists whose
 * element type is not itself serializable.
 */
#region

using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

#endregion

namespace RALROVO.Core.Persistence.SerializationHelpers
{
    public class ValueTypeSerializableBox<T> : IRalrovoSerializable
    {
        private T m_Value;

        public T Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public ValueTypeSerializableBox() 
        {
        }

        public ValueTypeSerializableBox (T val) 
        {
            Value = val;
        }

        public override bool Equals (object obj)
        {
            // Equality needs the exact same runtime type, so a derived box never equals a base
            // box. The values are then compared with the static object Equals, so two null values
            // count as equal.
            if ((obj == null) || (GetType() != obj.GetType()))
                return false;
            var o = obj as ValueTypeSerializableBox<T>;
            return Equals (Value, o.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static IEnumerable<T> ToList (IEnumerable<ValueTypeSerializableBox<T>> vals)
        {
            var res = new List<T>();
            // Each box is converted to T by the implicit operator below, and the result is a fresh
            // list, not a lazy view.
            foreach (var v in vals)
                res.Add (v);
            return res;
        }
        
        public static IEnumerable<ValueTypeSerializableBox<T>> FromList (IEnumerable<T> vals)
        {
            var res = new List<ValueTypeSerializableBox<T>>();
            foreach (var v in vals)
                res.Add (v);
            return res;
        }
        
        public static implicit operator T (ValueTypeSerializableBox<T> val)
        {
            return val.Value;
        }

        public static implicit operator ValueTypeSerializableBox<T> (T val)
        {
            return new ValueTypeSerializableBox<T> (val);
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Defines the default element name of the appropriate xml element (e.g. "ELEM")
        /// </summary>
        string IRalrovoSerializable.DefaultName
        {
            get { return "value"; }
        }
        Guid IRalrovoSerializable.TypeId
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Writes the content of this persistence class to the <see cref="IWriter"/> <paramref name="writer"/>
        /// </summary>
        void IRalrovoSerializable.WriteTo (IWriter writer)
        {
            writer.WriteValueAsAttribute ("default", "val", Value);
        }

        /// <summary>
        /// Reads the content of this persistence class from the <see cref="IReader"/> <paramref name="reader"/>
        /// </summary>
        void IRalrovoSerializable.ReadFrom (IReader reader)
        {
            // When the attribute is absent the value becomes default(T), for example 0 for an int
            // or null for a string.
            Value = reader.ReadValueAsAttribute ("default", "val", default(T));
        }

        #endregion
    }
}
