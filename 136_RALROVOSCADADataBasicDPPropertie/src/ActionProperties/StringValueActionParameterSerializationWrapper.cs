using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// SerializationWrapper der einen Stringwert kapselt Typsicher.
    /// </summary>
    [SerializationGuidAttribute("71B0768A-F65E-41C3-ABEB-73B40C3CA0A2")]
    public class StringValueActionParameterSerializationWrapper : SimpleValueActionParameterSerializationWrapper<string>
    {
        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public StringValueActionParameterSerializationWrapper()
            : base(String.Empty)
        {
        }
        /// <summary>
        /// Konstruktor der den Wert direkt mitbekommt.
        /// </summary>
        /// <param name="value">Wert der eingekapselt werden soll.</param>
        public StringValueActionParameterSerializationWrapper(string value)
            : base(value)
        {
        }
        #region Overrides of SimpleValueActionParameterSerializationWrapper<string>
        /// <summary>
        /// Konvertiert den übergebenen Parameter in den internen Wert.
        /// </summary>
        /// <param name="value">Der zu konvertierende Parameter</param>
        /// <returns>
        /// Der konvertierte Parameter.</returns>
        public override string ConvertValue(object value)
        {
            // A plain cast with no conversion: non-string input throws InvalidCastException, which
            // the base SetValue catches, returning false.
            return (string)value;
        }

        /// <summary>
        /// Vorgabewert für den internen Wert.
        /// </summary>
        /// <returns>Default-Wert des Wrappers.</returns>
        public override string GetDefaultValue()
        {
            // The empty string is the default for reading and writing. An empty value may be left
            // out when written.
            return String.Empty;
        }

        #endregion
    }

}
