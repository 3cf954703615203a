using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// SerializationWrapper der einen Analogwert kapselt Typsicher.
    /// </summary>
    [SerializationGuidAttribute("8FDE2B5B-7B41-4BD8-A0B7-2F252B780DDD")]
    public class Int64ValueActionParameterSerializationWrapper : SimpleValueActionParameterSerializationWrapper<Int64>
    {
        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public Int64ValueActionParameterSerializationWrapper()
            : base(0)
        {
        }
        /// <summary>
        /// Konstruktor der den Wert direkt mitbekommt.
        /// </summary>
        /// <param name="value">Wert der eingekapselt werden soll.</param>
        public Int64ValueActionParameterSerializationWrapper(Int64 value)
            : base(value)
        {
        }
        #region Overrides of SimpleValueActionParameterSerializationWrapper<long>
        /// <summary>
        /// Konvertiert den übergebenen Parameter in den internen Wert.
        /// </summary>
        /// <param name="value">Der zu konvertierende Parameter</param>
        /// <returns>
        /// Der konvertierte Parameter.</returns>
        public override long ConvertValue(object value)
        {
            // Convert.ToInt64 accepts numeric types and numeric strings. It throws on non-numeric
            // input or on values outside the Int64 range; the base SetValue catches this and
            // returns false.
            return System.Convert.ToInt64(value);
        }

        /// <summary>
        /// Vorgabewert für den internen Wert.
        /// </summary>
        /// <returns>Default-Wert des Wrappers.</returns>
        public override long GetDefaultValue()
        {
            // Zero is both the initial value and the default used when reading and writing. A
            // stored value of 0 may therefore be left out by the writer.
            return 0;
        }

        #endregion
    }

}
