/*
 * Holds one typed key-value tag whose value is a bool, a string or a double, and checks that
 * pairing whenever a tuple is built in code. The constructor and Clone both go through SetParams,
 * so those tuples have a non-blank key and a value that matches ValueType. ReadFrom fills the
 * fields directly from XML attributes instead. Equality compares type, key and value, and WriteTo
 * and ReadFrom round-trip the value as text through XmlConvert.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using System.Xml;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Secondary data type, Key-Value format
    /// </summary>
    [SerializationGuid("F5D0B227-7AC3-465F-98A3-962599FE2BBE")]
    public struct TagTuple : IRalrovoSerializable
    {
        /// <summary>
        /// Value Type
        /// </summary>
        private TagValueType m_ValueType;
        public TagValueType ValueType
        {
            get { return m_ValueType; }
        }

        /// <summary>
        /// Key
        /// </summary>
        private string m_Key;
        public string Key
        {
            get { return m_Key; }
        }

        /// <summary>
        /// Value
        /// </summary>
        private object m_Value;
        public object Value
        {
            get { return m_Value; }
        }

        public TagTuple(TagValueType valueType, string key, object value)
        {
            // A struct constructor must have every field assigned before it may call an instance
            // method such as SetParams; assigning a default instance does that in one step.
            this = new TagTuple();
            this.SetParams(valueType, key, value);
        }

        /// <summary>
        /// Sets new TagTuple instance parameters
        /// </summary>
        /// <param name="valueType">Type of value (bool, string, number)</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value(bool, string or number)</param>
        public void SetParams(TagValueType valueType, string key, object value)
        {
            // The null check runs before the whitespace check, so a null key raises
            // ArgumentNullException while "" or "  " raises ArgumentException. Fields are assigned
            // only after every check passes, so a failed call leaves the tuple unchanged.
            if (key == null)
                throw new ArgumentNullException("key");

            if (value == null)
                throw new ArgumentNullException("value");

            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("key must be a non-whitespace string");

            switch (valueType)
            {
                case TagValueType.Bool:
                    if (!(value is bool))
                        throw new ArgumentException("value must be bool");
                    break;

                case TagValueType.String:
                    if (!(value is string))
                        throw new ArgumentException("value must be string");
                    break;

                case TagValueType.Number:
                    try
                    {
                        value = Convert.ToDouble(value);
                    }
                    catch
                    {
                        throw new ArgumentException("value must be convertible to double");
                    }
                    break;

                default:
                    throw new ArgumentException("valueType");
            }

            this.m_ValueType = valueType;
            this.m_Key = key;
            this.m_Value = value;
        }


        /// <summary>
        /// Clones current TagTuple instance
        /// </summary>
        public TagTuple Clone()
        {
            // Cloning re-runs the SetParams validation, so cloning a default TagTuple, whose key
            // is null, throws ArgumentNullException.
            return new TagTuple(this.m_ValueType, this.m_Key, this.m_Value);
        }

        public static bool operator ==(TagTuple x, TagTuple y)
        {
            // The casts below rely on Value holding the CLR type that matches ValueType, which
            // SetParams and ReadFrom keep true. Doubles compare with ==, so two tuples that both
            // hold NaN are not equal.
            if (x.ValueType != y.ValueType || x.Key != y.Key)
                return false;

            switch (x.ValueType)
            {
                case TagValueType.Bool:
                    return ((bool)x.Value == (bool)y.Value);
                    
                case TagValueType.String:
                    return ((string)x.Value == (string)y.Value);

                case TagValueType.Number:
                    return ((double)x.Value == (double)y.Value);

                default:
                    return false;
            }
        }

        public static bool operator !=(TagTuple x, TagTuple y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            // The exact type check turns away null and every other type before the unboxing cast.
            if (obj == null || obj.GetType() != typeof(TagTuple))
                return false;

            return this == (TagTuple)obj;
        }

        public override int GetHashCode()
        {
            // When a key is present, the hash is the key's hash alone. Tuples that are equal under
            // == share their key, so they still hash alike.
            int hash = (int)m_ValueType;
            if (m_Key != null)
                hash = m_Key.GetHashCode();
            return hash;
        }
        #region IRalrovoSerializable Members

        /// <summary>
        /// DefaultName
        /// </summary>
        public string DefaultName
        {
            get { return "t"; }
        }


        /// <summary>
        /// Gets TypeId of this object
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }


        /// <summary>
        /// Reads on object from reader stream
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            // Values come straight from attributes without going through SetParams, so a missing
            // key becomes an empty string and a missing vt falls back to String.
            m_ValueType = reader.ReadValueAsAttribute<TagValueType>("http://schemas.example/scada/datapoints", "vt", TagValueType.String);
            m_Key = reader.ReadValueAsAttribute<string>("http://schemas.example/scada/datapoints", "k", string.Empty);
            string ser = reader.ReadValueAsAttribute<string>("http://schemas.example/scada/datapoints", "v", string.Empty);

            // Any parse failure, and the unknown-type case as well, is replaced by a single
            // ArgumentException, so the original exception is not passed on.
            try{
                switch (m_ValueType)
                {
                  case TagValueType.Bool:
                    m_Value = XmlConvert.ToBoolean(ser);
                    break;

                  case TagValueType.Number:
                     m_Value = XmlConvert.ToDouble(ser);
                    break;

                  case TagValueType.String:
                    m_Value = ser;
                    break;

                  default:
		            throw new ArgumentException("unknown value type");
                }
            }
            catch
            {
                throw new ArgumentException("cannot deserialize tag couple");
            }
        }


        /// <summary>
        /// Writes object to writer stream
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<TagValueType>("http://schemas.example/scada/datapoints", "vt", m_ValueType);
            writer.WriteValueAsAttribute<string>("http://schemas.example/scada/datapoints", "k", m_Key);
            // The value is written as XmlConvert text, the same format ReadFrom parses. For
            // example, true is written as "true" and 2.5 as "2.5" whatever the current culture.
            switch (m_ValueType)
            {
                case TagValueType.Bool:
                    writer.WriteValueAsAttribute<string>("http://schemas.example/scada/datapoints", "v", XmlConvert.ToString((bool)this.m_Value));
                    break;

                case TagValueType.Number:
                    writer.WriteValueAsAttribute<string>("http://schemas.example/scada/datapoints", "v", XmlConvert.ToString((double)this.m_Value));
                    break;

                case TagValueType.String:
                    writer.WriteValueAsAttribute<string>("http://schemas.example/scada/datapoints", "v", (string)this.m_Value);
                    break;

                default:
                    throw new ArgumentException("unknown value type");
            }            
        }

        #endregion
    }
}
