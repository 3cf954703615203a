using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// SerializationWrapper der einen <see cref="PlanningCalendarSetActionWrapperValue"/> Wert kapselt Typsicher.
    /// </summary>
    [SerializationGuidAttribute("0066EB7A-4118-4DA0-9E98-ECDE203CA945")]
    public class PlanningCalendarSetActionPropertySerializationWrapper : ActionParameterSerializationWrapper
    {
        /// <summary>
        /// Holds a struct, so Value hands out a boxed copy. Changes made through that copy do not
        /// reach this field.
        /// </summary>
        private PlanningCalendarSetActionWrapperValue m_Value;

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public PlanningCalendarSetActionPropertySerializationWrapper()
            : this(PlanningCalendarSetActionWrapperValue.Empty)
        {
        }

        /// <summary>
        /// Konstruktor der den Wert direkt mitbekommt.
        /// </summary>
        /// <param name="value">Wert der eingekapselt werden soll.</param>
        public PlanningCalendarSetActionPropertySerializationWrapper(PlanningCalendarSetActionWrapperValue value)
        {
            // The struct is copied in, but the arrays inside it are shared references.
            m_Value = value;
        }
        #region Overrides of ActionParameterSerializationWrapper

        /// <summary>
        /// Typ des internen Wertes
        /// </summary>
        public override Type WrappedValueType
        {
            // Always the struct type, independent of the current content.
            get { return typeof(PlanningCalendarSetActionWrapperValue); }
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
            // Only an exact boxed PlanningCalendarSetActionWrapperValue is accepted. Null or any
            // other type returns false and leaves the value unchanged.
            if (value is PlanningCalendarSetActionWrapperValue)
            {
                // The struct is copied in by unboxing.
                m_Value = (PlanningCalendarSetActionWrapperValue)value;
                // True signals that the value was accepted.
                return true;
            }

            // Rejected input leaves the previous value in place.
            return false;
        }

        /// <summary>
        /// Liest den Inhalt einer Instanz dieses Steurungsobjekt-Attributs aus einer Object-XML-Repräsentation. 
        /// </summary>
        /// <param name="reader">Stream aus dem der Zustand gelesen wird.</param>
        public override void ReadFrom(IReader reader)
        {
            // The whole value is read as one nested object named "value".
            m_Value = reader.ReadObject<PlanningCalendarSetActionWrapperValue>("http://dev.jalmedor.eu/scada/basic-props", "value");
        }

        /// <summary>
        /// Schreibt den Zustand des Steurungsobjekt-Attributs in einen Object-XML- bzw. Error-XML-Stream.
        /// </summary>
        /// <param name="writer">Stream in den der Zustand geschrieben wird.</param>
        public override void WriteTo(IWriter writer)
        {
            // The element name "value" must match ReadFrom.
            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "value", m_Value);
        }

        #endregion
    }
}
