/*
 * Wraps a single value as an untyped object with typed access through GetValue<T>. GenericValue<T>
 * exposes the same store as a typed property.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public class ValueBase
    {
        private object m_Value;

        internal object Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }

        /// <summary>
        /// Pattern match: returns the stored object when it is a T, otherwise the given default; a
        /// null store always gives the default.
        /// </summary>
        public T GetValue<T>(T defaultValue = default(T)) => m_Value is T tValue ? tValue : defaultValue;
    }

    public class GenericValue<T> : ValueBase
    {
        public new T Value
        {
            get
            {
                // Reads through GetValue, so the typed property never throws on a mismatched
                // stored object.
                return GetValue(default(T));
            }
            set
            {
                // Null assignments are ignored and the previous value is kept. A reference-type
                // GenericValue built with null keeps m_Value null, and Value then returns
                // default(T).
                if (value != null)
                {
                    base.Value = value;
                }
            }
        }

        public GenericValue(T value)
        {
            Value = value;
        }
    }
}
