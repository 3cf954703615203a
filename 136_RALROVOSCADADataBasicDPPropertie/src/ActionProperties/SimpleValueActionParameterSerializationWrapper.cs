using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// SerializationWrapper der einen Analogwert kapselt Typsicher.
    /// </summary>
    public abstract class SimpleValueActionParameterSerializationWrapper<T> : ActionParameterSerializationWrapper
    {
        /// <summary>
        /// Starts as the constructor argument. After that it changes only through SetValue or
        /// ReadFrom.
        /// </summary>
        private T m_Value;

        /// <summary>
        /// Konvertiert den übergebenen Parameter in den internen Wert.
        /// </summary>
        /// <param name="value">Der zu konvertierende Parameter</param>
        /// <returns>
        /// Der konvertierte Parameter.</returns>
        public abstract T ConvertValue(object value);
        /// <summary>
        /// Liefert den Default-Wert für den Wert.
        /// </summary>
        /// <returns>Default-Wert des Wrappers.</returns>
        public abstract T GetDefaultValue();
        /// <summary>
        /// Konstruktor der den Wert direkt mitbekommt.
        /// </summary>
        /// <param name="value">Wert der eingekapselt werden soll.</param>
        public SimpleValueActionParameterSerializationWrapper(T value)
        {
            // The value is taken as is. For reference types, null is possible through this
            // constructor.
            m_Value = value;
        }
        #region Overrides of ActionParameterSerializationWrapper

        /// <summary>
        /// Typ des internen Wertes
        /// </summary>
        public override Type WrappedValueType
        {
            // Always typeof(T), independent of the current value.
            get { return typeof(T); }
        }

        /// <summary>
        /// Ein interner Wert (unveränderlich).
        /// </summary>
        public override object Value
        {
            // Value types are returned as a boxed copy.
            get { return m_Value; }
        }

        /// <summary>
        /// Konvertiert den übergebenen Parameter in den internen Wert.
        /// </summary>
        /// <param name="value">Der zu konvertierende Parameter</param>
        /// <returns>
        /// Der konvertierte Parameter.</returns>
        public override bool SetValue(object value)
        {
            // Null is always rejected here, even for reference types, so a null value can never be
            // set through SetValue.
            if (value != null)
            {
                // Any exception from ConvertValue is swallowed, so invalid input reports false
                // instead of throwing.
                try
                {
                    // The field is only assigned after a successful conversion, so a failed
                    // conversion keeps the old value.
                    m_Value = ConvertValue(value);
                    // True means the value was converted and stored.
                    return true;
                }
                catch { }
            }
            // Reached for null input or a failed conversion. The previous value is left unchanged.
            return false;
        }

        /// <summary>
        /// Liest den Inhalt einer Instanz dieses Steurungsobjekt-Attributs aus einer Object-XML-Repräsentation. 
        /// </summary>
        /// <param name="reader">Stream aus dem der Zustand gelesen wird.</param>
        public override void ReadFrom(IReader reader)
        {
            // GetDefaultValue supplies the value when the element is missing, matching what
            // WriteTo treats as default.
            m_Value = reader.ReadValueAsElement<T>("http://dev.jalmedor.eu/scada/basic-props", "value", GetDefaultValue());
        }

        /// <summary>
        /// Schreibt den Zustand des Steurungsobjekt-Attributs in einen Object-XML- bzw. Error-XML-Stream.
        /// </summary>
        /// <param name="writer">Stream in den der Zustand geschrieben wird.</param>
        public override void WriteTo(IWriter writer)
        {
            // The same default is passed so that writing and reading stay symmetric.
            writer.WriteValueAsElement<T>("http://dev.jalmedor.eu/scada/basic-props", "value", m_Value, GetDefaultValue());
        }

        #endregion
    }
}
