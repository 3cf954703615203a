using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// SerializationWrapper der einen TimeSpan-Wert kapselt Typsicher.
    /// </summary>
    [SerializationGuidAttribute("2611C33E-5E44-4757-A660-5050E1100808")]
    public class TimeSpanValueActionParameterSerializationWrapper : ActionParameterSerializationWrapper
    {
        /// <summary>
        /// Starts at zero unless another value is passed to the constructor.
        /// </summary>
        private TimeSpan m_Value;

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public TimeSpanValueActionParameterSerializationWrapper()
            : this(TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Konstruktor der den Wert direkt mitbekommt.
        /// </summary>
        /// <param name="value">Wert der eingekapselt werden soll.</param>
        public TimeSpanValueActionParameterSerializationWrapper(TimeSpan value)
        {
            // The value is stored as given.
            m_Value = value;
        }
        #region Overrides of ActionParameterSerializationWrapper

        /// <summary>
        /// Typ des internen Wertes
        /// </summary>
        public override Type WrappedValueType
        {
            // Always typeof(TimeSpan).
            get { return typeof(TimeSpan); }
        }

        /// <summary>
        /// Ein interner Wert (unveränderlich).
        /// </summary>
        public override object Value
        {
            // Returns a boxed copy on each call.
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
            // Null is rejected up front.
            if (value != null)
            {
                // Unboxing only succeeds for a boxed TimeSpan. Any other type throws, which is
                // caught and reported as false.
                try
                {
                    // Only an exact TimeSpan unboxes here. Numbers or strings are not converted.
                    m_Value = (TimeSpan)value;
                    // True means the value was stored.
                    return true;
                }
                catch { }
            }
            // The previous value is kept when the input is rejected.
            return false;
        }

        /// <summary>
        /// Liest den Inhalt einer Instanz dieses Steurungsobjekt-Attributs aus einer Object-XML-Repräsentation. 
        /// </summary>
        /// <param name="reader">Stream aus dem der Zustand gelesen wird.</param>
        public override void ReadFrom(IReader reader)
        {
            // A missing element reads as TimeSpan.Zero.
            m_Value = reader.ReadValueAsElement<TimeSpan>("http://dev.jalmedor.eu/scada/basic-props", "value", TimeSpan.Zero);
        }

        /// <summary>
        /// Schreibt den Zustand des Steurungsobjekt-Attributs in einen Object-XML- bzw. Error-XML-Stream.
        /// </summary>
        /// <param name="writer">Stream in den der Zustand geschrieben wird.</param>
        public override void WriteTo(IWriter writer)
        {
            // Written without an explicit default, unlike the generic wrapper, so the element is
            // always emitted.
            writer.WriteValueAsElement<TimeSpan>("http://dev.jalmedor.eu/scada/basic-props", "value", m_Value);
        }

        #endregion
    }
}
